/*
 * Supplier picker over SupplierSearchViewModel, using the given supplier filter.
 */
using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class SupplierSearchDialog
{
    /// <summary>
    /// Null when the dialog closes without a choice.
    /// </summary>
    public Supplier? Result;

    public SupplierSearchDialog(SupplierFilter filter)
    {
        var vm = new SupplierSearchViewModel(filter);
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
