/*
 * Cracked and dirty quantities of one supply within one batch, with a confirmed flag.
 */
namespace Shared.Data.Entities;
public class ProductionRunSupplyBatch : BaseDbEntity
{
    public bool IsConfirmed { get; set; }
    public ProductionRunSupply? ProductionRunSupply { get; set; }
    public ProductionBatch? ProductionBatch { get; set; }
    public decimal CrackedQuantity { get; set; }
    public decimal DirtyQuantity { get; set; }
}
