/*
 * Exposes egg production systems through IEggProductionSystemService; all behaviour is inherited
 * from the base repository, and no field is listed for text search.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBEggProductionSystemRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<EggProductionSystem>(dbContext, entityEventStore), IEggProductionSystemService
{
    protected sealed override Expression<Func<EggProductionSystem, object>>[] SearchFields { get; init; } = [];
}
