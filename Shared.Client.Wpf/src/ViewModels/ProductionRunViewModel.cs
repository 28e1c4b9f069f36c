/*
 * This view model runs the production run screen for the egg grader assigned to the session's
 * terminal. Initialization resolves the terminal and its series and building, then loads the
 * grader and the lookup lists in parallel. It then either resumes the grader's unfinished run or
 * prepares a new one, and it finishes any resumed run dated before today. Event store handlers
 * keep the screen current: a created grader reloads the grader, document changes reload
 * replenishments through a 200 ms debounce, and updates to the loaded run reload it unless
 * suppression scopes are open. ExecuteExclusiveAsync serializes work passed to it and lets nested
 * calls on the same async flow reenter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ThrottleDebounce;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using Shared.Client.ViewModels;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Exceptions;
using Shared.Ui.Interfaces;
using Shared.Common.Services;
using Shared.Util;
using Shared.Interfaces;
using Shared.Wpf.Interfaces;
using Shared.Client.Interfaces;
using Shared.Client.Services;
using Shared.Client.Managers;
using System.Reactive.Disposables;
using Shared.Events;
using Shared.Services;
using Shared.Ui.Enums;
using System.Linq;
using EggProductionSystem = Shared.Data.Entities.EggProductionSystem;
using Shared.Events.Interfaces;
using Shared.Common.Disposables;
using Microsoft.Extensions.Logging.Abstractions;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
{
    private readonly IDocumentService _documentService;

    private readonly IDocumentStatusService _documentStatusService;

    private readonly IDocumentTypeService _documentTypeService;

    private readonly DocumentPrintingService _documentPrintingService;

    private readonly IEggGraderService _eggGraderService;

    private readonly IEggGraderProductService _eggGraderProductService;

    private readonly IEggProductionSystemService _eggProductionSystemService;

    private readonly IHandlingUnitService _handlingUnitService;

    private readonly IInventoryService _inventoryService;

    private readonly ILogger<ProductionRunViewModel> _logger;

    private readonly ILotService _lotService;

    private readonly ILocationService _locationService;

    private readonly IMessageDialogService _messageDialogManager;

    private readonly IProductService _productService;

    private readonly ProductionReplenishmentService _productionReplenishmentService;

    private readonly IProductionBatchService _productionBatchService;

    private readonly IProductionRunService _productionRunService;

    private readonly IProductionRunStatusService _productionRunStatusService;

    private readonly IProductionRunSupplyStatusService _productionRunSupplyStatusService;

    private readonly IProductionStateService _productionStateService;

    private readonly ILotSequenceCounterService _sequenceCounterService;

    private readonly ISeriesService _seriesService;

    private readonly StockMovementHelperService _stockMovementHelperService;

    private readonly ITerminalService _terminalService;

    private readonly IToastManager _toastManager;

    private readonly ITradeLotService _tradeLotService;

    private readonly IUIThreadHelper _uiThreadHelper;

    private readonly SessionManager _sessionManager;
    private readonly IEntityEventStore _entityEventStore;
    /// <summary>
    /// Number of open SuppressExternalRefresh scopes; run refreshes requested while it is above
    /// zero are deferred.
    /// </summary>
    private int _suppressRefreshCount;
    /// <summary>
    /// Flag holding 0 or 1; set to 1 when a run refresh was requested during suppression, and taken
    /// back to 0 by whoever performs that refresh.
    /// </summary>
    private int _refreshPending;
    private CancellationTokenSource? _refreshCts;

    /// <summary>
    /// Single-permit gate, so only one top-level exclusive operation runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _operationGate = new(1, 1);
    /// <summary>
    /// Nesting depth of ExecuteExclusiveAsync on the current async flow. Because AsyncLocal values
    /// flow into awaited child calls, an action that calls ExecuteExclusiveAsync again sees a depth
    /// above zero and skips the gate. A concurrent caller on another flow sees zero and waits.
    /// </summary>
    private readonly AsyncLocal<int> _exclusiveDepth = new();

    /// <summary>
    /// Collects the event store handler registrations so they can be disposed together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];

    /// <summary>
    /// Lookup lists are cached in memory and replaced wholesale by the matching Refresh method;
    /// they are not bound to the UI.
    /// </summary>
    private List<DocumentStatus> _documentStatuses = [];

    private List<DocumentType> _documentTypes = [];

    private List<ProductionState> _productionStates = [];

    /// <summary>
    /// Statuses are found by Code, for example "finished" when a run is closed and "in_progress"
    /// when deciding IsRunning.
    /// </summary>
    private List<ProductionRunStatus> _productionRunStatuses = [];

    private List<ProductionRunSupplyStatus> _productionRunSupplyStatuses = [];

    /// <summary>
    /// Debounced wrapper around RefreshReplenishments. A burst of document events less than 200 ms
    /// apart collapses into one reload after the burst ends.
    /// </summary>
    private readonly RateLimitedFunc<Task> _refreshReplenishmentsDebounced;

    /// <summary>
    /// Set by RefreshTerminal and read by RefreshEggGraderAsync, which does nothing while it is
    /// null.
    /// </summary>
    private Terminal? _terminal;

    /// <summary>
    /// The terminal location's parent when it has one, otherwise the terminal location itself.
    /// </summary>
    private Location? _terminalBuilding;

    private Series? _terminalSeries;

    /// <summary>
    /// Assigned on the UI thread by RefreshEggGraderAsync; LoadDataAsync refuses to continue while
    /// its Id is null.
    /// </summary>
    [ObservableProperty]
    private EggGrader? eggGrader;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ShowEggGraderSettingsCommand))]
    private ProductionRunModel productionRunModel = new();

    [ObservableProperty]
    private ObservableCollection<EggProductionSystem> eggProductionSystems = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddReplenishmentCommand))]
    [NotifyCanExecuteChangedFor(nameof(ReturnReplenishmentCommand))]
    public ProductionReplenishmentLineModel? selectedReplenishment;

    [ObservableProperty]
    public ObservableCollection<ProductionReplenishmentLineModel> replenishments = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SwapConsumableCommand))]
    public ConsumableModel? selectedConsumable;

    [ObservableProperty]
    public ObservableCollection<ConsumableModel> consumables = new();

    [ObservableProperty]
    private ListCollectionView? productionRunProductsView;

    [ObservableProperty]
    private ListCollectionView? replenishmentsView;

    [ObservableProperty]
    private ListCollectionView? consumablesView;

    /// <summary>
    /// Derived from the run status in RefreshIsRunning; changing it re-raises the button visibility
    /// and IsStopped properties.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StartButtonVisibility))]
    [NotifyPropertyChangedFor(nameof(StopButtonVisibility))]
    [NotifyPropertyChangedFor(nameof(IsStopped))]
    private bool isRunning;

    [ObservableProperty]
    private ListCollectionView? productionRunSuppliesView;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FinishProductionCommand))]
    [NotifyCanExecuteChangedFor(nameof(StartProductionCommand))]
    [NotifyCanExecuteChangedFor(nameof(PauseProductionCommand))]
    [NotifyCanExecuteChangedFor(nameof(PrintPackagingLabelCommand))]
    private ProductionRunProductModel? selectedProductionRunProduct;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveSupplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(MoveUpSupplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(MoveDownSupplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(ActivateSupplyCommand))]
    private ProductionRunSupplyModel? selectedProductionRunSupply;

    [ObservableProperty]
    private int selectedTabIndex;

    /// <summary>
    /// Default text shown until a running state is reported.
    /// </summary>
    [ObservableProperty]
    private string mobaRunningStateText = "Estado: Sem informação";

    [ObservableProperty]
    private Brush mobaRunningStateColor = Brushes.LightGray;

    /// <summary>
    /// Ids of run products that have replenishments. Only assigning a new set runs the change hook;
    /// adding to the existing set in place does not update the products.
    /// </summary>
    [ObservableProperty]
    private HashSet<Guid> productionRunProductsWithReplenishments = new();

    /// <summary>
    /// Recomputes HasReplenishments on every product of the current run. For example, with the set
    /// {A} and products A and B, A becomes true and B false. Products whose Id is null keep their
    /// current flag.
    /// </summary>
    partial void OnProductionRunProductsWithReplenishmentsChanged(HashSet<Guid>? oldValue, HashSet<Guid> newValue)
    {
        foreach(var product in this.ProductionRunModel.ProductionRunProducts)
        {
            if(product.Id is not null)
            {
                product.HasReplenishments = newValue.Contains(product.Id.Value);
            }
        }
    }

    public bool IsStopped => !IsRunning;

    public Visibility StartButtonVisibility => !IsRunning ? Visibility.Visible : Visibility.Collapsed;

    public Visibility StopButtonVisibility => !IsRunning ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Trade lots become available only once the run has an egg production system chosen.
    /// </summary>
    public bool IsTradeLotEnabled => ProductionRunModel.EggProductionSystem is not null;

    public ProductionRunViewModel(
        IDocumentService documentService,
        IDocumentStatusService documentStatusService,
        IDocumentTypeService documentTypeService,
        DocumentPrintingService documentPrintingService,
        IEggGraderService eggGraderService,
        IEggGraderProductService eggGraderProductService,
        IEggProductionSystemService eggProductionSystemService,
        IHandlingUnitService handlingUnitService,
        IInventoryService inventoryService,
        ILogger<ProductionRunViewModel> logger,
        ILotService lotService,
        ILocationService locationService,
        IMessageDialogService messageDialogManager,
        IProductService productService,
        ProductionReplenishmentService productionReplenishmentService,
        IProductionBatchService productionBatchService,
        IProductionRunService productionRunService,
        IProductionRunStatusService productionRunStatusService,
        IProductionRunSupplyStatusService productionRunSupplyStatusService,
        IProductionStateService productionStateService,
        ILotSequenceCounterService sequenceCounterService,
        ISeriesService seriesService,
        StockMovementHelperService stockMovementHelperService,
        ITerminalService terminalService,
        IToastManager toastManager,
        ITradeLotService tradeLotService,
        IEntityEventStore entityEventStore,
        SessionManager sessionManager,
        IUIThreadHelper uiThreadHelper)
    {
        // Each dependency is stored as given; the constructor performs no service calls, and
        // loading happens in InitializeAsync.
        _documentService = documentService;
        _documentStatusService = documentStatusService;
        _documentTypeService = documentTypeService;
        _documentPrintingService = documentPrintingService;
        _eggGraderService = eggGraderService;
        _eggGraderProductService = eggGraderProductService;
        _eggProductionSystemService = eggProductionSystemService;
        _handlingUnitService = handlingUnitService;
        _inventoryService = inventoryService;
        _logger = logger;
        _lotService = lotService;
        _locationService = locationService;
        _messageDialogManager = messageDialogManager;
        _productService = productService;
        _productionReplenishmentService = productionReplenishmentService;
        _productionBatchService = productionBatchService;
        _productionRunService = productionRunService;
        _productionRunStatusService = productionRunStatusService;
        _productionRunSupplyStatusService = productionRunSupplyStatusService;
        _productionStateService = productionStateService;
        _sequenceCounterService = sequenceCounterService;
        _seriesService = seriesService;
        _stockMovementHelperService = stockMovementHelperService;
        _terminalService = terminalService;
        _toastManager = toastManager;
        _tradeLotService = tradeLotService;
        _entityEventStore = entityEventStore;
        _sessionManager = sessionManager;
        _uiThreadHelper = uiThreadHelper;

        _refreshReplenishmentsDebounced = Debouncer.Debounce(RefreshReplenishments, TimeSpan.FromMilliseconds(200));

        // Replenishment lines are grouped first by whether their parent is required, then by the
        // parent itself, giving nested groups in the view.
        ReplenishmentsView = new ListCollectionView(Replenishments);

        ReplenishmentsView.GroupDescriptions.Add(
            new PropertyGroupDescription("Parent.IsRequired"));

        ReplenishmentsView.GroupDescriptions.Add(
            new PropertyGroupDescription("Parent"));

        // Consumables are grouped by the name of their grader equipment.
        ConsumablesView = new ListCollectionView(Consumables);

        ConsumablesView.GroupDescriptions.Add(
            new PropertyGroupDescription("EggGraderEquipment.Name"));

        // Each handler passes its task to LogExceptions instead of awaiting it, so event dispatch
        // is not blocked by the reload.
        _subscriptions.Add(_entityEventStore.RegisterHandler<EntityCreatedEvent<EggGrader>>(
            evt => RefreshEggGraderAsync().LogExceptions(_logger, nameof(RefreshEggGraderAsync))));

        // Any created or updated Document triggers a replenishment reload, whichever run it
        // belongs to; the debounce absorbs bursts.
        _subscriptions.Add(_entityEventStore.RegisterHandler<EntityCreatedEvent<Document>>(
            evt => RefreshReplenishmentsDebounced().LogExceptions(_logger, nameof(RefreshReplenishmentsDebounced))));

        _subscriptions.Add(_entityEventStore.RegisterHandler<EntityUpdatedEvent<Document>>(
            evt => RefreshReplenishmentsDebounced().LogExceptions(_logger, nameof(RefreshReplenishmentsDebounced))));

        // Only updates to the run currently loaded are acted on; updates to other runs, or events
        // arriving before any model exists, are ignored.
        _subscriptions.Add(_entityEventStore.RegisterHandler<EntityUpdatedEvent<ProductionRun>>(evt =>
        {
            var currentModel = ProductionRunModel;
            if (currentModel is null)
            {
                return;
            }

            if (evt.Entity.Id != currentModel.Id)
            {
                return;
            }

            RequestProductionRunRefresh();
        }));
    }

    /// <summary>
    /// Any failure during loading is logged and shown in an error dialog rather than propagated,
    /// which leaves the screen in whatever state it reached.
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
    /// The order matters. RefreshTerminal must finish first because RefreshEggGraderAsync reads
    /// _terminal.EggGraderId, and the status lists must be loaded before a run is finished or
    /// prepared.
    /// </summary>
    private async Task LoadDataAsync()
    {
        await RefreshTerminal();

        await RefreshData();

        if (EggGrader?.Id is null)
        {
            throw new Exception("Classificadora não definida no terminal");
        }

        Console.WriteLine(new EggGraderModel(EggGrader).LaneGroupMappings);

        var productionRun = await _productionRunService.FindUnfinishedByEggGraderIdAsync(EggGrader.Id!.Value);

        if (productionRun == null)
        {
            await PrepareNewProductionRunAsync();
        }
        else
        {
            await LoadProductionRunAsync(productionRun.Id!.Value);

            // A run left open from an earlier day is closed and replaced. For example, a run dated
            // yesterday and opened this morning is marked finished and saved, and a fresh run is
            // prepared.
            if (productionRun.Date.Date < DateTime.Today)
            {
                await FinishingAndStartNewAsync();
            }
        }
    }

    /// <summary>
    /// Uses the cached status list, so First throws if no status with code "finished" was loaded.
    /// </summary>
    private async Task FinishingAndStartNewAsync()
    {
        if (ProductionRunModel is null)
        {
            return;
        }

        ProductionRunModel.ProductionRunStatus = _productionRunStatuses.First(ps => ps.Code == "finished");

        await SaveAsync(false);

        await PrepareNewProductionRunAsync();
    }

    /// <summary>
    /// Opens a suppression scope and returns its closer. When the last open scope closes and a
    /// refresh was deferred meanwhile, exactly one refresh runs. For example, two nested scopes and
    /// three run update events in between produce one refresh after the outer scope is disposed.
    /// </summary>
    private IDisposable SuppressExternalRefresh()
    {
        Interlocked.Increment(ref _suppressRefreshCount);

        return new DisposableAction(() =>
        {
            if (Interlocked.Decrement(ref _suppressRefreshCount) == 0 &&
                Interlocked.Exchange(ref _refreshPending, 0) == 1)
            {
                RequestProductionRunRefresh();
            }
        });
    }

    private void RequestProductionRunRefresh()
    {
        // While suppressed, the request only raises the pending flag, and the closing scope picks
        // it up.
        if (Volatile.Read(ref _suppressRefreshCount) > 0)
        {
            Interlocked.Exchange(ref _refreshPending, 1);
            // If the last scope was disposed meanwhile, it may have missed the flag; whoever takes
            // the flag back performs the refresh.
            if (Volatile.Read(ref _suppressRefreshCount) > 0 || Interlocked.Exchange(ref _refreshPending, 0) == 0)
                return;
        }

        // The refresh runs fire-and-forget under the "EntityEvent" label, with failures logged.
        RefreshProductionRunAsync("EntityEvent").LogExceptions(_logger, nameof(RefreshProductionRunAsync));
    }

    /// <summary>
    /// Runs the action under the operation gate with IsBusy set for its duration. Callers that need
    /// nothing else to run in between route their work through here.
    /// </summary>
    private async Task ExecuteExclusiveAsync(Func<CancellationToken, Task> action, CancellationToken ct = default)
    {
        // This is the reentrant path: no gate and no IsBusy toggling, only depth tracking, so the
        // outer call alone clears IsBusy and releases the gate.
        if (_exclusiveDepth.Value > 0)
        {
            _exclusiveDepth.Value++;
            try { await action(ct); }
            finally { _exclusiveDepth.Value--; }
            return;
        }

        // If the token is cancelled while waiting, this throws before the depth or IsBusy is
        // touched, so nothing needs undoing.
        await _operationGate.WaitAsync(ct);
        _exclusiveDepth.Value = 1;
        // IsBusy is set through the UI thread helper because the caller may be on any thread.
        await _uiThreadHelper.RunOnUIThreadAsync(() => { IsBusy = true; return Task.CompletedTask; });

        try { await action(ct); }
        finally
        {
            // Cleanup runs even when the action throws: busy is cleared, the depth is reset and
            // the permit is returned, so a failed operation cannot lock out later ones.
            await _uiThreadHelper.RunOnUIThreadAsync(() => { IsBusy = false; return Task.CompletedTask; });
            _exclusiveDepth.Value = 0;
            _operationGate.Release();
        }
    }

    /// <summary>
    /// Requires a terminal id on the session and throws if the terminal or its grader cannot be
    /// found. The includes load the related locations and the grader's packing center along with
    /// the terminal.
    /// </summary>
    protected async Task RefreshTerminal()
    {
        if (!_sessionManager.TerminalId.HasValue)
        {
            throw new InvalidOperationException("Sessão sem terminal");
        }

        var includes = new[]
        {
            "Series",
            "Location",
            "ComponentLocation",
            "FinishedProductLocation",
            "EggGrader",
            "EggGrader.PackingCenterLocation"
        };

        _terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId.Value, includes);

        if (_terminal is null)
        {
            throw new Exception("Terminal não encontrado");
        }

        if (_terminal.EggGrader is null)
        {
            throw new Exception("Terminal sem classificadora definida");
        }

        // SeriesId and LocationId are cast from nullable values, so a terminal missing either one
        // throws here.
        _terminalSeries = await _seriesService.FindByIdAsync((Guid)_terminal.SeriesId!);
        _terminalBuilding = await _locationService.FindByIdAsync((Guid)_terminal.LocationId!);

        // Only one level is climbed. A location inside a building resolves to that building, but a
        // deeper nesting stops at the immediate parent.
        if (_terminalBuilding.ParentId.HasValue)
        {
            _terminalBuilding = await _locationService.FindByIdAsync((Guid)_terminalBuilding.ParentId!);
        }
    }

    /// <summary>
    /// The loads run concurrently. Each writes its own field or collection, and the UI-bound ones
    /// marshal their writes to the UI thread.
    /// </summary>
    protected async Task RefreshData()
    {
        await Task.WhenAll(
            RefreshEggGraderAsync(),
            RefreshDocumentStatusesAsync(),
            RefreshDocumentTypesAsync(),
            RefreshEggProductionSystems(),
            RefreshProductionRunStatusesAsync(),
            RefreshProductionRunSupplyStatusesAsync(),
            RefreshProductionStatesAsync()
        );
    }

    protected async Task RefreshEggGraderAsync()
    {
        if (_terminal?.EggGraderId is null)
        {
            return;
        }

        // The grader is loaded with its edit includes, and EggGrader is assigned on the UI thread
        // because views bind to it.
        var eggGrader = await _eggGraderService.FindByIdAsync(_terminal.EggGraderId.Value, EggGraderUtil.EditIncludes);

        _uiThreadHelper.RunOnUIThread(() => EggGrader = eggGrader);
    }

    protected async Task RefreshDocumentStatusesAsync()
    {
        _documentStatuses = await _documentStatusService.GetAllAsync();
    }

    protected async Task RefreshDocumentTypesAsync()
    {
        _documentTypes = await _documentTypeService.GetAllAsync();
    }

    protected async Task RefreshEggProductionSystems()
    {
        var eggProductionSystems = await _eggProductionSystemService.GetAllAsync();

        // The bound collection is cleared and refilled rather than replaced, so existing bindings
        // keep pointing at the same instance.
        _uiThreadHelper.RunOnUIThread(() =>
        {
            EggProductionSystems.Clear();
            foreach (var eps in eggProductionSystems)
            {
                EggProductionSystems.Add(eps);
            }
        });
    }

    protected async Task RefreshProductionRunStatusesAsync()
    {
        _productionRunStatuses = await _productionRunStatusService.GetAllAsync();
    }

    protected async Task RefreshProductionRunSupplyStatusesAsync()
    {
        _productionRunSupplyStatuses = await _productionRunSupplyStatusService.GetAllAsync();
    }

    protected async Task RefreshProductionStatesAsync()
    {
        _productionStates = await _productionStateService.GetAllAsync();
    }

    private void RefreshIsRunning()
    {
        // Only the "in_progress" code counts as running; a null model or status yields false.
        IsRunning = ProductionRunModel?.ProductionRunStatus?.Code == "in_progress";
    }

    private async Task LoadProductionRunAsync(Guid productionRunId)
    {
        // A missing run throws ProductionRunNotFoundException; a found run is loaded with
        // ProductionRunUtil.Includes and then turned into the screen model by
        // SetupProductionRunModelAsync.
        var productionRun = await _productionRunService.FindByIdAsync(productionRunId, ProductionRunUtil.Includes) ?? throw new ProductionRunNotFoundException();

        await SetupProductionRunModelAsync(productionRun);
    }
}
