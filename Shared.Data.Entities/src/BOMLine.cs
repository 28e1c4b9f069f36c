/*
 * One bill-of-materials line, pointing at an optional product.
 */
namespace Shared.Data.Entities;
public class BOMLine : BaseDbEntity
{
    public Product? Product { get; set; }
}
