using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBDocumentLeaseRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<DocumentLease>(dbContext, entityEventStore), IDocumentLeaseStore
{
    protected sealed override Expression<Func<DocumentLease, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// The active edit locks are the leases that are not deleted.
    /// </summary>
    public async Task<IReadOnlyCollection<DocumentLease>> GetActiveAsync() => await GetAllAsync();
}
