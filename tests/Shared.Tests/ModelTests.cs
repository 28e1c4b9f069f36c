/*
 * Tests the view models that wrap production entities. They cover which batch is current and which
 * products are active as collections and states change, and that edits through a model reach the
 * wrapped entity. They check that product property changes are relayed only while the product is
 * in the run. They also cover the command flags tied to production state, the change flag of a
 * unit-of-measure model, and an egg grader's lane mapping.
 */
using System.ComponentModel;
using Shared.Common.Models;
using Shared.Data.Entities;

namespace Shared.Tests;

public class ModelTests
{
    private static readonly ProductionState Draft = new() { Code = "draft" }, Finished = new() { Code = "finished" };

    [Fact]
    public void CurrentProductionBatch_IsTheOpenBatch_AfterTheOldOneClosesAndANewOneIsAdded()
    {
        // A batch that has a start and no end is the current one.
        var run = new ProductionRunModel(new ProductionRun { ProductionBatches = [new ProductionBatch { StartDateTime = DateTime.Today }] });
        var first = run.CurrentProductionBatch!;

        first.EndDateTime = DateTime.Now;
        // Setting the end through the batch model closes it at once; the run's property reads the
        // live state.
        Assert.Null(run.CurrentProductionBatch);

        run.ProductionBatches.Add(new ProductionBatchModel(new ProductionBatch { StartDateTime = DateTime.Now }));
        Assert.NotSame(first, run.CurrentProductionBatch);
        // Only the newly added open batch is current.
        Assert.Single(run.CurrentProductionBatches);
    }

    [Fact]
    public void ActiveProducts_FollowAddsReplacementsAndStateChanges()
    {
        var run = new ProductionRunModel(new ProductionRun { ProductionRunProducts = [new() { ProductionState = Finished }] });
        // A finished product never counts as active.
        Assert.Empty(run.ActiveProductionRunProducts);

        var added = new ProductionRunProductModel { ProductionState = Draft };
        run.ProductionRunProducts.Add(added);
        Assert.Equal([added], run.ActiveProductionRunProducts);

        added.ProductionState = Finished;
        Assert.Empty(run.ActiveProductionRunProducts);

        var replacement = new ProductionRunProductModel { ProductionState = Draft };
        // Replacing an item by index is tracked the same way as an add.
        run.ProductionRunProducts[0] = replacement;
        Assert.Equal([replacement], run.ActiveProductionRunProducts);
    }

    [Fact]
    public void GetEntity_ReflectsChangesMadeThroughTheModel()
    {
        var supply = new ProductionRunSupply();
        var entity = new ProductionRun { ProductionRunSupplies = [supply], ProductionBatches = [new ProductionBatch()] };
        var run = new ProductionRunModel(entity);
        var product = new ProductionRunProductModel();
        var status = new ProductionRunStatus { Code = "stopped" };

        run.ProductionRunProducts.Add(product);
        run.ProductionRunSupplies.RemoveAt(0);
        run.ProductionRunStatus = status;
        product.Lanes.Add(3);
        product.ProductionRunProductBatches.Add(new(new ProductionRunProductBatch(), product, run.CurrentProductionBatch!));

        // The model edits the entity it wraps rather than a copy, so GetEntity returns the same
        // instance.
        Assert.Same(entity, run.GetEntity());
        Assert.Equal([product.GetEntity()], entity.ProductionRunProducts);
        Assert.Empty(entity.ProductionRunSupplies);
        Assert.Same(status, entity.ProductionRunStatus);
        Assert.Equal([3], product.GetEntity().Lanes);
        Assert.Single(product.GetEntity().ProductionRunProductBatches);
    }

    [Fact]
    public void ProductPropertyChanges_AreForwardedForProductsAddedLater_AndStopForRemovedOnes()
    {
        var run = new ProductionRunModel();
        List<object?> senders = [];
        run.ProductionRunProductPropertyChanged += (s, _) => senders.Add(s);
        var product = new ProductionRunProductModel();

        run.ProductionRunProducts.Add(product);
        product.StartDate = DateTime.Now;
        run.ProductionRunProducts.Remove(product);
        // This change comes after the removal and is not relayed, so senders holds one entry.
        product.StartDate = null;

        Assert.Equal([product], senders);
    }

    [Fact]
    public void ProductionStateChange_NotifiesTheCommandFlags()
    {
        var product = new ProductionRunProductModel { ProductionState = Draft };
        List<string?> names = [];
        product.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        product.ProductionState = new ProductionState { Code = "inProgress" };

        Assert.Contains(nameof(product.CanStart), names);
        // inProgress allows pausing and finishing, but not starting.
        Assert.True(product.CanPause && !product.CanStart && product.CanFinish);
    }

    [Fact]
    public void ProductUom_IsChangedByAnyOtherPropertyChange_AndCanBeRestored()
    {
        var model = ProductUomModel.New(new ProductUom());
        Assert.False(model.IsChanged);

        model.UOM = new UOM();
        Assert.True(model.IsChanged);

        // Writing false clears the flag directly.
        model.IsChanged = false;
        Assert.False(model.IsChanged);
    }

    [Fact]
    public void EggGrader_MapsTrackGroupsToTheirLanes()
    {
        var grader = new EggGraderModel(new EggGrader { NumLanes = 4, LaneTrackGroups = [1, 1, 2, 2] });

        // Lanes are numbered from 1: group 2 covers lanes 3 and 4, and lane 2 lies in group 1.
        Assert.Equal([3, 4], grader.TrackGroupLaneMappings[2]);
        Assert.Equal(1, grader.LaneGroupMappings[2]);
    }
}
