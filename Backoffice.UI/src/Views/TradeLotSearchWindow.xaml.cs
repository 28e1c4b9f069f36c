/*
 * Modal trade lot search around TradeLotSearchVM. The view model's close request stores its result
 * and then sets DialogResult, which closes the window. Closing the window also disposes the view
 * model.
 */
using System.Windows;
using Backoffice.UI.ViewModels;
using Shared.Data.Entities;

namespace Backoffice.UI.Views;

public partial class TradeLotSearchWindow : Window
{
    public TradeLot? Result;

    public TradeLotSearchWindow()
    {
        var vm = new TradeLotSearchVM();
        DataContext = vm;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            DialogResult = hasResult;
        };
        Closed += (_, _) => vm.Dispose();
        InitializeComponent();
    }
}
