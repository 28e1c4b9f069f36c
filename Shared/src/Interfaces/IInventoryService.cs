using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;

namespace Shared.Interfaces;

public interface IInventoryService
{
    /// <summary>
    /// Oldest first; within one document the row leaving a location comes before the row entering
    /// the other.
    /// </summary>
    Task<List<StockMovement>> GetStockHistoryAsync(InventoryFilter filter);

    /// <summary>
    /// One level per location, product, lot and handling unit.
    /// </summary>
    Task<List<StockLevel>> GetStockLevelsAsync(InventoryFilter filter);
}
