using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;
using Shared.Common;

namespace Shared.DB.Repositories;

public class DBTradeLotRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<TradeLot>(dbContext, entityEventStore), ITradeLotService
{
    protected sealed override Expression<Func<TradeLot, object>>[] SearchFields { get; init; } = [t => t.Code];

    /// <summary>
    /// Pages count from 1; -1 asks for the last page and other pages out of range are clamped.
    /// The page served is returned.
    /// </summary>
    public Task<PaginatedResult<TradeLot>> GetPaginatedAsync(int page, int pageSize, string search) => Locked(async () =>
    {
        var query = Query(search).OrderBy(t => t.Code);
        var totalPages = Math.Max(1, (await query.CountAsync() + pageSize - 1) / pageSize);
        page = page == -1 || page > totalPages ? totalPages : Math.Max(1, page);
        return new PaginatedResult<TradeLot>(page, totalPages, await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync());
    });
}
