/*
 * Empty root type; export and import accept only types that derive from it.
 */
namespace Shared.Data.Entities;
public abstract class BaseEntity
{
}
