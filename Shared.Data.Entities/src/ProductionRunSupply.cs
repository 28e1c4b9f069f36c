/*
 * Egg supply feeding a production run, ordered by SortOrder, with its lot, producer and origin
 * details, its zones and its per-batch rows.
 */
using Shared.Data.Enums;
namespace Shared.Data.Entities;
public class ProductionRunSupply : BaseDbEntity
{
    public Guid? ProductionRunId { get; set; }
    public bool IsNext { get; set; }
    public int SortOrder { get; set; }
    public ProductionRunSupplyStatus? ProductionRunSupplyStatus { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public Lot? Lot { get; set; }
    public Supplier? Supplier { get; set; }
    public Location? Pavillion { get; set; }
    public DateTime? LayDate { get; set; }
    public string? EggProducerCode { get; set; }
    /// <summary>
    /// An enum property, so export includes it and import parses it with Enum.Parse, which accepts
    /// either a name or a number.
    /// </summary>
    public EggProducerTypeCode EggProducerTypeCode { get; set; }
    public string? TradeLotCode { get; set; }
    public List<int> Zones { get; set; } = [];
    public List<ProductionRunSupplyBatch> ProductionRunSupplyBatches { get; set; } = [];
}
