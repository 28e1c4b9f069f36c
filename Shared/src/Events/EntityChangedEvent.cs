using Shared.Data.Entities;

namespace Shared.Events;

/// <summary>
/// Base of the created and updated events: a handler of it hears both.
/// </summary>
public abstract class EntityChangedEvent<T>(T entity) where T : BaseDbEntity
{
    public T Entity { get; } = entity;
}

public class EntityCreatedEvent<T>(T entity) : EntityChangedEvent<T>(entity) where T : BaseDbEntity;

public class EntityUpdatedEvent<T>(T entity) : EntityChangedEvent<T>(entity) where T : BaseDbEntity;
