/*
 * Serves products under IProductService, with text search over name and GTIN, a list filtered by
 * type, production system, BOM and packaging, and a query for defective raw eggs.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Product>(dbContext, entityEventStore), IProductService
{
    protected sealed override Expression<Func<Product, object>>[] SearchFields { get; init; } = [p => p.Name, p => p.GTIN!];

    public Task<List<Product>> GetAllAsync(string? searchQuery, ProductFilter? filter, string[]? includes)
        => Locked(() =>
        {
            var query = Query(searchQuery, includes);
            // Products without a type never match a type list, and an empty list matches no
            // product.
            if (filter?.ProductTypeIds != null)
                query = query.Where(p => p.ProductTypeId != null && filter.ProductTypeIds.Contains(p.ProductTypeId.Value));
            if (filter?.EggProductionSystemId != null)
                query = query.Where(p => p.EggProductionSystemId == filter.EggProductionSystemId);
            // True keeps products with at least one BOM and false keeps those with none; null adds
            // no condition.
            if (filter?.HasBOM is bool hasBom)
                query = query.Where(p => p.BOMs.Any() == hasBom);
            if (filter?.HasProductPackaging is bool hasPackaging)
                query = query.Where(p => p.ProductPackagings.Any() == hasPackaging);
            return query.ToListAsync();
        });

    /// <summary>
    /// Only products of this production system whose type code is rawegg and that carry an egg
    /// defect.
    /// </summary>
    public Task<List<Product>> GetRawEggProductsWithDefectAsync(Guid eggProductionSystemId, string[]? includes = null)
        => Locked(() => Query(null, includes)
            .Where(p => p.EggProductionSystemId == eggProductionSystemId && p.ProductType.Code == "rawegg" && p.EggDefect != null)
            .ToListAsync());
}
