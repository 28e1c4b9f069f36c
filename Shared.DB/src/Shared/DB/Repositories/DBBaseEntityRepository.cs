/*
 * Base repository over one AppDbContext. Query builds every read from its includes, the choice to
 * ignore query filters, and a LIKE search over SearchFields. SaveAsync and DeleteAsync do their
 * database work inside Locked and raise entity events only after the gate is released.
 * SaveGraphAsync attaches a whole object graph to a cleared change tracker, choosing Added,
 * Modified or Unchanged row by row. It then soft-deletes the collection rows the graph dropped,
 * all in one transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events;
using Shared.Events.Interfaces;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Shared.DB.Repositories;

/// <summary>
/// The common work of every repository. Each repository has its own context and runs its members
/// one at a time; reads are not tracked, so a screen never gets stale rows.
/// </summary>
public abstract class DBBaseEntityRepository<T> where T : BaseDbEntity
{
    protected readonly AppDbContext _dbContext;
    protected readonly IEntityEventStore? _entityEventStore;
    /// <summary>
    /// A DbContext cannot run two operations at once, so every member that touches it waits here
    /// first.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Each expression picks one member to search; Query unwraps boxed value types and compares
    /// non-strings through their ToString text.
    /// </summary>
    protected abstract Expression<Func<T, object>>[] SearchFields { get; init; }

    protected DBBaseEntityRepository(AppDbContext dbContext, IEntityEventStore? entityEventStore = null)
    {
        _dbContext = dbContext;
        _entityEventStore = entityEventStore;
    }

    public virtual Task<T?> FindByIdAsync(Guid id, string[]? includes = null)
        => Locked(() => Query(null, includes).FirstOrDefaultAsync(e => e.Id == id));

    public virtual Task<List<T>> GetAllAsync(string[]? includes = null, bool includeDeleted = false)
        => Locked(() => Query(null, includes, includeDeleted).ToListAsync());

    public virtual async Task<T> SaveAsync(T entity)
    {
        // Events are raised outside the gate, so a handler may call this repository again without
        // waiting on itself.
        var isNew = await Locked(() => SaveGraphAsync(entity));
        await RaiseSavedAsync(entity, isNew);
        return entity;
    }

    public virtual async Task DeleteAsync(Guid id)
    {
        var entity = await Locked(async () =>
        {
            // Throws when no row has this id, before anything is changed or raised.
            var e = await _dbContext.Set<T>().FirstAsync(x => x.Id == id);
            e.IsDeleted = true;
            await _dbContext.SaveChangesAsync();
            // Clears the tracked row so it does not linger in the shared context.
            _dbContext.ChangeTracker.Clear();
            return e;
        });
        // A soft delete is reported as an update.
        await RaiseSavedAsync(entity, false);
    }

    protected async Task<R> Locked<R>(Func<Task<R>> action)
    {
        await _gate.WaitAsync();
        try
        {
            return await action();
        }
        finally
        {
            _gate.Release();
        }
    }

    protected Task RaiseSavedAsync<TE>(TE entity, bool isNew) where TE : BaseDbEntity
        => _entityEventStore == null ? Task.CompletedTask
            : isNew ? _entityEventStore.Raise(new EntityCreatedEvent<TE>(entity))
            : _entityEventStore.Raise(new EntityUpdatedEvent<TE>(entity));

    /// <summary>
    /// Include paths, soft delete and the text search over <see cref="SearchFields"/>.
    /// </summary>
    protected IQueryable<T> Query(string? search = null, string[]? includes = null, bool includeDeleted = false)
    {
        // Nothing is tracked, but each row yields one instance per result. Each include is loaded
        // by its own SQL query.
        IQueryable<T> query = _dbContext.Set<T>().AsNoTrackingWithIdentityResolution().AsSplitQuery();
        // Drops every global query filter of the entity, not only a soft-delete one.
        if (includeDeleted)
            query = query.IgnoreQueryFilters();
        foreach (var include in includes ?? [])
            query = query.Include(include);
        // An empty search, or no search fields, returns the query unfiltered.
        if (string.IsNullOrEmpty(search) || SearchFields.Length == 0)
            return query;

        var entity = Expression.Parameter(typeof(T));
        // Held in a field so EF sends the pattern as a parameter. The search "12" gives "%12%",
        // and any % or _ in the search acts as a wildcard.
        var pattern = Expression.Field(Expression.Constant(new StrongBox<string>($"%{search}%")), nameof(StrongBox<string>.Value));
        var like = typeof(DbFunctionsExtensions).GetMethod(nameof(DbFunctionsExtensions.Like), [typeof(DbFunctions), typeof(string), typeof(string)])!;
        var match = SearchFields.Select(field =>
        {
            // Strips the boxing Convert that object-typed selectors add around value types, so the
            // real type is tested below.
            var body = field.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : field.Body;
            Expression value = Expression.Invoke(Expression.Lambda(body, field.Parameters), entity);
            if (value.Type != typeof(string))
                value = Expression.Call(value, nameof(ToString), null);
            return (Expression)Expression.Call(like, Expression.Constant(EF.Functions), value, pattern);
        }).Aggregate(Expression.OrElse);
        return query.Where(Expression.Lambda<Func<T, bool>>(match, entity));
    }

    /// <summary>
    /// Saves the graph of <paramref name="root"/>: new rows are added; the root and the rows it reaches
    /// through collections alone are updated; every other existing row is left unchanged; rows of the
    /// root's collections that the graph no longer holds are soft-deleted. One instance per row is kept.
    /// <paramref name="beforeSave"/> may add rows to the same save. Returns whether the root is new.
    /// </summary>
    protected async Task<bool> SaveGraphAsync(T root, Func<Task>? beforeSave = null)
    {
        var tracker = _dbContext.ChangeTracker;
        // Starts from an empty tracker, so no instance from an earlier call clashes with this
        // graph's keys.
        tracker.Clear();
        // Off, so neither Entry nor SaveChangesAsync runs change detection; the states set by
        // Track are exactly what gets saved.
        tracker.AutoDetectChangesEnabled = false;
        try
        {
            var rows = new Dictionary<(Type, Guid), object>();
            var owned = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);

            // Keeps the first instance seen for each type and id and returns it for later
            // duplicates; entities without an id pass through unchanged. EF refuses to track two
            // instances that share one key.
            object Single(object e) => e is BaseDbEntity { Id: Guid id } ? rows.TryAdd((e.GetType(), id), e) ? e : rows[(e.GetType(), id)] : e;

            IEnumerable<object> Related(object e, INavigation navigation)
            {
                var value = navigation.PropertyInfo?.GetValue(e);
                // List items are replaced in place, so duplicates inside collections point at the
                // kept instance.
                if (value is IList list)
                {
                    for (var i = 0; i < list.Count; i++)
                        if (list[i] is { } item)
                            yield return list[i] = Single(item);
                }
                else if (value != null)
                {
                    var single = Single(value);
                    if (single != value)
                        navigation.PropertyInfo!.SetValue(e, single);
                    yield return single;
                }
            }

            IEnumerable<INavigation> Navigations(object e) => _dbContext.Model.FindEntityType(e.GetType())!.GetNavigations();

            // Marks the entity and, through collection navigations only, its descendants. A row
            // reached through a reference navigation is not owned.
            void Own(object e)
            {
                if (owned.Add(e))
                    foreach (var navigation in Navigations(e).Where(n => n.IsCollection))
                        foreach (var child in Related(e, navigation).ToList())
                            Own(child);
            }

            async Task Track(object e)
            {
                // The seen set stops cycles, such as a child that points back at its parent.
                if (!seen.Add(e))
                    return;
                var entry = _dbContext.Entry(e);
                // Resolved before the state is set, so duplicate instances are already replaced
                // when this entity attaches.
                var related = Navigations(e).SelectMany(n => Related(e, n)).ToList();
                // No id means new, and an id with no row in the database is also treated as new.
                var exists = ((BaseDbEntity)e).Id != null && await entry.GetDatabaseValuesAsync() != null;
                // For example: an existing root and its existing collection rows become Modified,
                // a new row becomes Added, and an existing row reached only by reference stays
                // Unchanged.
                entry.State = !exists ? EntityState.Added : owned.Contains(e) ? EntityState.Modified : EntityState.Unchanged;
                // The walk stops at Unchanged rows, so nothing beyond them is saved.
                if (entry.State != EntityState.Unchanged)
                    foreach (var r in related)
                        await Track(r);
            }

            // Registers the root first, so any other instance of the root's row is replaced by the
            // root itself.
            Single(root);
            Own(root);
            // Holds the ids now in each non-null collection, taken before saving; a null
            // collection deletes nothing. If the database holds children A and B and the graph
            // holds A plus a new child, B is soft-deleted.
            var kept = Navigations(root).Where(n => n.IsCollection && n.PropertyInfo?.GetValue(root) != null)
                .Select(n => (n, Related(root, n).Select(c => ((BaseDbEntity)c).Id).OfType<Guid>().ToList())).ToList();
            await Track(root);
            var isNew = _dbContext.Entry(root).State == EntityState.Added;
            // ExecuteUpdate bypasses the tracker, so this transaction ties it to SaveChanges;
            // leaving without a commit rolls both back.
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            // Runs inside the transaction and after tracking, so any rows it attaches are saved by
            // the same SaveChanges.
            if (beforeSave != null)
                await beforeSave();
            if (!isNew)
                foreach (var (navigation, ids) in kept)
                    await (Task)typeof(DBBaseEntityRepository<T>).GetMethod(nameof(SoftDeleteMissingAsync), BindingFlags.NonPublic | BindingFlags.Instance)!
                        .MakeGenericMethod(navigation.TargetEntityType.ClrType)
                        .Invoke(this, [navigation.ForeignKey.Properties[0].Name, root.Id!.Value, ids])!;
            // Runs after the soft deletes, so rows inserted by this save are never caught by them.
            await _dbContext.SaveChangesAsync();
            await transaction.CommitAsync();
            return isNew;
        }
        finally
        {
            // Cleared even on failure, so the next call starts clean with change detection back
            // on.
            tracker.Clear();
            tracker.AutoDetectChangesEnabled = true;
        }
    }

    /// <summary>
    /// One UPDATE statement, run without loading any rows. An empty kept list soft-deletes every
    /// child of the parent.
    /// </summary>
    private Task SoftDeleteMissingAsync<TChild>(string foreignKey, Guid parentId, List<Guid> kept) where TChild : BaseDbEntity
        => _dbContext.Set<TChild>()
            .Where(c => EF.Property<Guid?>(c, foreignKey) == parentId && !kept.Contains(c.Id!.Value))
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsDeleted, true));
}
