using Shared.Client.Wpf.BackofficeWindows;
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductSearchDialog
{
    /// <summary>
    /// Null when the dialog closes without a choice; otherwise loaded with the includes given.
    /// </summary>
    public Product? Result;

    public ProductSearchDialog(ProductFilter filter, string[] includes)
    {
        var vm = new ProductSearchViewModel(filter, includes);
        DataContext = vm;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            DialogResult = hasResult;
        };
        InitializeComponent();
    }
}
