/*
 * Handles the operator's work on a production run's products and egg supplies. Editing a product
 * goes through a detail dialog that checks its production system against the first supply, then
 * replaces the grid row and either starts that production or rebalances lanes. Supplies are split
 * into a current group and a "next" group by IsNext, each ordered by SortOrder, and all supplies
 * in one group must share one egg production system. Adding, removing, reordering or activating a
 * supply can update the open production batch's trade lot code, producer data and best-before
 * date. Most actions end with SaveAsync, and supply changes also refresh replenishments.
 */
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using CloneExtensions;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Shared.Client.Services;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.Services;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Dtos;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.Ui;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Interfaces;
using Type = System.Type;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
{
    #region Productions

    /// <summary>
    /// Returns the edited or new product plus the dialog's Start flag. Every failure or cancel
    /// returns (null, false), so callers only need to check the first item. A null argument opens
    /// the dialog for a new product.
    /// </summary>
    private (ProductionRunProduct?, bool) ShowProductionProductDetailDialog(
        ProductionRunProduct? productionRunProduct = null)
    {
        // With no grader the method returns silently, with no message, unlike the checks below.
        if (ProductionRunModel!.EggGrader == null)
            return (null, false);
     
        if (ProductionRunModel.ProductionRunSupplies.Count == 0)
        {
            _messageDialogManager.Show(
                "Configurar Fornecimento primeiro",
                "Erro",
                MessageDialogButton.OK,
                MessageDialogIcon.Error
            );
            return (null, false);
        }

        // The first row of the supplies view decides the lay date and production system for the
        // dialog. This fails if that row is not a ProductionRunSupplyModel.
        if (ProductionRunSuppliesView?.GetItemAt(0) is not ProductionRunSupplyModel firstProductionRunSupply)
        {
            _messageDialogManager.Show(
                "Erro desconhecido",
                "Erro",
                MessageDialogButton.OK,
                MessageDialogIcon.Error
            );
            return (null, false);
        }

        if (firstProductionRunSupply.LayDate is null)
        {
            _messageDialogManager.Show(
                "Erro interno - Data de Postura vazia",
                "Erro",
                MessageDialogButton.OK,
                MessageDialogIcon.Error
            );
            return (null, false);
        }
        
        if (firstProductionRunSupply.EggProductionSystem == null)
        {
            _messageDialogManager.Show(
                "Erro interno - Modo de Produção vazio",
                "Erro",
                MessageDialogButton.OK,
                MessageDialogIcon.Error
            );
            return (null, false);
        }
        
        var eggProductionSystem = firstProductionRunSupply.EggProductionSystem;
        
        // Product ids come from every active product, including the one being edited. Lane ids
        // below leave that product out.
        var usedLaneProductIds = ProductionRunModel.ActiveProductionRunProducts.Select(p => p.Product.Id!.Value).Distinct().ToList();
        // The suggested best-before date is the lay date plus 28 days, so a lay date of the 3rd
        // gives the 31st.
        var batchBestBefore = firstProductionRunSupply.LayDate.Value.AddDays(28);
        
        var productionRunProducts = ProductionRunModel.ActiveProductionRunProducts.ToList();
        
        // Leaving out the edited product's own row keeps its current lanes free to choose again in
        // the dialog. The match is by Id.
        if (productionRunProduct is not null)
            productionRunProducts = productionRunProducts.Where(prp => prp.Id != productionRunProduct.Id).ToList();
        
        var usedLaneIds = productionRunProducts.SelectMany(prp => prp.Lanes).Distinct().ToList();
        
        var productionProductDetailDialog = new ProductionProductDetailDialog(
            ProductionRunModel.EggGrader,
            eggProductionSystem,
            usedLaneIds,
            usedLaneProductIds,
            productionRunProduct,
            batchBestBefore
        );

        var dialogResult = productionProductDetailDialog.ShowDialog() == true;
        if (!dialogResult || productionProductDetailDialog.Result is null)
            return (null, false);
        
        // Even if the dialog returns a result, a product from another production system is
        // refused, so one run never mixes production systems.
        if (productionProductDetailDialog.Result.Product.EggProductionSystemId != eggProductionSystem.Id)
        {
            _messageDialogManager.Show(
                "Não permitido",
                "Erro",
                MessageDialogButton.OK,
                MessageDialogIcon.Error
            );
            return (null, false);
        }

        return (productionProductDetailDialog.Result, productionProductDetailDialog.Start);
    }
    
    [RelayCommand]
    private async Task ProductionGridDoubleClick()
    {
        if (ProductionRunModel!.EggGrader == null)
            return;
        
        if (SelectedProductionRunProduct == null)
            return;
        
        var selectedProductionRunProductModel = SelectedProductionRunProduct;
        // The entity taken here is used as the "before" state in the packaging check below. The
        // dialog gets the clone.
        var selectedProductionRunProduct = SelectedProductionRunProduct.GetEntity();
        
        var clonedSelectedProductionRunProduct = selectedProductionRunProduct.GetClone();

        var (editedProductionRunProduct, start) = ShowProductionProductDetailDialog(clonedSelectedProductionRunProduct);
        if (editedProductionRunProduct == null)
            return;

        // If the selected model is no longer in the collection, the edit is dropped without
        // saving.
        var index = ProductionRunModel.ProductionRunProducts.IndexOf(selectedProductionRunProductModel);
        if (index < 0)
            return;

        var newProductionRunProductModel = new ProductionRunProductModel(
            editedProductionRunProduct
        );
        
        // While a product is in progress, a packaging change does not take effect at once. The new
        // packaging is queued as NextProductPackaging and the running one is put back.
        if (selectedProductionRunProduct.ProductionState.Code == "inProgress" 
            && selectedProductionRunProduct.ProductPackaging is not null
            && newProductionRunProductModel.ProductPackaging is not null
            && selectedProductionRunProduct.ProductPackaging.Id != newProductionRunProductModel.ProductPackaging.Id)
        {
            newProductionRunProductModel.NextProductPackaging = newProductionRunProductModel.ProductPackaging;
            newProductionRunProductModel.ProductPackaging = selectedProductionRunProduct.ProductPackaging;
        }

        // A queued packaging equal to the current one means nothing will change, so the queue is
        // cleared. For example, this happens when the user picks the original packaging again.
        if (newProductionRunProductModel.NextProductPackaging is not null
            && newProductionRunProductModel.ProductPackaging is not null
            && newProductionRunProductModel.NextProductPackaging.Id == newProductionRunProductModel.ProductPackaging.Id)
        {
            newProductionRunProductModel.NextProductPackaging = null;
        }
        
        // The whole model is replaced by index rather than edited in place, so the grid shows the
        // new row. It is selected again so the selection is not lost.
        ProductionRunModel.ProductionRunProducts[index] = newProductionRunProductModel;
        SelectedProductionRunProduct = newProductionRunProductModel;

        // Either starting the production or adjusting the other productions' lanes happens before
        // the save, so the save includes those changes.
        if (start)
        {
            await _StartProductionAsync(newProductionRunProductModel);
        }
        else
        {
            AdjustOtherProductionsLanes(newProductionRunProductModel);
        }
        
        await SaveAsync(false);
    }
    
    [RelayCommand(CanExecute = nameof(CanPrintPackagingLabel))]
    private async Task PrintPackagingLabel()
    {
        if (!CanPrintPackagingLabel())
            return;
        
        if (SelectedProductionRunProduct == null)
            return;

        // A label is only printed for a product that has lanes and an open batch. Otherwise the
        // method returns with no message.
        if (SelectedProductionRunProduct.Lanes.Count == 0)
            return;
        
        var currentProductionBatch = SelectedProductionRunProduct.CurrentProductionBatch;
        if (currentProductionBatch == null)
            return;

        var printPackagingLabelDialog = new PrintPackagingLabelDialog(
            SelectedProductionRunProduct.GetEntity()
        );
        
        printPackagingLabelDialog.ShowDialog();
        // The dialog result is a tuple. Its three parts are passed as the printing service's last
        // three arguments, with the second part reduced to its Id.
        if (printPackagingLabelDialog.DialogResult != true || printPackagingLabelDialog.Result == null)
            return;

        var reportResult = printPackagingLabelDialog.Result.Value;
        
        // The label quantity is fresh eggs per unit multiplied by units per packaging when
        // packaging is set. For example, 6 eggs per unit and packaging of 10 gives 60.
        var quantity = SelectedProductionRunProduct.BOM.FreshEggQuantity;
        if (SelectedProductionRunProduct.ProductPackaging is not null)
            quantity *= SelectedProductionRunProduct.ProductPackaging.Quantity;    
        
        var dto = new PackagingLabelDto
        {
            ProductName = SelectedProductionRunProduct.Product.Name,
            PackingCenterCode = currentProductionBatch.PackingCenterLocation.PackingCentreCode,
            PackingCenterName = currentProductionBatch.PackingCenterLocation.Name,
            EggGradeCode = SelectedProductionRunProduct.Product.EggGrade.Name,
            SizesCode = ProductUtil.GetEggSizeCode(SelectedProductionRunProduct.Product),
            SizesDescription = ProductUtil.GetEggSizeDescription(SelectedProductionRunProduct.Product),
            PackingDate = currentProductionBatch.ProductionDate.Date,
            BestBeforeDate = currentProductionBatch.BestBeforeDate!.Value,
            LotCode = currentProductionBatch.BatchCode,
            TradeLotCode = currentProductionBatch.TradeLotCode,
            Quantity = quantity,
            Gtin = SelectedProductionRunProduct.ProductPackaging == null
                ? SelectedProductionRunProduct.Product.GTIN
                : SelectedProductionRunProduct.ProductPackaging.GTIN
        };

        await _documentPrintingService.PrintPackagingLabel(
            dto, 
            reportResult.Item1,
            reportResult.Item2.Id,
            reportResult.Item3
        );
    }
    
    private bool CanPrintPackagingLabel()
    {
        if (SelectedProductionRunProduct == null) return false;

        if (SelectedProductionRunProduct.ProductionState == null) return false;
        
        if (!new List<string>
            {
                "inProgress",
                "stopped",
                "finished"
            }.Contains(SelectedProductionRunProduct.ProductionState.Code))
            return false;
        
        return true;
    }

    #endregion
    
    #region Supplies

    /// <summary>
    /// Returns the single production system of the current supplies (isNext false) or of the next
    /// supplies (isNext true). Returns null when the group is empty.
    /// </summary>
    private EggProductionSystem? GetEggProductionSystem(bool isNext = false)
    {
        var productionRunSupplyModels = ProductionRunModel!.ProductionRunSupplies
            .Where(prs => prs.IsNext ==  isNext);
        
        // For the current group only, if no supply has IsNext false, active supplies are used
        // instead. The next group has no such fallback.
        if (!productionRunSupplyModels.Any() && !isNext)
            productionRunSupplyModels = ProductionRunModel!.ProductionRunSupplies
                .Where(prs => prs.ProductionRunSupplyStatus.Code == "active");

        // The query is lazy, so each Any, Count and First below runs the filter again on the live
        // collection.
        var productionRunSupplyModelsEggProductionSystems = productionRunSupplyModels
           .Select(s => s.EggProductionSystem)
           .DistinctBy(eps => eps.Id!.Value);

        if (!productionRunSupplyModels.Any())
            return null;

        if (!productionRunSupplyModelsEggProductionSystems.Any())
            throw new Exception("Fornecimentos sem Modo de Produção");

        // More than one distinct system in a group breaks the one-system-per-group rule. This
        // throws instead of choosing one.
        if (productionRunSupplyModelsEggProductionSystems.Count() > 1)
            throw new Exception("Fornecimentos com mais de um Modo de Produção");
        
        return productionRunSupplyModelsEggProductionSystems.First();
    }

    [RelayCommand]
    public async Task AddSupply()
    {
        try
        {
            if (ProductionRunModel!.EggGrader == null)
                return;
            
            // Active supplies are forced into the current group before the groups are read. This
            // keeps a running supply from being counted as "next".
            foreach (var supplyModel in ProductionRunModel.ProductionRunSupplies)
                if (supplyModel.ProductionRunSupplyStatus.Code == "active")
                    supplyModel.IsNext = false;

            var eggProductionSystem = GetEggProductionSystem();
            var nextEggProductionSystem = GetEggProductionSystem(isNext: true);
            
            // The dialog is preset to the current group's system, or to the next group's when
            // there is no current group.
            var productionSupplyDetailDialog = new ProductionSupplyDetailDialog(
                ProductionRunModel.EggGrader,
                (eggProductionSystem ?? nextEggProductionSystem)
            );

            var dialogResult = productionSupplyDetailDialog.ShowDialog() == true;
            if (!dialogResult || productionSupplyDetailDialog.Result == null)
                return;
            
            var productionRunSupply = productionSupplyDetailDialog.Result;
            
            // A new supply always starts as waiting, which makes it removable and movable.
            productionRunSupply.ProductionRunSupplyStatus = _productionRunSupplyStatuses
                .FirstOrDefault(s => s.Code == "waiting")!;
        
            bool isNext = false;
            
            // Rules for the group: with no current system, the supply joins the current group. A
            // system equal to the current one also joins the current group. A different system
            // goes to the next group, but only if the next group is empty or already uses that
            // system. Otherwise it is refused.
            if (eggProductionSystem != null)
            {
                if (productionRunSupply.EggProductionSystem.Id != eggProductionSystem.Id)
                {
                    if (nextEggProductionSystem != null)
                    {
                        if (productionRunSupply.EggProductionSystem.Id != nextEggProductionSystem.Id)
                        {
                            _messageDialogManager.Show(
                                "Não permitido",
                                "Erro",
                                MessageDialogButton.OK,
                                MessageDialogIcon.Error
                            );
                            return;
                        }                
                    }
                }

                isNext = productionRunSupply.EggProductionSystem.Id != eggProductionSystem.Id;
            }
            
            productionRunSupply.IsNext = isNext;
            
            // The new supply goes to the end of its group. For example, with orders 1 and 2 it
            // gets 3, and in an empty group it gets 1.
            var sortOrder = ProductionRunModel.ProductionRunSupplies
                .Where(prs => prs.IsNext ==  isNext)
                .Select(prs => prs.SortOrder)
                .DefaultIfEmpty(0)
                .Max();
            
            productionRunSupply.SortOrder = sortOrder + 1;
            
            var productionRunSupplyModel = new ProductionRunSupplyModel(
                productionRunSupply
            );
            
            ProductionRunModel.ProductionRunSupplies.Add(productionRunSupplyModel);

            // For the first current supply, the open batch takes its production system, producer,
            // lay date and a fresh trade lot code. The code depends on the run date and whether
            // the producer type is free range. Best-before is the lay date plus 28 days, so a lay date
            // of the 1st gives the 29th.
            if (eggProductionSystem == null &&
                ProductionRunModel.CurrentProductionBatch != null)
            {
                ProductionRunModel.CurrentProductionBatch.TradeLotCode =
                    TradeLotUtil.GenerateTradeLotCode(
                        ProductionRunModel.Date,
                        productionRunSupplyModel.EggProducerTypeCode == EggProducerTypeCode.FreeRange
                    );
                
                ProductionRunModel.CurrentProductionBatch.EggProductionSystem = productionRunSupplyModel.EggProductionSystem;
                ProductionRunModel.CurrentProductionBatch.EggProducerCode = productionRunSupplyModel.EggProducerCode;
                ProductionRunModel.CurrentProductionBatch.LayDate = productionRunSupplyModel.LayDate;
                ProductionRunModel.CurrentProductionBatch.BestBeforeDate = ProductionRunModel.CurrentProductionBatch.LayDate.Value.AddDays(28);
            }
            
            // The view is refreshed by hand so it shows the new row and the changed IsNext values
            // in their sort order.
            ProductionRunSuppliesView?.Refresh();
            
            await SaveAsync(false);
            await RefreshReplenishmentsDebounced();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao adicionar fornecimento");
            _messageDialogManager.ShowError("Erro: " + ex.Message, "Erro Interno");
        }
    }
    
    [RelayCommand(CanExecute = nameof(CanRemoveSupply))]
    private async Task RemoveSupply()
    {
        if (SelectedProductionRunSupply == null)
            return;

        ProductionRunModel!.ProductionRunSupplies.Remove(SelectedProductionRunSupply);

        // When the last supply is removed, the open batch's trade lot code is cleared. The batch's
        // other supply-derived fields are kept.
        if (ProductionRunModel!.ProductionRunSupplies.Count == 0 &&
            ProductionRunModel!.CurrentProductionBatch != null)
        {
            ProductionRunModel!.CurrentProductionBatch.TradeLotCode = String.Empty;
        }

        await SaveAsync(false);
        await RefreshReplenishmentsDebounced();
    }
    
    private bool CanRemoveSupply()
    {
        if (SelectedProductionRunSupply == null) return false;
        
        if (SelectedProductionRunSupply.ProductionRunSupplyStatus?.Code != "waiting")
            return false;
        
        return true;
    }
    
    [RelayCommand(CanExecute = nameof(CanMoveUpSupply))]
    private async Task MoveUpSupply()
    {
        if (SelectedProductionRunSupply == null)
            return;

        if (SelectedProductionRunSupply.ProductionRunSupplyStatus?.Code != "waiting")
            return;

        var supplies = ProductionRunModel!.ProductionRunSupplies
            .Where(prs => prs.IsNext == SelectedProductionRunSupply.IsNext)
            .OrderBy(prs => prs.ProductionRunSupplyStatus?.Code == "active" ? 0 : 1)
            .ThenBy(prs => prs.SortOrder);
        
        int index = 0;
        ProductionRunSupplyModel? previousSupply = null;
        
        foreach (var supply in supplies)
        {
            if (supply.ProductionRunSupplyStatus?.Code == "active")
            {
                supply.SortOrder = 0;
                continue;
            }
            
            // The selected supply takes the previous one's new number, and the previous one takes
            // the current index. If the selected supply is first, it is only renumbered.
            if (supply == SelectedProductionRunSupply && previousSupply != null)
            {
                supply.SortOrder = previousSupply.SortOrder;
                previousSupply.SortOrder = index;
            }
            else
            {
                supply.SortOrder = index;
            }

            index++;
            previousSupply = supply;
        }
        
        ProductionRunSuppliesView?.Refresh();
        
        await SaveAsync(false);
    }
    
    private bool CanMoveUpSupply()
    {
        if (SelectedProductionRunSupply == null) return false;
        
        if (SelectedProductionRunSupply.ProductionRunSupplyStatus?.Code != "waiting")
            return false;

        if (ProductionRunModel!.ProductionRunSupplies
                .Where(s => s.IsNext == SelectedProductionRunSupply.IsNext)
                .Where(s => s.ProductionRunSupplyStatus?.Code == "waiting")
                .Min(s => s.SortOrder) >= SelectedProductionRunSupply.SortOrder)
                return false;
            
        return true;
    }
    
    [RelayCommand(CanExecute = nameof(CanMoveDownSupply))]
    private async Task MoveDownSupply()
    {
        if (SelectedProductionRunSupply == null)
            return;

        if (SelectedProductionRunSupply.ProductionRunSupplyStatus?.Code != "waiting")
            return;

        var supplies = ProductionRunModel!.ProductionRunSupplies
            .Where(prs => prs.IsNext ==  SelectedProductionRunSupply.IsNext)
            .OrderBy(prs => prs.ProductionRunSupplyStatus?.Code == "active" ? 0 : 1)
            .ThenBy(prs => prs.SortOrder);
        
        int index = 0;
        ProductionRunSupplyModel? previousSupply = null;
        
        foreach (var supply in supplies)
        {
            if (supply.ProductionRunSupplyStatus?.Code == "active")
            {
                supply.SortOrder = 0;
                continue;
            }
            
            // When the selected supply is last, no later item triggers the swap, so it is only
            // renumbered.
            if (previousSupply != null && previousSupply == SelectedProductionRunSupply)
            {
                supply.SortOrder = previousSupply.SortOrder;
                previousSupply.SortOrder = index;
            }
            else
            {
                supply.SortOrder = index;
            }

            index++;
            previousSupply = supply;
        }
        
        ProductionRunSuppliesView?.Refresh();
        
        await SaveAsync(false);
    }
    
    private bool CanMoveDownSupply()
    {
        if (SelectedProductionRunSupply == null) return false;
        
        if (SelectedProductionRunSupply.ProductionRunSupplyStatus?.Code != "waiting")
            return false;
        
        if (ProductionRunModel!.ProductionRunSupplies
                .Where(s => s.IsNext == SelectedProductionRunSupply.IsNext)
                .Where(s => s.ProductionRunSupplyStatus?.Code == "waiting")
                .Max(s => s.SortOrder) <= SelectedProductionRunSupply.SortOrder)
            return false;
            
        return true;
    }
    
    [RelayCommand(CanExecute = nameof(CanActivateSupply))]
    private async Task ActivateSupply()
    {
        // The disposable from SuppressExternalRefresh stays alive until the method ends, including
        // the catch block. This covers both the exclusive activation and any error dialog.
        using var _ = SuppressExternalRefresh();
        try
        {
            // ActivateNextSupplyAsync runs through ExecuteExclusiveAsync. Failures are logged and
            // shown, not rethrown.
            await ExecuteExclusiveAsync(ActivateNextSupplyAsync);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao ativar fornecimento");
            _messageDialogManager.ShowError("Erro: " + ex.Message, "Erro Interno");
        }
    }

    private bool CanActivateSupply()
    {
        if (GetFirstWaitingSupply() == null)
            return false;
        
        return true;
    }
    
    private async Task StartNewProductionBatchAsync()
    {
        // With no batch, or one that products already ran in, the batch is closed and a new one
        // opened. A batch with no products yet is kept for the new supply.
        var currentBatchId = ProductionRunModel.CurrentProductionBatch?.Id;
        if (ProductionRunModel.CurrentProductionBatch == null ||
            ProductionRunModel.ProductionRunProducts.Any(prp => prp.ProductionRunProductBatches.Any(b => b.ProductionBatch.Id == currentBatchId)))
        {
            await CompleteCurrentBatchAndCreateNewAsync();
        }

        var productionRunSupplyModel = GetFirstWaitingSupply();

        // If no waiting supply exists, the new or kept batch is left without supply data and
        // nothing is saved.
        if (productionRunSupplyModel == null)
            return;

        // The first waiting supply's production system, producer and lay date replace those of the
        // current batch, with a fresh trade lot code and best-before again set to lay date plus 28
        // days. The caller activates the supply.
        ProductionRunModel.CurrentProductionBatch!.TradeLotCode = TradeLotUtil.GenerateTradeLotCode(
            ProductionRunModel.Date, productionRunSupplyModel.EggProducerTypeCode == EggProducerTypeCode.FreeRange);
        ProductionRunModel.CurrentProductionBatch.EggProductionSystem = productionRunSupplyModel.EggProductionSystem;
        ProductionRunModel.CurrentProductionBatch.EggProducerCode = productionRunSupplyModel.EggProducerCode;
        ProductionRunModel.CurrentProductionBatch.LayDate = productionRunSupplyModel.LayDate;
        ProductionRunModel.CurrentProductionBatch.BestBeforeDate = ProductionRunModel.CurrentProductionBatch.LayDate.Value.AddDays(28);

        // This method saves with true, while the other actions in this file call SaveAsync(false).
        await SaveAsync(true);
    }

    #endregion
}
