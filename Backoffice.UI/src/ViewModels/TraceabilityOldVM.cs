/*
 * View model that lists traceability trees for finished-product trade lots, filtered by an
 * optional selected product and trade lot code text. Changes to either filter go through a 200 ms
 * trailing debounce into RefreshLots. RefreshLots cancels any earlier run through a shared token
 * source, then reloads Items on the UI thread. It loads lots grouped by trade lot, gathers each
 * lot's stock history and builds one tree per trade lot with BuildTraceAsync. BuildTraceAsync
 * recurses into documents of type OPId to attach their movements into virtual locations.
 */
using Backoffice.UI.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Data.Entities.Enums;
using Shared.Client.Wpf.BackofficeWindows;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Interfaces;
using Shared.Ui.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ThrottleDebounce;

namespace Backoffice.UI.ViewModels
{
    public partial class TraceabilityOldVM : ObservableObject
    {
        private readonly IDocumentService _documentService;
        private readonly IInventoryService _inventoryService;
        private readonly ILotService _lotService;
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IProductService _productService;
        private readonly IUIThreadHelper _uiThreadHelper;

        /// <summary>
        /// Guards the swap of _refreshCts so overlapping refreshes cannot cancel, dispose or
        /// replace it at the same time.
        /// </summary>
        private readonly object _refreshCtsLock = new();
        private readonly RateLimitedFunc<Task> _refreshLotsDebounced;
        /// <summary>
        /// Token source of the newest refresh; replacing it cancels the run that owned it.
        /// </summary>
        private CancellationTokenSource? _refreshCts;

        #region Observable Properties

        [ObservableProperty] private Product? selectedProduct;

        /// <summary>
        /// Passed as TradeLotCodeSearch; empty by default.
        /// </summary>
        [ObservableProperty] private string lotCode = string.Empty;

        /// <summary>
        /// One root node per trade lot, cleared and refilled by RefreshLots on the UI thread.
        /// </summary>
        public ObservableCollection<TraceabilityLot> Items { get; } = new ObservableCollection<TraceabilityLot>();

        #endregion

        public TraceabilityOldVM(
            IDocumentService documentService,
            IInventoryService inventoryService,
            ILotService lotService,
            IMessageDialogService messageDialogManager,
            IProductService productService,
            IUIThreadHelper uiThreadHelper)
        {
            // Trailing only: changes within 200 ms of each other collapse into a single refresh
            // after the last one, with no immediate call.
            _refreshLotsDebounced = Debouncer.Debounce(
                RefreshLots,
                TimeSpan.FromMilliseconds(200),
                leading: false,
                trailing: true
            );
            _documentService = documentService;
            _inventoryService = inventoryService;
            _lotService = lotService;
            _messageDialogManager = messageDialogManager;
            _productService = productService;
            _uiThreadHelper = uiThreadHelper;

            // Starts the first load directly, bypassing the debounce; the constructor does not
            // wait for it.
            InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            await RefreshLots();
        }

        /// <summary>
        /// Creates a node from one movement, with the quantity made positive. For an OPId document
        /// whose movement location is not virtual, it loads all of that document's movements,
        /// including virtual ones. Those increases into virtual locations become child subtrees.
        /// </summary>
        private async Task<TraceabilityLot> BuildTraceAsync(StockMovement movement)
        {
            var tl = new TraceabilityLot
            {
                Name = movement.Document.Barcode,
                Document = movement.Document,
                Product = movement.Product,
                Date = movement.Date,
                Lot = movement.Lot,
                Quantity = Math.Abs(movement.Quantity),
                OriginLocation = movement.FromLocation,
                DestinationLocation = movement.ToLocation,
            };

            if (movement.Document.DocumentTypeId == DocumentType.OPId && !movement.Location.IsVirtual)
            {
                var filter = new InventoryFilter();
                filter.DocumentId = movement.Document.Id;
                filter.IncludeVirtual = true;

                var docMovements = await _inventoryService.GetStockHistoryAsync(filter);
                // Narrows the document's movements to the same production batch, so other batches
                // of the same document don't appear as children.
                if (movement.ProductionBatch != null)
                {
                    docMovements = docMovements.Where(cm => cm.ProductionBatch != null && cm.ProductionBatch.Id == movement.ProductionBatch.Id).ToList();
                }

                // A null ToLocation counts as not virtual, so such movements are skipped.
                var children = docMovements.Where(cm => cm.Direction == StockMovementDirection.Increase && (cm.ToLocation?.IsVirtual ?? false)).ToList();
                foreach (var child in children)
                {
                    var newtrace = await BuildTraceAsync(child);
                    tl.Children.Add(newtrace);
                }
            }

            return tl;
        }

        /// <summary>
        /// A null result from the debouncer is treated as an already completed task.
        /// </summary>
        private async Task RefreshLotsDebounced()
            => await (_refreshLotsDebounced.Invoke() ?? Task.CompletedTask);

        private async Task RefreshLots()
        {
            CancellationToken ct;

            lock (_refreshCtsLock)
            {
                // The earlier run sees its token cancelled at its next check and returns, leaving
                // Items as filled so far.
                _refreshCts?.Cancel();
                _refreshCts?.Dispose();
                _refreshCts = new CancellationTokenSource();
                ct = _refreshCts.Token;
            }

            try
            {
                // The whole load runs inside the UI-thread delegate, so every change to Items
                // happens on that thread.
                await _uiThreadHelper.RunOnUIThreadAsync(async () =>
                {
                    if (ct.IsCancellationRequested) return;

                    // Cleared before loading, so a failed or cancelled run leaves the list empty
                    // or partial.
                    Items.Clear();

                    // Filter by trade lot code if provided
                    var filter = new LotFilter
                    {
                        LotTypeId = LotType.FinishedProductId,
                        ProductId = SelectedProduct?.Id,
                        TradeLotCodeSearch = LotCode,
                    };

                    // A TradeLot can have multiple Lots, get those
                    var groupedLots = (await _lotService.GetAllAsync(filter, nameof(Lot.TradeLot)))
                                             .GroupBy(l => l.TradeLotId)
                                             .ToDictionary(g => g.First().TradeLot, g => g.ToList());

                    // Keys are the TradeLot of each group's first lot. Two lots with the same
                    // TradeLotId become one entry holding both lots.
                    foreach (var (tradeLot, lots) in groupedLots)
                    {
                        if (ct.IsCancellationRequested) return;

                        var rtl = new TraceabilityLot
                        {
                            Name = tradeLot.Code,
                        };

                        // Collects the movements of every lot in the trade lot into one list
                        // before filtering.
                        var allHistory = new List<StockMovement>();
                        foreach (var lot in lots)
                        {
                            if (ct.IsCancellationRequested) return;

                            var lotFilter = new InventoryFilter()
                            {
                                LotCode = lot.Code,
                                ProductId = lot.ProductId,
                                IncludeVirtual = true
                            };

                            var movements = await _inventoryService.GetStockHistoryAsync(lotFilter);
                            // A null history is treated as no movements.
                            allHistory.AddRange(movements ?? new List<StockMovement>());
                        }

                        if (ct.IsCancellationRequested) return;

                        // Keeps increases plus any movement of an EXId document, newest first.
                        var sortedMovements = allHistory
                            .Where(sm => sm.Direction == StockMovementDirection.Increase || sm.Document.DocumentTypeId == DocumentType.EXId)
                            .OrderByDescending(sm => sm.Date)
                            .ToList();

                        foreach (var pm in sortedMovements)
                        {
                            if (ct.IsCancellationRequested) return;

                            var newtrace = await BuildTraceAsync(pm);
                            rtl.Children.Add(newtrace);
                        }

                        if (ct.IsCancellationRequested) return;

                        // Added only after all its children are built, so a cancelled run never
                        // adds a half-built node.
                        Items.Add(rtl);
                    }

                });
            }
            catch (Exception ex)
            {
                // A failed load is shown, so the list is not silently left empty.
                _messageDialogManager.ShowError(ex.Message, "Erro ao atualizar");
            }
        }

        /// <summary>
        /// Opens a modal search window; returns a product only when the dialog was confirmed and a
        /// result was chosen.
        /// </summary>
        private Product? ShowProductSearchWindow()
        {
            var productSearchWindow = new ProductSearchWindow();
            var result = productSearchWindow.ShowDialog();

            if (result == true && productSearchWindow.Result != null)
            {
                return productSearchWindow.Result;
            }

            return null;
        }

        [RelayCommand]
        private void ProductSearch()
        {
            var product = ShowProductSearchWindow();

            // A cancelled search leaves the current selection and list unchanged.
            if (product is null) return;

            SelectedProduct = product;
        }

        [RelayCommand]
        private void ProductClear() => SelectedProduct = null;

        /// <summary>
        /// Generated change hook for SelectedProduct; each change restarts the debounce window.
        /// </summary>
        async partial void OnSelectedProductChanged(Product? oldValue, Product? newValue)
        {
            // fire and forget with debounce
            await RefreshLotsDebounced();
        }

        async partial void OnLotCodeChanged(string? oldValue, string newValue)
        {
            // Each edit of LotCode, such as a keystroke, restarts the 200 ms window, so typing
            // triggers one refresh.
            await RefreshLotsDebounced();
        }

        [RelayCommand]
        private async Task Close()
        {
            await Task.CompletedTask;
        }
    }
}
