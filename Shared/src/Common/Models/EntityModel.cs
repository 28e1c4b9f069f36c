using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using Shared.Data.Entities;

namespace Shared.Common.Models;

/// <summary>
/// Wraps one entity: getters read it and setters write it and raise PropertyChanged. GetEntity
/// returns that same instance; changes made through the model's lists have already reached it.
/// </summary>
public abstract class EntityModel<T>(T entity) : ObservableObject where T : BaseDbEntity
{
    protected readonly T Entity = entity;

    public Guid? Id => Entity.Id;

    public T GetEntity() => Entity;

    /// <summary>
    /// A model list over an entity collection: what is added to, removed from or replaced in the
    /// list is added to or removed from the entity's collection at once.
    /// </summary>
    protected static ObservableCollection<M> Mirror<M, E>(List<E> target, Func<E, M> wrap)
        where M : EntityModel<E> where E : BaseDbEntity
    {
        ObservableCollection<M> list = new(target.Select(wrap));
        list.CollectionChanged += (_, e) =>
        {
            if (e.Action == NotifyCollectionChangedAction.Reset) target.Clear();
            foreach (M m in e.OldItems ?? Array.Empty<M>()) target.Remove(m.GetEntity());
            foreach (M m in e.NewItems ?? Array.Empty<M>()) target.Add(m.GetEntity());
        };
        return list;
    }
}
