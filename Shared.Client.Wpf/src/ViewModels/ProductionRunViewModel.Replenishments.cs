/*
 * Moves stock for a production run's replenishments and starts, stops and saves the run. Stock
 * enters the run's origin location through a search dialog or a scanned handling-unit label. Stock
 * leaves by going back to the location it came from, found in its stock history. Consumables go to
 * the egg grader's virtual location. Each movement is a document built by
 * _stockMovementHelperService.CreateMSDocumentAsync and persisted with
 * _documentService.SaveDocumentAsync. Scans act only on tab 2: a code matching a current
 * replenishment returns that stock, and any other code is tried as an incoming label.
 */
using CloneExtensions;
using CommunityToolkit.Mvvm.Input;
using Data.Entities.Enums;
using Microsoft.Extensions.Logging;
using Shared.Client.Interfaces;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Interfaces;
using Shared.Services;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Wpf.Interfaces;
using System.Data;
using System.Reactive.Disposables;
using System.Windows.Data;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
{
    #region Methods

    /// <summary>
    /// Picks the supply to work on next. Waiting supplies not flagged IsNext come first, and IsNext
    /// ones are used only when there are none. It returns null when nothing is waiting. Among the
    /// lowest SortOrder it keeps the one that sits earliest in ProductionRunSuppliesView. Example:
    /// waiting non-next supplies with SortOrder 3, 1 and 1 leave the two with 1, and whichever the
    /// view lists first is returned.
    /// </summary>
    private ProductionRunSupplyModel GetFirstWaitingSupply()
    {
        // The Where chain is a deferred query, so each Any, Min and Where below enumerates
        // ProductionRunSupplies again.
        var waitingSupplies = ProductionRunModel.ProductionRunSupplies
            .Where(prs => !prs.IsNext)
            .Where(prs => prs.ProductionRunSupplyStatus?.Code == "waiting");

        if (!waitingSupplies.Any())
        {
            waitingSupplies = ProductionRunModel.ProductionRunSupplies
            .Where(prs => prs.IsNext)
            .Where(prs => prs.ProductionRunSupplyStatus?.Code == "waiting");
        }

        if (!waitingSupplies.Any())
        {
            return null;
        }

        var minSortOrder = waitingSupplies.Min(prs => prs.SortOrder);
        var minWaitingSupplies = waitingSupplies
            .Where(prs => prs.SortOrder == minSortOrder)
            .ToList();

        if (!minWaitingSupplies.Any())
        {
            return null;
        }

        // Starts from list order; the loop below replaces it with any tied supply that has a lower
        // index in the view.
        var earliestInView = minWaitingSupplies.First();

        if (ProductionRunSuppliesView != null)
        {
            foreach (var supply in minWaitingSupplies)
            {
                var indexInView = ProductionRunSuppliesView.IndexOf(supply);
                var earliestIndex = ProductionRunSuppliesView.IndexOf(earliestInView);

                if (indexInView < earliestIndex)
                {
                    earliestInView = supply;
                }
            }
        }

        return earliestInView;
    }

    /// <summary>
    /// The checks repeat CanAddReplenishment, so a stale command state cannot start a movement. The
    /// search covers the replenishment's product inside the origin location's building, leaving out
    /// the origin location itself. OriginLocationId.Value needs the run to have an origin.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddReplenishment))]
    private async Task AddReplenishment()
    {
        // SINGLE REPLENISHMENT VERSION
        if (SelectedReplenishment == null)
        {
            return;
        }

        if (!SelectedReplenishment.Parent.IsRequired)
        {
            return;
        }

        var filter = new InventoryFilter
        {
            ProductId = SelectedReplenishment.Parent.Product.Id,
            ExcludedLocationIds = [ProductionRunModel.OriginLocationId.Value],
            BuildingId = ProductionRunModel.OriginLocation.ParentId,
        };

        // Only raw-egg products narrow the search by lay date and producer.
        if (SelectedReplenishment.Parent.Product.ProductType.Code == "rawegg")
        {
            // The raw-egg filter is taken from the supply to work on next, as GetFirstWaitingSupply
            // picks it; none waiting gives the error below.
            var firstWaitingSupply = GetFirstWaitingSupply();

            if (firstWaitingSupply == null)
            {
                _messageDialogManager.Show("Erro desconhecido", "Erro", MessageDialogButton.Ok, MessageDialogIcon.Error);

                return;
            }
            else
            {
                if (!firstWaitingSupply.LayDate.HasValue)
                {
                    _messageDialogManager.Show("Erro interno - Data de Postura vazia", "Erro", MessageDialogButton.Ok, MessageDialogIcon.Error);
                    return;
                }
                // Lay date and production system must both be set before the filter is narrowed;
                // EggProducerCode is copied without its own check.
                if (firstWaitingSupply.EggProductionSystem == null)
                {
                    _messageDialogManager.Show("Erro interno - Modo de Produção vazio", "Erro", MessageDialogButton.Ok, MessageDialogIcon.Error);
                    return;
                }
                filter.MinLayingDate = firstWaitingSupply.LayDate;
                filter.EggProducerCode = firstWaitingSupply.EggProducerCode;
            }
        }

        var dialog = new StockLevelSearchDialog(filter);
        var dialogResult = dialog.ShowDialog();
        // Whether a movement is made depends on the dialog's Result being set, not on the true or
        // false outcome.
        if (!dialogResult.HasValue || dialog.Result == null)
        {
            return;
        }

        // The stock chosen in the dialog is moved into the run's origin location.
        var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, dialog.Result, ProductionRunModel.OriginLocation);
        await _documentService.SaveDocumentAsync(document);

        _toastManager.Show("Movimento de entrada realizado com sucesso.", "Successo", "WindowArea");
    }

    /// <summary>
    /// Enables the add command only for a selected line whose parent replenishment is required.
    /// </summary>
    private bool CanAddReplenishment()
    {
        // SINGLE REPLENISHMENT VERSION
        if (SelectedReplenishment == null)
        {
            return false;
        }

        if (!SelectedReplenishment.Parent.IsRequired)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Works on a freshly calculated set of replenishments, not on the Replenishments shown. For
    /// each line it looks for the latest inbound movement recorded at another location whose
    /// counterpart is the line's current location, and moves the stock to that location. Lines with
    /// one or no history entries, or with no such movement, are skipped without a message.
    /// </summary>
    private async Task ReturnAllReplenishments()
    {
        // SINGLE REPLENISHMENT VERSION
        var replenishments = await _productionReplenishmentService.CalculateReplenishmentsAsync(ProductionRunModel);
        foreach (var line in replenishments.SelectMany(r => r.Lines))
        {
            var existingStockLevel = line.StockLevel;
            var stockHistory = await _inventoryService.GetStockHistoryAsync(new InventoryFilter { HandlingUnitId = existingStockLevel.HandlingUnit.Id, ProductId = existingStockLevel.Product.Id });
            if (stockHistory.Count > 1)
            {
                var lastAddFromLocation = stockHistory
                    .LastOrDefault(m => m.Location.Id != existingStockLevel.Location.Id && m.CounterpartLocation?.Id == existingStockLevel.Location.Id && m.Direction == StockMovementDirection.In);
                if (lastAddFromLocation != null)
                {
                    var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, existingStockLevel, lastAddFromLocation.Location);
                    await _documentService.SaveDocumentAsync(document);
                }
            }
        }
    }

    /// <summary>
    /// Sends the selected line's stock back to where it came from. The user confirms the
    /// destination and quantity in a dialog, which starts with the latest earlier location and the
    /// full quantity.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReturnReplenishment))]
    private async Task ReturnReplenishment()
    {
        // SINGLE REPLENISHMENT VERSION
        if (SelectedReplenishment == null)
        {
            return;
        }

        var existingStockLevel = SelectedReplenishment.StockLevel;
        if (existingStockLevel == null)
        {
            return;
        }

        var filter = new InventoryFilter { HandlingUnitId = existingStockLevel.HandlingUnit.Id, ProductId = existingStockLevel.Product.Id };
        var stockHistory = await _inventoryService.GetStockHistoryAsync(filter);
        // With at most one movement there is nothing before the current location to go back to.
        if (stockHistory.Count <= 1)
        {
            _messageDialogManager.Show("Erro interno - não é possível determinar o local de origem", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }
        // The last history entry must be at the stock's current location; otherwise history and
        // stock level disagree and nothing moves.
        if (stockHistory.Last().Location.Id != existingStockLevel.Location.Id)
        {
            _messageDialogManager.Show("Erro interno - descrepancia de local de stock", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }
        // Example: inbound movements at A, then B, then the current location C give B. No
        // counterpart location is checked here.
        var movement = stockHistory.LastOrDefault(m => m.Location.Id != existingStockLevel.Location.Id && m.Direction == StockMovementDirection.In);
        if (movement == null)
        {
            _messageDialogManager.Show("Erro interno - não é possível determinar o local de origem", "Erro Interno", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }

        Location initialTransferLocation = movement.Location;

        var replenishmentDialog = new ProductionReturnReplenishmentDialog(existingStockLevel, initialTransferLocation, existingStockLevel.Quantity);

        var dialogResult = replenishmentDialog.ShowDialog();
        if (!dialogResult.HasValue || replenishmentDialog.Result == null)
        {
            return;
        }
        // Item1 is the chosen destination and Item2 the chosen quantity.
        var result = replenishmentDialog.Result.Value;
        // The document moves the chosen quantity of existingStockLevel to the chosen location.
        var location = result.Item1;

        var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, existingStockLevel, location, result.Item2);
        await _documentService.SaveDocumentAsync(document);

        _toastManager.Show("Movimento de saida realizado com sucesso.", "Successo", "WindowArea");
    }

    /// <summary>
    /// Enabled only when the selected line already holds a stock level, which is what is returned.
    /// </summary>
    private bool CanReturnReplenishment()
    {
        // SINGLE REPLENISHMENT VERSION
        if (SelectedReplenishment == null)
        {
            return false;
        }

        if (SelectedReplenishment.StockLevel == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Searches the origin location's building for the selected consumable's product and moves the
    /// chosen stock into the egg grader's virtual location. It stops with an error first when the
    /// grader has no virtual location.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSwapConsumable))]
    private async Task SwapConsumable()
    {
        if (SelectedConsumable == null)
        {
            return;
        }

        if (ProductionRunModel?.EggGrader?.VirtualLocation == null)
        {
            _messageDialogManager.ShowError("Classificadora sem local virtual", "");
            return;
        }

        var filter = new InventoryFilter
        {
            ProductId = SelectedConsumable.Product.Id,
            BuildingId = ProductionRunModel.OriginLocation.ParentId,
        };

        var dialog = new StockLevelSearchDialog(filter);
        var dialogResult = dialog.ShowDialog();
        if (!dialogResult.HasValue || dialog.Result == null)
        {
            return;
        }

        // Overwrites the quantity on the dialog's result, so one unit is moved whatever the
        // selected stock holds.
        dialog.Result.Quantity = 1m;

        var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, dialog.Result, ProductionRunModel.EggGrader.VirtualLocation);
        await _documentService.SaveDocumentAsync(document);

        _messageDialogManager.Show("Consumível trocado.", "Sucesso", MessageDialogButton.Ok, MessageDialogIcon.Information);
    }

    private bool CanSwapConsumable()
    {
        if (SelectedConsumable == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Refuses to start without products or supplies, or while any required replenishment has zero
    /// stock. It then sets the in_progress status and saves.
    /// </summary>
    [RelayCommand]
    private async Task Start()
    {
        if (ProductionRunModel.ProductionRunProducts.Count == 0)
        {
            _messageDialogManager.Show("Sem produções", "Erro Validação", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }

        if (ProductionRunModel.ProductionRunSupplies.Count == 0)
        {
            _messageDialogManager.Show("Sem fornecimentos", "Erro Validação", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }

        // Several lines can share one parent replenishment, so each parent is checked once. Only
        // exactly zero blocks the start. Example: required parents with stock 5 and 0 block it,
        // and 5 with 2 pass.
        var replenishmentModels = Replenishments.Select(rl => rl.Parent).Distinct().Where(r => r.IsRequired);
        if (!replenishmentModels.All(r => r.Stock != 0m))
        {
            _messageDialogManager.Show("Abastecimentos em falta", "Erro Validação", MessageDialogButton.Ok, MessageDialogIcon.Error);
            return;
        }

        // First throws when no loaded status has this code; the same applies to stopped below.
        ProductionRunModel.ProductionRunStatus = _productionRunStatuses.First(prs => prs.Code == "in_progress");

        await SaveAsync();
    }

    [RelayCommand]
    private async Task Stop()
    {
        // No validation; the run is marked stopped and saved.
        ProductionRunModel.ProductionRunStatus = _productionRunStatuses.First(prs => prs.Code == "stopped");

        await SaveAsync();
    }

    /// <summary>
    /// Saves the given run without building it from ProductionRunModel and returns what the service
    /// returned. Unlike SaveAsync it does not copy the id back.
    /// </summary>
    private async Task<ProductionRun> SaveEntityAsync(ProductionRun productionRun)
    {
        // The using declaration keeps external refreshes suppressed until the method returns.
        using var externalRefreshSuppression = SuppressExternalRefresh();

        ProductionRun saved = null;
        await ExecuteExclusiveAsync(async ct =>
        {
            // The service receives the clone from GetClone, not productionRun itself.
            saved = await _productionRunService.SaveAsync(productionRun.GetClone());
        });
        return saved;
    }

    /// <summary>
    /// The entity is rebuilt from ProductionRunModel on each call. Only the id from the saved
    /// result is copied back, to the entity built here, and that copy runs on the UI thread. A
    /// reload follows only when refresh is requested and the saved run has an id. Suppression
    /// covers the reload as well.
    /// </summary>
    private async Task SaveAsync(bool refresh = false)
    {
        // Single-Headed entity, so entity save must occur only after all composites/details has the necessary info
        using var externalRefreshSuppression = SuppressExternalRefresh();

        var productionRun = ProductionRunModel.GetEntity();
        ProductionRun saved = null;
        await ExecuteExclusiveAsync(async ct =>
        {
            saved = await _productionRunService.SaveAsync(productionRun.GetClone());
        });

        // Garantir pela UI, ainda antes do invoke
        _uiThreadHelper.RunOnUIThread(() =>
        {
            productionRun.Id = saved.Id;
        });

        if (refresh)
        {
            if (saved.Id.HasValue)
            {
                await RefreshProductionRunAsync("Save(refresh)");
            }
        }
    }

    /// <summary>
    /// Subscriptions are released only on explicit disposal, before the base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _subscriptions.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion Methods

    /// <summary>
    /// Text input from the scanner counts only while tab 2 is selected; on other tabs it is
    /// dropped.
    /// </summary>
    public async Task HandleTextInputAsync(string text)
    {
        if (SelectedTabIndex != 2)
        {
            return;
        }

        await ProcessBarcode(text);
    }

    /// <summary>
    /// Returns whether a movement was saved. A code equal to the handling-unit identifier of a line
    /// in Replenishments returns that stock; any other code is tried as a label to load into the
    /// origin location. Lines without a stock level or identifier cannot match.
    /// </summary>
    protected async Task<bool> ProcessBarcode(string barcodeText)
    {
        // SINGLE REPLENISHMENT VERSION
        var stockLevel = Replenishments
            .Where(l => l.StockLevel?.HandlingUnit?.HandlingUnitIdentifier != null)
            .Select(l => l.StockLevel)
            .FirstOrDefault(sl => sl.HandlingUnit.HandlingUnitIdentifier == barcodeText);
        if (stockLevel != null)
        {
            return await ReturnReplenishment(stockLevel);
        }

        return await TryLoadLocalProduct(barcodeText);
    }

    /// <summary>
    /// Scan version of the return command: the same history checks, errors shown as toasts, and no
    /// dialog. The whole stock level goes to the latest earlier inbound location.
    /// </summary>
    protected async Task<bool> ReturnReplenishment(StockLevel stockLevel)
    {
        // SINGLE REPLENISHMENT VERSION
        var filter = new InventoryFilter { HandlingUnitId = stockLevel.HandlingUnit.Id, ProductId = stockLevel.Product.Id };
        var stockHistory = await _inventoryService.GetStockHistoryAsync(filter);
        if (stockHistory.Count <= 1)
        {
            _toastManager.ShowError("Erro interno - não é possível determinar o local de origem", "Erro", "WindowArea");
            return false;
        }

        if (stockHistory.Last().Location.Id != stockLevel.Location.Id)
        {
            _toastManager.ShowError("Erro interno - descrepancia de local de stock", "Erro", "WindowArea");
            return false;
        }

        StockMovement movement = null;
        // Walking from the newest entry backwards finds the same movement as LastOrDefault with
        // this condition.
        for (int i = stockHistory.Count - 1; i >= 0; i--)
        {
            var historyMovement = stockHistory[i];
            if (historyMovement.Direction == StockMovementDirection.In &&
                historyMovement.Location.Id != stockLevel.Location.Id)
            {
                movement = historyMovement;
                break;
            }
        }
        if (movement == null)
        {
            _toastManager.ShowError("Erro interno - não é possível determinar o local de origem", "Erro", "WindowArea");
            return false;
        }

        Location initialTransferLocation = movement.Location;

        var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, stockLevel, initialTransferLocation);
        await _documentService.SaveDocumentAsync(document);

        _toastManager.Show("Movimento de saida realizado com sucesso.", "Successo", "WindowArea");

        return true;
    }

    /// <summary>
    /// Loads the stock of a scanned label into the run's origin location. The label must have
    /// exactly one stock level with available quantity, and the run must have an active production
    /// batch. The stock's product must match a replenishment parent. Raw egg also needs a lot, an
    /// active batch of the product's production system, and a lay date not before that batch's.
    /// When the replenishment has more than one line, it also needs the same producer as the first
    /// line.
    /// </summary>
    protected async Task<bool> TryLoadLocalProduct(string barcodeText)
    {
        // SINGLE REPLENISHMENT VERSION
        // Tenta encontrar uma etiqueta com esse código
        var label = await _handlingUnitService.FindByLabelCodeAsync(barcodeText);
        if (label == null)
        {
            return false;
        }

        var filter = new InventoryFilter
        {
            HandlingUnitId = label.Id
        };
        // Se existe etiqueta verificar se existe stock dessa unidade de movimento disponível
        var stockLevels = await _inventoryService.GetStockLevelsAsync(filter);
        // Only stock with a positive available quantity counts. Example: a unit holding one stock
        // level at 0 and another at 12 qualifies, and two positive ones are rejected.
        var availableStockLevels = stockLevels.Where(sl => sl.Available > 0m).ToList();
        if (availableStockLevels.Count == 0)
        {
            _toastManager.ShowError("Nenhum stock disponível neste volume " + label.HandlingUnitIdentifier, "Erro", "WindowArea");
            return false;
        }
        if (availableStockLevels.Count > 1)
        {
            _toastManager.ShowError("Mais de um stock disponível neste volume: " + label.HandlingUnitIdentifier, "Erro", "WindowArea");
            return false;
        }

        var currentProductionBatches = ProductionRunModel.CurrentProductionBatches;

        if (currentProductionBatches.Count == 0)
        {
            _toastManager.ShowError("Nenhum lote de produção ativo", "Erro", "WindowArea");
            return false;
        }

        var stockLevel = availableStockLevels.First();
        var replenishment = Replenishments.Select(r => r.Parent).FirstOrDefault(r => r.Product.Id == stockLevel.Product.Id);
        if (replenishment == null)
        {
            _toastManager.ShowError("Nenhum abastecimento encontrado para o produto " + stockLevel.Product.Name, "Erro", "WindowArea");
            return false;
        }
        // The product is loaded again with ProductType included, since its type code decides the
        // raw-egg checks.
        var product = await _productService.FindByIdAsync(replenishment.Product.Id.Value, ["ProductType"]);
        if (product == null)
        {
            _toastManager.ShowError("Product null", "Erro", "WindowArea");
            return false;
        }

        if (product.ProductType.Code == "rawegg")
        {
            if (stockLevel.Lot == null)
            {
                _toastManager.ShowError("stockLevel.Lot null", "Erro", "WindowArea");
                return false;
            }

            var currentProductionBatchForProduct = currentProductionBatches.FirstOrDefault(pb => pb.EggProductionSystem?.Id == product.EggProductionSystemId);
            if (currentProductionBatchForProduct == null)
            {
                _toastManager.ShowError("Não existe lote de produção ativo deste Modo de Produção", "Erro", "WindowArea");
                return false;
            }

            if (stockLevel.Lot.LayDate < currentProductionBatchForProduct.LayDate)
            {
                _toastManager.ShowError("A data de postura não pode ser anterior à data de postura definida para esta produção", "Erro", "WindowArea");
                return false;
            }

            // With one line or none the producer is not compared.
            if (replenishment.Lines.Count > 1)
            {
                var supplyStockLevel = replenishment.Lines.First().StockLevel;
                if (stockLevel.Lot.EggProducerCode != supplyStockLevel.Lot.EggProducerCode)
                {
                    _toastManager.ShowError("O produtor não pode ser diferente do definido para esta produção", "Erro", "WindowArea");
                    return false;
                }
            }
        }

        // Moves the scanned stock into the run's origin location.
        var document = await _stockMovementHelperService.CreateMSDocumentAsync(_terminalSeries, stockLevel, ProductionRunModel.OriginLocation);
        await _documentService.SaveDocumentAsync(document);

        _toastManager.Show("Movimento de entrada realizado com sucesso.", "Successo", "WindowArea");

        return true;
    }
}
