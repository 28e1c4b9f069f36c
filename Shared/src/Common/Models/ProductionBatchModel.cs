/*
 * Presents one production batch to screens. Editable values read and write straight through to the
 * entity, so the entity stays the only store, and the awaiting flags derive from its confirmation
 * fields. The product and supply link collections are built on first read and then reused. Each
 * link gets a new product or supply model, but all of them share this instance as their batch.
 */
using System.Collections.ObjectModel;
using Shared.Data.Entities;

namespace Shared.Common.Models;

/// <summary>
/// Its product and supply rows all refer to this instance as their batch, so rows of one batch
/// group and compare as one.
/// </summary>
public class ProductionBatchModel(ProductionBatch entity) : EntityModel<ProductionBatch>(entity)
{
    /// <summary>
    /// Caches for the two link collections; null until the matching property is first read.
    /// </summary>
    private ObservableCollection<ProductionRunProductBatchModel>? _productionRunProductBatches;
    private ObservableCollection<ProductionRunSupplyBatchModel>? _productionRunSupplyBatches;

    public ProductionBatchModel() : this(new ProductionBatch()) { }

    /// <summary>
    /// Falls back to the navigation's Id when the foreign key is unset, as on a new entity given
    /// only a run object.
    /// </summary>
    public Guid? ProductionRunId => Entity.ProductionRunId ?? Entity.ProductionRun?.Id;

    /// <summary>
    /// The "LP" document.
    /// </summary>
    public Document? ProductionBatchDocument
    {
        get => Entity.ProductionBatchDocument;
        set => SetProperty(Entity.ProductionBatchDocument, value, Entity, (e, v) => e.ProductionBatchDocument = v);
    }

    public string? TradeLotCode
    {
        get => Entity.TradeLotCode;
        set => SetProperty(Entity.TradeLotCode, value, Entity, (e, v) => e.TradeLotCode = v);
    }

    public EggProductionSystem? EggProductionSystem
    {
        get => Entity.EggProductionSystem;
        set => SetProperty(Entity.EggProductionSystem, value, Entity, (e, v) => e.EggProductionSystem = v);
    }

    public string? EggProducerCode
    {
        get => Entity.EggProducerCode;
        set => SetProperty(Entity.EggProducerCode, value, Entity, (e, v) => e.EggProducerCode = v);
    }

    public DateTime? LayDate
    {
        get => Entity.LayDate;
        set => SetProperty(Entity.LayDate, value, Entity, (e, v) => e.LayDate = v);
    }

    public DateTime? BestBeforeDate
    {
        get => Entity.BestBeforeDate;
        set => SetProperty(Entity.BestBeforeDate, value, Entity, (e, v) => e.BestBeforeDate = v);
    }

    /// <summary>
    /// Null while the batch is open.
    /// </summary>
    public DateTime? EndDateTime
    {
        get => Entity.EndDateTime;
        set => SetProperty(Entity.EndDateTime, value, Entity, (e, v) => e.EndDateTime = v);
    }

    public Location? PackingCenterLocation => Entity.PackingCenterLocation;

    public DateTime ProductionDate => Entity.ProductionDate;

    public string BatchCode => Entity.BatchCode;

    public DateTime StartDateTime => Entity.StartDateTime;

    public bool FinishedGoodsConfirmed => Entity.FinishedGoodsConfirmed;

    public bool ByproductsConfirmed => Entity.ByproductsConfirmed;

    public bool IsAwaitingConfirmation => Entity.IsAwaitingConfirmation;

    /// <summary>
    /// True only while the batch awaits confirmation and finished goods are unconfirmed. With
    /// byproducts confirmed and finished goods not, this is true and the byproduct flag is false.
    /// </summary>
    public bool IsAwaitingFinishedProductsConfirmation => IsAwaitingConfirmation && !FinishedGoodsConfirmed;

    public bool IsAwaitingByproductConfirmation => IsAwaitingConfirmation && !ByproductsConfirmed;

    /// <summary>
    /// All over an empty collection is true, so a batch with no supply links counts as fully
    /// confirmed.
    /// </summary>
    public bool AreAllSupplyBatchesConfirmed => ProductionRunSupplyBatches.All(s => s.IsConfirmed);

    public ObservableCollection<ProductionRunProductBatchModel> ProductionRunProductBatches =>
        _productionRunProductBatches ??= Mirror(Entity.ProductionRunProductBatches, e => new ProductionRunProductBatchModel(e, new ProductionRunProductModel(e.ProductionRunProduct), this));

    /// <summary>
    /// Each supply link's ProductionRunSupply is taken as present and wrapped in a new supply model
    /// per link.
    /// </summary>
    public ObservableCollection<ProductionRunSupplyBatchModel> ProductionRunSupplyBatches =>
        _productionRunSupplyBatches ??= Mirror(Entity.ProductionRunSupplyBatches, e => new ProductionRunSupplyBatchModel(e, new ProductionRunSupplyModel(e.ProductionRunSupply!), this));
}
