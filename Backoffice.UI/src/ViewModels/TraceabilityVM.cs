/*
 * Backs a traceability screen: from a trade lot code, an optional product and a direction, it
 * builds a tree of stock movements for the matching finished-product lots and publishes it in
 * Items with a one-line summary. Changes to the product, lot code or direction each pass through a
 * 200 ms debouncer into RefreshLots. RefreshLots cancels any refresh still running, loads the tree
 * off the UI thread, and swaps Items on the UI thread only if its own token is still live.
 * Backward tracing walks from each input movement of a lot to the earlier entries and production
 * inputs that fed it; forward tracing walks from the earliest real-location entry to later
 * movements and into the real-location entries of a production document. Both walks query the
 * inventory service once per expanded node and stop at movements already seen. The search commands
 * set the lot code or product, which in turn triggers a refresh.
 */
using Backoffice.UI.Enums;
using Backoffice.UI.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Data.Entities.Enums;
using Shared.Client.Wpf.BackofficeWindows;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Interfaces;
using Shared.Ui.Interfaces;
using System.Collections.ObjectModel;

namespace Backoffice.UI.ViewModels
{
    public partial class TraceabilityVM : ObservableObject
    {
        private readonly IProductionBatchService _productionBatchService;
        private readonly IDocumentService _documentService;
        private readonly IInventoryService _inventoryService;
        private readonly ILotService _lotService;
        /// <summary>
        /// Used only to show the error message when a refresh throws.
        /// </summary>
        private readonly IMessageDialogService _messageDialogManager;
        private readonly IProductService _productService;
        /// <summary>
        /// Moves the Items swap and the summary updates onto the UI thread, since the loading code
        /// resumes off it after ConfigureAwait(false).
        /// </summary>
        private readonly IUIThreadHelper _uiThreadHelper;
        /// <summary>
        /// Holds the token of the refresh currently running; each RefreshLots call cancels,
        /// disposes and replaces it under _refreshCtsLock, so only the newest refresh may write
        /// Items.
        /// </summary>
        private CancellationTokenSource? _refreshCts;
        /// <summary>
        /// Wraps RefreshLots so a burst of filter changes produces a single call;
        /// RefreshLotsDebounced awaits whatever task it hands back.
        /// </summary>
        private readonly ThrottleDebounce.RateLimitedFunc<Task> _refreshLotsDebounced;

        // Resumo para a UI: filtro aplicado ao escopo
        private int _lastRootCount = 0;
        /// <summary>
        /// Both counts are written only on the UI thread, together with Items, and are read by
        /// ScopeSummary; they keep the values of the last completed refresh until the next swap or
        /// clear.
        /// </summary>
        private int _lastNodeCount = 0;

        /// <summary>
        /// Optional filter: its Id narrows the lot query in both directions, and null means all
        /// products.
        /// </summary>
        [ObservableProperty] private Product? selectedProduct;
        /// <summary>
        /// Matched by the lot service against trade lot codes; a blank or whitespace value clears
        /// the results instead of querying.
        /// </summary>
        [ObservableProperty] private string tradeLotCode = string.Empty;
        [ObservableProperty] private TraceDirection traceDirection = TraceDirection.Backward;
        /// <summary>
        /// Whatever the grid reports as selected; SelectedLot is derived from it and is null when
        /// the row carries no TraceabilityLot.
        /// </summary>
        [ObservableProperty] private object? selectedRow;
        [ObservableProperty] private TraceabilityLot? selectedLot;

        /// <summary>
        /// Root nodes of the current tree, one per lot code; RefreshLots replaces them as a whole
        /// on the UI thread.
        /// </summary>
        public ObservableCollection<TraceabilityLot> Items { get; } = new();

        public TraceabilityVM(
            IDocumentService documentService,
            IInventoryService inventoryService,
            ILotService lotService,
            IMessageDialogService messageDialogManager,
            IProductionBatchService productionBatchService,
            IProductService productService,
            IUIThreadHelper uiThreadHelper)
        {
            _documentService = documentService;
            _inventoryService = inventoryService;
            _lotService = lotService;
            _messageDialogManager = messageDialogManager;
            _productionBatchService = productionBatchService;
            _productService = productService;
            _uiThreadHelper = uiThreadHelper;

            // atualiza o resumo quando a coleção troca (após refresh)
            Items.CollectionChanged += Items_CollectionChanged;

            // Qualquer mudança em filtros gera 1 reload ~200 ms após a última mudança
            _refreshLotsDebounced = ThrottleDebounce.Debouncer.Debounce(RefreshLots, TimeSpan.FromMilliseconds(200));

            // The first refresh runs at once, without the debounce; with the default empty lot
            // code it only clears the collection and zeroes the counts.
            _ = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            await RefreshLots();
        }

        /// <summary>
        /// Accepts either the lot itself or a row wrapper that exposes the lot through a public
        /// DataItem property, read by reflection; anything else, including a DataItem of another
        /// type, yields null.
        /// </summary>
        private static TraceabilityLot? ExtractTraceabilityLot(object? row)
        {
            if (row is null)
                return null;

            if (row is TraceabilityLot directLot)
                return directLot;

            var rowType = row.GetType();

            // DevExpress: RowData.DataItem normalmente publica o objeto da linha
            var dataItemProperty = rowType.GetProperty("DataItem");
            if (dataItemProperty != null)
            {
                if (dataItemProperty.GetValue(row) is TraceabilityLot dataItemLot)
                    return dataItemLot;
            }

            return null;
        }

        /// <summary>
        /// Runs for every Clear and Add, so during a swap the summary is raised once per item; the
        /// counts shown change only when RefreshLots sets them at the end.
        /// </summary>
        private void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ScopeSummary));
        }

        /// <summary>
        /// Raised only when the value actually changes; the summary updates at once, while the
        /// reload waits for the debounce.
        /// </summary>
        async partial void OnSelectedProductChanged(Product? oldValue, Product? newValue)
        {
            OnPropertyChanged(nameof(ScopeSummary));
            await RefreshLotsDebounced();
        }

        async partial void OnTradeLotCodeChanged(string? oldValue, string newValue)
        {
            OnPropertyChanged(nameof(ScopeSummary));
            await RefreshLotsDebounced();
        }

        /// <summary>
        /// Both option properties are raised again so the bound controls follow the new direction,
        /// even when TraceDirection is set directly.
        /// </summary>
        partial void OnTraceDirectionChanged(TraceDirection oldValue, TraceDirection newValue)
        {
            OnPropertyChanged(nameof(IsBackward));
            OnPropertyChanged(nameof(IsForward));
            OnPropertyChanged(nameof(ScopeSummary));
            _ = RefreshLotsDebounced();
        }

        partial void OnSelectedRowChanged(object? oldValue, object? newValue)
        {
            SelectedLot = ExtractTraceabilityLot(newValue);
        }

        // Filtro de direção
        public bool IsBackward
        {
            get => TraceDirection == TraceDirection.Backward;
            set
            {
                // Ignoring false keeps the unchecking of one option from changing the direction;
                // only checking an option selects it.
                if (!value) return;
                // Checking the option that is already active changes nothing and queues no
                // refresh.
                if (TraceDirection != TraceDirection.Backward)
                {
                    TraceDirection = TraceDirection.Backward;
                }
            }
        }

        public bool IsForward
        {
            get => TraceDirection == TraceDirection.Forward;
            set
            {
                if (!value) return;
                if (TraceDirection != TraceDirection.Forward)
                {
                    TraceDirection = TraceDirection.Forward;
                }
            }
        }

        // Texto humano do escopo aplicado
        public string ScopeSummary
        {
            get
            {
                var dir = TraceDirection == TraceDirection.Backward ? "Para trás" : "Para frente";
                var lote = string.IsNullOrWhiteSpace(TradeLotCode) ? "-" : TradeLotCode.Trim();
                var prod = SelectedProduct?.Name ?? "Todos";
                return $"Direção: {dir} · Lote: {lote} · Produto: {prod} · Lotes: {_lastRootCount} · Movimentos: {_lastNodeCount}";
            }
        }

        private async Task RefreshLotsDebounced()
        {
            // Invoke may hand back no task, which is treated as already complete; otherwise the
            // caller awaits the debounced run.
            await (_refreshLotsDebounced.Invoke() ?? Task.CompletedTask);
        }

        private readonly object _refreshCtsLock = new();

        /// <summary>
        /// Runs one full load for the current filters: it claims a new token, then either clears or
        /// loads, and swaps Items only if no newer call has started. Any exception other than
        /// cancellation of the load ends in an error dialog.
        /// </summary>
        private async Task RefreshLots()
        {
            try
            {
                CancellationToken ct;
                lock (_refreshCtsLock)
                {
                    // Cancelling first makes an older refresh that is still loading stop at its
                    // next token check, or drop its result before the swap.
                    _refreshCts?.Cancel();
                    _refreshCts?.Dispose();
                    _refreshCts = new CancellationTokenSource();
                    ct = _refreshCts.Token;
                }

                // Snapshot dos filtros (evita inconsistência se o usuário mudar algo no meio)
                var tradeLotCode = TradeLotCode;
                // The product filter is not copied here; the load methods read SelectedProduct
                // when they build their lot query.
                var direction = TraceDirection;

                // Se não houver lote, limpa a coleção na UI
                if (string.IsNullOrWhiteSpace(tradeLotCode))
                {
                    // Items is bound to the view, so it is only touched through the UI thread
                    // helper, even on this early path.
                    await _uiThreadHelper.RunOnUIThreadAsync(() =>
                    {
                        Items.Clear();
                        _lastRootCount = 0;
                        _lastNodeCount = 0;
                        OnPropertyChanged(nameof(ScopeSummary));
                    });
                    return;
                }

                // Carrega a árvore completa em background
                List<TraceabilityLot> nodes;
                try
                {
                    // Both loaders return root nodes grouped by lot code; only the direction of
                    // the walk differs.
                    if (direction == TraceDirection.Backward)
                    {
                        nodes = await GetFinishedProductsBackwardAsync(tradeLotCode, ct)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        nodes = await GetFinishedProductsForwardAsync(tradeLotCode, ct)
                            .ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    return; // refresh foi cancelado por nova mudança de filtro
                }

                // Se entre o carregamento e o swap houve outro refresh, descarta este resultado
                if (ct.IsCancellationRequested)
                    return;

                // Computa o resumo fora da UI
                int rootCount = nodes.Count;
                // Counted before the UI dispatch so the recursive walk does not run on the UI
                // thread.
                int nodeCount = CountNodes(nodes);

                // Um único swap na UI thread (evita Clear+Add visível)
                await _uiThreadHelper.RunOnUIThreadAsync(() =>
                {
                    // A newer refresh may have started after the check above; it owns Items then.
                    if (ct.IsCancellationRequested)
                        return;

                    // Clear and Add on the existing collection keep the same instance bound to the
                    // view.
                    Items.Clear();
                    foreach (var n in nodes)
                        Items.Add(n);

                    _lastRootCount = rootCount;
                    _lastNodeCount = nodeCount;
                    OnPropertyChanged(nameof(ScopeSummary));
                });
            }
            catch (Exception ex)
            {
                // Only the message is shown; a failure before the swap leaves the previous Items
                // and counts in place.
                _messageDialogManager.ShowError(ex.Message, "Erro ao atualizar");
            }
        }

        /// <summary>
        /// Counts every node, roots included: 2 roots with 3 children each, and one grandchild
        /// under each child, give 2 + 6 + 6 = 14.
        /// </summary>
        private static int CountNodes(IEnumerable<TraceabilityLot> roots)
        {
            int Walk(IEnumerable<TraceabilityLot> lots)
            {
                int count = 0;
                foreach (var lot in lots)
                {
                    count++;
                    // Null or empty Children end the descent for that branch.
                    if (lot.Children != null && lot.Children.Count > 0)
                        count += Walk(lot.Children);
                }
                return count;
            }

            return Walk(roots);
        }

        /// <summary>
        /// Builds the node for a movement and attaches what fed it. A production entry into a real
        /// location gets the virtual inputs of the same document as children. Any other movement
        /// gets the earlier entries into its FromLocation as children. With neither, the node is a
        /// leaf; a movement reached a second time in the same walk is a leaf too, so loops end.
        /// </summary>
        private async Task<TraceabilityLot> BuildBackwardTraceAsync(StockMovement movement, CancellationToken ct, HashSet<Guid?> visited)
        {
            ct.ThrowIfCancellationRequested();
            var _ = movement.Customer; // forçar carregamento
            var __ = movement.Supplier; // forçar carregamento
            // The node is filled before the visited check, so a repeat still shows its document
            // and quantity, only without children; Quantity is made positive so inputs and outputs
            // read alike.
            var traceabilityLot = new TraceabilityLot
            {
                Name = movement.Document.Barcode,
                Document = movement.Document,
                Product = movement.Product,
                Customer = movement.Customer,
                Supplier = movement.Supplier,
                Date = movement.Date,
                Lot = movement.Lot,
                Quantity = Math.Abs(movement.Quantity),
                OriginLocation = movement.FromLocation,
                DestinationLocation = movement.ToLocation
            };
            // visited is keyed on the movement Id and shared by the whole recursion from one root
            // movement, so the same movement can still appear fully expanded under another root.
            if (!visited.Add(movement.Id))
                return traceabilityLot;

            // Verifica se é uma entrada de produção (LP) - ou seja, vem de uma localização virtual
            if (movement.Document.DocumentTypeId == DocumentType.LPId && !movement.Location.IsVirtual)
            {
                // All movements of the production document are fetched, virtual ones included,
                // because the children sought here are entries into virtual locations.
                var inventoryFilter = new InventoryFilter
                {
                    DocumentId = movement.Document.Id,
                    IncludeVirtual = true // Para incluir movimentos virtuais da produção
                };
                // For a finished-product lot the query is narrowed to movements tied to that
                // output lot; other lot types, or no lot, keep the whole document.
                if (movement.Lot?.LotTypeId == LotType.FinishedProductId)
                    inventoryFilter.OutputLotId = movement.Lot?.Id;
                var stockMovements = await _inventoryService.GetStockHistoryAsync(inventoryFilter)
                    .ConfigureAwait(false);
                // When the movement has a production batch, only movements of that same batch are
                // kept, and movements without a batch are dropped.
                if (movement.ProductionBatch != null)
                    stockMovements = stockMovements
                        .Where(cm => cm.ProductionBatch != null && cm.ProductionBatch.Id == movement.ProductionBatch.Id)
                        .ToList();
                var stockMovementsVirtual = stockMovements.Where(cm => cm.Direction == StockMovementDirection.Input && //Apenas entradas
                    cm.ToLocation?.IsVirtual == true) // Movimentos virtuais
                    .ToList();
                foreach (var cm in stockMovementsVirtual)
                {
                    ct.ThrowIfCancellationRequested();
                    var lt = await BuildBackwardTraceAsync(cm, ct, visited).ConfigureAwait(false);
                    traceabilityLot.Children.Add(lt);
                }
            }
            else if (movement.FromLocation != null)
            {
                // Looks up where this stock came from: the history of the same product, lot code
                // and handling unit at the location the movement left.
                var stockHistoryFilter = new InventoryFilter
                {
                    ProductId = movement.Product.Id,
                    LotCode = movement.Lot?.Code,
                    LocationId = movement.FromLocation?.Id,
                    HandlingUnitId = movement.HandlingUnit?.Id,
                };
                var stockMovements = await _inventoryService.GetStockHistoryAsync(stockHistoryFilter)
                    .ConfigureAwait(false);
                // Filtra as entradas anteriores no FromLocation do movimento atual que não vêm da localização atual
                var stockMovementsProcurados = stockMovements
                    .Where(cm => cm.Direction == StockMovementDirection.Input && cm.Date <= movement.Date) // Apenas entradas
                    .Where(cm => cm.CounterpartLocation == null || cm.CounterpartLocation.Id != movement.Location.Id)
                    .ToList();
                // Only entries dated at or before this movement qualify, so each step goes back in
                // time or stays at the same instant; the visited set ends cycles among movements
                // with the same date.
                foreach (var cm in stockMovementsProcurados)
                {
                    ct.ThrowIfCancellationRequested();
                    var lt = await BuildBackwardTraceAsync(cm, ct, visited).ConfigureAwait(false);
                    traceabilityLot.Children.Add(lt);
                }
            }

            return traceabilityLot;
        }

        /// <summary>
        /// Finds finished-product lots whose trade lot matches the search, optionally of the
        /// selected product, and returns one root per distinct lot code within each trade lot,
        /// holding a backward tree for every input movement of those lots.
        /// </summary>
        private async Task<List<TraceabilityLot>> GetFinishedProductsBackwardAsync(string tradeLotCode, CancellationToken ct = default)
        {
            var result = new List<TraceabilityLot>();
            var lotFilter = new LotFilter
            {
                LotTypeId = LotType.FinishedProductId, // Filtra apenas lotes de produtos acabados
                ProductId = SelectedProduct?.Id,
                TradeLotCodeSearch = tradeLotCode
            };
            // The TradeLot navigation is requested so the grouping below can key on the loaded
            // object.
            var lotsPerTradeLot = await _lotService.GetAllAsync(lotFilter, new[] { "TradeLot" })
                .ConfigureAwait(false);

            // Agrupa os lotes por TradeLot (partida) - Código único + Produto
            var tradeLotsDict = lotsPerTradeLot
                .GroupBy(l => l.TradeLotId)
                .ToDictionary(g => g.First().TradeLot, g => g.ToList());
            foreach (var (tradeLot, lots) in tradeLotsDict)
            {
                ct.ThrowIfCancellationRequested();
                // Agrupa cada partida pelos diferentes códigos de lote (Variação)
                var lotesPorCodigo = lots
                    .GroupBy(l => l.Code)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Lots of one trade lot that share a code are merged under a single root node.
                foreach (var (codigoLote, lotes) in lotesPorCodigo)
                {
                    ct.ThrowIfCancellationRequested();
                    // Root nodes carry only a Name; the document, product and quantity fields stay
                    // unset.
                    var rtl = new TraceabilityLot
                    {
                        Name = codigoLote // Um lote (TradeLot + variação)
                    };

                    foreach (var lote in lotes)
                    {
                        ct.ThrowIfCancellationRequested();
                        var stockMoveFilter = new InventoryFilter
                        {
                            LotCode = lote.Code,
                            ProductId = lote.ProductId,
                            IncludeVirtual = true // Para incluir movimentos virtuais da produção
                        };
                        var stockMovements = await _inventoryService.GetStockHistoryAsync(stockMoveFilter)
                            .ConfigureAwait(false);
                        // Inputs are walked newest first, so the latest entry of the lot appears
                        // first under the root.
                        var stockMovementsInput = stockMovements.Where(sm => sm.Direction == StockMovementDirection.Input)
                            .OrderByDescending(sm => sm.Date)
                            .ToList();
                        foreach (var stockMovement in stockMovementsInput)
                        {
                            ct.ThrowIfCancellationRequested();
                            // A fresh visited set for each input movement gives each one a
                            // complete tree, even when trees overlap.
                            var traceabilityLot = await BuildBackwardTraceAsync(stockMovement, ct, new HashSet<Guid?>()).ConfigureAwait(false);
                            rtl.Children.Add(traceabilityLot);
                        }

                    }
                    // Codes whose lots have no input movements produce no root, so a search can
                    // return fewer roots than lot codes.
                    if (rtl.Children.Count > 0)
                    {
                        result.Add(rtl);
                    }

                }


            }
            return result;
        }

        /// <summary>
        /// Uses the same lot lookup and grouping as the backward loader, but each lot's trees start
        /// at its entries into real locations, oldest first, and follow the stock onward.
        /// </summary>
        private async Task<List<TraceabilityLot>> GetFinishedProductsForwardAsync(string tradeLotCode, CancellationToken ct = default)
        {
            var result = new List<TraceabilityLot>();
            var lotFilter = new LotFilter
            {
                LotTypeId = LotType.FinishedProductId, // Filtra apenas lotes de produtos acabados
                ProductId = SelectedProduct?.Id,
                TradeLotCodeSearch = tradeLotCode
            };
            var lotsPerTradeLot = await _lotService.GetAllAsync(lotFilter, new[] { "TradeLot" })
                .ConfigureAwait(false);

            // Agrupa os lotes por TradeLot (partida) - Código único + Produto
            var tradeLotsDict = lotsPerTradeLot
                .GroupBy(l => l.TradeLotId)
                .ToDictionary(g => g.First().TradeLot, g => g.ToList());
            foreach (var (tradeLot, lots) in tradeLotsDict)
            {
                ct.ThrowIfCancellationRequested();
                // Agrupa cada partida pelos diferentes códigos de lote (Variação)
                var lotesPorCodigo = lots
                    .GroupBy(l => l.Code)
                    .ToDictionary(g => g.Key, g => g.ToList());

                foreach (var (codigoLote, lotes) in lotesPorCodigo)
                {
                    ct.ThrowIfCancellationRequested();
                    var rtl = new TraceabilityLot
                    {
                        Name = codigoLote // Um lote (TradeLot + variação)
                    };

                    foreach (var lote in lotes)
                    {
                        ct.ThrowIfCancellationRequested();
                        var stockMoveFilter = new InventoryFilter
                        {
                            LotCode = lote.Code,
                            ProductId = lote.ProductId,
                            IncludeVirtual = true // Para incluir movimentos virtuais da produção
                        };
                        var stockMovements = await _inventoryService.GetStockHistoryAsync(stockMoveFilter)
                            .ConfigureAwait(false);
                        var stockMovementsInput = stockMovements
                            .Where(m => m.Direction == StockMovementDirection.Input &&
                                    m.ToLocation != null &&
                                    !m.ToLocation.IsVirtual) // Apenas movimentos de entrada em localizações reais
                            .OrderBy(m => m.Date) // Ordena pela data mais antiga para mais recente
                            .ToList();

                        if (stockMovementsInput.Count == 0)
                        {
                            // Caso não encontre nenhuma entrada, verifica se houve alguma saída (ajuste negativo, etc)
                            var firstStockMovement = stockMovements.OrderBy(m => m.Date).FirstOrDefault();
                            // The fallback takes the earliest movement of the full history,
                            // virtual movements and outputs included; a lot with no history at all
                            // contributes nothing.
                            if (firstStockMovement != null)
                            {
                                stockMovementsInput.Add(firstStockMovement);
                            }
                        }

                        // Usa HashSet para rastrear movimentos já processados (evita duplicatas)
                        var movimentosProcessados = new HashSet<string>();

                        // The key set is shared by all starting movements of this lot, so a
                        // transition already expanded from an earlier start is a leaf when reached
                        // again; a new set is made for the next lot.
                        foreach (var firstInput in stockMovementsInput)
                        {
                            ct.ThrowIfCancellationRequested();
                            var traceabilityLot = await BuildForwardTraceAsync(firstInput, ct, movimentosProcessados).ConfigureAwait(false);
                            rtl.Children.Add(traceabilityLot);
                        }


                    }
                    if (rtl.Children.Count > 0)
                    {
                        result.Add(rtl);
                    }

                }


            }
            return result;
        }

        /// <summary>
        /// Builds the node for a movement and attaches where its stock went next, stopping at
        /// transitions already expanded in this lot's walk through a composite key rather than an
        /// Id. Unlike the backward builder, it leaves Customer and Supplier unset.
        /// </summary>
        private async Task<TraceabilityLot> BuildForwardTraceAsync(StockMovement movement, CancellationToken ct, HashSet<string> visited)
        {
            ct.ThrowIfCancellationRequested();
            var traceabilityLot = new TraceabilityLot
            {
                Name = movement.Document.Barcode,
                Document = movement.Document,
                Product = movement.Product,
                Date = movement.Date,
                Lot = movement.Lot,
                Quantity = Math.Abs(movement.Quantity),
                OriginLocation = movement.FromLocation,
                DestinationLocation = movement.ToLocation
            };

            // Chave composta para identificar a transição de forma única
            string key = $"{movement.Document.Id}:{movement.Date:O}:" +
                         $"{movement.Product.Id}:{movement.Lot?.Id}:{movement.FromLocation?.Id}:{movement.ToLocation?.Id}:{movement.Quantity}:{movement.Direction}";
            // The key joins document, round-trip date, product, lot, both locations, signed
            // quantity and direction with colons; a null lot or location contributes an empty
            // segment.
            if (!visited.Add(key))
            {
                return traceabilityLot;
            }


            // Verifica se é uma saída de produção (LP) - ou seja, o produto está indo para o virtual
            if (movement.Document.DocumentTypeId == DocumentType.LPId && movement.ToLocation?.IsVirtual == true)
            {
                // Busca os movimentos do mesmo documento de produção
                var inventoryFilter = new InventoryFilter
                {
                    DocumentId = movement.Document.Id,
                    IncludeVirtual = true // Para incluir movimentos virtuais da produção
                };
                // Every movement of the production document, virtual ones included, is fetched so
                // its entries into real locations can be picked out as children.
                var stockMovements = await _inventoryService.GetStockHistoryAsync(inventoryFilter)
                    .ConfigureAwait(false);
                // Restricting to the same production batch keeps movements of other batches in the
                // document out of this branch.
                if (movement.ProductionBatch != null)
                    stockMovements = stockMovements
                        .Where(m => m.ProductionBatch != null && m.ProductionBatch.Id == movement.ProductionBatch.Id)
                        .ToList();
                var movementsReal = stockMovements
                    .Where(m => m.Direction == StockMovementDirection.Input &&
                            m.ToLocation != null &&
                            !m.ToLocation.IsVirtual) // Apenas movimentos de entrada em localizações reais (não virtuais)
                    .OrderBy(m => m.Date) // Ordena pela data mais antiga para mais recente
                    .ToList();
                foreach (var mv in movementsReal)
                {
                    ct.ThrowIfCancellationRequested();
                    var lt = await BuildForwardTraceAsync(mv, ct, visited).ConfigureAwait(false);
                    traceabilityLot.Children.Add(lt);
                }
                return traceabilityLot; // Encerra a recursão, pois o produto já foi consumido na produção.
            }

            // A movement with no destination, or one into a virtual location outside a production
            // document, ends the branch.
            if (movement.ToLocation == null)
                return traceabilityLot;
            if (movement.ToLocation.IsVirtual)
                return traceabilityLot;

            // Follows the stock at its destination: the history of the same product, lot code and
            // handling unit there, virtual movements included.
            var stockMoveFilter = new InventoryFilter
            {
                ProductId = movement.Product.Id,
                LotCode = movement.Lot?.Code,
                LocationId = movement.ToLocation.Id,
                HandlingUnitId = movement.HandlingUnit?.Id,
                IncludeVirtual = true // Para incluir movimentos virtuais da produção
            };
            var nextMovements = await _inventoryService.GetStockHistoryAsync(stockMoveFilter)
                .ConfigureAwait(false);

            // Filtra apenas movimentos futuros à data atual
            nextMovements = nextMovements
                .Where(m => m.Direction == StockMovementDirection.Output || m.Document.DocumentTypeId == DocumentType.EXId)
                .Where(m => m.Date >= movement.Date) // Apenas movimentos posteriores
                .OrderBy(m => m.Date) // Ordena pela data mais antiga para mais recente
                .ToList();

            // Kept are outputs, plus any movement whose document is of the EX type whatever its
            // direction, dated at or after this one and taken oldest first; each is expanded
            // recursively with the same key set.
            foreach (var nextMovement in nextMovements)
            {

                ct.ThrowIfCancellationRequested();
                var traceabilityLotNext = await BuildForwardTraceAsync(nextMovement, ct, visited).ConfigureAwait(false);
                traceabilityLot.Children.Add(traceabilityLotNext);

            }

            return traceabilityLot;
        }

        /// <summary>
        /// Setting the code to empty makes the next refresh clear Items and zero the counts.
        /// </summary>
        [RelayCommand]
        private void TradeLotClear()
        {
            TradeLotCode = string.Empty;
        }

        /// <summary>
        /// Opens the trade lot search dialog modally; only a false dialog result or no chosen lot
        /// leaves the code unchanged, and any chosen code goes through the debounced refresh.
        /// </summary>
        [RelayCommand]
        private void TradeLotSearch()
        {
            var tradeLotSearchWindow = new TradeLotSearchWindow();
            var result = tradeLotSearchWindow.ShowDialog();
            if (result == false || tradeLotSearchWindow.Result == null)
                return;
            TradeLotCode = tradeLotSearchWindow.Result.Code;
        }

        /// <summary>
        /// Returns the product only when the dialog was confirmed with a selection; cancelling or
        /// closing yields null.
        /// </summary>
        private Product? ShowProductSearchWindow()
        {
            var win = new ProductSearchWindow();
            var result = win.ShowDialog();
            if (result == true && win.Result is not null)
                return win.Result;
            return null;
        }

        /// <summary>
        /// A cancelled search keeps the current product rather than clearing it; ProductClear is
        /// the way to drop the filter.
        /// </summary>
        [RelayCommand]
        private void ProductSearch()
        {
            var selectedProduct = ShowProductSearchWindow();
            if (selectedProduct is null)
                return;
            SelectedProduct = selectedProduct;
        }

        [RelayCommand]
        private void ProductClear()
        {
            SelectedProduct = null;
        }

        /// <summary>
        /// Completes immediately without changing any state.
        /// </summary>
        [RelayCommand]
        private async Task Close()
        {
            await Task.CompletedTask;
        }
    }
}
