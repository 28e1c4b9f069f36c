/*
 * Allocation row holding a quantity against an optional egg size, lot, handling unit, packaging
 * and product.
 */
namespace Shared.Data.Entities;
public class DocumentLineAllocation : BaseDbEntity
{
    public EggSize? EggSize { get; set; }
    public Lot? Lot { get; set; }
    public HandlingUnit? HandlingUnit { get; set; }
    public decimal Quantity { get; set; }
    public ProductPackaging? ProductPackaging { get; set; }
    public Product? Product { get; set; }
}
