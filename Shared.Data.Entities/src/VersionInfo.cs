/*
 * Stored entity type that adds no members to BaseDbEntity.
 */
namespace Shared.Data.Entities;
public class VersionInfo : BaseDbEntity
{
}
