/*
 * Nullable key, soft-delete flag and local creation time shared by the entities of the model.
 */
namespace Shared.Data.Entities;
public abstract class BaseDbEntity : BaseEntity
{
    public Guid? Id { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
