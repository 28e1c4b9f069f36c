/*
 * Drives a terminal screen that lists what the current production run of the terminal's egg grader
 * needs replenished, and moves stock into or back out of the run's origin location. Loading runs
 * in a fixed order: first the terminal with its grader, series and building, then the grader's
 * unfinished run, which becomes a ProductionRunModel. From that model
 * ProductionReplenishmentService computes replenishments, which are flattened into one line list
 * grouped for display. Production run change events reload the run, and document change events
 * trigger a debounced recalculation. Commands and barcode scans each build a stock movement
 * document with the terminal's series and save it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Data.Entities;
using Data.Entities.Enums;
using Microsoft.Extensions.Logging;
using Shared.Client.Interfaces;
using Shared.Client.Managers;
using Shared.Client.Services;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Data.Entities;
using Shared.Data.Exceptions;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Services;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Interfaces;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using ThrottleDebounce;

namespace Shared.Client.Wpf.ViewModels
{
  public partial class ProductionReplenishmentsViewModel : ViewModelBase, ITextInputHandler
  {

    //Production Run
    [ObservableProperty]
    private ProductionRunModel productionRunModel = new ProductionRunModel();

    [ObservableProperty]
    protected ObservableCollection<EggProductionSystem> eggProductionSystems = new();

    /// <summary>
    /// Flat list of display lines; each line points to its replenishment through Parent, and a
    /// replenishment with no lines is shown through one line with no StockLevel.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<ProductionReplenishmentLineModel> replenishments = new();

    /// <summary>
    /// Groups first by whether the parent replenishment is required, then by the parent itself, so
    /// the lines of one replenishment sit together under their required or not required group.
    /// </summary>
    [ObservableProperty]
    private ListCollectionView replenishmentsView;

    /// <summary>
    /// Changing the selection re-evaluates whether the add and return commands can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddReplenishmentCommand))]
    [NotifyCanExecuteChangedFor(nameof(ReturnReplenishmentCommand))]
    public ProductionReplenishmentLineModel? selectedReplenishment;

    /// <summary>
    /// This count and the two below are per distinct replenishment, not per line, and RefreshStats
    /// sets them on the UI thread.
    /// </summary>
    [ObservableProperty]
    private int replenishedCount;

    [ObservableProperty]
    private int unnecessaryCount;

    [ObservableProperty]
    private int withoutStockCount;

    private readonly IDocumentService _documentService;
    private readonly IDocumentStatusService _documentStatusService;
    private readonly IDocumentTypeService _documentTypeService;
    private readonly DocumentPrintingService _documentPrintingService;
    private readonly IEggGraderService _eggGraderService;
    private readonly IEggProductionSystemService _eggProductionSystemService;
    private readonly IHandlingUnitService _handlingUnitService;
    private readonly IInventoryService _inventoryService;
    private readonly ILogger<ProductionReplenishmentsViewModel> _logger;
    private readonly ILotService _lotService;
    private readonly ILocationService _locationService;
    private readonly IMessageDialogService _messageDialogManager;
    private readonly ProductionReplenishmentService _productionReplenishmentService;
    private readonly IProductService _productService;
    private readonly IProductionRunService _productionRunService;
    private readonly IProductionStateService _productionStateService;
    private readonly ISeriesService _seriesService;
    private readonly StockMovementHelperService _stockMovementHelperService;
    private readonly ITerminalService _terminalService;
    private readonly IToastManager _toastManager;
    private readonly ITradeLotService _tradeLotService;
    private readonly SessionManager _sessionManager;
    private readonly IEntityEventStore _entityEventStore;
    private readonly IUIThreadHelper _uiThreadHelper;

    /// <summary>
    /// Set by RefreshTerminal; _terminalSeries is the series every movement document is created
    /// with, and _eggGrader being non-null is what lets RefreshProductionRunAsync proceed.
    /// </summary>
    private Terminal _terminal;
    private Location _terminalBuilding;
    private Series _terminalSeries;
    private EggGrader _eggGrader;
    /// <summary>
    /// Wraps RefreshReplenishments so that bursts of refresh requests collapse into one
    /// calculation.
    /// </summary>
    private readonly RateLimitedFunc<Task> _refreshReplenishmentsDebounced;
    private EggGraderModel _eggGraderModel;

    public ProductionReplenishmentsViewModel(
      IDocumentService documentService,
      IDocumentStatusService documentStatusService,
      IDocumentTypeService documentTypeService,
      DocumentPrintingService documentPrintingService,
      IEggGraderService eggGraderService,
      IEggProductionSystemService eggProductionSystemService,
      IHandlingUnitService handlingUnitService,
      IInventoryService inventoryService,
      ILogger<ProductionReplenishmentsViewModel> logger,
      ILotService lotService,
      ILocationService locationService,
      IMessageDialogService messageDialogManager,
      IProductService productService,
      ProductionReplenishmentService productionReplenishmentService,
      IProductionRunService productionRunService,
      IProductionStateService productionStateService,
      ISeriesService seriesService,
      StockMovementHelperService stockMovementHelperService,
      ITerminalService terminalService,
      IToastManager toastManager,
      ITradeLotService tradeLotService,
      IEntityEventStore entityEventStore,
      SessionManager sessionManager,
      IUIThreadHelper uiThreadHelper
    )
    {
      _documentService = documentService;
      _documentStatusService = documentStatusService;
      _documentTypeService = documentTypeService;
      _documentPrintingService = documentPrintingService;
      _eggGraderService = eggGraderService;
      _eggProductionSystemService = eggProductionSystemService;
      _handlingUnitService = handlingUnitService;
      _inventoryService = inventoryService;
      _logger = logger;
      _lotService = lotService;
      _locationService = locationService;
      _messageDialogManager = messageDialogManager;

      _productService = productService;
      _productionReplenishmentService = productionReplenishmentService;
      _productionRunService = productionRunService;
      _productionStateService = productionStateService;
      _seriesService = seriesService;
      _stockMovementHelperService = stockMovementHelperService;
      _terminalService = terminalService;
      _toastManager = toastManager;
      _tradeLotService = tradeLotService;
      _entityEventStore = entityEventStore;
      _sessionManager = sessionManager;
      _uiThreadHelper = uiThreadHelper;

      // Any production run change reloads the run from scratch. Before initialization sets
      // _eggGrader, the reload returns without doing anything; a failed reload is reported.
      _entityEventStore.RegisterHandler<EntityChangedEvent<ProductionRun>>(async (evt) =>
      {
        try
        {
          await RefreshProductionRunAsync();
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Erro ao recarregar a produção");
          _messageDialogManager.Show("Erro ao recarregar a produção: " + ex.Message, "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        }
      });

      // Document changes only recalculate replenishments; the call is not awaited, and
      // RefreshReplenishments logs its own failures.
      _entityEventStore.RegisterHandler<EntityChangedEvent<Document>>((evt) =>
      {
        RefreshReplenishmentsDebounced();
      });

      // The view wraps this exact collection instance, so Replenishments has to be cleared and
      // refilled rather than replaced for the view to keep showing current lines.
      ReplenishmentsView = new ListCollectionView(Replenishments);
      ReplenishmentsView.GroupDescriptions.Add(new PropertyGroupDescription("Parent.IsRequired"));
      ReplenishmentsView.GroupDescriptions.Add(new PropertyGroupDescription("Parent"));

      // Trailing-only 200 ms debounce: calls less than 200 ms apart run the refresh once, 200 ms
      // after the last call. Example: three document events 50 ms apart give one recalculation
      // about 200 ms after the third.
      _refreshReplenishmentsDebounced = Debouncer.Debounce(RefreshReplenishments, TimeSpan.FromMilliseconds(200), leading: false, trailing: true);
    }

    /// <summary>
    /// Loading errors are logged and shown in a dialog instead of propagating; the screen keeps
    /// whatever was loaded before the failure.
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
        _ = _messageDialogManager.Show("Erro ao inicializar: " + ex.Message,
                          "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
      }
    }

    /// <summary>
    /// Order matters: RefreshProductionRunAsync returns early while _eggGrader is null, so the
    /// terminal has to load first.
    /// </summary>
    private async Task LoadDataAsync()
    {
      await RefreshTerminal();
      await RefreshData();
      await RefreshProductionRunAsync();
    }


    /// <summary>
    /// Throws when the session has no terminal, the terminal is not found or it has no egg grader;
    /// SeriesId and LocationId are read with .Value, so a terminal missing either throws
    /// InvalidOperationException.
    /// </summary>
    protected async Task RefreshTerminal()
    {
      if (!_sessionManager.TerminalId.HasValue)
      {
        throw new InvalidOperationException("Sessão sem terminal");
      }

      var includes = new[] {
        "Series",
        "Location",
        "ComponentLocation",
        "FinishedProductLocation",
        "EggGrader",
        "EggGrader.PackingCenterLocation"
      };

      _terminal = await _terminalService.FindByIdAsync(_sessionManager.TerminalId.Value, includes)
           ?? throw new Exception("Terminal não encontrado");

      _eggGrader = _terminal.EggGrader ?? throw new Exception("Terminal sem classificadora definida");
      _eggGraderModel = new EggGraderModel(_eggGrader);

      _terminalSeries = await _seriesService.FindByIdAsync(_terminal.SeriesId.Value);

      // The building is the parent of the terminal's location when one exists; only one level is
      // climbed, and a location without a parent is used as the building itself.
      _terminalBuilding = await _locationService.FindByIdAsync(_terminal.LocationId.Value);
      if (_terminalBuilding.ParentId.HasValue)
      {
        _terminalBuilding = await _locationService.FindByIdAsync(_terminalBuilding.ParentId.Value);
      }
    }

    protected async Task RefreshData()
    {
      await Task.WhenAll();
    }

    /// <summary>
    /// Returns without change before the grader is known, or when the grader has no unfinished run,
    /// in which case the last loaded run stays on screen.
    /// </summary>
    protected async Task RefreshProductionRunAsync()
    {
      if (_eggGrader == null){
        return; //Ainda está a iniciar!
      }

      var productionRun = await _productionRunService.FindUnfinishedByEggGraderIdAsync((Guid)_eggGrader.Id);
      if (productionRun == null) {
        return; //Não tem nenhuma produção a decorrer
      }

      await LoadProductionRunAsync((Guid)productionRun.Id);
    }

    /// <summary>
    /// Reloads the run by id with ProductionRunUtil.Includes, replaces ProductionRunModel with a
    /// new model, then requests a debounced replenishment recalculation from that model.
    /// </summary>
    private async Task LoadProductionRunAsync(Guid productionRunId)
    {

      var productionRun = await _productionRunService.FindByIdAsync(productionRunId, ProductionRunUtil.Includes);
      if (productionRun == null)
      {
        throw new ProductionRunNotFoundException();
      }

      ProductionRunModel = new ProductionRunModel(productionRun);

      await RefreshReplenishmentsDebounced();

    }

    /// <summary>
    /// Invoke can return null, and the fallback then gives a completed task; with a trailing
    /// debounce the recalculation runs later, so finishing this await does not mean the list is
    /// already updated.
    /// </summary>
    private async Task RefreshReplenishmentsDebounced()
    {
      await (_refreshReplenishmentsDebounced.Invoke() ?? Task.CompletedTask);
    }

    /// <summary>
    /// Computes replenishments from the current ProductionRunModel; if the calculation throws, the
    /// error is only logged and the displayed lines and counts stay as they were.
    /// </summary>
    private async Task RefreshReplenishments()
    {
      List<ProductionReplenishmentModel> replenishments = new();
      try
      {

        replenishments = await _productionReplenishmentService.CalculateReplenishmentsAsync(this.ProductionRunModel);

      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Erro ao calcular os abastecimentos de produção");
        return;
      }

      // The collection is bound to the view, so it is cleared and refilled on the UI thread; each
      // replenishment adds its own lines or, when it has none, one line without stock so it still
      // appears as a group.
      _uiThreadHelper.RunOnUIThread(() =>
      {
        this.Replenishments.Clear();

        foreach (var replenishmentModel in replenishments)
        {
          if (replenishmentModel.Lines.Count == 0)
          {
            var replenishmentLine = new ProductionReplenishmentLineModel
            {
              Parent = replenishmentModel,
            };

            this.Replenishments.Add(replenishmentLine);
          }
          else
          {
            foreach (var replenishmentLine in replenishmentModel.Lines)
            {
              this.Replenishments.Add(replenishmentLine);
            }
          }
        }
        // Regroups the view after the rebuild.
        ReplenishmentsView.Refresh();
      });

      RefreshStats();
    }

    /// <summary>
    /// Counts each replenishment once, via the distinct Parent values of the lines: required with
    /// Stock above zero is replenished, required with zero or less is without stock, not required
    /// is unnecessary. Example: parents A (required, stock 5, two lines), B (required, stock 0, no
    /// lines) and C (not required) give 1, 1 and 1.
    /// </summary>
    protected void RefreshStats()
    {
      int replenishedCount = 0;
      int unnecessaryCount = 0;
      int withoutStockCount = 0;

      var replenishmentStats = Replenishments
        .Select(r => r.Parent)
        .Distinct();

      foreach (var replenishment in replenishmentStats)
      {
        if (replenishment.IsRequired)
        {
          if (replenishment.Stock > 0)
          {
            replenishedCount++;
          }
          else
          {
            withoutStockCount++;
          }
        }
        else
        {
          unnecessaryCount++;
        }
      }

      _uiThreadHelper.RunOnUIThread(() =>
      {
        ReplenishedCount = replenishedCount;
        UnnecessaryCount = unnecessaryCount;
        WithoutStockCount = withoutStockCount;
      });
    }

    /// <summary>
    /// Lets the operator pick stock of the selected replenishment's product held elsewhere in the
    /// origin location's building, then moves that stock into the run's origin location with a
    /// movement document.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddReplenishment))]
    private async Task AddReplenishment()
    {

      if (SelectedReplenishment == null) return;

      if (!SelectedReplenishment.Parent.IsRequired) return;

      // Stock already in the origin location is excluded, and the search is limited to the origin
      // location's parent, used here as the building.
      var inventoryFilter = new InventoryFilter
      {
        ProductId = SelectedReplenishment.Parent.Product.Id,
        ExcludedLocationIds = [ProductionRunModel.OriginLocationId.Value],
        BuildingId = ProductionRunModel.OriginLocation.ParentId
      };

      // For raw eggs the search is narrowed further by the run's next waiting supply, using its
      // lay date as the minimum laying date and its producer code.
      if (SelectedReplenishment.Parent.Product.ProductType.Code == "rawegg")
      {
        // Pegar o próximo lote de produção: o primeiro fornecimento em espera, os da fila atual
        // (IsNext false) antes dos da próxima, como no ecrã da produção
        var nextProductionRunSupply = ProductionRunModel.ProductionRunSupplies
          .Where(x => x.ProductionRunSupplyStatus?.Code == "waiting")
          .OrderBy(x => x.IsNext)
          .ThenBy(x => x.SortOrder)
          .FirstOrDefault();

        // No waiting supply, a supply without a lay date, or one without a production system stops
        // the command with an error dialog before any search.
        if (nextProductionRunSupply == null)
        {
          _messageDialogManager.Show("Erro desconhecido",
            "Erro",
            MessageDialogButton.Ok,
            MessageDialogIcon.Error);
          return;
        }

        if (!nextProductionRunSupply.LayDate.HasValue)
        {
          _messageDialogManager.Show("Erro interno - Data de Postura vazia",
            "Erro",
            MessageDialogButton.Ok,
            MessageDialogIcon.Error);
          return;
        }

        if (nextProductionRunSupply.EggProductionSystem == null)
        {
          _messageDialogManager.Show("Erro interno - Modo de Produção vazio",
            "Erro",
            MessageDialogButton.Ok,
            MessageDialogIcon.Error);
          return;
        }

        // com o LayDate, a função deverá encontrar os ovos mais recentes
        inventoryFilter.MinLayingDate = nextProductionRunSupply.LayDate;

        // com o Produtor, o DataService deverá filtrar por esses ovos
        inventoryFilter.EggProducerCode = nextProductionRunSupply.EggProducerCode;
      }

      var replenishProductionWindow = new StockLevelSearchDialog(inventoryFilter);

      // Nothing moves unless the dialog sets Result.
      bool? result = replenishProductionWindow.ShowDialog();

      if (!result.HasValue || replenishProductionWindow.Result == null)
      {
        return;
      }

      // The chosen stock goes to the run's origin location under the terminal's series, and the
      // document is then saved.
      var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, replenishProductionWindow.Result, ProductionRunModel.OriginLocation);

      await _documentService.SaveDocumentAsync(document);

      _messageDialogManager.Show("Movimento de entrada realizado com sucesso.",
                        "Sucesso", MessageDialogButton.Ok, MessageDialogIcon.Information);
    }

    /// <summary>
    /// Mirrors the first two guards of AddReplenishment, so the command is disabled when nothing is
    /// selected or the replenishment is not required.
    /// </summary>
    private bool CanAddReplenishment()
    {
      if (SelectedReplenishment == null) return false;

      if (!SelectedReplenishment.Parent.IsRequired) return false;

      return true;
    }

    /// <summary>
    /// Returns the selected line's stock toward the place it came from, with the operator choosing
    /// destination and quantity in a dialog.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReturnReplenishment))]
    private async Task ReturnReplenishment()
    {
      // A placeholder line has no stock to return.
      if (SelectedReplenishment?.StockLevel == null) return;

      var existingStockLevel = SelectedReplenishment.StockLevel;

      // The history of this handling unit and product is read with its last entry taken as the
      // most recent; it needs at least two entries, and the most recent must be at the stock's
      // current location, otherwise an error dialog stops the return.
      var stockHistory = await _inventoryService.GetStockHistoryAsync(new InventoryFilter
      {
        HandlingUnitId = existingStockLevel.HandlingUnit.Id,
        ProductId = existingStockLevel.Product.Id,
      });

      if (stockHistory.Count <= 1)
      {
        _messageDialogManager.Show("Erro interno - não é possível determinar o local de origem",
                            "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        return;
      }

      var originLocation = stockHistory.Last().Location;

      if (originLocation.Id != existingStockLevel.Location.Id)
      {
        _messageDialogManager.Show("Erro interno - descrepancia de local de stock",
                            "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        return;
      }

      // o primeiro registo de entrada o último de saida deverão corresponder ao produto a retirar
      var historyMovement = stockHistory.LastOrDefault(m => m.Location.Id != existingStockLevel.Location.Id && m.Direction == StockMovementDirection.In);

      if (historyMovement == null)
      {
        _messageDialogManager.Show("Erro interno - não é possível determinar o local de origem",
                            "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
        return;
      }

      var sourceProductLocation = historyMovement.Location;
      // 2. pegar o abastecimento, pedir a i quantidade a retirar, e se não for produto de receção perguntar o local de origem (product type)
      var returnReplenishmentWindow =
              new ProductionReturnReplenishmentDialog(existingStockLevel, sourceProductLocation, existingStockLevel.Quantity);

      var result = returnReplenishmentWindow.ShowDialog();

      if (!result.HasValue || returnReplenishmentWindow.Result == null)
      {
        return;
      }

      var destinationLocation = returnReplenishmentWindow.Result.Value.Item1;

      // The quantity the operator chose is moved to the destination location.
      var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, existingStockLevel, destinationLocation, returnReplenishmentWindow.Result.Value.Item2);

      await _documentService.SaveDocumentAsync(document);

      _messageDialogManager.Show("Movimento de saida realizado com sucesso.",
                        "Sucesso", MessageDialogButton.Ok, MessageDialogIcon.Information);
    }

    /// <summary>
    /// Enabled only when the selection carries a StockLevel, so lines of replenishments without
    /// stock cannot be returned.
    /// </summary>
    private bool CanReturnReplenishment()
    {
      if (SelectedReplenishment?.StockLevel == null) return false;

      return true;
    }

    /*
     * Barcode Scanner
     */
    public async Task HandleTextInputAsync(string text)
    {
      // Scanner input arrives here through ITextInputHandler; the bool from ProcessBarcode is
      // dropped.
      await ProcessBarcode(text);
    }

    /// <summary>
    /// A scan matching the HandlingUnitIdentifier of stock already listed returns that stock; any
    /// other text is tried as a handling unit label code to load new stock. The result tells
    /// whether a movement was saved.
    /// </summary>
    protected async Task<bool> ProcessBarcode(string barcodeText)
    {
      var stockLevel = Replenishments.Where(l => l.StockLevel?.HandlingUnit?.HandlingUnitIdentifier != null)
        .Select(l => l.StockLevel!)
        .FirstOrDefault(sl => sl.HandlingUnit.HandlingUnitIdentifier == barcodeText);

      if (stockLevel != null)
      {
        return await ReturnReplenishment(stockLevel);
      }

      return await TryLoadLocalProduct(barcodeText);
    }

    /*
     * Barcode Scanners
     */
    protected async Task<bool> ReturnReplenishment(StockLevel stockLevel)
    {
      // Same history checks as the return command, reported as toasts; there is no dialog, so
      // neither destination nor quantity is chosen by the operator.
      var stockHistory = await _inventoryService.GetStockHistoryAsync(new InventoryFilter
      {
        HandlingUnitId = stockLevel.HandlingUnit.Id,
        ProductId = stockLevel.Product.Id,
      });

      if (stockHistory.Count <= 1)
      {
        _toastManager.ShowError("Erro interno - não é possível determinar o local de origem",
          "Erro",
          "WindowArea");
        return false;
      }

      var originLocation = stockHistory.Last().Location;

      if (originLocation.Id != stockLevel.Location.Id)
      {
        _toastManager.ShowError("Erro interno - descrepancia de local de stock",
          "Erro",
          "WindowArea");
        return false;
      }

      StockMovement? historyMovement = null;
      // o primeiro registo de entrada o último de saida deverão corresponder ao produto a retirar
      for (var i = stockHistory.Count - 1; i >= 0; i--)
      {
        var m = stockHistory[i];
        if (m.Direction == StockMovementDirection.In && m.Location.Id != stockLevel.Location.Id)
        {
          historyMovement = m;
          break;
        }
      }

      if (historyMovement == null)
      {
        _toastManager.ShowError("Erro interno - não é possível determinar o local de origem",
          "Erro",
          "WindowArea");
        return false;

      }

      var destinationLocation = historyMovement.Location;

      // Unlike the return command, no quantity is passed here.
      var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, stockLevel, destinationLocation);

      await _documentService.SaveDocumentAsync(document);

      _toastManager.Show("Movimento de saida realizado com sucesso.",
        "Successo",
        "WindowArea");
      return true;
    }

    /// <summary>
    /// Looks up the scanned label code as a handling unit and accepts it only if exactly one of its
    /// stock levels has Available above zero; an unknown label returns false with no message, while
    /// every other rejection shows a toast.
    /// </summary>
    protected async Task<bool> TryLoadLocalProduct(string barcodeText)
    {
      var handlingUnit = await _handlingUnitService.FindByLabelCodeAsync(barcodeText);
      if (handlingUnit == null)
      {
        return false;
      }

      //try to find a unique stock leve for this handling unit

      var stockLevels = await _inventoryService.GetStockLevelsAsync(new InventoryFilter
      {
        HandlingUnitId = handlingUnit.Id,
      });

      var filteredLevels = stockLevels.Where(sl => sl.Available > 0).ToList();

      if (filteredLevels.Count == 0)
      {
        _toastManager.ShowError(
          "Nenhum stock disponível neste volume " + handlingUnit.HandlingUnitIdentifier,
          "Erro",
          "WindowArea");
        return false;
      }

      if (filteredLevels.Count > 1)
      {
        _toastManager.ShowError(
          "Mais de um stock disponível neste volume: " + handlingUnit.HandlingUnitIdentifier,
          "Erro",
          "WindowArea");
        return false;
      }

      // An active production batch is required before any product check.
      var currentProductionBatches = ProductionRunModel.CurrentProductionBatches;

      if (currentProductionBatches.Count == 0)
      {
        _toastManager.ShowError(
          "Nenhum lote de produção ativo",
          "Erro",
          "WindowArea");
        return false;
      }

      var stockLevel = filteredLevels.First();

      // The replenishment is the first listed parent with the same product, so stock of a product
      // this run does not replenish is rejected.
      var replenishment = Replenishments.Select(r => r.Parent).FirstOrDefault(r => r.Product.Id == stockLevel.Product.Id);

      if (replenishment == null)
      {
        _toastManager.ShowError(
          "Nenhum abastecimento encontrado para o produto " + stockLevel.Product.Name,
          "Erro",
          "WindowArea");
        return false;
      }
      // The product is reloaded with its ProductType because the raw egg check needs the type
      // code.
      var product = await _productService.FindByIdAsync(replenishment.Product.Id.Value, ["ProductType"]);
      if (product == null)
      {
        _toastManager.ShowError(
          "Product null",
          "Erro",
          "WindowArea");
        return false;
      }
      // Raw egg stock must have a lot, match a current batch of the product's egg production
      // system, not be laid before that batch, and share its producer with the replenishment's
      // first line when one exists. Example: a lot laid two days before the batch's lay date is
      // rejected; one laid the same day passes.
      if (product.ProductType.Code == "rawegg")
      {
        if (stockLevel.Lot == null)
        {
          _toastManager.ShowError(
          "stockLevel.Lot null",
          "Erro",
          "WindowArea");
          return false;
        }

        // The batch is matched through the product's EggProductionSystemId, not through the lot.
        var productionBatchForStock = currentProductionBatches.FirstOrDefault(pb => pb.EggProductionSystem?.Id == product.EggProductionSystemId);

        if (productionBatchForStock == null)
        {
          _toastManager.ShowError(
            "Não existe lote de produção ativo deste Modo de Produção",
            "Erro",
            "WindowArea");
          return false;
        }

        if (stockLevel.Lot.LayDate < productionBatchForStock.LayDate)
        {
          _toastManager.ShowError(
            "A data de postura não pode ser anterior à data de postura definida para esta produção",
            "Erro",
            "WindowArea");
          return false;
        }

        // The producer is compared with the first existing line, once the replenishment has one.
        if (replenishment.Lines.Count > 0)
        {
          var existingStockLine = replenishment.Lines.First();

          if (stockLevel.Lot.EggProducerCode != existingStockLine.StockLevel!.Lot.EggProducerCode)
          {
            _toastManager.ShowError(
                "O produtor não pode ser diferente do definido para esta produção",
                "Erro",
                "WindowArea");
            return false;
          }
        }
      }

      // Accepted stock moves into the run's origin location, as in the add command.
      var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, stockLevel, ProductionRunModel.OriginLocation);

      await _documentService.SaveDocumentAsync(document);

      _toastManager.Show("Movimento de entrada realizado com sucesso.",
        "Successo",
        "WindowArea");
      return true;
    }
  }
}
