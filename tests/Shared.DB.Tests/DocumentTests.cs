/*
 * Tests the document service against a fresh in-memory database for each test. Saving assigns
 * numbers and barcodes within a series and raises created events. Filters and text search narrow
 * both lists and counts. Setting a status by its code raises an updated event. A move document
 * built from a stock level writes the paired stock movements. The last test drives the inventory
 * filter one field at a time over seeded stock movements. Each instance owns one TestDb, built
 * with the instance and released in Dispose, so no rows are shared between tests.
 */
using Data.Entities.Enums;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.DB.Tests;

public class DocumentTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for every fact, so this database is never shared
    /// between tests.
    /// </summary>
    private readonly TestDb _db = new();
    private readonly IDocumentService _documents;

    /// <summary>
    /// Resolved from the same provider that Seed writes through, so the service sees every seeded
    /// row.
    /// </summary>
    public DocumentTests() => _documents = _db.Get<IDocumentService>();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task SaveDocument_NumbersPerSeriesAndType_AndIsFoundByBarcodeInAnyCase()
    {
        // The series is seeded first so that both documents saved with it share one numbering
        // sequence.
        var series = new Series();
        _db.Seed(series);
        var created = new List<Document>();
        // Collects, in order, every document a created event is raised for; the assertion below
        // expects exactly one event per save.
        _db.Get<IEntityEventStore>().RegisterHandler<EntityCreatedEvent<Document>>(e => created.Add(e.Entity));

        var first = await _documents.SaveDocumentAsync(new Document { Series = series, DocumentTypeId = DocumentType.EXId });
        var second = await _documents.SaveDocumentAsync(new Document { Series = series, DocumentTypeId = DocumentType.EXId });
        // No series here, so numbering starts over: Number is 1 even though two EX documents
        // already exist.
        var otherSeries = await _documents.SaveDocumentAsync(new Document { DocumentTypeId = DocumentType.EXId });

        // The barcode is the type code, a dot, and the number within the series: EX.1 for the
        // first document and EX.2 for the second.
        Assert.Equal(("EX.1", "EX.2", 1), (first.Barcode, second.Barcode, otherSeries.Number));
        Assert.Equal([first, second, otherSeries], created);
        // The barcode lookup ignores letter case, so lowercase ex.2 finds the second document.
        Assert.Equal(second.Id, (await _documents.FindByBarcodeAsync("ex.2"))!.Id);
        // A number that was never issued gives null rather than an exception.
        Assert.Null(await _documents.FindByBarcodeAsync("EX.9"));
    }

    [Fact]
    public async Task GetAllAndCount_ApplyDocumentFilterAndSearch()
    {
        var supplierId = Guid.NewGuid();
        // Nine o'clock today, so the date filters below only match if they compare by day rather
        // than by exact instant.
        var today = DateTime.Today.AddHours(9);
        _db.Seed(
            new Document { Barcode = "EX.1", CustomerDocumentReference = "PO-7", DocumentTypeId = DocumentType.EXId, DocumentStatusId = DocumentStatus.OpenId, Date = today },
            new Document { Barcode = "EX.2", DocumentTypeId = DocumentType.EXId, DocumentStatusId = DocumentStatus.OpenId, Date = today.AddDays(-1) },
            new Document { Barcode = "EX.3", DocumentTypeId = DocumentType.EXId, DocumentStatusId = DocumentStatus.FinishedId, Date = today },
            new Document { Barcode = "RF.1", DocumentTypeId = DocumentType.RFId, SupplierId = supplierId, Date = today.AddDays(1) });

        // EX and Open leaves EX.1 and EX.2. MaxDate of midnight today still keeps EX.1 at 09:00,
        // so the upper bound covers the whole day.
        Assert.Equal(2, await _documents.GetCountAsync(new() { DocumentTypeId = DocumentType.EXId, DocumentStatusIds = [DocumentStatus.OpenId], MaxDate = DateTime.Today }));
        // Any of the listed statuses, on today's date, matches only EX.3.
        Assert.Equal(1, await _documents.GetCountAsync(new() { DocumentStatusIds = [DocumentStatus.ClosedId, DocumentStatus.FinishedId], Date = DateTime.Today }));
        // A MaxDate of yesterday keeps only EX.2; the rows dated today and tomorrow fall outside.
        Assert.Equal(1, await _documents.GetCountAsync(new() { MaxDate = DateTime.Today.AddDays(-1) }));
        // GetAllAsync takes the search text, the filter and then includes; here the supplier alone
        // picks RF.1.
        Assert.Equal("RF.1", (await _documents.GetAllAsync(null, new() { SupplierId = supplierId }, null)).Single().Barcode);
        // The text search also covers the customer reference and ignores case: po-7 finds PO-7.
        Assert.Equal("EX.1", (await _documents.GetAllAsync("po-7", null, null)).Single().Barcode);
        // An empty search with no filter returns all four rows.
        Assert.Equal(4, (await _documents.GetAllAsync("", null, null)).Count);
    }

    [Fact]
    public async Task SetDocumentStatus_SetsTheStatusOfThatCode_AndRaisesUpdated()
    {
        // Seeded with a type only; the status is set afterwards by its code.
        var document = new Document { DocumentTypeId = DocumentType.EXId };
        _db.Seed(document);
        Document? updated = null;
        _db.Get<IEntityEventStore>().RegisterHandler<EntityUpdatedEvent<Document>>(e => updated = e.Entity);

        // The status is named by its code string, not by its id.
        await _documents.SetDocumentStatusAsync(document.Id!.Value, "finished");

        // Reloading with the DocumentStatus include shows that the stored status is the row whose
        // code is finished.
        Assert.Equal("finished", (await _documents.FindByIdAsync(document.Id.Value, ["DocumentStatus"]))!.DocumentStatus!.Code);
        // The updated event carries the document, checked here through its type id.
        Assert.Equal(DocumentType.EXId, updated!.DocumentTypeId);
    }

    [Fact]
    public async Task MSDocument_WritesBothSidesOfTheMove_AndTheStockFollows()
    {
        var from = new Location { Name = "Armazém" };
        var to = new Location { Name = "Linha" };
        var unit = new HandlingUnit { HandlingUnitIdentifier = "HU1" };
        var lot = new Lot { Code = "L1" };
        // A single incoming movement of 10, an hour ago, places the handling unit at the source.
        // The destination is seeded in the same call so that it gets an id.
        _db.Seed(new StockMovement { Document = new(), Product = new() { Name = "Ovos" }, Location = from, Lot = lot, HandlingUnit = unit, Quantity = 10, Date = DateTime.Now.AddHours(-1) }, to);
        var inventory = _db.Get<IInventoryService>();
        // Before the move the unit has one level at the source, with all 10 available.
        var level = (await inventory.GetStockLevelsAsync(new() { HandlingUnitId = unit.Id })).Single();
        Assert.Equal((from.Id, 10m, 10m), (level.Location.Id, level.Quantity, level.Available));

        // The helper only builds the document; saving it through the document service is what
        // writes the movements.
        var document = await _db.Get<Shared.Services.StockMovementHelperService>().CreateMSDocumentAsync(null, level, to);
        await _documents.SaveDocumentAsync(document);

        var history = await inventory.GetStockHistoryAsync(new() { HandlingUnitId = unit.Id });
        // The history holds the original In, then an Output of -10 at the source naming the
        // destination as counterpart, then an In of 10 at the destination naming the source.
        Assert.Equal([(from.Id, 10m, StockMovementDirection.In, null), (from.Id, -10m, StockMovementDirection.Output, to.Id), (to.Id, 10m, StockMovementDirection.In, from.Id)],
            history.Select(m => (m.Location.Id, m.Quantity, m.Direction, m.CounterpartLocation?.Id)));
        // Both new movements point at the saved document, keep the lot, and record both ends of
        // the move.
        Assert.All(history.Skip(1), m => Assert.Equal((document.Id, lot.Id, from.Id, to.Id), (m.Document.Id, m.Lot!.Id, m.FromLocation!.Id, m.ToLocation!.Id)));
        var after = (await inventory.GetStockLevelsAsync(new() { HandlingUnitId = unit.Id })).Single();
        // Afterwards the unit's single level sits at the destination with the whole quantity and
        // its identifier.
        Assert.Equal((to.Id, 10m, "HU1"), (after.Location.Id, after.Quantity, after.HandlingUnit!.HandlingUnitIdentifier));
    }

    [Fact]
    public async Task InventoryFilter_SelectsByEveryField()
    {
        var building = new Location();
        // The assignment inside the initializer gives the building its id before shelf and grader
        // use it as their parent.
        var shelf = new Location { ParentId = building.Id = Guid.NewGuid() };
        // The grader is virtual, so every query below leaves out its stock unless IncludeVirtual
        // is set.
        var grader = new Location { ParentId = building.Id, IsVirtual = true };
        var elsewhere = new Location();
        var product = new Product();
        var old = new Lot { Code = "OLD", LayDate = new DateTime(2025, 1, 1), EggProducerCode = "1PT" };
        var fresh = new Lot { Code = "FRESH", LayDate = new DateTime(2025, 2, 1), EggProducerCode = "2PT" };
        var lp = new Document();
        var batch = new ProductionBatch();
        // Local factory that makes one unit of the shared product at a location and lot. It uses a
        // new document unless one is passed in.
        StockMovement In(Location at, Lot lot, Document? document = null, ProductionBatch? productionBatch = null)
            => new() { Document = document ?? new(), Product = product, Location = at, Lot = lot, Quantity = 1, ProductionBatch = productionBatch, Date = DateTime.Now };
        // Five movements: shelf/OLD, shelf/FRESH, grader/FRESH and elsewhere/FRESH under lp and
        // batch, and elsewhere/OLD under lp only.
        _db.Seed(building, In(shelf, old), In(shelf, fresh), In(grader, fresh, lp, batch), In(elsewhere, fresh, lp, batch), In(elsewhere, old, lp));
        var inventory = _db.Get<IInventoryService>();
        async Task<int> Levels(InventoryFilter filter) => (await inventory.GetStockLevelsAsync(filter)).Count;

        // Four levels, one for each non-virtual location and lot pair; the grader's level is left
        // out.
        Assert.Equal(4, await Levels(new() { ProductId = product.Id }));
        Assert.Equal(5, await Levels(new() { IncludeVirtual = true }));
        // Only the shelf's two levels count, because the grader below the building is virtual.
        Assert.Equal(2, await Levels(new() { BuildingId = building.Id }));
        Assert.Equal(2, await Levels(new() { ExcludedLocationIds = [shelf.Id!.Value] }));
        // Only FRESH was laid after the 15th, leaving shelf/FRESH and elsewhere/FRESH.
        Assert.Equal(2, await Levels(new() { MinLayingDate = new DateTime(2025, 1, 15) }));
        Assert.Equal(2, await Levels(new() { EggProducerCode = "1PT" }));
        Assert.Equal(2, await Levels(new() { LotCode = "FRESH" }));
        Assert.Equal(2, await Levels(new() { LocationId = elsewhere.Id }));
        // lp has three movements, but the grader's is virtual, so two remain until IncludeVirtual
        // adds it back.
        Assert.Equal(2, (await inventory.GetStockHistoryAsync(new() { DocumentId = lp.Id })).Count);
        Assert.Equal(3, (await inventory.GetStockHistoryAsync(new() { DocumentId = lp.Id, IncludeVirtual = true })).Count);
        // Adding OutputLotId drops elsewhere/OLD and keeps the two FRESH movements.
        var output = await inventory.GetStockHistoryAsync(new() { DocumentId = lp.Id, IncludeVirtual = true, OutputLotId = fresh.Id });
        Assert.Equal(2, output.Count(m => m.Lot!.Code == "FRESH"));
        Assert.Equal(2, output.Count);
    }
}
