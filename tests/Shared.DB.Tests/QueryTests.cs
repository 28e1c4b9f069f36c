/*
 * Tests repository queries on the database: soft delete of a seeded lookup type, trade lot paging
 * and its clamping rules, filters on several entity lookups, product text and flag filters, and
 * the replenishment service working from stored stock.
 */
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Data.Entities;
using Shared.DB.Repositories;
using Shared.Interfaces;
using Shared.Util;

namespace Shared.DB.Tests;

public class QueryTests : IDisposable
{
    private readonly TestDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Delete_IsSoft_RowOnlyListedWithIncludeDeleted()
    {
        // Cast to the repository class to call DeleteAsync and the GetAllAsync overload that takes
        // includeDeleted.
        var types = (DBDocumentTypeRepository)_db.Get<IDocumentTypeService>();
        // RF is already seeded with the schema, so no row is added first.
        await types.DeleteAsync(DocumentType.RFId);

        // After the delete the row is hidden from plain lists and from lookup by id, but is still
        // listed when includeDeleted is true.
        Assert.DoesNotContain(await types.GetAllAsync(), t => t.Code == "RF");
        Assert.Contains(await types.GetAllAsync(null, true), t => t.Code == "RF");
        Assert.Null(await types.FindByIdAsync(DocumentType.RFId));
    }

    [Fact]
    public async Task TradeLots_ArePaged_MinusOneIsTheLastPage_OutOfRangeIsClamped()
    {
        _db.Seed(new TradeLot { Code = "A1" }, new TradeLot { Code = "A2" }, new TradeLot { Code = "A3" }, new TradeLot { Code = "B1" }, new TradeLot { Code = "B2" });
        var tradeLots = _db.Get<ITradeLotService>();

        // Page -1 means the last page: five rows in pages of two give three pages, and the last
        // holds only B2.
        var last = await tradeLots.GetPaginatedAsync(-1, 2, "");
        Assert.Equal((3, 3, "B2"), (last.CurrentPage, last.TotalPages, last.Items.Single().Code));
        // Page 7 is past the end and is clamped to 3.
        Assert.Equal(3, (await tradeLots.GetPaginatedAsync(7, 2, "")).CurrentPage);
        // Page 0 gives the first page, and a null search acts as no search.
        Assert.Equal(["A1", "A2"], (await tradeLots.GetPaginatedAsync(0, 2, null!)).Items.Select(t => t.Code));
        // The search ignores case: b matches B1 and B2, which fill one page of two.
        Assert.Equal((1, 1, 2), await tradeLots.GetPaginatedAsync(1, 2, "b") is var b ? (b.CurrentPage, b.TotalPages, b.Items.Count) : default);
        // With no match the result still reports page 1 of 1, since the requested page 2 is
        // clamped down, and it holds no items.
        Assert.Equal((1, 1, 0), await tradeLots.GetPaginatedAsync(2, 2, "zz") is var none ? (none.CurrentPage, none.TotalPages, none.Items.Count) : default);
    }

    [Fact]
    public async Task EntityLookups_FindTheirRows()
    {
        var rawEgg = (await _db.Get<IProductTypeService>().GetAllAsync()).Single(t => t.Code == "rawegg");
        var system = (await _db.Get<IEggProductionSystemService>().GetAllAsync())[0].Id!.Value;
        // The one row meant to pass the raw-egg defect query: raw egg type, the system, and a
        // defect.
        var dirty = new Product { Name = "Sujos", ProductTypeId = rawEgg.Id, EggProductionSystemId = system, EggDefect = new() { Code = "dirty" } };
        var farm = new Location { EggProducerCode = "1PT01" };
        var layingHouses = new Supplier { SupplierLayingHouses = [new()] };
        // The assignment inside the initializer gives dirty its id before the lot refers to it.
        var lot = new Lot { Code = "L1", LotTypeId = LotType.FinishedProductId, ProductId = dirty.Id = Guid.NewGuid(), TradeLot = new() { Code = "TL-0412" } };
        // Each lookup below gets a row that should match and a row that lacks one condition.
        _db.Seed(dirty, new Product { ProductTypeId = rawEgg.Id, EggProductionSystemId = system }, new Product { EggProductionSystemId = system, EggDefect = new() },
            new HandlingUnit { HandlingUnitIdentifier = "HU9" }, farm, new Location(), layingHouses, new Supplier(), lot, new Lot(),
            new DocumentLease { DocumentId = Guid.NewGuid() }, new DocumentLease { IsDeleted = true },
            new ProductionBatch { ProductionDate = DateTime.Today.AddHours(6) }, new ProductionBatch { ProductionDate = DateTime.Today.AddDays(-1) });

        // The second raw-egg product has no defect, and the third has a defect but no type, so
        // only Sujos matches.
        Assert.Equal("Sujos", (await _db.Get<IProductService>().GetRawEggProductsWithDefectAsync(system)).Single().Name);
        Assert.Equal("HU9", (await _db.Get<IHandlingUnitService>().FindByLabelCodeAsync("HU9"))!.HandlingUnitIdentifier);
        Assert.Null(await _db.Get<IHandlingUnitService>().FindByLabelCodeAsync("HU0"));
        // Only the location with an egg producer code counts as producing eggs.
        Assert.Equal(farm.Id, (await _db.Get<ILocationService>().GetAllAsync(new() { ProducesEggs = true })).Single().Id);
        Assert.Equal(layingHouses.Id, (await _db.Get<ISupplierService>().GetAllAsync(new() { HasLayingHouses = true })).Single().Id);
        // The trade lot search matches a fragment: 0412 inside TL-0412.
        Assert.Equal("TL-0412", (await _db.Get<ILotService>().GetAllAsync(new() { LotTypeId = LotType.FinishedProductId, ProductId = dirty.Id, TradeLotCodeSearch = "0412" }, "TradeLot")).Single().TradeLot!.Code);
        // Of the two leases only the first, which has a document id and is not deleted, is active.
        Assert.Single(await _db.Get<IDocumentLeaseStore>().GetActiveAsync());
        // The date filter compares by day: 06:00 today matches, yesterday does not.
        Assert.Single(await _db.Get<IProductionBatchService>().GetAllAsync(new() { ProductionDate = DateTime.Today }));
    }

    [Fact]
    public async Task ProductSearch_AppliesTextAndProductFilter()
    {
        var packagedEgg = (await _db.Get<IProductTypeService>().GetAllAsync()).Single(t => t.Code == "packagedegg");
        _db.Seed(new Product { Name = "Ovos M 12", ProductTypeId = packagedEgg.Id, BOMs = [new()], ProductPackagings = [new()] },
            new Product { Name = "Ovos L 6", ProductTypeId = packagedEgg.Id }, new Product { Name = "Caixa 12" });
        var products = _db.Get<IProductService>();

        // The search matches both Ovos names whatever the case and leaves out Caixa 12.
        Assert.Equal(2, (await products.GetAllAsync("ovos", null, null)).Count);
        // The filters combine: the packaged type, with a BOM and with a packaging, leaves one
        // product.
        Assert.Equal("Ovos M 12", (await products.GetAllAsync(null, new() { ProductTypeIds = [packagedEgg.Id!.Value], HasBOM = true, HasProductPackaging = true }, null)).Single().Name);
        // HasBOM false keeps the Ovos product that has no BOM.
        Assert.Equal("Ovos L 6", (await products.GetAllAsync("ovos", new() { HasBOM = false }, null)).Single().Name);
    }

    [Fact]
    public async Task Replenishments_ListWhatTheRunNeeds_AndWhatLiesAtItsOrigin()
    {
        Product eggs = new() { Name = "Ovos" }, box = new() { Name = "Caixa" }, label = new() { Name = "Etiqueta" };
        var origin = new Location();
        var run = new ProductionRun
        {
            OriginLocation = origin,
            ProductionRunProducts = [new() { BOM = new() { Lines = [new() { Product = eggs }] }, ProductPackaging = new() { ProductPackagingLines = [new() { Product = box }] } }]
        };
        // Stock at the run's origin: one movement per call, each with a handling unit of its own.
        StockMovement Stock(Product product, decimal quantity) => new() { Document = new(), ProductId = product.Id, LocationId = origin.Id, Quantity = quantity, HandlingUnit = new() };
        _db.Seed(run, label);
        // Eggs get two movements, 5 and 1; the label, which the run does not use, gets 2.
        _db.Seed(Stock(eggs, 5), Stock(eggs, 1), Stock(label, 2));
        var service = _db.Get<ProductionReplenishmentService>();
        var model = new ProductionRunModel((await _db.Get<IProductionRunService>().FindByIdAsync(run.Id!.Value, ProductionRunUtil.Includes))!);

        var replenishments = await service.CalculateReplenishmentsAsync(model);

        // Eggs are required, with 6 over 2 lines. The box is required but has no stock. The label
        // is not required and is listed only because it lies at the origin.
        Assert.Equal([("Ovos", true, 6m, 2), ("Caixa", true, 0m, 0), ("Etiqueta", false, 2m, 1)],
            replenishments.Select(r => (r.Product.Name, r.IsRequired, r.Stock, r.Lines.Count)));
        // False while no box is at the origin; once one box is seeded it turns true.
        Assert.False(await service.HasNecessaryReplenishmentsAsync(model, model.ProductionRunProducts[0].Id, false));
        _db.Seed(Stock(box, 1));
        Assert.True(await service.HasNecessaryReplenishmentsAsync(model, model.ProductionRunProducts[0].Id, false));
    }
}
