/*
 * Packaging with an optional GTIN, a quantity and its packaging lines.
 */
namespace Shared.Data.Entities;
public class ProductPackaging : BaseDbEntity
{
    public string? GTIN { get; set; }
    public decimal Quantity { get; set; }
    public List<ProductPackagingLine> ProductPackagingLines { get; set; } = [];
}
