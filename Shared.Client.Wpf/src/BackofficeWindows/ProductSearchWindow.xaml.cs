/*
 * Modal product picker over ProductSearchViewModel, optionally owned by the given window.
 */
using System.Windows;
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Client.Wpf.BackofficeWindows;

public partial class ProductSearchWindow : Window
{
    public Product? Result;

    public ProductSearchWindow(ProductFilter? filter = null, string[]? includes = null, Window? owner = null)
    {
        var vm = new ProductSearchViewModel(filter, includes);
        DataContext = vm;
        Owner = owner;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            // Set after Result, so the product is already stored when setting DialogResult closes
            // the window and ShowDialog returns.
            DialogResult = hasResult;
        };
        InitializeComponent();
    }
}
