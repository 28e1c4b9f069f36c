/*
 * Loads a trace tree for a chosen root from a service and shows it both as a tree and as a
 * filtered flat list. Changing SelectedRoot, Direction or MaxDepth starts a new load through
 * RefreshAsync. Changing the search text or a kind toggle only re-filters the loaded flat list
 * through NodesView. Loads share the _cts field, so a new load cancels the one before it, and
 * IsBusy controls which commands can run. InitializeAsync fills AvailableRoots and starts the
 * first load.
 */
using Backoffice.UI.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace Backoffice.UI.ViewModels;

public sealed class TraceabilityDemoVM : ObservableObject
{
    /// <summary>
    /// Every root list and trace tree comes from this single service instance.
    /// </summary>
    private readonly ITraceabilityService _service = new InMemoryTraceabilityService();

    // ---- Header controls
    public ObservableCollection<TraceRoot> AvailableRoots { get; } = new();

    private TraceRoot? _selectedRoot;
    public TraceRoot? SelectedRoot
    {
        get => _selectedRoot;
        set
        {
            // SetProperty returns false for an unchanged value, so picking the same root again
            // does not reload. The load is not awaited, and its errors show up only in StatusText.
            if (SetProperty(ref _selectedRoot, value))
                _ = RefreshAsync();
        }
    }

    public IReadOnlyList<TraceDirection> Directions { get; } = new[] { TraceDirection.Backward, TraceDirection.Forward };

    private TraceDirection _direction;
    public TraceDirection Direction
    {
        get => _direction;
        set
        {
            if (SetProperty(ref _direction, value))
                _ = RefreshAsync();
        }
    }

    /// <summary>
    /// Passed to the service as the depth limit, and any change reloads.
    /// </summary>
    private int _maxDepth = 5;
    public int MaxDepth
    {
        get => _maxDepth;
        set
        {
            if (SetProperty(ref _maxDepth, value))
                _ = RefreshAsync();
        }
    }

    // ---- Filters
    private string _searchText = "";
    public string SearchText
    {
        get => _searchText;
        set
        {
            // Search only re-runs FilterNode over nodes already loaded and never calls the
            // service.
            if (SetProperty(ref _searchText, value))
                NodesView.Refresh();
        }
    }

    private bool _showRawMaterial = true;
    public bool ShowRawMaterial { get => _showRawMaterial; set { if (SetProperty(ref _showRawMaterial, value)) NodesView.Refresh(); } }

    private bool _showWip = true;
    public bool ShowWip { get => _showWip; set { if (SetProperty(ref _showWip, value)) NodesView.Refresh(); } }

    private bool _showFinishedGood = true;
    public bool ShowFinishedGood { get => _showFinishedGood; set { if (SetProperty(ref _showFinishedGood, value)) NodesView.Refresh(); } }

    private bool _showShipment = true;
    public bool ShowShipment { get => _showShipment; set { if (SetProperty(ref _showShipment, value)) NodesView.Refresh(); } }

    private bool _showRework = true;
    public bool ShowRework { get => _showRework; set { if (SetProperty(ref _showRework, value)) NodesView.Refresh(); } }

    // ---- Lists
    public ObservableCollection<TraceNodeView> RootNodes { get; } = new();
    /// <summary>
    /// Holds every node of the loaded tree in breadth-first order, while RootNodes holds only the
    /// top node.
    /// </summary>
    public ObservableCollection<TraceNodeView> FlatNodes { get; } = new();

    public ICollectionView NodesView { get; }

    private TraceNodeView? _selectedNode;
    public TraceNodeView? SelectedNode
    {
        get => _selectedNode;
        set => SetProperty(ref _selectedNode, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // The CanExecute check of each command reads IsBusy, so every command must be
                // queried again when IsBusy changes.
                RefreshCommand.NotifyCanExecuteChanged();
                CancelCommand.NotifyCanExecuteChanged();
                ExportCsvCommand.NotifyCanExecuteChanged();
                BlockSelectedCommand.NotifyCanExecuteChanged();
            }
        }
    }

    private string _busyText = "Loading…";
    public string BusyText
    {
        get => _busyText;
        private set => SetProperty(ref _busyText, value);
    }

    private int _progress;
    public int Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    /// <summary>
    /// Belongs to the newest RefreshAsync run and is cleared only in that run's finally block.
    /// </summary>
    private CancellationTokenSource? _cts;

    private string _statusText = "Ready";
    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    private string _filteredCountText = "";
    public string FilteredCountText
    {
        get => _filteredCountText;
        private set => SetProperty(ref _filteredCountText, value);
    }

    // ---- Commands (MVVM Toolkit)

    public AsyncRelayCommand RefreshCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand ExportCsvCommand { get; }
    public RelayCommand BlockSelectedCommand { get; }

    public TraceabilityDemoVM()
    {
        // Filtering goes through the default view of FlatNodes, so FilterNode decides what every
        // control bound to NodesView shows.
        NodesView = CollectionViewSource.GetDefaultView(FlatNodes);
        NodesView.Filter = FilterNode;

        // Refreshing the view raises this event, so the shown/total text keeps up with both
        // reloads and filter changes.
        NodesView.CollectionChanged += (_, __) => UpdateCounts();

        RefreshCommand = new AsyncRelayCommand(RefreshAsync, () => !IsBusy);
        CancelCommand = new RelayCommand(Cancel, () => IsBusy);
        ExportCsvCommand = new RelayCommand(ExportCsv, () => !IsBusy && FlatNodes.Count > 0);
        BlockSelectedCommand = new RelayCommand(BlockSelected, () => !IsBusy && SelectedNode is not null);
    }

    public async Task InitializeAsync()
    {
        using var initCts = new CancellationTokenSource();

        // Nothing cancels this token, so the call can only complete or throw.
        var roots = await _service.GetRootsAsync(initCts.Token);

        AvailableRoots.Clear();
        foreach (var r in roots)
            AvailableRoots.Add(r);

        // Setting the property starts the first load. If there are no roots it stays null, and
        // RefreshAsync returns at once.
        SelectedRoot = AvailableRoots.FirstOrDefault();
    }

    private bool FilterNode(object obj)
    {
        if (obj is not TraceNodeView n) return false;

        // Kind toggles are checked first, so a hidden kind stays hidden even when it matches the
        // search.
        if (!KindAllowed(n.Kind)) return false;

        // For example, "  ab " becomes "ab" and matches the ItemCode "XAB-1", because the
        // comparison ignores case.
        var q = (SearchText ?? "").Trim();
        if (q.Length == 0) return true;

        // A null field gives a null index, and null >= 0 is false, so empty fields never match.
        bool Contains(string? s, string q) =>
            s?.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;

        return Contains(n.ItemCode, q)
            || Contains(n.LotOrSerial, q)
            || Contains(n.Location, q)
            || Contains(n.Partner, q)
            || Contains(n.OrderNo, q)
            || Contains(n.Step, q)
            || Contains(n.DocNo, q)
            || Contains(n.Kind.ToString(), q);
    }

    /// <summary>
    /// Kinds that have no toggle are always shown.
    /// </summary>
    private bool KindAllowed(NodeKind kind) => kind switch
    {
        NodeKind.RawMaterial => ShowRawMaterial,
        NodeKind.Wip => ShowWip,
        NodeKind.FinishedGood => ShowFinishedGood,
        NodeKind.Shipment => ShowShipment,
        NodeKind.Rework => ShowRework,
        _ => true
    };

    private async Task RefreshAsync()
    {
        if (SelectedRoot is null) return;

        // Cancels any load still running before this run takes over _cts.
        Cancel();
        var cts = _cts = new CancellationTokenSource();

        IsBusy = true;
        BusyText = "Building trace graph…";
        StatusText = "Loading…";
        Progress = 0;

        try
        {
            // Progress<T> posts its callbacks to the context it was created on, so it must be
            // created on the UI thread to update Progress there.
            var progress = new Progress<int>(p => Progress = p);

            var rootDto = await _service.GetTraceAsync(SelectedRoot.Id, Direction, MaxDepth, progress, _cts.Token);

            // The lists are cleared only after the service returns, so a canceled or failed load
            // keeps the previous results.
            RootNodes.Clear();
            FlatNodes.Clear();

            var rootView = Map(rootDto);
            RootNodes.Add(rootView);

            foreach (var n in Flatten(rootView))
                FlatNodes.Add(n);

            NodesView.Refresh();
            UpdateCounts();

            // Selects the top node after each successful load.
            SelectedNode = rootView;

            StatusText = $"Loaded {FlatNodes.Count} node(s).";
        }
        catch (OperationCanceledException)
        {
            StatusText = "Canceled.";
        }
        catch (Exception ex)
        {
            // Other errors are not rethrown, and only their message is kept.
            StatusText = "Error: " + ex.Message;
        }
        finally
        {
            // Only the newest run releases the busy state and the token source field.
            if (_cts == cts)
            {
                IsBusy = false;
                Progress = 0;
                _cts = null;
            }
            // Each run disposes its own source, including a superseded run whose field slot a
            // newer run has taken.
            cts.Dispose();
        }
    }

    private void Cancel()
    {
        // Only signals the token, and the owning run resets IsBusy in its finally block.
        _cts?.Cancel();
    }

    private void ExportCsv()
    {
    }

    private void BlockSelected()
    {
        if (SelectedNode is null) return;
        // Only the view node changes and nothing goes to the service, so the next reload takes
        // IsBlocked from the data again.
        SelectedNode.IsBlocked = true;
        NodesView.Refresh();
        StatusText = $"Blocked: {SelectedNode.ItemCode} {SelectedNode.LotOrSerial}";
    }

    private void UpdateCounts()
    {
        var total = FlatNodes.Count;
        // Counts by walking the view, which applies FilterNode to each node.
        var shown = NodesView.Cast<object>().Count();
        FilteredCountText = $"Showing {shown} / {total}";
    }

    /// <summary>
    /// Copies the DTO tree into view nodes by recursion, one call per node, keeping the child
    /// order.
    /// </summary>
    private static TraceNodeView Map(TraceNodeDto dto)
    {
        var v = new TraceNodeView
        {
            Id = dto.Id,
            Kind = dto.Kind,
            ItemCode = dto.ItemCode,
            LotOrSerial = dto.LotOrSerial,
            Qty = dto.Qty,
            Uom = dto.Uom,
            Location = dto.Location,
            Timestamp = dto.Timestamp,
            Partner = dto.Partner,
            OrderNo = dto.OrderNo,
            Step = dto.Step,
            DocNo = dto.DocNo,
            IsBlocked = dto.IsBlocked
        };

        foreach (var c in dto.Children)
            v.Children.Add(Map(c));

        return v;
    }

    /// <summary>
    /// Yields lazily in breadth-first order. For a root R with children A and B, where A has a
    /// child C, it yields R, A, B, C.
    /// </summary>
    private static IEnumerable<TraceNodeView> Flatten(TraceNodeView root)
    {
        // BFS flatten
        var q = new Queue<TraceNodeView>();
        q.Enqueue(root);
        while (q.Count > 0)
        {
            var n = q.Dequeue();
            yield return n;
            foreach (var c in n.Children) q.Enqueue(c);
        }
    }
}


// ======= Backend contract (UI consumes this) =======

public sealed record TraceNodeDto(
    string Id,
    NodeKind Kind,
    string ItemCode,
    string LotOrSerial,
    decimal Qty,
    string Uom,
    string Location,
    DateTime Timestamp,
    string Partner,
    string OrderNo,
    string Step,
    string DocNo,
    bool IsBlocked,
    IReadOnlyList<TraceNodeDto> Children
);

/// <summary>
/// RefreshAsync sends Id to the service, and this view model never reads DisplayName.
/// </summary>
public sealed record TraceRoot(string Id, string DisplayName);
