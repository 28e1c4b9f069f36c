/*
 * Series entity with no members beyond the BaseDbEntity ones.
 */
namespace Shared.Data.Entities;
public class Series : BaseDbEntity
{
}
