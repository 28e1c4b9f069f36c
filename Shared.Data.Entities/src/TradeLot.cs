/*
 * A stored trade lot that carries a non-null code.
 */
namespace Shared.Data.Entities;
public class TradeLot : BaseDbEntity
{
    public string Code { get; set; } = "";
}
