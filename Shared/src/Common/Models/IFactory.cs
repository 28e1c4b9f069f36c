/*
 * Self-referencing constraint makes each implementer supply a static New that builds itself from
 * an entity.
 */
namespace Shared.Common.Models
{
    public interface IFactory<TEntity, TDerived>
    where TDerived : IFactory<TEntity, TDerived>
    {
        static abstract TDerived New(TEntity entity);
    }
}
