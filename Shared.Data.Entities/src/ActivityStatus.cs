/*
 * Entity with only the Id, IsDeleted and CreatedAt it inherits from BaseDbEntity.
 */
namespace Shared.Data.Entities;
public class ActivityStatus : BaseDbEntity
{
}
