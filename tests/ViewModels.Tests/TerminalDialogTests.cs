/*
 * Tests terminal dialog view models whose constructors load data and then either close themselves
 * or fill their model. A confirmed supply batch and a grader lacking lane mappings both close with
 * false, and changing an existing run product's product pulls in that product's BOM, packaging and
 * GTIN.
 */
using Shared.Client.ViewModels;
using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;

namespace ViewModels.Tests;

/// <summary>
/// Dialog view models start loading in their constructor; the dialog subscribes to RequestClose
/// only after that, on the dispatcher, as the dialogs of the terminal do.
/// </summary>
public class TerminalDialogTests
{
    [Fact]
    public void SupplyBatchConfirmation_OfAConfirmedBatch_ClosesTheDialog() => ViewModelDb.OnDispatcher(async () =>
    {
        using var db = ViewModelDb.Create();
        var closed = new TaskCompletionSource<bool>();

        var vm = new ProductionSupplyBatchConfirmationViewModel(new ProductionRunSupplyBatch { IsConfirmed = true });
        // Subscribing after construction still catches the close, because the constructor's
        // loading continues on the dispatcher only after this synchronous code returns.
        vm.RequestClose += confirmed => closed.TrySetResult(confirmed);

        // WaitAsync throws if no close arrives within five seconds, and the close must carry
        // false.
        Assert.False(await closed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Single(db.Shown());
    });

    [Fact]
    public void ProductDetail_GraderWithoutLaneMappings_ClosesTheDialog() => ViewModelDb.OnDispatcher(async () =>
    {
        using var db = ViewModelDb.Create();
        var closed = new TaskCompletionSource<bool>();

        // Four lanes with no LaneTrackGroups give no lane mappings, so initialization fails.
        var vm = new ProductionProductDetailViewModel(new EggGrader { NumLanes = 4 }, new EggProductionSystem(), [], []);
        vm.RequestClose += (saved, _, _) => closed.TrySetResult(saved);

        Assert.False(await closed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.StartsWith("Erro ao inicializar", Assert.Single(db.Shown()));
    });

    [Fact]
    public async Task ProductDetail_OfAnExistingRunProduct_ChoosingAnotherProductTakesItsBomAndPackaging()
    {
        using var db = ViewModelDb.Create();
        Product Packaged(string gtin) => new() { BOMs = [new()], ProductPackagings = [new() { GTIN = gtin }] };
        var (first, second) = (Packaged("1"), Packaged("2"));
        var runProduct = new ProductionRunProduct { Product = first, BOM = first.BOMs[0], ProductPackaging = first.ProductPackagings[0], ProductionState = new() { Code = "draft" } };
        // LaneTrackGroups holds one entry for each of the two lanes.
        var vm = new ProductionProductDetailViewModel(new EggGrader { NumLanes = 2, LaneTrackGroups = [1, 1] }, new EggProductionSystem(), [], [], runProduct);
        await ViewModelDb.Until(() => vm.ProductionRunProductModel.Product == first);

        vm.ProductionRunProductModel.Product = second;

        // The setter itself makes the swap, since this is checked without waiting.
        Assert.Equal((second.BOMs[0], second.ProductPackagings[0], "2"), (vm.ProductionRunProductModel.BOM, vm.ProductionRunProductModel.ProductPackaging, vm.Gtin));
        Assert.Empty(db.Shown());
    }
}
