/*
 * Batch produced within a production run, holding its dates, its batch and trade lot codes,
 * producer details, confirmation flags, its LP document, and the product and supply batch rows
 * linked to it.
 */
namespace Shared.Data.Entities;
public class ProductionBatch : BaseDbEntity
{
    /// <summary>
    /// ProductionRunId is picked up as the foreign key shared by ProductionRun and
    /// ProductionRun.ProductionBatches.
    /// </summary>
    public Guid? ProductionRunId { get; set; }
    public ProductionRun? ProductionRun { get; set; }
    public DateTime ProductionDate { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime? EndDateTime { get; set; }
    public string BatchCode { get; set; } = "";
    public int LotSequenceNumber { get; set; }
    public Location? PackingCenterLocation { get; set; }
    public string? TradeLotCode { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public string? EggProducerCode { get; set; }
    public DateTime? LayDate { get; set; }
    public DateTime? BestBeforeDate { get; set; }
    /// <summary>
    /// Configured as a one-to-one in ProductionBatchConfiguration, with the key on
    /// Document.ProductionBatchId.
    /// </summary>
    public Document? ProductionBatchDocument { get; set; }
    public Series? Series { get; set; }
    public bool ByproductsConfirmed { get; set; }
    public bool FinishedGoodsConfirmed { get; set; }
    public bool IsAwaitingConfirmation { get; set; }
    public List<ProductionRunProductBatch> ProductionRunProductBatches { get; set; } = [];
    public List<ProductionRunSupplyBatch> ProductionRunSupplyBatches { get; set; } = [];
}
