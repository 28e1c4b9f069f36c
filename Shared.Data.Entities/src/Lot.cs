/*
 * Lot of product with its code, an optional supplier code, producer details, and lay, production
 * and best-before dates.
 */
namespace Shared.Data.Entities;
public class Lot : BaseDbEntity
{
    public string Code { get; set; } = "";
    public string? SupplierLotCode { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public string? EggProducerCode { get; set; }
    public DateTime? LayDate { get; set; }
    public DateTime? ProductionDate { get; set; }
    public DateTime? BestBeforeDate { get; set; }
    public Guid? ProductId { get; set; }
    public Guid? LotTypeId { get; set; }
    /// <summary>
    /// TradeLotId pairs with TradeLot by name and serves as its foreign key.
    /// </summary>
    public Guid? TradeLotId { get; set; }
    public TradeLot? TradeLot { get; set; }
}
