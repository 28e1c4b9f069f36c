/*
 * Serves series under ISeriesService, relying wholly on the base repository and declaring an empty
 * list of text search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBSeriesRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Series>(dbContext, entityEventStore), ISeriesService
{
    protected sealed override Expression<Func<Series, object>>[] SearchFields { get; init; } = [];
}
