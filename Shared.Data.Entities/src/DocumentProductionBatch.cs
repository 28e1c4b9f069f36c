/*
 * Quantity tied to one production batch, listed under Document.DocumentProductionBatches.
 */
namespace Shared.Data.Entities;
public class DocumentProductionBatch : BaseDbEntity
{
    public ProductionBatch ProductionBatch { get; set; }
    public decimal Quantity { get; set; }
}
