using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.DI.Infrastructure;
using Shared.Interfaces;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// The stock levels matching the filter that still have stock available.
/// </summary>
public class StockLevelSearchViewModel(InventoryFilter filter)
    : SearchViewModel<StockLevel>(async () => (await ServiceLocator.GetRequiredService<IInventoryService>().GetStockLevelsAsync(filter)).Where(sl => sl.Available > 0).ToList(),
        sl => $"{sl.Product.Name} {sl.Lot?.Code} {sl.HandlingUnit?.HandlingUnitIdentifier} {sl.Location.Name}");
