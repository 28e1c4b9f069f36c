/*
 * Builds a ProductionRunSupply from operator input. The grader's zones become tick boxes, and the
 * production systems load asynchronously with the given one preselected. Confirm packs the chosen
 * values into a new supply. It needs a production system and a lay date; the producer code and
 * type are optional.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using System.Collections.ObjectModel;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// A new egg supply for the grader: production system (the given one first), lay date, producer and
/// the grader zones it feeds. Cancel closes with no result.
/// </summary>
public partial class ProductionSupplyDetailViewModel : ObservableObject
{
    public event Action<bool, ProductionRunSupply?>? RequestClose;

    public ObservableCollection<EggProductionSystem> EggProductionSystems { get; } = [];

    /// <summary>
    /// Every producer type code, for the picker.
    /// </summary>
    public EggProducerTypeCode[] EggProducerTypeCodes { get; } = Enum.GetValues<EggProducerTypeCode>();

    public List<SelectableItem<int>> Zones { get; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private EggProductionSystem? eggProductionSystem;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private DateTime? layDate = DateTime.Today;

    [ObservableProperty]
    private string? eggProducerCode;

    [ObservableProperty]
    private EggProducerTypeCode eggProducerTypeCode;

    public ProductionSupplyDetailViewModel(EggGrader eggGrader, EggProductionSystem? eggProductionSystem)
    {
        // One unticked entry per distinct zone of the grader's equipment, in ascending order.
        // Equipment in zones 2, 1 and 2 gives entries 1 and 2.
        Zones = eggGrader.EggGraderEquipments.Select(e => e.EggGraderZone).Distinct().Order().Select(z => new SelectableItem<int>(z, false)).ToList();
        _ = LoadAsync(eggProductionSystem);
    }

    private async Task LoadAsync(EggProductionSystem? eggProductionSystem)
    {
        foreach (var system in await ServiceLocator.GetRequiredService<IEggProductionSystemService>().GetAllAsync())
            EggProductionSystems.Add(system);
        // Matched by Id, since the loaded instances differ from the one passed in. When nothing
        // matches, none is selected and Confirm stays disabled.
        EggProductionSystem = EggProductionSystems.FirstOrDefault(s => s.Id == eggProductionSystem?.Id);
    }

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => RequestClose?.Invoke(true, new ProductionRunSupply
    {
        EggProductionSystem = EggProductionSystem,
        LayDate = LayDate,
        EggProducerCode = EggProducerCode,
        EggProducerTypeCode = EggProducerTypeCode,
        Zones = Zones.Where(z => z.IsSelected).Select(z => z.Item).ToList()
    });

    private bool CanConfirm() => EggProductionSystem is not null && LayDate is not null;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false, null);
}
