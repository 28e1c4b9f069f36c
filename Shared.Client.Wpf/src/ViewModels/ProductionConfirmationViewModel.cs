/*
 * Backs a WPF screen that lists the product rows of production batches with no end time for one
 * production date, and lets an operator count, confirm and label them. InitializeAsync first
 * resolves the session's terminal, its egg grader, series and building, then loads the rows and
 * the egg production system list together. Rows are reloaded when the production date changes or a
 * ProductionRun or Document change event arrives, and a version counter lets only the newest
 * reload fill Items. Every command works on SelectedItem and has its CanExecute re-checked when
 * the selection changes. The count commands call the production run service and publish the
 * updated run through the event store; the label commands build a label from the selected row and
 * send it to the printing service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Shared.Client.Managers;
using Shared.Client.Services;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.Views;
using Shared.Common.Dtos;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionConfirmationViewModel : ViewModelBase
{
    #region Private Fields

    private readonly IDocumentService _documentService;
    private readonly IDocumentStatusService _documentStatusService;
    private readonly IDocumentTypeService _documentTypeService;

    private readonly DocumentPrintingService _documentPrintingService;
    private readonly IEggGraderService _eggGraderService;
    private readonly IEggProductionSystemService _eggProductionSystemService;
    private readonly IInventoryService _inventoryService;
    private readonly ILogger<ProductionConfirmationViewModel> _logger;

    private readonly ILotService _lotService;
    private readonly ILocationService _locationService;
    private readonly IMessageDialogService _messageDialogManager;
    private readonly IProductionBatchService _productionBatchService;
    private readonly IProductionRunService _productionRunService;
    private readonly IProductionStateService _productionStateService;
    private readonly ISeriesService _seriesService;
    private readonly ITerminalService _terminalService;
    private readonly ITradeLotService _tradeLotService;
    private readonly IUIThreadHelper _uiThreadHelper;

    /// <summary>
    /// Supplies TerminalId, which RefreshTerminal needs before anything else can load.
    /// </summary>
    private readonly SessionManager _sessionManager;

    /// <summary>
    /// Used in both directions: the constructor subscribes to change events here, and the increment
    /// commands publish the updated ProductionRun here.
    /// </summary>
    private readonly IEntityEventStore _entityEventStore;

    #endregion Private Fields

    #region Private Properties

    /// <summary>
    /// Filled by RefreshTerminal and null until it has run successfully.
    /// </summary>
    private Terminal? _terminal;
    private Location? _terminalBuilding;
    private Series? _terminalSeries;
    private EggGrader? _eggGrader;
    private EggGraderModel? _eggGraderModel;
    /// <summary>
    /// Bumped by each RefreshItemsAsync call so that a finished load can tell whether a newer one
    /// has started since.
    /// </summary>
    private int _refreshItemsVersion;

    #endregion Private Properties

    #region Public Properties

    /// <summary>
    /// Defaults to today. After initialization each change triggers an items reload through
    /// OnProductionDateChanged.
    /// </summary>
    [ObservableProperty]
    protected DateTime productionDate = DateTime.Today;

    [ObservableProperty]
    protected ObservableCollection<EggProductionSystem> eggProductionSystems = [];

    [ObservableProperty]
    protected EggProductionSystem? selectedEggProductionSystem;

    /// <summary>
    /// ItemsView wraps this exact instance, and the code here only clears and refills it. Assigning
    /// a new collection would leave ItemsView, with its grouping and sorting, on the old one.
    /// </summary>
    [ObservableProperty]
    protected ObservableCollection<ProductionRunProductBatchModel> items = [];

    /// <summary>
    /// Every command's CanExecute is re-queried when this value changes, and only then. Changes
    /// inside the selected row do not re-enable or disable buttons until the selection is set
    /// again.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmWithoutRobotReadCommand))]
    [NotifyCanExecuteChangedFor(nameof(ManualConfirmCommand))]
    [NotifyCanExecuteChangedFor(nameof(PreprintLabelsCommand))]
    [NotifyCanExecuteChangedFor(nameof(PrintPackagingLabelCommand))]
    [NotifyCanExecuteChangedFor(nameof(IncExpProductionCommand))]
    [NotifyCanExecuteChangedFor(nameof(IncrementProductionCommand))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmProductionBatchCommand))]
    protected ProductionRunProductBatchModel? selectedItem;

    /// <summary>
    /// Counts rows, not batches. For example, two batches with 3 and 2 product rows give 5.
    /// </summary>
    [ObservableProperty]
    private int openCount;

    [ObservableProperty]
    private int closedCount;

    /// <summary>
    /// Counts distinct batches among the rows whose IsAwaitingFinishedProductsConfirmation is true.
    /// </summary>
    [ObservableProperty]
    private int awaitingConfirmationCount;

    /// <summary>
    /// Grouped, sorted view over Items that the screen binds to; it is configured once in the
    /// constructor.
    /// </summary>
    public ICollectionView ItemsView { get; }
    #endregion Public Properties

    #region Constructors

    /// <summary>
    /// Stores the services, subscribes to ProductionRun and Document change events, and configures
    /// grouping and sorting on the default view of Items.
    /// </summary>
    public ProductionConfirmationViewModel(IDocumentService documentService, IDocumentStatusService documentStatusService, IDocumentTypeService documentTypeService, DocumentPrintingService documentPrintingService, IEggGraderService eggGraderService, IEggProductionSystemService eggProductionSystemService, IInventoryService inventoryService, ILogger<ProductionConfirmationViewModel> logger, ILotService lotService, ILocationService locationService, IMessageDialogService messageDialogManager, IProductionBatchService productionBatchService, IProductionRunService productionRunService, IProductionStateService productionStateService, ISeriesService seriesService, ITerminalService terminalService, ITradeLotService tradeLotService, IEntityEventStore entityEventStore, SessionManager sessionManager, IUIThreadHelper uiThreadHelper)
    {
        _documentService = documentService;
        _documentStatusService = documentStatusService;
        _documentTypeService = documentTypeService;

        _documentPrintingService = documentPrintingService;
        _eggGraderService = eggGraderService;
        _eggProductionSystemService = eggProductionSystemService;
        _inventoryService = inventoryService;
        _logger = logger;
        _lotService = lotService;
        _locationService = locationService;
        _messageDialogManager = messageDialogManager;
        _productionBatchService = productionBatchService;
        _productionRunService = productionRunService;
        _productionStateService = productionStateService;
        _seriesService = seriesService;
        _terminalService = terminalService;
        _tradeLotService = tradeLotService;

        _entityEventStore = entityEventStore;
        _sessionManager = sessionManager;
        _uiThreadHelper = uiThreadHelper;

        // Handlers call RefreshItemsAsync without awaiting it, so a reload can overlap another
        // reload; only the last one started fills the list, and a failed load is reported there.
        _entityEventStore.RegisterHandler<EntityChangedEvent<ProductionRun>>(evt => { RefreshItemsAsync(); });
        _entityEventStore.RegisterHandler<EntityChangedEvent<Document>>(evt => { RefreshItemsAsync(); });
        // GetDefaultView returns the view tied to this Items instance, which is why Items is never
        // replaced.
        ItemsView = CollectionViewSource.GetDefaultView(Items);
        ItemsView.GroupDescriptions.Clear();
        // Groups by the ProductionBatch object, so all rows of one batch appear under a single
        // group.
        ItemsView.GroupDescriptions.Add(new PropertyGroupDescription("ProductionBatch"));
        ItemsView.SortDescriptions.Clear();
        // Sort keys are string property paths and are not checked at compile time. Renaming these
        // properties requires updating the strings. The first key puts the newest batch start
        // first.
        ItemsView.SortDescriptions.Add(new SortDescription(
            "ProductionBatch.StartDateTime",
            ListSortDirection.Descending
        ));

        // Within equal batch start times, rows with a higher state sort order come first, then
        // later product start dates.
        ItemsView.SortDescriptions.Add(new SortDescription(
            "ProductionRunProduct.StateSortOrder",
            ListSortDirection.Descending
        ));
        ItemsView.SortDescriptions.Add(new SortDescription(
            "ProductionRunProduct.StartDate",
            ListSortDirection.Descending
        ));
    }
    #endregion Constructors

    #region Protected Methods

    /// <summary>
    /// Errors from RefreshTerminal, such as a missing terminal, grader, series or location, end up
    /// in this catch. A failed items load is handled inside RefreshItemsAsync and never reaches it.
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
            _messageDialogManager.Show($"Erro ao inicializar: {ex.Message}", "Erro Interno",
                MessageDialogButton.Ok, MessageDialogIcon.Error);
        }
    }

    private async Task LoadDataAsync()
    {
        // The terminal is resolved first. If it throws, RefreshData never runs and the screen
        // stays empty.
        await RefreshTerminal();

        await RefreshData();
    }

    /// <summary>
    /// Requires a terminal id on the session, an existing terminal, and an egg grader on it. Each
    /// missing piece throws, which stops initialization.
    /// </summary>
    protected async Task RefreshTerminal()
    {
        if (!_sessionManager.TerminalId.HasValue)
        {
            throw new InvalidOperationException("Sessão sem terminal");
        }

        // Loads the terminal together with its related entities, including the packing center
        // location of its egg grader.
        _terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId.Value, [
            nameof(Terminal.Series),
            nameof(Terminal.Location),
            nameof(Terminal.ComponentLocation),
            nameof(Terminal.FinishedProductLocation),
            nameof(Terminal.EggGrader),
            $"{nameof(Terminal.EggGrader)}.{nameof(EggGrader.PackingCenterLocation)}"
        ]);
        if (_terminal is null)
        {
            throw new Exception("Terminal não encontrado");
        }

        _eggGrader = _terminal.EggGrader ?? throw new Exception("Terminal sem classificadora definida");

        _eggGraderModel = new EggGraderModel(_eggGrader);

        // SeriesId and LocationId must be set. Calling .Value on an empty nullable throws
        // InvalidOperationException, which InitializeAsync reports.
        _terminalSeries = await _seriesService.FindByIdAsync(_terminal.SeriesId!.Value);
        _terminalBuilding = await _locationService.FindByIdAsync(_terminal.LocationId!.Value);
        // Moves only one level up. A location with a parent is replaced by that parent, while a
        // location without one is kept as the building. A grandparent is never followed.
        if (_terminalBuilding.ParentId.HasValue)
            _terminalBuilding = await _locationService.FindByIdAsync(_terminalBuilding.ParentId.Value);
    }

    protected async Task RefreshData()
    {
        // Both loads run concurrently. WhenAll waits for both and rethrows a failure from either,
        // although items errors are already caught inside RefreshItemsAsync.
        await Task.WhenAll(
            RefreshItemsAsync(),
            RefreshEggProductionSystems()
        );
    }

    protected async Task RefreshItemsAsync()
    {
        // For example, if call A gets 1 and call B gets 2 before A finishes, A finds 1 ≠ 2 when it
        // reaches the UI thread and discards its rows.
        var version = Interlocked.Increment(ref _refreshItemsVersion);
        // These include paths load the whole graph that the row models, stats and label code read:
        // documents, product with grade and sizes, packaging, state, and the run with its egg
        // grader.
        string[] includeProperties =
        [
            nameof(ProductionBatch.EggProductionSystem),
            nameof(ProductionBatch.PackingCenterLocation),
            nameof(ProductionBatch.ProductionBatchDocument),
            $"{nameof(ProductionBatch.ProductionBatchDocument)}.{nameof(Document.DocumentLines)}",
            $"{nameof(ProductionBatch.ProductionBatchDocument)}.{nameof(Document.DocumentLines)}.{nameof(DocumentLine.DocumentLineAllocations)}",
            nameof(ProductionBatch.ProductionRunProductBatches),
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.BOM)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.Product)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.Product)}.{nameof(Product.EggGrade)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.Product)}.{nameof(Product.ProductEggSizeMappings)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.Product)}.{nameof(Product.ProductEggSizeMappings)}.{nameof(ProductEggSizeMapping.EggSize)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.ProductPackaging)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.NextProductPackaging)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.ProductionState)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.ProductionRun)}",
            $"{nameof(ProductionBatch.ProductionRunProductBatches)}.{nameof(ProductionRunProductBatch.ProductionRunProduct)}.{nameof(ProductionRunProduct.ProductionRun)}.{nameof(ProductionRun.EggGrader)}",
            nameof(ProductionBatch.Series),
        ];

        // The only criterion sent with the query is ProductionDate.
        var productionBatchFilter = new ProductionBatchFilter
        {
            ProductionDate = ProductionDate
        };

        List<ProductionBatchModel> productionBatches;
        try
        {
            // Keeps only batches without EndDateTime. The first ToList materializes the entities
            // before each one is wrapped in a ProductionBatchModel.
            productionBatches = (await _productionBatchService.GetAllAsync(productionBatchFilter, includeProperties))
                .Where(pb => !pb.EndDateTime.HasValue)
                .ToList()
                .Select(pb => new ProductionBatchModel(pb))
                .ToList();
        }
        catch (Exception ex)
        {
            // On failure the method returns before touching Items, so the list keeps its previous
            // rows. The exception is shown here and not rethrown to callers.
            _logger.LogError(ex, "Erro ao carregar lotes de produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }
        // Batches whose row collection is null or empty contribute no rows. The query is lazy and
        // is only enumerated inside the UI-thread callback below.
        var productionRunProductBatches =
            productionBatches.Where(pb =>
                    pb.ProductionRunProductBatches is not null &&
                    pb.ProductionRunProductBatches.Any())
                .SelectMany(pb => pb.ProductionRunProductBatches!);

        // Items and SelectedItem are bound to the view, so they are changed on the UI thread.
        _uiThreadHelper.RunOnUIThread(() =>
        {
            // A reload started after this one has newer data, so this result is dropped.
            if (version != Volatile.Read(ref _refreshItemsVersion))
                return;

            // The selection is restored by Id, not by reference, because the reload builds new
            // models. If that row is gone, SelectedItem becomes null and every command disables.
            Guid? selectedItemId = SelectedItem?.Id;

            // Clear existing Items
            Items.Clear();

            // Add all new Items
            foreach (var productionRunProductBatch in productionRunProductBatches)
            {
                Items.Add(productionRunProductBatch);
            }

            SelectedItem = selectedItemId is null
                ? null
                : Items.FirstOrDefault(po => po.Id == selectedItemId);
            // Re-applies grouping and sorting after the bulk clear and refill.
            ItemsView.Refresh();
            // Runs after Items is filled so the counts match the rows just loaded.
            RefreshStats();
        });
    }

    /// <summary>
    /// Derives the header counts from the rows currently in Items. For example, rows from batches
    /// X, X and Y where only Y awaits confirmation give OpenCount 3 and AwaitingConfirmationCount
    /// 1.
    /// </summary>
    protected void RefreshStats()
    {
        var productionBatches = Items
            .Select(r => r.ProductionBatch)
            .Distinct();
        var awaitingConfirmationCount = 0;

        foreach (var pb in productionBatches)
        {
            if (pb.IsAwaitingFinishedProductsConfirmation)
                awaitingConfirmationCount++;
        }

        _uiThreadHelper.RunOnUIThread(() =>
        {
            OpenCount = Items.Count();
            AwaitingConfirmationCount = awaitingConfirmationCount;
        });
    }

    /// <summary>
    /// The fetch is awaited inside the UI-thread delegate, so the collection is cleared and
    /// refilled on that thread.
    /// </summary>
    protected async Task RefreshEggProductionSystems()
    {
        await _uiThreadHelper.RunOnUIThreadAsync(async () =>
        {
            var eggProductionSystems = await _eggProductionSystemService.GetAllAsync();
            // Clearing and adding in place does not fire OnEggProductionSystemsChanged, because
            // that hook runs only when the property itself is reassigned. Loading the list
            // therefore does not cause a second items reload.
            EggProductionSystems.Clear();
            // The placeholder entry has only Name set.
            EggProductionSystems.Add(new EggProductionSystem { Name = "Todos" });
            foreach (var system in eggProductionSystems)
            {
                EggProductionSystems.Add(system);
            }
        });
    }

    #endregion Protected Methods

    #region Commands
    /// <summary>
    /// Increments the reported quantity of the selected row's product. The row is identified to the
    /// service by the run's egg grader id and the packaging GTIN, not by the row id.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanIncExpProduction))]
    private async Task IncExpProduction()
    {
        try
        {
            if (SelectedItem is null ||
                SelectedItem.ProductionRunProduct is null ||
                SelectedItem.ProductionRunProduct.GetEntity().ProductionRun is null)
                return;

            // The body re-checks state because CanExecute is only re-evaluated when the selection
            // changes.
            if (SelectedItem.ProductionRunProduct.ProductionState?.Code != "inProgress")
                return;

            var productionRun = SelectedItem.ProductionRunProduct.GetEntity().ProductionRun!;
            if (productionRun.EggGrader is null)
                return;

            // A row without packaging fails on ProductPackaging!.GTIN, and the catch below shows
            // that error.
            var updatedProductionRun = await _productionRunService
                .IncrementProductionRunProductReportedQuantityByEggGraderIdAsync(
                    productionRun.EggGrader!.Id!.Value,
                    SelectedItem.ProductionRunProduct.ProductPackaging!.GTIN!);

            // Publishes the run returned by the service through the event store.
            await _entityEventStore
                .Raise(new EntityUpdatedEvent<ProductionRun>(updatedProductionRun));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao incrementar produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        }
    }
    /// <summary>
    /// Enabled only for a selected row that has a batch whose finished goods are not yet confirmed
    /// and whose product is in the "inProgress" state.
    /// </summary>
    private bool CanIncExpProduction()
    {
        if (SelectedItem is null)
            return false;

        if (SelectedItem?.ProductionBatch is null)
            return false;

        if (SelectedItem.ProductionBatch.FinishedGoodsConfirmed)
            return false;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return false;

        return true;
    }
    /// <summary>
    /// Shared by IncrementProduction, ConfirmWithoutRobotRead and ManualConfirm. It returns
    /// silently when the row, run, state or grader does not qualify. It has no catch, so service
    /// errors reach the calling command.
    /// </summary>
    private async Task PrivateIncrementProduction(bool isManual = false)
    {
        if (SelectedItem is null ||
            SelectedItem.ProductionRunProduct is null ||
            SelectedItem.ProductionRunProduct.GetEntity().ProductionRun is null)
            return;

        if (SelectedItem.ProductionRunProduct.ProductionState?.Code != "inProgress")
            return;

        var productionRun = SelectedItem.ProductionRunProduct.GetEntity().ProductionRun!;
        if (productionRun.EggGrader is null)
            return;
        // Identifies the row to the service by grader id and packaging GTIN; isManual is passed
        // through unchanged.
        var updatedProductionRun = await _productionRunService.IncrementProductionRunProductQuantityByEggGraderIdAsync(
            productionRun.EggGrader!.Id!.Value,
            SelectedItem.ProductionRunProduct.ProductPackaging!.GTIN!,
            isManual);

        await _entityEventStore
            .Raise(new EntityUpdatedEvent<ProductionRun>(updatedProductionRun));
    }

    /// <summary>
    /// Counts one unit with isManual false and shows any failure in a dialog.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanIncrementProduction))]
    private async Task IncrementProduction()
    {
        try
        {
            await PrivateIncrementProduction();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao incrementar produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        }
    }
    /// <summary>
    /// Uses the same rule as CanIncExpProduction.
    /// </summary>
    private bool CanIncrementProduction()
    {
        if (SelectedItem is null)
            return false;

        if (SelectedItem?.ProductionBatch is null)
            return false;

        if (SelectedItem.ProductionBatch.FinishedGoodsConfirmed)
            return false;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return false;

        return true;
    }

    /// <summary>
    /// Confirms the finished products of the selected row's batch. It does nothing for a batch that
    /// is already confirmed or is not awaiting confirmation.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirmProductionBatch))]
    private async Task ConfirmProductionBatch()
    {
        if (SelectedItem?.ProductionBatch is null)
            return;

        if (SelectedItem.ProductionBatch.FinishedGoodsConfirmed)
            return;

        if (!SelectedItem.ProductionBatch.IsAwaitingConfirmation)
            return;

        // This raises no event itself. The list refresh depends on the service triggering the
        // Document or ProductionRun handlers; a failure is logged and shown.
        try
        {
            // The run id is taken from the selected row's product, and the batch id from its
            // batch.
            await _productionRunService.ConfirmBatchFinishedProductsAsync(
                SelectedItem.ProductionRunProduct!.ProductionRunId!.Value,
                SelectedItem.ProductionBatch.Id!.Value);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao confirmar lote de produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        }
    }
    /// <summary>
    /// Enabled only for a batch that awaits confirmation and is not yet confirmed.
    /// </summary>
    private bool CanConfirmProductionBatch()
    {
        if (SelectedItem?.ProductionBatch is null)
            return false;

        if (SelectedItem.ProductionBatch.FinishedGoodsConfirmed)
            return false;

        if (!SelectedItem.ProductionBatch.IsAwaitingConfirmation)
            return false;

        return true;
    }

    /// <summary>
    /// Available only while fewer units are counted than reported. For example, Quantity 10 and
    /// ReportedQuantity 12 enable the command, while 12 and 12 disable it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirmWithoutRobotRead))]
    private async Task ConfirmWithoutRobotRead()
    {
        if (SelectedItem?.ProductionRunProduct is null)
            return;

        if (SelectedItem.Quantity >= SelectedItem.ReportedQuantity)
            return;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return;

        // The modal dialog decides whether a label is printed. Cancelling or returning no result
        // counts nothing.
        var dialog = new TerminalDialogs.ProductionConfirmWithoutRobotHeadDialog();
        var result = dialog.ShowDialog();

        if (!result.HasValue || !result.Value || !dialog.Result.HasValue)
            return;

        // printLabel false means the unit is counted without printing a label.
        var (printLabel, printer, reportFile, numCopies) = dialog.Result.Value;
        // The increment runs before the label is printed. If printing fails, the unit stays
        // counted; a failed increment is shown and prints no label.
        try
        {
            await PrivateIncrementProduction();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao incrementar produção");
            _messageDialogManager.Show($"Erro: {ex.Message}", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }

        if (printLabel)
        {
            await PrintCurrentProductLabel(printer, reportFile, numCopies);
        }
    }
    /// <summary>
    /// Mirrors the guards at the top of ConfirmWithoutRobotRead.
    /// </summary>
    private bool CanConfirmWithoutRobotRead()
    {
        if (SelectedItem?.ProductionRunProduct is null)
            return false;

        if (SelectedItem.Quantity >= SelectedItem.ReportedQuantity)
            return false;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return false;

        return true;
    }

    /// <summary>
    /// Counts one unit with isManual true and then prints its label. The dialog must be confirmed
    /// first, so cancelling counts nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanManualConfirm))]
    private async Task ManualConfirm()
    {
        if (SelectedItem?.ProductionRunProduct is null)
            return;

        var productionRunProduct = SelectedItem.ProductionRunProduct;
        if (productionRunProduct == null)
            return;

        if (SelectedItem.ProductionBatch is null)
            return;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return;

        var dialog = new TerminalDialogs.PrintPackagingLabelDialog(
            productionRunProduct.GetEntity());
        dialog.ShowDialog();

        if (dialog.DialogResult is not true || dialog.Result is null)
            return;

        // Exceptions from this call leave the command, and the print below is skipped.
        await PrivateIncrementProduction(true);

        // Get printer and reportFile from dialog result
        var (printer, reportFile, numCopies) = dialog.Result.Value;

        // PrintCurrentProductLabel reads SelectedItem again instead of using the product captured
        // above.
        await PrintCurrentProductLabel(printer, reportFile, numCopies);

    }
    /// <summary>
    /// Requires a selected row that has a product and a batch, with the product in the "inProgress"
    /// state.
    /// </summary>
    private bool CanManualConfirm()
    {
        if (SelectedItem?.ProductionRunProduct is null)
            return false;

        if (SelectedItem.ProductionRunProduct is null)
            return false;

        if (SelectedItem.ProductionBatch is null)
            return false;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return false;

        return true;
    }

    /// <summary>
    /// Prints labels for the selected row without changing any quantity.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPreprintLabels))]
    private async Task PreprintLabels()
    {
        if (SelectedItem is null)
            return;

        var productionRunProduct = SelectedItem.ProductionRunProduct;
        if (productionRunProduct is null)
            return;

        if (SelectedItem.ProductionBatch is null)
            return;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return;

        var dialog = new TerminalDialogs.PrintPackagingLabelDialog(
            productionRunProduct.GetEntity());
        dialog.ShowDialog();

        if (dialog.DialogResult is not true || dialog.Result is null)
            return;

        // Get printer and reportFile from dialog result
        var (printer, reportFile, numCopies) = dialog.Result.Value;

        await PrintCurrentProductLabel(printer, reportFile, numCopies);
    }

    /// <summary>
    /// Builds a packaging label from the current SelectedItem and prints it. It returns silently
    /// when there is no selection, product or batch.
    /// </summary>
    private async Task PrintCurrentProductLabel(string printer, ReportFile reportFile, int numCopies)
    {
        if (SelectedItem is null)
            return;

        var productionRunProduct = SelectedItem.ProductionRunProduct;
        if (productionRunProduct is null)
            return;

        var productionBatch = SelectedItem.ProductionBatch;
        if (productionBatch is null)
            return;

        // Eggs per label are the BOM's fresh egg quantity, multiplied by the packaging quantity
        // when packaging exists. For example, 6 with a packaging quantity of 10 gives 60, and 6
        // without packaging stays 6.
        var eggQuantity = productionRunProduct.BOM.FreshEggQuantity;
        if (productionRunProduct.ProductPackaging is not null)
            eggQuantity *= productionRunProduct.ProductPackaging.Quantity;

        // The batch must have a PackingCenterLocation and a BestBeforeDate, or building the label
        // throws. Both dates keep only their date part, and the GTIN comes from the packaging when
        // present, otherwise from the product.
        var packagingLabelDto = new PackagingLabelDto
        {
            ProductName = productionRunProduct.Product.Name,

            PackingCenterCode = productionBatch.PackingCenterLocation!.PackingCentreCode!,
            PackingCenterName = productionBatch.PackingCenterLocation!.Name!,

            EggGradeCode = productionRunProduct.Product.EggGrade.Name,

            SizesCode = Util.ProductUtil.GetEggSizeCode(productionRunProduct.Product),
            SizesDescription = Util.ProductUtil.GetEggSizeDescription(productionRunProduct.Product),

            PackingDate = productionBatch.ProductionDate.Date,
            BestBeforeDate = productionBatch.BestBeforeDate!.Value.Date,

            LotCode = productionBatch.BatchCode,
            TradeLotCode = productionBatch.TradeLotCode,

            Quantity = eggQuantity,

            Gtin = productionRunProduct.ProductPackaging is null
                ? productionRunProduct.Product.GTIN
                : productionRunProduct.ProductPackaging.GTIN,
        };

        // Only the report file's Id is passed to the printing service.
        await _documentPrintingService.PrintPackagingLabel(packagingLabelDto, printer, reportFile.Id, numCopies);
    }

    /// <summary>
    /// Checks selection and state only. A row without a product or batch still enables the button,
    /// and the body then returns without printing.
    /// </summary>
    private bool CanPreprintLabels()
    {
        if (SelectedItem is null)
            return false;

        if (SelectedItem.ProductionRunProduct?.ProductionState?.Code != "inProgress")
            return false;

        return true;
    }

    /// <summary>
    /// Builds the same label as PrintCurrentProductLabel inline but skips the state check, so a
    /// label can be printed in any production state. Changes to the label fields need to be made in
    /// both places.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPrintPackagingLabel))]
    private async Task PrintPackagingLabel()
    {
        if (SelectedItem is null)
            return;

        var productionRunProduct = SelectedItem.ProductionRunProduct;
        if (productionRunProduct is null)
            return;

        var productionBatch = SelectedItem.ProductionBatch;
        if (productionBatch is null)
            return;

        var dialog = new TerminalDialogs.PrintPackagingLabelDialog(
            productionRunProduct.GetEntity());
        dialog.ShowDialog();

        if (dialog.DialogResult is not true || dialog.Result is null)
            return;

        var (printer, reportFile, numCopies) = dialog.Result.Value;

        // Uses the same quantity rule as PrintCurrentProductLabel, multiplying by the packaging
        // quantity only when packaging exists.
        var eggQuantity = productionRunProduct.BOM.FreshEggQuantity;
        if (productionRunProduct.ProductPackaging is not null)
            eggQuantity *= productionRunProduct.ProductPackaging.Quantity;

        var packagingLabelDto = new PackagingLabelDto
        {
            ProductName = productionRunProduct.Product.Name,

            PackingCenterCode = productionBatch.PackingCenterLocation!.PackingCentreCode!,
            PackingCenterName = productionBatch.PackingCenterLocation!.Name!,

            EggGradeCode = productionRunProduct.Product.EggGrade.Name,

            SizesCode = Util.ProductUtil.GetEggSizeCode(productionRunProduct.Product),
            SizesDescription = Util.ProductUtil.GetEggSizeDescription(productionRunProduct.Product),

            PackingDate = productionBatch.ProductionDate.Date,
            BestBeforeDate = productionBatch.BestBeforeDate!.Value.Date,

            LotCode = productionBatch.BatchCode,
            TradeLotCode = productionBatch.TradeLotCode,

            Quantity = eggQuantity,

            Gtin = productionRunProduct.ProductPackaging is null
                ? productionRunProduct.Product.GTIN
                : productionRunProduct.ProductPackaging.GTIN,
        };

        await _documentPrintingService.PrintPackagingLabel(packagingLabelDto, printer, reportFile.Id, numCopies);
    }
    /// <summary>
    /// A selection is the only requirement.
    /// </summary>
    private bool CanPrintPackagingLabel()
    {
        if (SelectedItem is null)
            return false;
        return true;
    }

    #endregion Commands
    #region EventsHandlers
    /// <summary>
    /// Skipped before initialization, because InitializeAsync performs the first load.
    /// </summary>
    partial void OnProductionDateChanged(DateTime oldValue, DateTime newValue)
    {
        if (!IsInitialized)
            return;
        // Not awaited, so it can overlap other reloads. The version check keeps the newest result,
        // and load errors are shown by RefreshItemsAsync itself.
        RefreshItemsAsync();
    }

    /// <summary>
    /// Runs only when EggProductionSystems is assigned a new collection, not when its contents
    /// change.
    /// </summary>
    partial void OnEggProductionSystemsChanged(ObservableCollection<EggProductionSystem> oldValue,
        ObservableCollection<EggProductionSystem> newValue)
    {
        if (!IsInitialized)
            return;
        RefreshItemsAsync();
    }
    #endregion EventsHandlers
}
