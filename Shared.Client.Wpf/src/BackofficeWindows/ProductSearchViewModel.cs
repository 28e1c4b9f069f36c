/*
 * Backs the product search window. A query goes through IProductService with the search text plus
 * the filter and includes given at construction, and the results replace Items. The constructor
 * starts the first search without awaiting it; later searches come from the Search command.
 * Confirm and Cancel raise RequestClose, which ProductSearchWindow turns into its result.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;

namespace Shared.Client.Wpf.BackofficeWindows;

/// <summary>
/// Search, pick and confirm one product. Created and awaited on the UI thread, so the list is
/// refilled there.
/// </summary>
public partial class ProductSearchViewModel : ObservableObject
{
    private readonly IProductService _productService = ServiceLocator.GetRequiredService<IProductService>();
    private readonly ProductFilter? _filter;
    private readonly string[]? _includes;

    public event Action<bool, Product?>? RequestClose;

    public ObservableCollection<Product> Items { get; } = [];

    [ObservableProperty]
    private Product? selectedItem;

    [ObservableProperty]
    private string searchQuery = string.Empty;

    public ProductSearchViewModel(ProductFilter? filter = null, string[]? includes = null)
    {
        _filter = filter;
        _includes = includes;
        _ = Search();
    }

    [RelayCommand]
    private async Task Search()
    {
        var products = await _productService.GetAllAsync(SearchQuery, _filter, _includes);
        // Cleared only after the service returns, so the old rows stay visible while a search is
        // running.
        Items.Clear();
        foreach (var product in products)
            Items.Add(product);
    }

    [RelayCommand]
    private void Confirm()
    {
        // Confirm with nothing selected does nothing and leaves the window open.
        if (SelectedItem != null)
            RequestClose?.Invoke(true, SelectedItem);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
