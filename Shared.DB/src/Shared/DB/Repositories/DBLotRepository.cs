/*
 * Serves lots under ILotService and adds a list narrowed by lot type, product and part of a trade
 * lot code.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;
using Shared.Data.Filters;

namespace Shared.DB.Repositories;

public class DBLotRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Lot>(dbContext, entityEventStore), ILotService
{
    protected sealed override Expression<Func<Lot, object>>[] SearchFields { get; init; } = [];

    public Task<List<Lot>> GetAllAsync(LotFilter filter, params string[] includes)
        => Locked(() =>
        {
            var query = Query(null, includes);
            // The filter itself is required, since it is dereferenced without a null check. Each
            // member that is set adds a further AND condition.
            if (filter.LotTypeId != null)
                query = query.Where(l => l.LotTypeId == filter.LotTypeId);
            if (filter.ProductId != null)
                query = query.Where(l => l.ProductId == filter.ProductId);
            // Substring match through SQL LIKE, so "12" finds "A-123"; lots without a trade lot
            // never match.
            if (!string.IsNullOrEmpty(filter.TradeLotCodeSearch))
                query = query.Where(l => EF.Functions.Like(l.TradeLot!.Code, "%" + filter.TradeLotCodeSearch + "%"));
            return query.ToListAsync();
        });
}
