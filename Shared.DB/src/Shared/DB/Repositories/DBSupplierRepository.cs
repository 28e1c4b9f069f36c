/*
 * Serves suppliers under ISupplierService and adds a list that can keep only the suppliers with
 * laying houses, or only those without.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBSupplierRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Supplier>(dbContext, entityEventStore), ISupplierService
{
    protected sealed override Expression<Func<Supplier, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// Supplier holds no active flag and no product types, so only HasLayingHouses is applied.
    /// </summary>
    public Task<List<Supplier>> GetAllAsync(SupplierFilter? filter, string[]? includes = null)
        => Locked(() =>
        {
            var query = Query(null, includes);
            // True keeps suppliers with at least one laying house and false keeps those with none;
            // a null filter or a null flag returns every supplier.
            if (filter?.HasLayingHouses is bool hasLayingHouses)
                query = query.Where(s => s.SupplierLayingHouses.Any() == hasLayingHouses);
            return query.ToListAsync();
        });
}
