/*
 * Serves customers as ICustomerService using only the shared base repository's behaviour, with an
 * empty list of text search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBCustomerRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Customer>(dbContext, entityEventStore), ICustomerService
{
    protected sealed override Expression<Func<Customer, object>>[] SearchFields { get; init; } = [];
}
