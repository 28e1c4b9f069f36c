/*
 * Closes the run's current production batch and opens the next one, and adds a helper that awaits
 * a task and logs its exception instead of passing it on. The new batch takes its sequence number
 * and lot codes from the run date, and its producer data and dates from the first waiting supply,
 * or else from the first supply in the view. When that waiting supply uses a different production
 * system from the view's supply, every product row is marked finished instead of being linked to
 * the new batch. A batch document is saved through the document service before the batch joins the
 * run's batch list.
 */
using System.Windows.Data;
using Microsoft.Extensions.Logging;
using Shared.Client.ViewModels;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.Interfaces;
using Shared.Services;
using Shared.Util;
using Shared.Wpf;
using Shared.Wpf.Interfaces;
using ThrottleDebounce;
using System.Collections.Immutable;

namespace Shared.Client.Wpf.ViewModels;

public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
{
    private async Task CompleteCurrentBatchAndCreateNewAsync()
    {
        // With no run loaded nothing is closed or created.
        if (ProductionRunModel == null) return;
        try
        {
            var endDate = DateTime.Now;
            var supplyFromView = ProductionRunSuppliesView?.OfType<ProductionRunSupplyModel>().FirstOrDefault();
            var eligibleWaitingSupply = GetFirstWaitingSupply();
            var batch = ProductionRunModel.CurrentProductionBatch;
            if (batch != null)
            {
                // Only an open batch gets an end time; one already closed keeps its own. The new
                // batch starts at this same instant, so consecutive batches meet with no gap.
                if (batch.EndDateTime == null)
                    batch.EndDateTime = endDate;
            }
            var productionDate = ProductionRunModel.Date;
            var packingCenterLocation = ProductionRunModel.PackingCenterLocation;
            // The value is cast to int for both the lot code and the stored sequence number.
            var seqNumber = await GetNextSequenceNumber(productionDate);

            // A waiting supply wins over the view's first supply. If both are null, producer
            // fields and dates stay null and isFreeRange is false.
            var neededSupply = eligibleWaitingSupply ?? supplyFromView;

            var isFreeRange = neededSupply?.EggProducerTypeCode == EggProducerTypeCode.FreeRange;
            var layDate = neededSupply?.LayDate;
            // Best-before is the lay date plus 28 days: a lay date of the 3rd gives the 31st of a
            // 31-day month.
            var bestBeforeDate = layDate?.AddDays(28);

            var productionBatch = new ProductionBatch
            {
                ProductionRun = ProductionRunModel.GetEntity(),
                ProductionDate = productionDate,
                StartDateTime = endDate,
                EndDateTime = null,
                BatchCode = GenerateProductionLotCode(productionDate, packingCenterLocation, (int)seqNumber),
                PackingCenterLocation = packingCenterLocation,
                LotSequenceNumber = (int)seqNumber,
                TradeLotCode = TradeLotUtil.GenerateTradeLotCode(productionDate, isFreeRange),
                EggProductionSystem = neededSupply?.EggProductionSystem,
                EggProducerCode = neededSupply?.EggProducerCode,
                LayDate = layDate,
                BestBeforeDate = bestBeforeDate,
            };

            // When the production system changes, finish the current product rows
            if (supplyFromView != null && eligibleWaitingSupply != null &&
                eligibleWaitingSupply.EggProductionSystem.Id != supplyFromView.EggProductionSystem.Id)
            {
                // In this branch the new batch is linked to no product row. First throws if no
                // state has the code "finished".
                foreach (var row in ProductionRunModel.ProductionRunProducts)
                {
                    row.ProductionState = _productionStates.First(ps => ps.Code == "finished");
                    if (row.ProductionOrderDocument != null)
                        await _documentService.SetDocumentStatusAsync(row.ProductionOrderDocument.Id!.Value, "finished");
                }
            }
            else
            {
                // Every row is linked to the same new batch entity, each link wrapping it in its
                // own ProductionBatchModel.
                foreach (var row in ProductionRunModel.ProductionRunProducts)
                {
                    var productionRunProductBatch = new ProductionRunProductBatch()
                    {
                        ProductionRunProduct = row.GetEntity(),
                        ProductionBatch = productionBatch
                    };
                    row.ProductionRunProductBatches.Add(new ProductionRunProductBatchModel(productionRunProductBatch, row, new ProductionBatchModel(productionBatch)));
                }
            }

            // create a new batch-level Document entity (in progress)
            var batchDocType = _documentTypes.First(dt => dt.Code == "LP");
            // A missing type or status code makes First throw, which the catch below logs, shows
            // and rethrows.
            var batchDocStatus = _documentStatuses.First(ds => ds.Code == "in_progress");
            var batchDocEntity = new Document
            {
                Date = DateTime.Now,
                Series = _terminalSeries,
                DocumentType = batchDocType,
                DocumentStatus = batchDocStatus,
                EggGrader = ProductionRunModel.EggGrader,
                OriginLocation = ProductionRunModel.OriginLocation,
                DestinationLocation = ProductionRunModel.DestinationLocation,
                QuantityProduced = 0
            };
            // Save the batch document via service so it gets persisted
            var savedBatchDoc = await _documentService.SaveDocumentAsync(batchDocEntity);
            // attach saved document to productionBatch before creating the model
            productionBatch.ProductionBatchDocument = savedBatchDoc;

            // The batch is added only after the document save succeeds, though product rows may
            // already have been changed by then.
            ProductionRunModel.ProductionBatches.Add(new ProductionBatchModel(productionBatch));
        }
        catch (Exception ex)
        {
            // Errors are logged and shown, then rethrown, so the caller does not go on with a
            // batch that was not created.
            _logger.LogError(ex, "Erro ao criar novo lote de produção");
            _messageDialogManager.ShowError($"Erro ao criar novo lote de produção: {ex.Message}", "Erro Interno");
            throw;
        }
    }
}

internal static class ProductionRunViewModelTaskExtensions
{
    /// <summary>
    /// Any exception is logged with the given context and not rethrown, so the returned task always
    /// completes without fault.
    /// </summary>
    public static async Task LogExceptions(this Task task, ILogger logger, string context)
    {
        try { await task; } catch (Exception ex) { logger.LogError(ex, "Unhandled exception in {Context}", context); }
    }
}
