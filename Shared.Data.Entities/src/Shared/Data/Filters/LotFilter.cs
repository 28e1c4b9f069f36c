/*
 * Lot criteria by type, by product and by trade lot code search text.
 */
namespace Shared.Data.Filters;
public class LotFilter
{
    public Guid? LotTypeId { get; set; }
    public Guid? ProductId { get; set; }
    public string? TradeLotCodeSearch { get; set; }
}
