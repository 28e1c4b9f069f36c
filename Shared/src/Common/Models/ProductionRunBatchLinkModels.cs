/*
 * Link rows that tie a run's product or supply to a batch. They hold whatever product, supply and
 * batch model instances their creator passes in, so the collection that builds them decides
 * whether links share one batch model.
 */
using Shared.Data.Entities;

namespace Shared.Common.Models;

/// <summary>
/// A product's counts in one batch: Quantity confirmed, ReportedQuantity reported by the grader.
/// </summary>
public class ProductionRunProductBatchModel(ProductionRunProductBatch entity, ProductionRunProductModel productionRunProduct, ProductionBatchModel productionBatch)
    : EntityModel<ProductionRunProductBatch>(entity)
{
    public ProductionRunProductModel ProductionRunProduct { get; } = productionRunProduct;

    public ProductionBatchModel ProductionBatch { get; } = productionBatch;

    /// <summary>
    /// Read from the batch model, not from the link entity's own foreign key.
    /// </summary>
    public Guid? ProductionBatchId => ProductionBatch.Id;

    public decimal Quantity => Entity.Quantity;

    public decimal ReportedQuantity => Entity.ReportedQuantity;
}

public class ProductionRunSupplyBatchModel(ProductionRunSupplyBatch entity, ProductionRunSupplyModel productionRunSupply, ProductionBatchModel productionBatch)
    : EntityModel<ProductionRunSupplyBatch>(entity)
{
    public ProductionRunSupplyModel ProductionRunSupply { get; } = productionRunSupply;

    public ProductionBatchModel ProductionBatch { get; } = productionBatch;

    public bool IsConfirmed => Entity.IsConfirmed;
}
