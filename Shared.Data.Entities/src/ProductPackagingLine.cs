/*
 * One packaging line pointing at an optional product.
 */
namespace Shared.Data.Entities;
public class ProductPackagingLine : BaseDbEntity
{
    public Product? Product { get; set; }
}
