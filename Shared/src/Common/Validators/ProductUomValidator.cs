/*
 * Fails a product unit lacking a unit of measure, giving a reason; anything else passes.
 */
using Shared.Data.Entities;

namespace Shared.Common.Validators;

public record ValidatorResult(bool IsValid, string Reason = "");

public class ProductUomValidator
{
    public ValidatorResult Validate(ProductUom productUom) =>
        productUom.UOM is null ? new(false, "Unidade de medida em falta") : new(true);
}
