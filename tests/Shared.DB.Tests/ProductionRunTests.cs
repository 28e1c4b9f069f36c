/*
 * Tests the production run service on the database. Saving a run graph updates what the run owns,
 * leaves its referenced status row unchanged, and drops children removed from a collection. The
 * service finds the unfinished run of one egg grader, stores batch confirmation flags, and counts
 * produced units by GTIN through the grader. Change events are gathered by registering handlers on
 * the event store taken from the same provider as the service.
 */
using Shared.Data.Entities;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Util;

namespace Shared.DB.Tests;

public class ProductionRunTests : IDisposable
{
    private readonly TestDb _db = new();
    private readonly IProductionRunService _runs;

    public ProductionRunTests() => _runs = _db.Get<IProductionRunService>();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task SaveAsync_UpdatesOwnedRows_LeavesReferencedRows_SoftDeletesDroppedChildren()
    {
        var events = new List<object>();
        // Registered on the base changed event, so created and updated events both land here, in
        // the order raised.
        _db.Get<IEntityEventStore>().RegisterHandler<EntityChangedEvent<ProductionRun>>(events.Add);
        var batch = new ProductionBatch { BatchCode = "LP-1" };
        var product = new ProductionRunProduct();
        product.ProductionRunProductBatches.Add(new ProductionRunProductBatch { ProductionRunProduct = product, ProductionBatch = batch });
        // The status is a new object here, so the first save creates it together with the run.
        var run = new ProductionRun { ProductionRunStatus = new() { Code = "draft" }, ProductionBatches = [batch], ProductionRunProducts = [product], ProductionRunSupplies = [new()] };
        await _runs.SaveAsync(run);

        var loaded = (await _runs.FindByIdAsync(run.Id!.Value, ProductionRunUtil.Includes))!;
        // Edited on the loaded copy; the assertion below expects draft, so saving the run does not
        // write changes through to its status row.
        loaded.ProductionRunStatus!.Code = "changed";
        // Clearing the supplies must make them stay gone after the save.
        loaded.ProductionRunSupplies.Clear();
        loaded.ProductionBatches[0].EndDateTime = new DateTime(2025, 1, 2);
        // A cloned model can hand over one row as two instances; the one the run holds counts.
        loaded.ProductionRunProducts[0].ProductionRunProductBatches[0].ProductionBatch = new ProductionBatch { Id = batch.Id, BatchCode = "LP-1" };
        await _runs.SaveAsync(loaded);

        var saved = (await _runs.FindByIdAsync(run.Id.Value, ProductionRunUtil.Includes))!;
        Assert.Equal("draft", saved.ProductionRunStatus!.Code);
        Assert.Empty(saved.ProductionRunSupplies);
        Assert.Equal(new DateTime(2025, 1, 2), saved.ProductionBatches.Single().EndDateTime);
        // Still one link after the save, so the second instance of the same batch added no extra
        // row.
        Assert.Single(saved.ProductionRunProducts.Single().ProductionRunProductBatches);
        // The first save raised a created event and the second raised an updated event.
        Assert.IsType<EntityCreatedEvent<ProductionRun>>(events[0]);
        Assert.IsType<EntityUpdatedEvent<ProductionRun>>(events[1]);
    }

    [Fact]
    public async Task FindUnfinishedByEggGraderId_SkipsFinishedRunsAndOtherGraders()
    {
        var grader = new EggGrader();
        // Only this in_progress run should come back; the finished run on the same grader is
        // skipped.
        var unfinished = new ProductionRun { EggGrader = grader, ProductionRunStatus = new() { Code = "in_progress" } };
        _db.Seed(unfinished, new ProductionRun { EggGrader = grader, ProductionRunStatus = new() { Code = "finished" }, Date = DateTime.Today });

        Assert.Equal(unfinished.Id, (await _runs.FindUnfinishedByEggGraderIdAsync(grader.Id!.Value))!.Id);
        // An unknown grader id gives null.
        Assert.Null(await _runs.FindUnfinishedByEggGraderIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task BatchConfirmationFlags_AreStored_AndRaiseRunUpdated()
    {
        var supplyBatch = new ProductionRunSupplyBatch();
        var batch = new ProductionBatch { ProductionRunSupplyBatches = [supplyBatch] };
        var run = new ProductionRun { ProductionBatches = [batch] };
        _db.Seed(run);
        var updated = new List<Guid?>();
        _db.Get<IEntityEventStore>().RegisterHandler<EntityUpdatedEvent<ProductionRun>>(e => updated.Add(e.Entity.Id));

        // Each of the four calls raises its own updated event for the run, which gives the four
        // ids checked at the end.
        await _runs.SetBatchAwaitingConfirmationAsync(run.Id!.Value, batch.Id!.Value, true);
        await _runs.ConfirmBatchFinishedProductsAsync(run.Id.Value, batch.Id.Value);
        await _runs.ConfirmBatchByproductsAsync(run.Id.Value, batch.Id.Value);
        // The last two arguments are the cracked and dirty quantities, as the check against 2 and
        // 3 shows.
        await _runs.ConfirmSupplyBatchAsync(run.Id.Value, batch.Id.Value, supplyBatch.Id!.Value, 2m, 3m);

        // Read back through the batch service, with its supply batches included, to see what was
        // actually stored.
        var saved = (await _db.Get<IProductionBatchService>().FindByIdAsync(batch.Id.Value, ["ProductionRunSupplyBatches"]))!;
        Assert.True(saved.IsAwaitingConfirmation && saved.FinishedGoodsConfirmed && saved.ByproductsConfirmed);
        var confirmed = saved.ProductionRunSupplyBatches.Single();
        Assert.Equal((true, 2m, 3m), (confirmed.IsConfirmed, confirmed.CrackedQuantity, confirmed.DirtyQuantity));
        Assert.Equal([run.Id, run.Id, run.Id, run.Id], updated);
    }

    [Fact]
    public async Task Increments_CountInTheOpenBatchOfTheProductWithThatGtin()
    {
        var grader = new EggGrader();
        // The product's only batch link, pointing at a new batch that has no end date.
        var link = new ProductionRunProductBatch { ProductionBatch = new() };
        _db.Seed(new ProductionRun
        {
            EggGrader = grader,
            ProductionRunProducts = [new() { ProductionState = new() { Code = "inProgress" }, ProductPackaging = new() { GTIN = "560" }, ProductionRunProductBatches = [link] }]
        });

        // One reported increment and two quantity increments give 2 and 2. The third call passes
        // true and, as the assertion shows, also adds to the reported quantity.
        await _runs.IncrementProductionRunProductReportedQuantityByEggGraderIdAsync(grader.Id!.Value, "560");
        await _runs.IncrementProductionRunProductQuantityByEggGraderIdAsync(grader.Id.Value, "560", false);
        var run = await _runs.IncrementProductionRunProductQuantityByEggGraderIdAsync(grader.Id.Value, "560", true);

        var saved = (await _runs.FindByIdAsync(run.Id!.Value, ["ProductionRunProducts.ProductionRunProductBatches"]))!.ProductionRunProducts.Single().ProductionRunProductBatches.Single();
        Assert.Equal((2m, 2m), (saved.Quantity, saved.ReportedQuantity));
        // A GTIN that no product of the grader's run carries throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _runs.IncrementProductionRunProductQuantityByEggGraderIdAsync(grader.Id.Value, "999", false));
    }
}
