/*
 * Provides product types as IProductTypeService, taking every operation from the base repository
 * and naming no text search fields.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductTypeRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductType>(dbContext, entityEventStore), IProductTypeService
{
    protected sealed override Expression<Func<ProductType, object>>[] SearchFields { get; init; } = [];
}
