/*
 * Serves locations under ILocationService and adds a filtered list that can separate egg-producing
 * locations from the rest.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;
using Shared.Data.Filters;

namespace Shared.DB.Repositories;

public class DBLocationRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Location>(dbContext, entityEventStore), ILocationService
{
    protected sealed override Expression<Func<Location, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// With ProducesEggs, the locations that have an egg producer code (the company's own farms).
    /// </summary>
    public Task<List<Location>> GetAllAsync(LocationFilter? filter, string[]? includes = null)
        => Locked(() =>
        {
            var query = Query(null, includes);
            // A null filter or a null ProducesEggs returns every location; true keeps the
            // locations that have an egg producer code, and false keeps those without one.
            if (filter?.ProducesEggs is bool producesEggs)
                query = query.Where(l => (l.EggProducerCode != null) == producesEggs);
            return query.ToListAsync();
        });
}
