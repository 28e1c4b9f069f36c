/*
 * Loads the terminal named by SessionManager together with its FinishedProductLocation, then that
 * location's stock levels, and fills StockLevels with them. Loading starts in the constructor and
 * is not awaited.
 */
using Shared.Client.Managers;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using System.Collections.ObjectModel;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// The stock at this terminal's finished-product location.
/// </summary>
public class ProductionStockMapViewModel
{
    public ObservableCollection<StockLevel> StockLevels { get; } = [];

    public ProductionStockMapViewModel()
    {
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Requires a terminal id in the session. Without one, Value throws and the list stays
        // empty.
        var terminalId = ServiceLocator.GetRequiredService<SessionManager>().TerminalId!.Value;
        var terminal = await ServiceLocator.GetRequiredService<ITerminalService>().FindByIdAsync(terminalId, ["FinishedProductLocation"]);
        var filter = new InventoryFilter { LocationId = terminal!.FinishedProductLocation!.Id };
        foreach (var stockLevel in await ServiceLocator.GetRequiredService<IInventoryService>().GetStockLevelsAsync(filter))
            if (stockLevel.Quantity > 0)
                StockLevels.Add(stockLevel);
    }
}
