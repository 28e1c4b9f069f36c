/*
 * Shows the given ProductionPlanMapViewModel. It returns nothing, and its close button simply
 * closes the window.
 */
using Shared.Client.Wpf.ViewModels;
using System.Windows;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionPlanMapDialog
{
    public ProductionPlanMapDialog(ProductionPlanMapViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
