/*
 * Exercises the backoffice traceability view models against a seeded database. A backward trace
 * over stock that circled back to its start must stop, a failed initial load of the older view
 * model must be reported, and the unit-of-measure multiselect search must filter its list.
 */
using Backoffice.UI.ViewModels;
using Data.Entities.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace ViewModels.Tests;

public class TraceabilityTests
{
    [Fact]
    public async Task Backward_StockMovedAroundALoop_EndsAndKeepsOnlyEarlierEntries()
    {
        using var db = ViewModelDb.Create();
        var product = new Product { Name = "Ovos" };
        // Assigning product.Id inline gives the lot the same product key that the seeded movements
        // use.
        var lot = new Lot { Code = "L1", LotTypeId = LotType.FinishedProductId, ProductId = product.Id = Guid.NewGuid(), TradeLot = new() { Code = "TL1" } };
        Location a = new() { Name = "A" }, b = new() { Name = "B" }, c = new() { Name = "C" };
        // The lot went A to B, B to C, then C back to A: the entry side of each move.
        StockMovement Entry(Location from, Location to, int hour) => new()
        {
            Document = new() { Barcode = $"MS.{hour}" }, Product = product, Lot = lot, Quantity = 1, Date = DateTime.Today.AddHours(hour),
            Direction = StockMovementDirection.In, Location = to, CounterpartLocation = from, FromLocation = from, ToLocation = to
        };
        db.Seed(Entry(a, b, 1), Entry(b, c, 2), Entry(c, a, 3));

        var vm = ActivatorUtilities.CreateInstance<TraceabilityVM>(db.Get<IServiceProvider>());
        vm.TradeLotCode = "TL1";
        // Setting TradeLotCode starts the trace, and the test polls until the root item appears.
        await ViewModelDb.Until(() => vm.Items.Count > 0);

        Assert.Empty(db.Shown());
        // Each entry traces back through the entries into its origin made before it, and no further.
        string Path(TraceabilityLot node) => node.Name + string.Concat(node.Children.Select(n => " < " + Path(n)));
        // The return move into A is not followed back to MS.3, because an entry only links to
        // entries dated before it, so every path ends.
        Assert.Equal(["MS.3 < MS.2 < MS.1", "MS.2 < MS.1", "MS.1"], vm.Items.Single().Children.Select(Path));
    }

    [Fact]
    public async Task OldTrace_FailedInitialLoad_IsShown()
    {
        using var db = ViewModelDb.Create();
        // Dropping the Lots table makes the view model's initial query fail.
        db.Get<AppDbContext>().Database.ExecuteSqlRaw("DROP TABLE Lots");

        ActivatorUtilities.CreateInstance<TraceabilityOldVM>(db.Get<IServiceProvider>());
        await ViewModelDb.Until(() => db.Shown().Count > 0);

        // Exactly one message is shown, and it names the missing table.
        Assert.Contains("Lots", Assert.Single(db.Shown()));
    }

    [Fact]
    public async Task UomMultiselect_Search_ListsOnlyMatchingUnits()
    {
        using var db = ViewModelDb.Create();
        db.Seed(new UOM { Name = "Caixa" }, new UOM { Name = "Dúzia" });
        var vm = new ProductUomMultiselectVM();
        await ViewModelDb.Until(() => vm.Items.Count == 2);

        // The lowercase fragment must still match Caixa, so the search ignores case.
        vm.SearchQuery = "cai";
        await vm.Search();

        Assert.Equal("Caixa", Assert.Single(vm.Items).Item.Name);
    }
}
