/*
 * Serves document statuses under IDocumentStatusService with just the shared base repository's
 * operations and no fields listed for text search.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBDocumentStatusRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<DocumentStatus>(dbContext, entityEventStore), IDocumentStatusService
{
    protected sealed override Expression<Func<DocumentStatus, object>>[] SearchFields { get; init; } = [];
}
