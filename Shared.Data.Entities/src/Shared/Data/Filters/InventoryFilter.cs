/*
 * Inventory query criteria over document, lot, product, location, handling unit and building, plus
 * excluded locations, a virtual-location flag, a minimum laying date and a producer code.
 */
namespace Shared.Data.Filters;
public class InventoryFilter
{
    public Guid? DocumentId { get; set; }
    public bool IncludeVirtual { get; set; }
    public Guid? OutputLotId { get; set; }
    public string? LotCode { get; set; }
    public Guid? ProductId { get; set; }
    public Guid? LocationId { get; set; }
    public Guid? HandlingUnitId { get; set; }
    public List<Guid>? ExcludedLocationIds { get; set; }
    public Guid? BuildingId { get; set; }
    public DateTime? MinLayingDate { get; set; }
    public string? EggProducerCode { get; set; }
}
