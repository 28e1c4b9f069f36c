using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;
using Shared.Data.Models;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionReturnReplenishmentDialog
{
    /// <summary>
    /// The destination location and the quantity; null when the dialog closes without confirming.
    /// </summary>
    public (Location, decimal)? Result;

    public ProductionReturnReplenishmentDialog(StockLevel stockLevel, Location initialLocation, decimal quantity)
    {
        var vm = new ProductionReturnReplenishmentViewModel(stockLevel, initialLocation, quantity);
        DataContext = vm;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            DialogResult = hasResult;
        };
        InitializeComponent();
    }
}
