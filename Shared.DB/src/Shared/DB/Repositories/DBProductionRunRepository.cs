/*
 * Finds a grader's unfinished production run and records confirmations and product counts against
 * it. The confirmation methods go through UpdateAsync, which changes one entity by id, saves,
 * clears the tracker and reads the run back, so the saved event is raised for the run. The
 * counters go through IncrementAsync, which finds the product-batch link for a GTIN, changes it
 * and returns its run without raising any event. All database work runs inside Locked.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBProductionRunRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<ProductionRun>(dbContext, entityEventStore), IProductionRunService
{
    protected sealed override Expression<Func<ProductionRun, object>>[] SearchFields { get; init; } = [];

    /// <summary>
    /// The grader's latest run that is not finished.
    /// </summary>
    public Task<ProductionRun?> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId)
        => Locked(() => Query().Where(r => r.EggGrader!.Id == eggGraderId && r.ProductionRunStatus!.Code != "finished")
            .OrderByDescending(r => r.Date).ThenByDescending(r => r.CreatedAt).FirstOrDefaultAsync());

    /// <summary>
    /// The batch is found by its own id alone; productionRunId only chooses which run is read back
    /// and announced.
    /// </summary>
    public Task SetBatchAwaitingConfirmationAsync(Guid productionRunId, Guid productionBatchId, bool awaitingConfirmation)
        => UpdateAsync<ProductionBatch>(productionRunId, productionBatchId, b => b.IsAwaitingConfirmation = awaitingConfirmation);

    public Task ConfirmBatchFinishedProductsAsync(Guid productionRunId, Guid productionBatchId)
        => UpdateAsync<ProductionBatch>(productionRunId, productionBatchId, b => b.FinishedGoodsConfirmed = true);

    public Task ConfirmBatchByproductsAsync(Guid productionRunId, Guid productionBatchId)
        => UpdateAsync<ProductionBatch>(productionRunId, productionBatchId, b => b.ByproductsConfirmed = true);

    public Task ConfirmSupplyBatchAsync(Guid productionRunId, Guid productionBatchId, Guid productionRunSupplyBatchId, decimal crackedQuantity, decimal dirtyQuantity)
        => UpdateAsync<ProductionRunSupplyBatch>(productionRunId, productionRunSupplyBatchId, s =>
        {
            // The quantities are overwritten, so a second confirmation replaces the earlier
            // figures.
            s.CrackedQuantity = crackedQuantity;
            s.DirtyQuantity = dirtyQuantity;
            s.IsConfirmed = true;
        });

    /// <summary>
    /// One more unit reported by the grader's robot for the product packed under that GTIN, in the open batch.
    /// </summary>
    public Task<ProductionRun> IncrementProductionRunProductReportedQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin)
        => IncrementAsync(eggGraderId, gtin, l => l.ReportedQuantity++);

    /// <summary>
    /// One more confirmed unit; a manual confirmation has no robot report, so it counts as reported too.
    /// </summary>
    public Task<ProductionRun> IncrementProductionRunProductQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin, bool isManual)
        => IncrementAsync(eggGraderId, gtin, l =>
        {
            // E.g. with reported 5 and quantity 4, a non-manual confirmation gives quantity 5 and
            // reported 5, while a manual one gives quantity 5 and reported 6.
            l.Quantity++;
            if (isManual)
                l.ReportedQuantity++;
        });

    private async Task UpdateAsync<TE>(Guid productionRunId, Guid id, Action<TE> change) where TE : BaseDbEntity
    {
        var run = await Locked(async () =>
        {
            // FirstAsync throws when no entity has the id, before anything is saved.
            change(await _dbContext.Set<TE>().FirstAsync(e => e.Id == id));
            await _dbContext.SaveChangesAsync();
            _dbContext.ChangeTracker.Clear();
            return await Query().FirstAsync(r => r.Id == productionRunId);
        });
        await RaiseSavedAsync(run, false);
    }

    /// <summary>
    /// The caller raises the run's update event itself.
    /// </summary>
    private Task<ProductionRun> IncrementAsync(Guid eggGraderId, string gtin, Action<ProductionRunProductBatch> change) => Locked(async () =>
    {
        // The link must lie in the grader's unfinished run, under an inProgress product packed
        // with this GTIN, in a batch with no end time. Among several matches the run with the
        // latest date wins, and FirstAsync throws when none qualifies. The Include loads the run
        // so it can be returned.
        var link = await _dbContext.Set<ProductionRunProductBatch>()
            .Include(l => l.ProductionRunProduct.ProductionRun)
            .Where(l => l.ProductionRunProduct.ProductionRun!.EggGrader!.Id == eggGraderId
                && l.ProductionRunProduct.ProductionRun.ProductionRunStatus!.Code != "finished"
                && l.ProductionRunProduct.ProductionState.Code == "inProgress"
                && l.ProductionRunProduct.ProductPackaging!.GTIN == gtin
                && l.ProductionBatch.EndDateTime == null)
            .OrderByDescending(l => l.ProductionRunProduct.ProductionRun!.Date)
            .FirstAsync();
        change(link);
        await _dbContext.SaveChangesAsync();
        _dbContext.ChangeTracker.Clear();
        // The run arrived through the Include, so no second query is needed to return it.
        return link.ProductionRunProduct.ProductionRun!;
    });
}
