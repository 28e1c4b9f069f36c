/*
 * Offers production states through IProductionStateService with only the base repository's
 * operations and no fields for text search.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductionStateRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductionState>(dbContext, entityEventStore), IProductionStateService
{
    protected sealed override Expression<Func<ProductionState, object>>[] SearchFields { get; init; } = [];
}
