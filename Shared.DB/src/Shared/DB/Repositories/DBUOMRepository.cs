/*
 * Serves units of measure under IUOMService. The overload that takes a UomFilter ignores it and
 * passes includes and includeDeleted straight to the base GetAllAsync, so its result is the same
 * as that call's.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBUOMRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<UOM>(dbContext, entityEventStore), IUOMService
{
    protected sealed override Expression<Func<UOM, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// UomFilter has no member to apply.
    /// </summary>
    public Task<List<UOM>> GetAllAsync(UomFilter? filter = null, string[]? includes = null, bool includeDeleted = false)
        => GetAllAsync(includes, includeDeleted);
}
