/*
 * Activates the next waiting supply of a production run and reloads the whole run from the
 * service. Activation may first close the current production batch and start a new one, after a
 * confirmation dialog. It then trims zones from the active supplies that overlap with the new one,
 * links the new supply to the current batch, and saves. Because StartNewProductionBatchAsync can
 * change ProductionRunModel, the activation reads the current batch and the supply again by id
 * after that call. A reload cancels any earlier reload that is still running and restores the
 * selected supply and product by id.
 */
using CommunityToolkit.Mvvm.Input;
using Data.Entities;
using Data.Entities.Enums;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Exceptions;
using Shared.Data.Models;
using Shared.Events;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using Shared.Wpf.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Shared.Client.Wpf.ViewModels
{
	public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
	{
		private async Task ActivateNextSupplyAsync(CancellationToken ct)
		{
			// If no supply is waiting, the method returns without changing anything.
			ProductionRunSupplyModel? nextWaitingSupply = GetFirstWaitingSupply();
			if (nextWaitingSupply is null)
				return;

			// Supplies still flagged IsNext are not counted as active, even when their status code
			// is "active".
			List<ProductionRunSupplyModel> activeSupplies = ProductionRunModel.ProductionRunSupplies
				.Where(prs =>
					prs.IsNext == false &&
					prs.ProductionRunSupplyStatus?.Code == "active"
				)
				.ToList();

			ProductionBatchModel? currentProductionBatch = ProductionRunModel.CurrentProductionBatch;
			if (currentProductionBatch is null)
			{
				_messageDialogManager.Show("Nenhum lote de produção ativo", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
				return;
			}

			// This query is lazy and only runs when Any() is called below. It keeps the current
			// batch's line of each product, and only when that line has a positive quantity or
			// reported quantity.
			IEnumerable<ProductionRunProductBatchModel> productBatchLines = ProductionRunModel.ProductionRunProducts
				.Select(prp => prp.ProductionRunProductBatches.FirstOrDefault(b => b.ProductionBatchId == currentProductionBatch?.Id))
				.Where(b => b != null)
				.Select(b => b!)
				.Where(prpb =>
					prpb.Quantity > 0 ||
					prpb.ReportedQuantity > 0
				);

			if (activeSupplies.Any())
			{
				ProductionRunSupplyModel firstActiveSupply = activeSupplies.First();

				// A batch change is triggered only by a different egg production system, lay date
				// or producer. Each is compared against the first active supply only.
				if (nextWaitingSupply.EggProductionSystem.Id != firstActiveSupply.EggProductionSystem.Id ||
					nextWaitingSupply.LayDate != firstActiveSupply.LayDate ||
					nextWaitingSupply.EggProducerCode != firstActiveSupply.EggProducerCode)
				{
					// If the current batch has no produced lines, the new batch starts without
					// asking for confirmation.
					if (productBatchLines.Any())
					{
						await _productionRunService.SetBatchAwaitingConfirmationAsync(ProductionRunModel.Id!.Value,
							ProductionRunModel.CurrentProductionBatch.Id!.Value, true);

						// The batch is flagged as awaiting confirmation before the modal dialog
						// opens. A false result clears the flag and cancels the activation. A true
						// or null result carries on.
						bool? result = new ProductionBatchWaitingForConfirmationDialog(ProductionRunModel.CurrentProductionBatch.Id!.Value)
							.ShowDialog();

						if (result is false)
						{
							await _productionRunService.SetBatchAwaitingConfirmationAsync(ProductionRunModel.Id!.Value,
								ProductionRunModel.CurrentProductionBatch.Id!.Value, false);

							return;
						}
					}

					await StartNewProductionBatchAsync();
				}
			}

			// The current batch is read again because starting a new batch may have replaced it.
			currentProductionBatch = ProductionRunModel.CurrentProductionBatch;
			if (currentProductionBatch is null)
			{
				_messageDialogManager.Show("Nenhum lote de produção ativo", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
				return;
			}

			// The supply is found again by Id. First throws if it is no longer in the list.
			nextWaitingSupply = ProductionRunModel.ProductionRunSupplies.First(
				prs => prs.Id == nextWaitingSupply.Id);

			activeSupplies = ProductionRunModel.ProductionRunSupplies
				.Where(prs =>
					prs.IsNext == false &&
					prs.ProductionRunSupplyStatus?.Code == "active"
				)
				.ToList();

			List<ProductionRunSupplyModel> suppliesToRemove = new List<ProductionRunSupplyModel>();

			// Example: an active supply of the same system has zones {1,2} and the next supply has
			// {2,3}. The active supply keeps {1}. If it had only {2}, it would be removed
			// entirely. An active supply of a different system is always removed.
			foreach (ProductionRunSupplyModel prs in activeSupplies)
			{
				if (prs.EggProductionSystem.Id != nextWaitingSupply.EggProductionSystem.Id)
				{
					suppliesToRemove.Add(prs);
					continue;
				}

				// ToList takes a snapshot so that prs.Zones can be changed inside the loop.
				foreach (var zone in prs.Zones.Where(nextWaitingSupply.Zones.Contains).ToList())
				{
					prs.Zones.Remove(zone);
				}

				if (prs.Zones.Count == 0)
				{
					suppliesToRemove.Add(prs);
				}
			}

			foreach (ProductionRunSupplyModel supply in suppliesToRemove)
			{
				ProductionRunModel.ProductionRunSupplies.Remove(supply);
			}

			// First throws if no loaded status has the code "active".
			nextWaitingSupply.ProductionRunSupplyStatus = _productionRunSupplyStatuses.First(s => s.Code == "active");

			// The supply is linked to the current batch only once, so activating it again in the
			// same batch adds no duplicate.
			if (nextWaitingSupply.ProductionRunSupplyBatches.FirstOrDefault(x => x.ProductionBatch.Id == currentProductionBatch.Id) is null)
			{
				var prsb = new ProductionRunSupplyBatch()
				{
					ProductionRunSupply = nextWaitingSupply.GetEntity(),
					ProductionBatch = currentProductionBatch.GetEntity()
				};
				nextWaitingSupply.ProductionRunSupplyBatches.Add(new ProductionRunSupplyBatchModel(prsb, nextWaitingSupply, currentProductionBatch));
			}

			foreach (var supply in ProductionRunModel.ProductionRunSupplies.Where(prs =>
				prs.IsNext == true &&
				prs.EggProductionSystem != null &&
				prs.EggProductionSystem.Id == nextWaitingSupply.EggProductionSystem.Id))
			{
				supply.IsNext = false;
			}

			ProductionRunSuppliesView?.Refresh();
			// The save runs before the replenishments refresh.
			await SaveAsync(true);
			await RefreshReplenishmentsDebounced();
		}
		
		private async Task RefreshProductionRunAsync(string reason)
		{
			if (ProductionRunModel.Id is null)
				return;
			
			CancellationTokenSource? newCts = new();
			// The newest reload replaces and cancels the previous one, so only the latest reload
			// runs on.
			CancellationTokenSource? old = Interlocked.Exchange(ref _refreshCts, newCts);

			old?.Cancel();
			old?.Dispose();

			CancellationToken token = newCts.Token;
			// The selected ids are captured before the reload, because the reload may replace the
			// model objects.
			Guid? selectedProductionRunSupplyId = SelectedProductionRunSupply?.Id;
			Guid? selectedProductionRunProductId = SelectedProductionRunProduct?.Id;
			Guid id = ProductionRunModel.Id.Value;
			await ExecuteExclusiveAsync(async token =>
			{
				token.ThrowIfCancellationRequested();

				ProductionRun? productionRun = await _productionRunService.FindByIdAsync(id, ProductionRunUtil.Includes);
				if (productionRun is null)
				{
					throw new ProductionRunNotFoundException();
				}

				token.ThrowIfCancellationRequested();
				await SetupProductionRunModelAsync(productionRun);

				// Selections are set on the UI thread. A selection becomes null when its id is no
				// longer present.
				_uiThreadHelper.RunOnUIThread(() =>
				{
					SelectedProductionRunSupply = selectedProductionRunSupplyId == null
						? null
						: ProductionRunModel.ProductionRunSupplies.FirstOrDefault(x => x.Id == selectedProductionRunSupplyId);

					SelectedProductionRunProduct = selectedProductionRunProductId == null
						? null
						: ProductionRunModel.ProductionRunProducts.FirstOrDefault(x => x.Id == selectedProductionRunProductId);
				});
			}, token);
		}
	}
}
