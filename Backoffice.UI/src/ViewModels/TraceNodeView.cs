/*
 * Represents one bindable node of a tree: identifying fields are fixed at creation, and a blocked
 * flag raises change notifications for itself and its badge text.
 */
using System;
using Backoffice.UI.Enums;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Backoffice.UI.ViewModels;

public sealed class TraceNodeView : ObservableObject
{
    private bool _isBlocked;

    public required string Id { get; init; }

    public required NodeKind Kind { get; init; }

    public required string ItemCode { get; init; }

    public required string LotOrSerial { get; init; }

    public required decimal Qty { get; init; }

    public required string Uom { get; init; }

    public required string Location { get; init; }

    public required DateTime Timestamp { get; init; }

    public required string Partner { get; init; }

    public required string OrderNo { get; init; }

    public required string Step { get; init; }

    public required string DocNo { get; init; }

    public bool IsBlocked
    {
        get => _isBlocked;
        set
        {
            // SetProperty returns false when the value is unchanged, so the badge notification
            // fires only on a real change; BlockedBadge has no backing field, so without it bound
            // views would keep the stale text.
            if (SetProperty(ref _isBlocked, value))
            {
                OnPropertyChanged(nameof(BlockedBadge));
            }
        }
    }

    public string QtyText => $"{Qty} {Uom}";

    public string BlockedBadge => IsBlocked ? "BLOCKED" : string.Empty;

    /// <summary>
    /// Children nest further nodes, forming the tree.
    /// </summary>
    public ObservableCollection<TraceNodeView> Children { get; } = new();
}
