/*
 * Collects where returned stock goes. The constructor fills in the proposed quantity and starts
 * loading every location, then selects the one that matches the proposed location. Confirm hands
 * back the selected location and the quantity as a tuple.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Data.Entities;
using Shared.Data.Models;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using System.Collections.ObjectModel;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// Returns stock from the line: proposes the location it came from and the quantity; the operator
/// may choose another location. Cancel closes with no result.
/// </summary>
public partial class ProductionReturnReplenishmentViewModel : ObservableObject
{
    public event Action<bool, (Location, decimal)?>? RequestClose;

    public StockLevel StockLevel { get; }

    public ObservableCollection<Location> Locations { get; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private Location? selectedLocation;

    [ObservableProperty]
    private decimal quantity;

    public ProductionReturnReplenishmentViewModel(StockLevel stockLevel, Location initialLocation, decimal quantity)
    {
        StockLevel = stockLevel;
        // Only the proposal: the operator may edit it before confirming.
        Quantity = quantity;
        _ = LoadAsync(initialLocation);
    }

    private async Task LoadAsync(Location initialLocation)
    {
        foreach (var location in await ServiceLocator.GetRequiredService<ILocationService>().GetAllAsync(null))
            Locations.Add(location);
        // Matched by Id because the loaded instances differ from the one passed in. No match
        // leaves nothing selected, and Confirm stays disabled.
        SelectedLocation = Locations.FirstOrDefault(l => l.Id == initialLocation.Id);
    }

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => RequestClose?.Invoke(true, (SelectedLocation!, Quantity));

    private bool CanConfirm() => SelectedLocation is not null;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
