/*
 * Product planned in a production run, with its BOM, its current and next packaging, its lanes and
 * state, and its production order document.
 */
namespace Shared.Data.Entities;
public class ProductionRunProduct : BaseDbEntity
{
    public Guid? ProductionRunId { get; set; }
    public ProductionRun? ProductionRun { get; set; }
    public Product? Product { get; set; }
    public BOM? BOM { get; set; }
    public ProductPackaging? ProductPackaging { get; set; }
    public ProductPackaging? NextProductPackaging { get; set; }
    public ProductionState ProductionState { get; set; }
    /// <summary>
    /// A list of ints, which ExportService.Columns leaves out of export and import.
    /// </summary>
    public List<int> Lanes { get; set; } = [];
    public decimal PlannedQuantity { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? BestBeforeDate { get; set; }
    public Document? ProductionOrderDocument { get; set; }
    public List<ProductionRunProductBatch> ProductionRunProductBatches { get; set; } = [];
}
