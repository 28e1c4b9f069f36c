/*
 * Shows the given confirmation view model; its close request becomes DialogResult, which closes
 * the window with true or false.
 */
using Shared.Client.Wpf.ViewModels;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionSupplyBatchConfirmationDialog
{
    public ProductionSupplyBatchConfirmationDialog(ProductionSupplyBatchConfirmationViewModel viewModel)
    {
        DataContext = viewModel;
        viewModel.RequestClose += confirmed => DialogResult = confirmed;
        InitializeComponent();
    }
}
