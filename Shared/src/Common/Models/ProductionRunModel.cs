/*
 * Presents a production run. The constructor wraps the entity's products, supplies and batches in
 * model collections. It then wires handlers that keep the active product list in step, re-raise
 * item changes as run-level events and announce EggProductionSystem changes. The collections must
 * exist before the handlers are wired, and ActiveProductionRunProducts must be filled before any
 * product change can call SyncActive.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Shared.Data.Entities;

namespace Shared.Common.Models;

public class ProductionRunModel : EntityModel<ProductionRun>
{
    public ProductionRunModel() : this(new ProductionRun()) { }

    public ProductionRunModel(ProductionRun entity) : base(entity)
    {
        ProductionRunProducts = Mirror(entity.ProductionRunProducts, e => new ProductionRunProductModel(e));
        ProductionRunSupplies = Mirror(entity.ProductionRunSupplies, e => new ProductionRunSupplyModel(e));
        ProductionBatches = Mirror(entity.ProductionBatches, e => new ProductionBatchModel(e));
        // Starting snapshot; from here on only SyncActive changes it.
        ActiveProductionRunProducts = [.. ProductionRunProducts.Where(IsActive)];

        // Subscribers to ProductionRunProductPropertyChanged hear a state change before SyncActive
        // updates the active list.
        Forward(ProductionRunProducts, (s, e) =>
        {
            ProductionRunProductPropertyChanged?.Invoke(s, e);
            if (e.PropertyName == nameof(ProductionRunProductModel.ProductionState)) SyncActive();
        });
        ProductionRunProducts.CollectionChanged += (_, _) => SyncActive();
        Forward(ProductionRunSupplies, (s, e) => ProductionRunSupplyPropertyChanged?.Invoke(s, e));
        // The run's production system is the open batch's, so any batch change may change it.
        Forward(ProductionBatches, (_, _) => OnPropertyChanged(nameof(EggProductionSystem)));
        // Adding or removing a batch can change which batch is open, so it raises the same notice
        // as batch edits do.
        ProductionBatches.CollectionChanged += (_, _) => OnPropertyChanged(nameof(EggProductionSystem));
    }

    /// <summary>
    /// Re-raises each product's PropertyChanged with the product as sender.
    /// </summary>
    public event PropertyChangedEventHandler? ProductionRunProductPropertyChanged;

    public event PropertyChangedEventHandler? ProductionRunSupplyPropertyChanged;

    public DateTime Date => Entity.Date;

    public EggGrader? EggGrader => Entity.EggGrader;

    /// <summary>
    /// Null when no batch is open.
    /// </summary>
    public EggProductionSystem? EggProductionSystem => CurrentProductionBatch?.EggProductionSystem;

    public ProductionRunStatus? ProductionRunStatus
    {
        get => Entity.ProductionRunStatus;
        set => SetProperty(Entity.ProductionRunStatus, value, Entity, (e, v) => e.ProductionRunStatus = v);
    }

    public Location? OriginLocation => Entity.OriginLocation;

    public Guid? OriginLocationId => Entity.OriginLocationId ?? Entity.OriginLocation?.Id;

    public Location? DestinationLocation => Entity.DestinationLocation;

    public Location? PackingCenterLocation => Entity.PackingCenterLocation;

    public ObservableCollection<ProductionRunProductModel> ProductionRunProducts { get; }

    /// <summary>
    /// The products not finished, kept in step with ProductionRunProducts and their states.
    /// </summary>
    public ObservableCollection<ProductionRunProductModel> ActiveProductionRunProducts { get; }

    public ObservableCollection<ProductionRunSupplyModel> ProductionRunSupplies { get; }

    public ObservableCollection<ProductionBatchModel> ProductionBatches { get; }

    /// <summary>
    /// The open batches (no end time), latest start first.
    /// </summary>
    public IReadOnlyList<ProductionBatchModel> CurrentProductionBatches =>
        [.. ProductionBatches.Where(b => b.EndDateTime == null).OrderByDescending(b => b.StartDateTime)];

    public ProductionBatchModel? CurrentProductionBatch => CurrentProductionBatches.FirstOrDefault();

    /// <summary>
    /// A product with no state counts as active, since a null code differs from finished.
    /// </summary>
    private static bool IsActive(ProductionRunProductModel product) => product.ProductionState?.Code != "finished";

    /// <summary>
    /// Removals run first, over a ToList copy because removing while enumerating the same
    /// collection would throw; additions come after. A product that leaves finished again goes to
    /// the end, so the order can drift from ProductionRunProducts.
    /// </summary>
    private void SyncActive()
    {
        foreach (var product in ActiveProductionRunProducts.Where(p => !IsActive(p) || !ProductionRunProducts.Contains(p)).ToList())
            ActiveProductionRunProducts.Remove(product);
        foreach (var product in ProductionRunProducts.Where(p => IsActive(p) && !ActiveProductionRunProducts.Contains(p)))
            ActiveProductionRunProducts.Add(product);
    }

    /// <summary>
    /// Subscribes the items present now, then moves the handler with each later add or remove. An
    /// event without old or new items counts as empty.
    /// </summary>
    private static void Forward<M>(ObservableCollection<M> list, PropertyChangedEventHandler handler) where M : INotifyPropertyChanged
    {
        foreach (var m in list) m.PropertyChanged += handler;
        list.CollectionChanged += (_, e) =>
        {
            foreach (M m in e.OldItems ?? Array.Empty<M>()) m.PropertyChanged -= handler;
            foreach (M m in e.NewItems ?? Array.Empty<M>()) m.PropertyChanged += handler;
        };
    }
}
