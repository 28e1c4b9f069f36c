/*
 * Serves production batches under IProductionBatchService and adds a list of the batches made on
 * one production day.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductionBatchRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductionBatch>(dbContext, entityEventStore), IProductionBatchService
{
    protected sealed override Expression<Func<ProductionBatch, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// The batches of the filter's production day.
    /// </summary>
    public Task<List<ProductionBatch>> GetAllAsync(ProductionBatchFilter filter, string[]? includes = null)
        => Locked(() =>
        {
            var query = Query(null, includes);
            // Without a ProductionDate every batch is returned; otherwise the whole day is kept,
            // so 5 March 14:30 keeps batches from 5 March 00:00 up to, but not including, 6 March
            // 00:00.
            if (filter.ProductionDate is DateTime day)
                query = query.Where(b => b.ProductionDate >= day.Date && b.ProductionDate < day.Date.AddDays(1));
            return query.ToListAsync();
        });
}
