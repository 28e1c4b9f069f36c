using Shared.Common;
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface ITradeLotService
{
    /// <summary>
    /// Pages count from 1 and -1 asks for the last; a page out of range is clamped, and the page
    /// served is returned in CurrentPage.
    /// </summary>
    Task<PaginatedResult<TradeLot>> GetPaginatedAsync(int page, int pageSize, string search);
}
