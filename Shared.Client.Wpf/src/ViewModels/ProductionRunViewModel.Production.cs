/*
 * Drives the production-run screen: it builds a new run with its first lot and saves it, loads the
 * run into a model with sorted and grouped views, and starts, pauses and finishes individual
 * products. Every change to a product's state is followed by a save and a debounced replenishment
 * refresh. The replenishment refresh swaps in pending packagings when supplies allow and, if none
 * were swapped, rebuilds the replenishment list and the set of products still waiting on supplies.
 * Model events are re-subscribed on each load and only re-evaluate command availability for the
 * selected product or supply.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Data.Entities;
using Shared.Client.Wpf.ViewModels;
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Wpf.GroupDescriptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using ThrottleDebounce;
using Shared.Ui.Interfaces;
using Shared.Wpf.Interfaces;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
{
    /// <summary>
    /// Replaces the current run model with one built from the given entity, then rebuilds the views
    /// and re-subscribes events on the UI thread. Replenishments and consumables are refreshed only
    /// after that block, because both read the new ProductionRunModel.
    /// </summary>
    async Task SetupProductionRunModelAsync(ProductionRun productionRun)
    {
        await _uiThreadHelper.RunOnUIThreadAsync(async () =>
        {
            // Detaching from the previous model keeps its events from re-evaluating commands here
            // after it has been replaced.
            if (ProductionRunModel != null)
            {
                ProductionRunModel.ProductionRunProductPropertyChanged -= ProductionRunModel_ProductionRunProductPropertyChanged;
                ProductionRunModel.ProductionRunSupplyPropertyChanged -= ProductionRunModel_ProductionRunSupplyPropertyChanged;
                ProductionRunModel.PropertyChanged -= ProductionRunModel_PropertyChanged;
            }

            ProductionRunModel model = new(productionRun);

            // Load HasReplenishments flags BEFORE the model is assigned.
            foreach (ProductionRunProductModel prpModel in model.ProductionRunProducts)
            {
                // Products that have not been saved yet have no Id, so they keep their default
                // flag. The set consulted here is the one produced by the last
                // RefreshReplenishments.
                if (prpModel.Id.HasValue)
                    prpModel.HasReplenishments = ProductionRunProductsWithReplenishments.Contains(prpModel.Id.Value);
            }

            ProductionRunModel = model;

            // Products are ordered by StateSortOrder from high to low, so products with a higher
            // state order come first, and products with the same state are ordered by earliest
            // StartDate.
            ProductionRunProductsView = new(ProductionRunModel.ActiveProductionRunProducts);
            ProductionRunProductsView.SortDescriptions.Add(new("StateSortOrder", ListSortDirection.Descending));
            ProductionRunProductsView.SortDescriptions.Add(new("StartDate", ListSortDirection.Ascending));

            // Supplies are sorted by IsNext ascending, so false comes before true, and then by
            // SortOrder. They are grouped first by IsNext and then by status, with the supply Id
            // passed as the second selector to the status grouping.
            ProductionRunSuppliesView = new(ProductionRunModel.ProductionRunSupplies);
            ProductionRunSuppliesView.SortDescriptions.Add(new("IsNext", ListSortDirection.Ascending));
            ProductionRunSuppliesView.SortDescriptions.Add(new("SortOrder", ListSortDirection.Ascending));
            ProductionRunSuppliesView.GroupDescriptions.Add(new PropertyGroupDescription("IsNext"));
            ProductionRunSuppliesView.GroupDescriptions.Add(new ObjectByKeyGroupDescription<ProductionRunSupplyModel, ProductionRunSupplyStatus, System.Guid?>(item => item.ProductionRunSupplyStatus, item => item.Id));

            // Subscribing only after the views exist means a handler never runs against views that
            // still belong to the previous model.
            ProductionRunModel.PropertyChanged += ProductionRunModel_PropertyChanged;
            ProductionRunModel.ProductionRunProductPropertyChanged += ProductionRunModel_ProductionRunProductPropertyChanged;
            ProductionRunModel.ProductionRunSupplyPropertyChanged += ProductionRunModel_ProductionRunSupplyPropertyChanged;

            RefreshIsRunning();
        });

        await RefreshReplenishments();
        RefreshConsumables();
    }

    /// <summary>
    /// Reacts to run-level property changes by name. Any other property is ignored, and the work is
    /// marshalled to the UI thread because commands and bindings are raised from there.
    /// </summary>
    void ProductionRunModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        _uiThreadHelper.RunOnUIThread(() =>
        {
            switch (e.PropertyName)
            {
                case "EggGrader":
                    ShowEggGraderSettingsCommand.NotifyCanExecuteChanged();
                    break;
                case "ProductionRunStatus":
                    RefreshIsRunning();
                    break;
                case "EggProductionSystem":
                    OnPropertyChanged("IsTradeLotEnabled");
                    break;
            }
        });
    }

    /// <summary>
    /// Product changes only matter for the product that is selected, because the start, pause,
    /// finish and print commands all read SelectedProductionRunProduct. Events from other products
    /// are dropped.
    /// </summary>
    void ProductionRunModel_ProductionRunProductPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        _uiThreadHelper.RunOnUIThread(() =>
        {
            if (sender is not ProductionRunProductModel productionRunProductModel)
                return;

            if (productionRunProductModel != SelectedProductionRunProduct)
                return;

            StartProductionCommand.NotifyCanExecuteChanged();
            PauseProductionCommand.NotifyCanExecuteChanged();
            FinishProductionCommand.NotifyCanExecuteChanged();
            PrintPackagingLabelCommand.NotifyCanExecuteChanged();
        });
    }

    /// <summary>
    /// The same filter applies to supplies: only the selected supply can change whether remove,
    /// move and activate are available.
    /// </summary>
    void ProductionRunModel_ProductionRunSupplyPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        _uiThreadHelper.RunOnUIThread(() =>
        {
            if (sender is not ProductionRunSupplyModel productionRunSupplyModel)
                return;

            if (productionRunSupplyModel != SelectedProductionRunSupply)
                return;

            RemoveSupplyCommand.NotifyCanExecuteChanged();
            MoveUpSupplyCommand.NotifyCanExecuteChanged();
            MoveDownSupplyCommand.NotifyCanExecuteChanged();
            ActivateSupplyCommand.NotifyCanExecuteChanged();
        });
    }

    /// <summary>
    /// Builds a draft run for today on the terminal's grader, gives it one new production batch
    /// with the next lot sequence, saves it, and reloads it by the Id the save returns. If the
    /// grader is missing or has no Id, an exception is thrown before anything is saved. If no
    /// status has the code "draft", First throws.
    /// </summary>
    async Task PrepareNewProductionRunAsync(List<ProductionRunSupply>? supplies = null)
    {
        if (EggGrader?.Id == null)
            throw new Exception("Classificadora não definida no terminal");

        // A null argument becomes an empty list, so the supply reset loop and the save both see a
        // non-null collection.
        supplies = supplies ?? [];

        var productionRun = new ProductionRun
        {
            Date = DateTime.Today,
            StartDateTime = DateTime.Now,
            EggGrader = EggGrader,
            PackingCenterLocation = EggGrader.PackingCenterLocation,
            ProductionRunStatus = _productionRunStatuses.First(ps => ps.Code == "draft"),
            OriginLocation = _terminal.ComponentLocation,
            DestinationLocation = _terminal.FinishedProductLocation,
            ProductionRunSupplies = supplies,
            ProductionBatches = []
        };

        // The counter is scoped by terminal series, packing centre and production date, so
        // numbering starts per day. The long it returns is cast to int both for the lot code and
        // for LotSequenceNumber.
        var sequenceNumber = await GetNextSequenceNumber(productionRun.Date);

        var productionBatch = new ProductionBatch
        {
            ProductionDate = productionRun.Date,
            StartDateTime = DateTime.Now,
            EndDateTime = null,
            BatchCode = GenerateProductionLotCode(productionRun.Date, productionRun.PackingCenterLocation, (int)sequenceNumber),
            PackingCenterLocation = productionRun.PackingCenterLocation,
            LotSequenceNumber = (int)sequenceNumber,
        };
        productionRun.ProductionBatches.Add(productionBatch);

        // reset all supplies to not being next
        foreach (var productionRunSupply in productionRun.ProductionRunSupplies)
        {
            // No carried-over supply starts out marked as next; each one has IsNext set to false
            // before the run is saved.
            productionRunSupply.IsNext = false;
        }

        // The saved entity is used because it carries the generated Id. Loading by Id.Value then
        // replaces the model through the normal load path.
        productionRun = await SaveEntityAsync(productionRun);
        var productionRunId = productionRun.Id;

        await LoadProductionRunAsync(productionRunId.Value);

        // After the new run is loaded, all replenishments are returned and the replenishment list
        // and consumables are rebuilt for the new run.
        await ReturnAllReplenishments();

        await RefreshReplenishments();

        RefreshConsumables();
    }

    protected async Task<long> GetNextSequenceNumber(DateTime productionDate)
    {
        return await _sequenceCounterService.GetNextSequenceNumberAsync(_terminalSeries?.Id, EggGrader?.PackingCenterLocation?.Id, productionDate);
    }

    /// <summary>
    /// The code is "LP-", the date as eight invariant digits in year-month-day order, "-", and the
    /// sequence number without padding. For example, sequence 7 gives "LP-" followed by the eight
    /// date digits and "-7".
    /// </summary>
    protected string GenerateProductionLotCode(DateTime productionDate, Location packingCenterLocation, int sequence)
    {
        var dateStr = productionDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        return $"LP-{dateStr}-{sequence}";
    }

    /// <summary>
    /// ShowDialog blocks until the modal map window closes. The awaited completed task only gives
    /// the command an async signature.
    /// </summary>
    [RelayCommand]
    public async Task ShowProductionPlanMap()
    {
        var eggProductionSystem = GetEggProductionSystem(false);
        ProductionPlanMapViewModel productionPlanMapViewModel = new(eggProductionSystem);
        TerminalDialogs.ProductionPlanMapDialog dialog = new(productionPlanMapViewModel);
        dialog.ShowDialog();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Checks the grader Id again inside the method even though CanShowEggGraderSettings already
    /// gates it, because the command can still be invoked after the grader has changed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanShowEggGraderSettings))]
    public async Task ShowEggGraderSettings()
    {
        if (ProductionRunModel.EggGrader?.Id == null)
            return;
        EggGraderSettingsDialog dialog = new(ProductionRunModel.EggGrader.Id.Value);
        dialog.ShowDialog();
        await Task.CompletedTask;
    }

    protected bool CanShowEggGraderSettings()
    {
        if (ProductionRunModel.EggGrader == null)
            return false;
        if (ProductionRunModel.EggGrader.Id == null)
            return false;
        return true;
    }

    /// <summary>
    /// When the debounced invoker returns null, the code falls back to a completed task, so the
    /// await does not throw on a null task.
    /// </summary>
    async Task RefreshReplenishmentsDebounced()
    {
        await (_refreshReplenishmentsDebounced.Invoke() ?? Task.CompletedTask);
    }

    /// <summary>
    /// Works in three passes over the run's products. First, any product whose pending
    /// NextProductPackaging is now covered by supplies (the check is called with true) takes that
    /// packaging as current, and the run is saved. If at least one product switched, the method
    /// returns without the other passes.
    /// </summary>
    async Task RefreshReplenishments()
    {
        var hasChanges = false;

        // Products with no Id, or with no pending packaging, are skipped in the first pass.
        foreach (ProductionRunProductModel productionRunProduct in ProductionRunModel.ProductionRunProducts)
        {
            if (!productionRunProduct.Id.HasValue || productionRunProduct.NextProductPackaging is null)
                continue;

            Guid productionRunProductId = productionRunProduct.Id.Value;

            bool hasEnoughSupplies = await _productionReplenishmentService.HasNecessaryReplenishmentsAsync(ProductionRunModel, productionRunProductId, true);

            if (hasEnoughSupplies)
            {
                hasChanges = true;

                _uiThreadHelper.RunOnUIThread(() =>
                {
                    // The packaging swap is applied on the UI thread because the properties are
                    // bound. NextProductPackaging is cleared so the same product does not switch
                    // again on the next refresh.
                    productionRunProduct.ProductPackaging = productionRunProduct.NextProductPackaging;
                    productionRunProduct.NextProductPackaging = null;
                });
            }
        }
        if (hasChanges)
        {
            await SaveAsync(false);
            return;
        }

        // Second pass: the replenishment list is flattened into lines. For example, a
        // replenishment with three lines adds three rows.
        var replenishments = await _productionReplenishmentService.CalculateReplenishmentsAsync(ProductionRunModel);

        _uiThreadHelper.RunOnUIThread(() =>
        {
            Replenishments.Clear();
            foreach (var replenishment in replenishments)
            {
                // A replenishment that has no lines still gets one empty line whose Parent points
                // back to it, so it still appears as a row in the list.
                if (replenishment.Lines.Count == 0)
                {
                    ProductionReplenishmentLineModel productionReplenishmentLineModel = new()
                    {
                        Parent = replenishment,
                    };
                    Replenishments.Add(productionReplenishmentLineModel);
                }
                else
                {
                    foreach (var line in replenishment.Lines)
                    {
                        Replenishments.Add(line);
                    }
                }
            }
            ReplenishmentsView.Refresh();
        });

        // Third pass: this collects the Ids of products for which the check with false reports
        // that they need supplies. The result feeds the HasReplenishments flags the next time a
        // model is loaded.
        HashSet<Guid> productionRunProductsWithReplenishments = [];
        foreach (ProductionRunProductModel productionRunProduct in ProductionRunModel.ProductionRunProducts)
        {
            if (!productionRunProduct.Id.HasValue)
                continue;

            var productionRunProductId = productionRunProduct.Id.Value;

            bool hasNeededSupplies = await _productionReplenishmentService.HasNecessaryReplenishmentsAsync(ProductionRunModel, productionRunProductId, false);

            if (hasNeededSupplies)
            {
                productionRunProductsWithReplenishments.Add(productionRunProductId);
            }
        }

        _uiThreadHelper.RunOnUIThread(() =>
        {
            // A new set is assigned instead of editing the existing one in place, and the
            // assignment runs on the UI thread.
            ProductionRunProductsWithReplenishments = productionRunProductsWithReplenishments;
        });
    }

    /// <summary>
    /// Flattens the consumables of every equipment on the run's grader. A null run, grader,
    /// equipment list or consumable list yields an empty list, so the collection is simply cleared.
    /// The query is built before switching to the UI thread.
    /// </summary>
    void RefreshConsumables()
    {
        var consumables = ProductionRunModel?
            .EggGrader?
            .EggGraderEquipments?
            .SelectMany(e => e.EggGraderEquipmentConsumables ?? [])
            ?? [];

        _uiThreadHelper.RunOnUIThread(() =>
        {
            Consumables.Clear();

            foreach (var consumable in consumables)
            {
                Consumables.Add(new ConsumableModel
                {
                    EggGraderEquipment = consumable.EggGraderEquipment,
                    Product = consumable.Product,
                    Zone = consumable.EggGraderEquipment.EggGraderZone,
                    Quantity = 1000M,
                    Stock = 1000M,
                });
            }
            ConsumablesView.Refresh();
        });
    }

    /// <summary>
    /// Opens the product dialog for a new entry. A null entity means the dialog was cancelled and
    /// nothing changes. Any exception is logged and shown as an error instead of being passed on to
    /// the command.
    /// </summary>
    [RelayCommand]
    public async Task AddProduction()
    {
        try
        {
            if (ProductionRunModel.EggGrader == null)
                return;

            var (productionRunProductEntity, startImmediately) = ShowProductionProductDetailDialog(null);

            if (productionRunProductEntity == null)
                return;

            ProductionRunProductModel productionRunProductModel = new(productionRunProductEntity);

            _uiThreadHelper.RunOnUIThread(() =>
            {
                ProductionRunModel.ProductionRunProducts.Add(productionRunProductModel);
            });

            // Starting happens before the save, so the documents, the batch link and the
            // in-progress state created by the start are saved in the same SaveAsync call.
            if (startImmediately)
            {
                await _StartProductionAsync(productionRunProductModel);
            }

            await SaveAsync(false);

            await RefreshReplenishmentsDebounced();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao adicionar produção");
            _messageDialogManager.ShowError("Erro: " + ex.Message, "Erro Interno");
        }
    }

    /// <summary>
    /// Only the null check is repeated here; CanFinish is enforced through the command's
    /// CanExecute. If no state has the code "finished", First throws.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanFinishProduction))]
    async Task FinishProduction()
    {
        if (SelectedProductionRunProduct == null)
            return;

        SelectedProductionRunProduct.ProductionState = _productionStates.First(ps => ps.Code == "finished");

        await SaveAsync(false);

        await RefreshReplenishmentsDebounced();
    }

    bool CanFinishProduction()
    {
        if (SelectedProductionRunProduct is null)
            return false;

        if (!SelectedProductionRunProduct.CanFinish)
            return false;

        return true;
    }

    /// <summary>
    /// Removes from every other product the lanes now taken by the given product. For example, if A
    /// has lanes {1,2,3} and B takes {2,3}, A keeps only {1}. If A had only {2,3} and was in
    /// progress, it becomes stopped, because a product left with no lanes can no longer run.
    /// </summary>
    void AdjustOtherProductionsLanes(ProductionRunProductModel productionRunProductModel)
    {
        foreach (ProductionRunProductModel prp in ProductionRunModel.ProductionRunProducts)
        {
            if (prp != productionRunProductModel)
            {
                // The shared lanes are copied into a list first, because removing from prp.Lanes
                // while a Where query is still enumerating it would throw.
                var commonLanes = prp.Lanes.Where(lane => productionRunProductModel.Lanes.Contains(lane)).ToList();

                foreach (var commonLane in commonLanes)
                {
                    prp.Lanes.Remove(commonLane);
                }

                if (prp.Lanes.Count == 0 && prp.ProductionState.Code == "inProgress")
                {
                    prp.ProductionState = _productionStates.First(ps => ps.Code == "stopped");
                }
            }
        }
    }

    /// <summary>
    /// Refuses to start the product and shows an error if there is no current batch or if supplies
    /// are insufficient; in both cases nothing is changed. Otherwise it takes the lanes, keeps any
    /// earlier StartDate so a resumed product keeps its original start, and creates only what is
    /// missing: an order document ("OP") per product, a product-batch link per batch, and a batch
    /// document ("LP") per batch.
    /// </summary>
    async Task _StartProductionAsync(ProductionRunProductModel productionRunProductModel)
    {
        var currentProductionBatch = ProductionRunModel.CurrentProductionBatch;

        if (currentProductionBatch is null)
        {
            _messageDialogManager.Show("Nenhum lote de produção ativo", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
            return;
        }

        bool hasEnoughSupplies = await _productionReplenishmentService.HasNecessaryReplenishmentsAsync(ProductionRunModel, productionRunProductModel.Id, false);

        if (!hasEnoughSupplies)
        {
            _messageDialogManager.Show("Fornecimento insuficiente para iniciar produção", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
            return;
        }

        AdjustOtherProductionsLanes(productionRunProductModel);

        if (!productionRunProductModel.StartDate.HasValue)
        {
            productionRunProductModel.StartDate = DateTime.Now;
        }

        // The First lookups throw if no type or status has the given code.
        var orderDocumentType = _documentTypes.First(dt => dt.Code == "OP");
        var inProgressDocumentStatus = _documentStatuses.First(ds => ds.Code == "in_progress");

        if (productionRunProductModel.ProductionOrderDocument is null)
        {
            var document = new Document
            {
                Date = DateTime.Now,
                Series = _terminalSeries,
                DocumentType = orderDocumentType,
                DocumentStatus = inProgressDocumentStatus,
                EggGrader = ProductionRunModel.EggGrader,
                OriginLocation = ProductionRunModel.OriginLocation,
                DestinationLocation = ProductionRunModel.DestinationLocation,
                Product = productionRunProductModel.Product,
                BOM = productionRunProductModel.BOM,
                ProductPackaging = productionRunProductModel.ProductPackaging,
                QuantityPlanned = productionRunProductModel.PlannedQuantity,
                QuantityProduced = 0,
                DocumentProductionBatches = [
                    new DocumentProductionBatch
                    {
                        ProductionBatch = currentProductionBatch.GetEntity(),
                        Quantity = 0
                    }
                ],
            };
            document = await _documentService.SaveDocumentAsync(document);
            productionRunProductModel.ProductionOrderDocument = document;
        }

        // A product that was already started in this batch is not linked a second time. A product
        // resumed after a new batch opens gets a link to the new batch.
        if (productionRunProductModel.ProductionRunProductBatches.FirstOrDefault(x => x.ProductionBatch.Id == currentProductionBatch.Id) == null)
        {
            ProductionRunProductBatch productionRunProductBatch = new()
            {
                ProductionRunProduct = productionRunProductModel.GetEntity(),
                ProductionBatch = currentProductionBatch.GetEntity()
            };
            productionRunProductModel.ProductionRunProductBatches.Add(new(productionRunProductBatch, productionRunProductModel, currentProductionBatch));
        }

        if (currentProductionBatch.ProductionBatchDocument is null)
        {
            var batchDocumentType = _documentTypes.First(dt => dt.Code == "LP");

            var document = new Document
            {
                Date = DateTime.Now,
                Series = _terminalSeries,
                DocumentType = batchDocumentType,
                DocumentStatus = inProgressDocumentStatus,
                EggGrader = ProductionRunModel.EggGrader,
                OriginLocation = ProductionRunModel.OriginLocation,
                DestinationLocation = ProductionRunModel.DestinationLocation,
                QuantityProduced = 0,
                ProductionBatchId = currentProductionBatch.Id
            };
            document = await _documentService.SaveDocumentAsync(document);
            currentProductionBatch.ProductionBatchDocument = document;
        }

        // The in-progress state is set last. If a document save throws, the product keeps its
        // previous state.
        productionRunProductModel.ProductionState = _productionStates.First(ps => ps.Code == "inProgress");
    }

    /// <summary>
    /// CanStartProduction is checked again because the command can be executed even when CanExecute
    /// has not been refreshed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartProduction))]
    async Task StartProduction()
    {
        if (!CanStartProduction())
        {
            return;
        }

        // At least one supply must have a non-null status with the code "active". Supplies without
        // a status are not counted.
        var activeSupplies = ProductionRunModel.ProductionRunSupplies.Where(s => s.ProductionRunSupplyStatus is not null && s.ProductionRunSupplyStatus.Code == "active");

        if (!activeSupplies.Any())
        {
            _messageDialogManager.ShowError("Sem fornecimentos ativos", "");
            return;
        }

        await _StartProductionAsync(SelectedProductionRunProduct);

        await SaveAsync(false);

        await RefreshReplenishmentsDebounced();
    }

    bool CanStartProduction()
    {
        if (SelectedProductionRunProduct is null)
            return false;

        if (!SelectedProductionRunProduct.CanStart)
            return false;

        return true;
    }

    /// <summary>
    /// Rechecks CanPause the same way StartProduction rechecks CanStart. It then marks the selected
    /// product as paused, saves, and refreshes replenishments.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPauseProduction))]
    async Task PauseProduction()
    {
        if (!CanPauseProduction())
        {
            return;
        }

        SelectedProductionRunProduct.ProductionState = _productionStates.First(ps => ps.Code == "paused");

        await SaveAsync(false);

        await RefreshReplenishmentsDebounced();
    }

    bool CanPauseProduction()
    {
        if (SelectedProductionRunProduct is null)
            return false;

        if (!SelectedProductionRunProduct.CanPause)
            return false;

        return true;
    }
}
