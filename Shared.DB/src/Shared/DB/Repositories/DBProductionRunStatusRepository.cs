/*
 * Serves production run statuses under IProductionRunStatusService, drawing all its operations
 * from the base repository and listing no text search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductionRunStatusRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductionRunStatus>(dbContext, entityEventStore), IProductionRunStatusService
{
    protected sealed override Expression<Func<ProductionRunStatus, object>>[] SearchFields { get; init; } = [];
}
