/*
 * Presents one product of a production run. Editable values read and write through to the entity.
 * The state code drives the start, pause and finish flags and a sort rank. Batch links are built
 * on first read, each with this instance as its product and a batch model of its own.
 */
using System.Collections.ObjectModel;
using Shared.Data.Entities;

namespace Shared.Common.Models;

public class ProductionRunProductModel(ProductionRunProduct entity) : EntityModel<ProductionRunProduct>(entity)
{
    private ObservableCollection<ProductionRunProductBatchModel>? _productionRunProductBatches;

    public ProductionRunProductModel() : this(new ProductionRunProduct()) { }

    public Guid? ProductionRunId => Entity.ProductionRunId;

    public Product? Product
    {
        get => Entity.Product;
        set => SetProperty(Entity.Product, value, Entity, (e, v) => e.Product = v);
    }

    public BOM? BOM
    {
        get => Entity.BOM;
        set => SetProperty(Entity.BOM, value, Entity, (e, v) => e.BOM = v);
    }

    public ProductPackaging? ProductPackaging
    {
        get => Entity.ProductPackaging;
        set => SetProperty(Entity.ProductPackaging, value, Entity, (e, v) => e.ProductPackaging = v);
    }

    /// <summary>
    /// The packaging queued while the product is in progress.
    /// </summary>
    public ProductPackaging? NextProductPackaging
    {
        get => Entity.NextProductPackaging;
        set => SetProperty(Entity.NextProductPackaging, value, Entity, (e, v) => e.NextProductPackaging = v);
    }

    public ProductionState? ProductionState
    {
        get => Entity.ProductionState;
        set
        {
            // Dependent notices go out only when SetProperty reports a change, so setting the same
            // state again raises none.
            if (!SetProperty(Entity.ProductionState, value, Entity, (e, v) => e.ProductionState = v!)) return;
            OnPropertyChanged(nameof(CanStart));
            OnPropertyChanged(nameof(CanPause));
            OnPropertyChanged(nameof(CanFinish));
            OnPropertyChanged(nameof(StateSortOrder));
        }
    }

    private string? StateCode => ProductionState?.Code;

    /// <summary>
    /// Starting is allowed from draft, paused or stopped; a product with no state cannot start.
    /// </summary>
    public bool CanStart => StateCode is "draft" or "paused" or "stopped";

    public bool CanPause => StateCode == "inProgress";

    /// <summary>
    /// Also true when there is no state, since only the finished code fails.
    /// </summary>
    public bool CanFinish => StateCode != "finished";

    /// <summary>
    /// Ranks in progress 4 down to draft 1; finished, any other code or no state ranks 0.
    /// </summary>
    public int StateSortOrder => StateCode switch { "inProgress" => 4, "paused" => 3, "stopped" => 2, "draft" => 1, _ => 0 };

    /// <summary>
    /// The first start.
    /// </summary>
    public DateTime? StartDate
    {
        get => Entity.StartDate;
        set => SetProperty(Entity.StartDate, value, Entity, (e, v) => e.StartDate = v);
    }

    public decimal PlannedQuantity => Entity.PlannedQuantity;

    public DateTime? BestBeforeDate
    {
        get => Entity.BestBeforeDate;
        set => SetProperty(Entity.BestBeforeDate, value, Entity, (e, v) => e.BestBeforeDate = v);
    }

    /// <summary>
    /// The grader lanes, held by the entity itself.
    /// </summary>
    public List<int> Lanes => Entity.Lanes;

    /// <summary>
    /// A screen flag, not stored.
    /// </summary>
    public bool HasReplenishments
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// The "OP" document.
    /// </summary>
    public Document? ProductionOrderDocument
    {
        get => Entity.ProductionOrderDocument;
        set => SetProperty(Entity.ProductionOrderDocument, value, Entity, (e, v) => e.ProductionOrderDocument = v);
    }

    /// <summary>
    /// Every link gets its own batch model, so two links to one batch hold separate instances. A
    /// notice raised by one is not raised by the other or by the run's batch models.
    /// </summary>
    public ObservableCollection<ProductionRunProductBatchModel> ProductionRunProductBatches =>
        _productionRunProductBatches ??= Mirror(Entity.ProductionRunProductBatches, e => new ProductionRunProductBatchModel(e, this, new ProductionBatchModel(e.ProductionBatch)));

    /// <summary>
    /// The open batch among those the product is linked to.
    /// </summary>
    public ProductionBatchModel? CurrentProductionBatch =>
        ProductionRunProductBatches.Select(b => b.ProductionBatch).LastOrDefault(b => b.EndDateTime == null);
}
