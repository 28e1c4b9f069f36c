/*
 * Provides egg grader products as IEggGraderProductService, relying wholly on the base repository
 * and declaring no text search fields of its own.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBEggGraderProductRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<EggGraderProduct>(dbContext, entityEventStore), IEggGraderProductService
{
    protected sealed override Expression<Func<EggGraderProduct, object>>[] SearchFields { get; init; } = [];
}
