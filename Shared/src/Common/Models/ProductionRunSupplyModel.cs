/*
 * Presents one supply of a production run. Status, order and the next flag write through to the
 * entity, while the egg origin values are read only. Batch links are built on first read, with
 * this instance as their supply and a new batch model per link.
 */
using System.Collections.ObjectModel;
using Shared.Data.Entities;
using Shared.Data.Enums;

namespace Shared.Common.Models;

public class ProductionRunSupplyModel(ProductionRunSupply entity) : EntityModel<ProductionRunSupply>(entity)
{
    private ObservableCollection<ProductionRunSupplyBatchModel>? _productionRunSupplyBatches;

    public bool IsNext
    {
        get => Entity.IsNext;
        set => SetProperty(Entity.IsNext, value, Entity, (e, v) => e.IsNext = v);
    }

    public int SortOrder
    {
        get => Entity.SortOrder;
        set => SetProperty(Entity.SortOrder, value, Entity, (e, v) => e.SortOrder = v);
    }

    public ProductionRunSupplyStatus? ProductionRunSupplyStatus
    {
        get => Entity.ProductionRunSupplyStatus;
        set => SetProperty(Entity.ProductionRunSupplyStatus, value, Entity, (e, v) => e.ProductionRunSupplyStatus = v);
    }

    public EggProductionSystem? EggProductionSystem => Entity.EggProductionSystem;

    public DateTime? LayDate => Entity.LayDate;

    public string? EggProducerCode => Entity.EggProducerCode;

    public EggProducerTypeCode EggProducerTypeCode => Entity.EggProducerTypeCode;

    /// <summary>
    /// The grader zones this supply feeds, held by the entity itself.
    /// </summary>
    public List<int> Zones => Entity.Zones;

    /// <summary>
    /// Each link's ProductionBatch is taken as present.
    /// </summary>
    public ObservableCollection<ProductionRunSupplyBatchModel> ProductionRunSupplyBatches =>
        _productionRunSupplyBatches ??= Mirror(Entity.ProductionRunSupplyBatches, e => new ProductionRunSupplyBatchModel(e, this, new ProductionBatchModel(e.ProductionBatch!)));
}
