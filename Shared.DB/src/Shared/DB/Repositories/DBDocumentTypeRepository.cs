/*
 * Provides document types as IDocumentTypeService; everything comes from the base repository, and
 * the list of text search fields is left empty.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBDocumentTypeRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<DocumentType>(dbContext, entityEventStore), IDocumentTypeService
{
    protected sealed override Expression<Func<DocumentType, object>>[] SearchFields { get; init; } = [];
}
