/*
 * Offers egg graders through IEggGraderService using only the base repository's operations, with
 * an empty set of text search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBEggGraderRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<EggGrader>(dbContext, entityEventStore), IEggGraderService
{
    protected sealed override Expression<Func<EggGrader, object>>[] SearchFields { get; init; } = [];
}
