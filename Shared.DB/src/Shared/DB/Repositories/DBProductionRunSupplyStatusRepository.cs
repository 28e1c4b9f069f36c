/*
 * Provides production run supply statuses as IProductionRunSupplyStatusService; the base
 * repository supplies every operation, and the list of search fields is empty.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductionRunSupplyStatusRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductionRunSupplyStatus>(dbContext, entityEventStore), IProductionRunSupplyStatusService
{
    protected sealed override Expression<Func<ProductionRunSupplyStatus, object>>[] SearchFields { get; init; } = [];
}
