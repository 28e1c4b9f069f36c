using Shared.Data.Entities;

namespace Shared.Interfaces;

/// <summary>
/// Every member that changes a run raises EntityUpdatedEvent&lt;ProductionRun&gt; for it.
/// </summary>
public interface IProductionRunService : IFindByIdService<ProductionRun>
{
    Task<ProductionRun?> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId);

    Task<ProductionRun> SaveAsync(ProductionRun productionRun);

    Task SetBatchAwaitingConfirmationAsync(Guid productionRunId, Guid productionBatchId, bool awaitingConfirmation);

    Task ConfirmBatchFinishedProductsAsync(Guid productionRunId, Guid productionBatchId);

    Task ConfirmBatchByproductsAsync(Guid productionRunId, Guid productionBatchId);

    Task ConfirmSupplyBatchAsync(Guid productionRunId, Guid productionBatchId, Guid productionRunSupplyBatchId, decimal crackedQuantity, decimal dirtyQuantity);

    /// <summary>
    /// Adds one reported unit to the in-progress product of the grader's open run whose packaging
    /// has this GTIN, in the open batch.
    /// </summary>
    Task<ProductionRun> IncrementProductionRunProductReportedQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin);

    /// <summary>
    /// Adds one confirmed unit the same way; a manual confirmation also counts as reported.
    /// </summary>
    Task<ProductionRun> IncrementProductionRunProductQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin, bool isManual);
}
