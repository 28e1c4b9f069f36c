/*
 * Lists, for the chosen production date, the supply batches of production batches that have no end
 * time yet, grouped by production batch on screen, and lets the user edit or confirm their
 * byproducts. Initialisation loads the production systems, then resolves the session's terminal,
 * then loads the list. Date changes and ProductionRun or Document change events reload the list
 * without awaiting it, and a shared version counter lets only the newest reload replace Items.
 * Both commands read SelectedItem, and changing it re-evaluates whether each command can run.
 */
using Shared.Client.Interfaces;
using Shared.Client.Managers;
using Shared.Client.ViewModels;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

using Shared.Events;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionByproductsViewModel : ViewModelBase
{
    readonly IDocumentService _documentService;
    readonly IEggGraderService _eggGraderService;
    readonly IEggProductionSystemService _eggProductionSystemService;
    readonly ILogger<ProductionByproductsViewModel> _logger;
    readonly ILocationService _locationService;
    readonly IMessageDialogService _messageDialogManager;
    readonly IProductionBatchService _productionBatchService;
    readonly IProductionRunService _productionRunService;
    readonly ISeriesService _seriesService;
    readonly ISupplierService _supplierService;
    readonly ITerminalService _terminalService;
    readonly IToastManager _toastManager;
    readonly IUIThreadHelper _uiThreadHelper;
    readonly SessionManager _sessionManager;
    readonly IEntityEventStore _entityEventStore;

    /// <summary>
    /// Filled by RefreshTerminal, which throws before setting the grader model if the terminal or
    /// its grader is missing.
    /// </summary>
    Terminal? _terminal;
    Location? _terminalBuilding;
    Series? _terminalSeries;
    EggGrader? _eggGrader;
    EggGraderModel? _eggGraderModel;
    /// <summary>
    /// Starts empty and is replaced by LoadDataAsync before the first list load.
    /// </summary>
    List<EggProductionSystem> _eggProductionSystems = [];
    /// <summary>
    /// Incremented once per reload; a reload updates Items only if its number is still the latest
    /// when its UI step runs.
    /// </summary>
    int _refreshItemsVersion;

    /// <summary>
    /// Changing this after initialisation reloads the list for the new date.
    /// </summary>
    [ObservableProperty] protected DateTime productionDate = DateTime.Today;
    [ObservableProperty] ICollectionView itemsView;
    /// <summary>
    /// Changing the selection re-evaluates CanExecute for both commands, so their buttons enable or
    /// disable at once.
    /// </summary>
    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(ConfirmProductionBatchCommand))][NotifyCanExecuteChangedFor(nameof(EditByproductsCommand))] public ProductionRunSupplyBatchModel? selectedItem;

    [ObservableProperty] public ObservableCollection<ProductionRunSupplyBatchModel> items = new();

    // Stats fields
    [ObservableProperty] int replenishedCount;
    [ObservableProperty] int unnecessaryCount;
    /// <summary>
    /// Counts distinct production batches among the loaded items, not supply batches.
    /// </summary>
    [ObservableProperty] int awaitingConfirmationCount;

    /// <summary>
    /// Stores the services, subscribes to entity change events and sets up grouping and sorting on
    /// the default view of Items.
    /// </summary>
    public ProductionByproductsViewModel(IDocumentService documentService,

        IEggGraderService eggGraderService,
        IEggProductionSystemService eggProductionSystemService,
        ILogger<ProductionByproductsViewModel> logger,
        ILocationService locationService,
        IMessageDialogService messageDialogManager,
        IProductionBatchService productionBatchService,
        IProductionRunService productionRunService,
        ISeriesService seriesService,
        ISupplierService supplierService,
        ITerminalService terminalService,
        IToastManager toastManager,
        IEntityEventStore entityEventStore,
        SessionManager sessionManager,
        IUIThreadHelper uiThreadHelper)
    {
        _documentService = documentService;
        _eggGraderService = eggGraderService;
        _eggProductionSystemService = eggProductionSystemService;
        _logger = logger;
        _locationService = locationService;
        _messageDialogManager = messageDialogManager;
        _productionBatchService = productionBatchService;
        _productionRunService = productionRunService;
        _seriesService = seriesService;
        _supplierService = supplierService;
        _terminalService = terminalService;
        _toastManager = toastManager;
        _entityEventStore = entityEventStore;
        _sessionManager = sessionManager;
        _uiThreadHelper = uiThreadHelper;

        // Registrar handlers usando strongly-typed delegates
        _entityEventStore.RegisterHandler<EntityChangedEvent<ProductionRun>>(evt =>
        {
            // Recarregar lista completa ao alterar lote
            _ = RefreshItemsAsync();
        });

        // As with ProductionRun changes, the reload is not awaited; RefreshItemsAsync catches its
        // own load errors.
        _entityEventStore.RegisterHandler<EntityChangedEvent<Document>>(evt =>
        {
            // Recarregar lista completa ao alterar documento
            _ = RefreshItemsAsync();
        });

        // The view wraps Items, so clearing and refilling Items is enough for the grouped list to
        // follow.
        ItemsView = CollectionViewSource.GetDefaultView(Items);
        ItemsView.GroupDescriptions.Clear();
        ItemsView.GroupDescriptions.Add(new PropertyGroupDescription("ProductionBatch"));
        ItemsView.SortDescriptions.Clear();
        // Newest batches come first: a batch started at 10:00 is listed above one started at 08:00
        // on the same date.
        ItemsView.SortDescriptions.Add(new SortDescription("ProductionBatch.StartDateTime", ListSortDirection.Descending));

        Items.CollectionChanged += Items_CollectionChanged;
    }

    void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Stats are now calculated in RefreshStats method when data is refreshed
    }

    /// <summary>
    /// Ignored before initialisation so the first load in LoadDataAsync is not duplicated.
    /// </summary>
    partial void OnProductionDateChanged(DateTime oldValue, DateTime newValue)
    {
        if (!IsInitialized)
            return;

        _ = RefreshItemsAsync();
    }

    /// <summary>
    /// Any failure in loading, including a missing terminal or grader, is logged and shown in a
    /// dialog, and the list stays as it was.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        try
        {
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao inicializar ProductionRunViewModel");
            _messageDialogManager.Show($"Erro ao inicializar: {ex.Message}", "Erro Interno", MessageDialogButton.OK, MessageDialogIcon.Error);
        }
    }

    /// <summary>
    /// The order matters: a throw in RefreshTerminal stops the method before the item list is
    /// loaded.
    /// </summary>
    async Task LoadDataAsync()
    {
        // Load EggProductionSystems
        _eggProductionSystems = await _eggProductionSystemService.GetAllAsync();

        await RefreshTerminal();
        await RefreshData();
        await RefreshItemsAsync();
    }

    protected async Task RefreshTerminal()
    {
        // Precondition: the session must have a terminal before anything else is resolved.
        if (!_sessionManager.TerminalId.HasValue)
            throw new InvalidOperationException("Sessão sem terminal");

        // Loaded with the terminal so its EggGrader can be read directly on the next lines.
        string[] includes = ["Series", "Location", "ComponentLocation", "FinishedProductLocation", "EggGrader", "EggGrader.PackingCenterLocation"];

        _terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId.Value, includes: includes);
        if (_terminal is null)
            throw new Exception("Terminal não encontrado");

        _eggGrader = _terminal.EggGrader;
        if (_eggGrader is null)
            throw new Exception("Terminal sem classificadora definida");

        _eggGraderModel = new EggGraderModel(_eggGrader);

        // Reading .Value on a null SeriesId throws InvalidOperationException, which
        // InitializeAsync reports.
        _terminalSeries = await _seriesService.FindByIdAsync(_terminal.SeriesId!.Value);

        _terminalBuilding = await _locationService.FindByIdAsync(_terminal.LocationId!.Value);
        // Climbs one level only: a terminal at a location whose parent is another location uses
        // that parent as the building, and the parent's own parent is not followed.
        if (_terminalBuilding.ParentId.HasValue)
            _terminalBuilding = await _locationService.FindByIdAsync(_terminalBuilding.ParentId.Value);
    }

    protected async Task RefreshData()
    {
        await Task.WhenAll();
    }

    protected async Task RefreshItemsAsync()
    {
        // Example: a date change starts reload 4 and an event then starts reload 5; if reload 4's
        // query returns last, its UI step sees 5 and discards its results.
        var version = Interlocked.Increment(ref _refreshItemsVersion);
        // Nested paths give the models their supply batches, lots, suppliers, statuses and
        // document lines without further queries.
        string[] includes = [
            "EggProductionSystem",
                "PackingCenterLocation",
                "ProductionBatchDocument",
                "ProductionBatchDocument.DocumentLines",
                "ProductionBatchDocument.DocumentLines.DocumentLineAllocations",
                "ProductionRunSupplyBatches",
                "ProductionRunSupplyBatches.ProductionRunSupply",
                "ProductionRunSupplyBatches.ProductionRunSupply.Lot",
                "ProductionRunSupplyBatches.ProductionRunSupply.EggProductionSystem",
                "ProductionRunSupplyBatches.ProductionRunSupply.Supplier",
                "ProductionRunSupplyBatches.ProductionRunSupply.Pavillion",
                "ProductionRunSupplyBatches.ProductionRunSupply.ProductionRunSupplyStatus",
                "Series"
            ];

        var filter = new ProductionBatchFilter { ProductionDate = ProductionDate };

        List<ProductionBatchModel> productionBatches;
        try
        {
            // The end-time filter runs in memory after the query, so only batches still open stay
            // in the list.
            productionBatches = (await _productionBatchService.GetAllAsync(filter, includes))
                .Where(pb => pb.EndDateTime == null)
                .ToList()
                .Select(pb => new ProductionBatchModel(pb))
                .ToList();
        }
        catch (Exception ex)
        {
            // Most callers do not await the reload, so its failure is logged and shown here.
            _logger.LogError(ex, "Erro ao carregar lotes de produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.OK, MessageDialogIcon.Error);
            return;
        }

        // Batches with a null or empty supply list add no items. The sequence is lazy and is only
        // enumerated when the UI step fills Items.
        var productionRunSupplyBatches = productionBatches.Where(pb => pb.ProductionRunSupplyBatches != null && pb.ProductionRunSupplyBatches.Any())
            .SelectMany(pb => pb.ProductionRunSupplyBatches!);

        _uiThreadHelper.RunOnUIThread(() =>
        {
            // A reload started after this one (another date or a later change) decides the list.
            if (version != Volatile.Read(ref _refreshItemsVersion))
                return;

            // Reloads create new model instances, so the selection is restored by Id; if that item
            // is gone, the selection becomes null.
            var selectedItemId = SelectedItem?.Id;

            Items.Clear();
            foreach (var item in productionRunSupplyBatches)
                Items.Add(item);

            SelectedItem = selectedItemId == null ? null : Items.FirstOrDefault(po => po.Id == selectedItemId);

            // Reapplies grouping and sorting after the bulk refill.
            ItemsView.Refresh();
            RefreshStats();
        });
    }

    /// <summary>
    /// Counts from the items already loaded, so it must run after Items has been refilled.
    /// </summary>
    protected void RefreshStats()
    {
        int replenishedCount = 0;
        int unnecessaryCount = 0;
        int awaitingConfirmationCount = 0;

        // CONTAGENS USANDO O MODELO JÁ CARREGADO (Items → ProductionRunSupplyBatchModel)
        foreach (var batch in Items.Select(r => r.ProductionBatch).Distinct())
        {
            // Distinct uses the equality of the ProductionBatch values, so items of one batch
            // count once only when their ProductionBatch values compare equal.
            if (batch.IsAwaitingByproductConfirmation) awaitingConfirmationCount++;
        }

        // Atualiza na UI
        _uiThreadHelper.RunOnUIThread(() =>
        {
            ReplenishedCount = replenishedCount;
            UnnecessaryCount = unnecessaryCount;
            AwaitingConfirmationCount = awaitingConfirmationCount;
        });
    }

    /// <summary>
    /// Opens a modal confirmation dialog for the selected supply batch's entity and reloads the
    /// list only when the dialog returns true.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEditByproducts))]
    protected async Task EditByproducts()
    {
        if (SelectedItem is null)
            return;

        var productionRunSupplyBatch = SelectedItem.GetEntity();

        var dialog = new Shared.Client.Wpf.TerminalDialogs.ProductionSupplyBatchConfirmationDialog(new ProductionSupplyBatchConfirmationViewModel(productionRunSupplyBatch));
        var result = dialog.ShowDialog();

        if (result == true)
            await RefreshItemsAsync();
    }

    /// <summary>
    /// Editing is allowed only while the selected item's production batch has not had its
    /// byproducts confirmed.
    /// </summary>
    bool CanEditByproducts()
    {
        if (SelectedItem?.ProductionBatch == null)
            return false;

        if (SelectedItem.ProductionBatch.ByproductsConfirmed)
            return false;

        return true;
    }

    /// <summary>
    /// Repeats the CanExecute checks before calling the service, and shows an error if any supply
    /// batch of the selected production batch is not confirmed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirmProductionBatch))]
    async Task ConfirmProductionBatch()
    {
        if (SelectedItem is null || SelectedItem.ProductionBatch is null) return;
        if (SelectedItem.ProductionBatch.ByproductsConfirmed) return;
        if (!SelectedItem.ProductionBatch.IsAwaitingConfirmation) return;
        if (SelectedItem.ProductionBatch.ProductionRunSupplyBatches.Any(prsb => !prsb.IsConfirmed)) { _messageDialogManager.ShowError("Não é possível confirmar os subprodutos enquanto houver lotes de fornecimento não confirmados.", ""); return; }

        // Both ids are read with .Value, so a batch missing its run id or its own id throws here.
        await _productionRunService.ConfirmBatchByproductsAsync(SelectedItem.ProductionBatch.ProductionRunId!.Value, SelectedItem.ProductionBatch.Id!.Value);
    }

    /// <summary>
    /// Enabled only when a production batch is selected, its byproducts are not yet confirmed, it
    /// is awaiting confirmation and all its supply batches are confirmed.
    /// </summary>
    bool CanConfirmProductionBatch()
    {
        if (SelectedItem is null || SelectedItem.ProductionBatch is null)
            return false;

        if (SelectedItem.ProductionBatch.ByproductsConfirmed)
            return false;

        if (!SelectedItem.ProductionBatch.IsAwaitingConfirmation)
            return false;

        if (!SelectedItem.ProductionBatch.AreAllSupplyBatchesConfirmed)
            return false;

        return true;
    }
}
