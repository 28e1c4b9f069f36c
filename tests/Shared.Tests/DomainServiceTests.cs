/*
 * Tests the replenishment and stock-move helpers without a database. Small fakes in this file
 * stand in for the inventory and lookup services, and shared static products and locations make up
 * the runs and stock. Inventory records the last filter it was given and returns the fixed levels.
 * Lookups serves document types and statuses out of the rows passed to it.
 */
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Data.Models;
using Shared.Interfaces;
using Shared.Services;

namespace Shared.Tests;

public class DomainServiceTests
{
    private static readonly Location Line = new() { Id = Guid.NewGuid() }, Store = new() { Id = Guid.NewGuid() };
    private static readonly Product Eggs = new() { Id = Guid.NewGuid(), Name = "Ovos" }, Box = new() { Id = Guid.NewGuid() },
        NewBox = new() { Id = Guid.NewGuid() }, Tape = new() { Id = Guid.NewGuid() };

    private sealed class Inventory(params StockLevel[] levels) : IInventoryService
    {
        /// <summary>
        /// Holds the last filter so a test can check which location was queried.
        /// </summary>
        public InventoryFilter? Filter;
        /// <summary>
        /// These tests never read history; a call would throw.
        /// </summary>
        public Task<List<StockMovement>> GetStockHistoryAsync(InventoryFilter filter) => throw new NotSupportedException();
        public Task<List<StockLevel>> GetStockLevelsAsync(InventoryFilter filter) { Filter = filter; return Task.FromResult(levels.ToList()); }
    }

    private sealed class Lookups(params object[] rows) : IDocumentTypeService, IDocumentStatusService
    {
        /// <summary>
        /// Explicit implementations, because both interfaces bring the same GetAllAsync signature
        /// for different types.
        /// </summary>
        Task<List<DocumentType>> ILookupService<DocumentType>.GetAllAsync(string[]? includes, bool includeDeleted) => Task.FromResult(rows.OfType<DocumentType>().ToList());
        Task<List<DocumentStatus>> ILookupService<DocumentStatus>.GetAllAsync(string[]? includes, bool includeDeleted) => Task.FromResult(rows.OfType<DocumentStatus>().ToList());
    }

    /// <summary>
    /// Every level sits at Line and is fully available.
    /// </summary>
    private static StockLevel Level(Product product, decimal quantity) => new() { Product = product, Location = Line, Quantity = quantity, Available = quantity };

    private static ProductionRunModel Run(ProductionRunProduct product) =>
        new(new ProductionRun { OriginLocation = Line, OriginLocationId = Line.Id, ProductionRunProducts = [product] });

    /// <summary>
    /// A run product that needs Eggs through its BOM, Box through its packaging and NewBox through
    /// its next packaging.
    /// </summary>
    private static ProductionRunProduct Product(string state) => new()
    {
        ProductionState = new() { Code = state },
        BOM = new() { Lines = [new() { Product = Eggs }] },
        ProductPackaging = new() { ProductPackagingLines = [new() { Product = Box }] },
        NextProductPackaging = new() { ProductPackagingLines = [new() { Product = NewBox }] },
    };

    [Fact]
    public async Task CalculateReplenishments_ListsEveryNeededProductWithItsStock_ThenTheUnneededStockAtTheLine()
    {
        var inventory = new Inventory(Level(Eggs, 100), Level(Eggs, 50), Level(Tape, 3));

        var result = await new ProductionReplenishmentService(inventory).CalculateReplenishmentsAsync(Run(Product("inProgress")));

        // Stock is requested for the run's origin location.
        Assert.Equal(Line.Id, inventory.Filter!.LocationId);
        // Needed products come first, in BOM, packaging and next-packaging order, with the two egg
        // levels summed to 150. Tape lies at the line but is not needed, so it comes last and is
        // not required.
        Assert.Equal([(Eggs, true, 150m, 2), (Box, true, 0m, 0), (NewBox, true, 0m, 0), (Tape, false, 3m, 1)],
            result.Select(r => (r.Product, r.IsRequired, r.Stock, r.Lines.Count)));
        // Each line's Parent points back at the replenishment that lists it.
        Assert.All(result.SelectMany(r => r.Lines.Select(l => (r, l.Parent))), x => Assert.Same(x.r, x.Parent));
    }

    [Fact]
    public async Task CalculateReplenishments_LeavesOutFinishedProducts()
    {
        var result = await new ProductionReplenishmentService(new Inventory()).CalculateReplenishmentsAsync(Run(Product("finished")));

        // A finished product adds no needs, and with no stock at the line nothing else is listed.
        Assert.Empty(result);
    }

    [Fact]
    public async Task HasNecessaryReplenishments_NeedsStockOfEveryComponentOfThePackagingAsked()
    {
        var service = new ProductionReplenishmentService(new Inventory(Level(Eggs, 10), Level(Box, 1)));
        var run = Run(Product("draft"));

        // Eggs and Box are both in stock, so the current packaging can run. With true the answer
        // turns false, since NewBox has no stock. An unknown product id also gives false.
        Assert.True(await service.HasNecessaryReplenishmentsAsync(run, null, false));
        Assert.False(await service.HasNecessaryReplenishmentsAsync(run, null, true));
        Assert.False(await service.HasNecessaryReplenishmentsAsync(run, Guid.NewGuid(), false));
    }

    [Fact]
    public async Task CreateMSDocument_MovesTheStockLevelToTheDestination()
    {
        var level = new StockLevel { Product = Eggs, Location = Store, Lot = new Lot(), HandlingUnit = new HandlingUnit(), Quantity = 1 };
        // An EX type sits next to MS, so the helper has to choose the type by its code.
        var lookups = new Lookups(new DocumentType { Code = "EX" }, new DocumentType { Code = "MS" }, new DocumentStatus { Code = "finished" });

        var document = await new StockMovementHelperService(lookups, lookups).CreateMSDocumentAsync(null, level, Line);

        // The origin is the level's location, and the destination is the location passed in.
        Assert.Equal(("MS", "finished", Store, Line), (document.DocumentType!.Code, document.DocumentStatus!.Code, document.OriginLocation, document.DestinationLocation));
        var allocation = Assert.Single(Assert.Single(document.DocumentLines).DocumentLineAllocations);
        // One line with one allocation carries the level's product, lot, handling unit and
        // quantity.
        Assert.Equal((Eggs, level.Lot, level.HandlingUnit, 1m), (allocation.Product, allocation.Lot, allocation.HandlingUnit, allocation.Quantity));
    }
}
