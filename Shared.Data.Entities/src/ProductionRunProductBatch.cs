/*
 * Quantity and reported quantity of one run product within one production batch.
 */
namespace Shared.Data.Entities;
public class ProductionRunProductBatch : BaseDbEntity
{
    public ProductionRunProduct ProductionRunProduct { get; set; }
    public Guid? ProductionBatchId { get; set; }
    public ProductionBatch ProductionBatch { get; set; }
    public decimal Quantity { get; set; }
    public decimal ReportedQuantity { get; set; }
}
