/*
 * Lot type lookup; only the finished product row is seeded.
 */
namespace Shared.Data.Entities;
public class LotType : BaseDbEntity
{
    public static readonly Guid FinishedProductId = new("00000000-0000-0000-0003-000000000001");
}
