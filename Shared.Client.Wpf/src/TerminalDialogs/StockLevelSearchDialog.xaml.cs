/*
 * Stock level picker over StockLevelSearchViewModel, using the given inventory filter.
 */
using Shared.Client.Wpf.ViewModels;
using Shared.Data.Filters;
using Shared.Data.Models;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class StockLevelSearchDialog
{
    /// <summary>
    /// Null when the dialog closes without a choice.
    /// </summary>
    public StockLevel? Result;

    public StockLevelSearchDialog(InventoryFilter filter)
    {
        var vm = new StockLevelSearchViewModel(filter);
        DataContext = vm;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            // Set after Result, so the choice is stored before setting DialogResult closes the
            // window.
            DialogResult = hasResult;
        };
        InitializeComponent();
    }
}
