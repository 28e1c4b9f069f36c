/*
 * Shows a WPF terminal dialog that stays open until a production batch has both its byproducts and
 * finished goods confirmed, then closes with a true result. Once the window loads, it fetches the
 * batch and binds a fresh model. Every ProductionRun update event triggers the same fetch. A
 * UI-thread callback in that fetch closes the dialog when both flags are set. Thirty seconds after
 * construction a force-close command unlocks that also returns true, while cancel returns false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Interfaces;
using Shared.Wpf.Components;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shared.Common.Models;
using Shared.Ui.Enums;

namespace Shared.Client.Wpf.TerminalDialogs
{
    /// <summary>
    /// Interaction logic for ProductionBatchWaitingForConfirmationDialog.xaml
    /// </summary>
    [ObservableObject]
    public partial class ProductionBatchWaitingForConfirmationDialog : TerminalDialog
    {
        private readonly IEntityEventStore _entityEventStore;
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IProductionBatchService _productionBatchService;
        private readonly IProductionRunService _productionRunService;
        private readonly IUIThreadHelper _uiThreadHelper;
        /// <summary>
        /// The batch every refresh fetches, fixed at construction.
        /// </summary>
        private readonly Guid _productionBatchId;

        /// <summary>
        /// Raising this re-evaluates ForceCloseCommand's CanExecute, so the bound button enables
        /// itself when the delay ends.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ForceCloseCommand))]
        private bool isForceCloseEnabled;

        /// <summary>
        /// Starts as an empty model so bindings have a target before the first fetch; each refresh
        /// replaces the instance.
        /// </summary>
        [ObservableProperty]
        private ProductionBatchModel productionBatchModel = new();

        public ProductionBatchWaitingForConfirmationDialog(Guid productionBatchId)
        {
            InitializeComponent();

            // In the designer no services are resolved and no handlers or timers start, so the
            // fields stay null.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            _entityEventStore = ServiceLocator.GetRequiredService<IEntityEventStore>();
            _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
            _productionBatchService = ServiceLocator.GetRequiredService<IProductionBatchService>();
            _productionRunService = ServiceLocator.GetRequiredService<IProductionRunService>();
            _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();
            _productionBatchId = productionBatchId;

            DataContext = this;

            // Any ProductionRun update reloads the batch, because confirmations arrive as run
            // updates. The handler is not filtered by this batch, the task is not awaited, and the
            // handler is released when the dialog closes.
            var runUpdatedHandler = _entityEventStore.RegisterHandler<EntityUpdatedEvent<ProductionRun>>(evt =>
            {
                _ = RefreshProductionBatchAsync();
            });
            Closed += (_, _) => runUpdatedHandler.Dispose();

            // The delay counts from construction, not from when the window is shown.
            _ = StartForceCloseDelayAsync();
            // The first fetch waits for Loaded, and a failure there closes the dialog through
            // DialogResult.
            Loaded += async (_, _) => await InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            try
            {
                await RefreshProductionBatchAsync();
            }
            catch (Exception ex)
            {
                // This covers only the initial fetch; refreshes started by the event handler are
                // discarded tasks, so their exceptions reach no dialog.
                _messageDialogManager.Show($"Error ao inicializar: {ex.Message}", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
                DialogResult = false;
            }
        }

        private async Task StartForceCloseDelayAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(30));

            IsForceCloseEnabled = true;
        }

        private async Task RefreshProductionBatchAsync()
        {
            var includes = new[]
            {
                "ProductionRunSupplyBatches",
                "ProductionRunSupplyBatches.ProductionRunSupply"
            };

            var productionBatch = await _productionBatchService.FindByIdAsync(_productionBatchId, includes);

            // During initialization this surfaces as the error message above.
            if (productionBatch is null) throw new Exception("Lote de produção não encontrado.");

            // Both the model swap and DialogResult go through the UI thread because this runs from
            // the event-store handler as well as from Loaded.
            _uiThreadHelper.RunOnUIThread(() =>
            {
                ProductionBatchModel = new(productionBatch);

                // Both flags are required: confirmed byproducts with unconfirmed finished goods
                // keep the dialog open.
                if (productionBatch.ByproductsConfirmed && productionBatch.FinishedGoodsConfirmed)
                {
                    DialogResult = true;
                }
            });
        }

        [RelayCommand]
        private async Task ConfirmByproducts()
        {
            // Only sends the ids; closing depends on a later refresh seeing both flags.
            await _productionRunService.ConfirmBatchByproductsAsync(ProductionBatchModel.ProductionRunId!.Value, ProductionBatchModel.Id!.Value);
        }

        [RelayCommand]
        private void Cancel() => DialogResult = false;

        /// <summary>
        /// Returns true like a confirmed batch, without checking either flag.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanForceClose))]
        private void ForceClose() => DialogResult = true;

        private bool CanForceClose()
        {
            if (!IsForceCloseEnabled) return false;

            return true;
        }
    }
}
