/*
 * Reads, numbers and saves documents, and rebuilds the stock movement rows of documents whose type
 * moves stock. Each database call runs inside Locked. SaveDocumentAsync does its numbering and
 * movement work in the callback it gives to SaveGraphAsync, and raises the saved event only after
 * Locked returns. GetAllAsync and GetCountAsync share Filter, so a list and its count apply the
 * same conditions.
 */
using Data.Entities.Enums;
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using System.Linq.Expressions;

namespace Shared.DB.Repositories;

public class DBDocumentRepository(AppDbContext dbContext, IEntityEventStore entityEventStore)
    : DBBaseEntityRepository<Document>(dbContext, entityEventStore), IDocumentService
{
    /// <summary>
    /// The codes of the document types that move their lines from the origin to the destination location.
    /// </summary>
    private static readonly string[] StockMovingTypeCodes = ["MS"];

    protected sealed override Expression<Func<Document, object>>[] SearchFields { get; init; } = [d => d.Barcode, d => d.CustomerDocumentReference!];

    public Task<List<Document>> GetAllAsync(string? searchQuery, DocumentFilter? filter, string[]? includes)
        => Locked(() => Filter(Query(searchQuery, includes), filter).ToListAsync());

    public Task<int> GetCountAsync(DocumentFilter filter) => Locked(() => Filter(Query(), filter).CountAsync());

    /// <summary>
    /// Both sides are upper-cased, so "ms.12" finds "MS.12"; the result is null when nothing
    /// matches.
    /// </summary>
    public Task<Document?> FindByBarcodeAsync(string barcode)
        => Locked(() => Query().FirstOrDefaultAsync(d => d.Barcode.ToUpper() == barcode.ToUpper()));

    /// <summary>
    /// Saves the document graph. A new document gets the next number of its series and type and the
    /// barcode {type code}.{number}; a document whose type moves stock gets its stock movement rows.
    /// </summary>
    public async Task<Document> SaveDocumentAsync(Document document)
    {
        var isNew = await Locked(() => SaveGraphAsync(document, async () =>
        {
            var entry = _dbContext.Entry(document);
            // The code is fetched by DocumentTypeId, so the DocumentType navigation need not be
            // loaded; when no type matches, the code is null and no movements are written.
            var typeCode = await _dbContext.Set<DocumentType>().Where(t => t.Id == document.DocumentTypeId).Select(t => t.Code).FirstOrDefaultAsync();
            // Only an added document still at number 0 is numbered; any other document keeps its
            // number and barcode.
            if (entry.State == EntityState.Added && document.Number == 0)
            {
                var seriesId = entry.Property<Guid?>("SeriesId").CurrentValue;
                // The next number is the highest number of the same type and series plus one, and
                // rows hidden by query filters count too; the int? cast turns an empty set into 1.
                // E.g. numbers 1, 2 and 7 give 8. A null series matches only documents that have
                // no series.
                document.Number = (await _dbContext.Set<Document>().IgnoreQueryFilters()
                    .Where(d => d.DocumentTypeId == document.DocumentTypeId && EF.Property<Guid?>(d, "SeriesId") == seriesId)
                    .MaxAsync(d => (int?)d.Number) ?? 0) + 1;
                document.Barcode = $"{typeCode}.{document.Number}";
            }
            if (!StockMovingTypeCodes.Contains(typeCode))
                return;
            // The old rows are deleted directly in the database, outside the change tracker, so a
            // resave rebuilds them instead of duplicating them.
            await _dbContext.Set<StockMovement>().Where(m => m.DocumentId == document.Id).ExecuteDeleteAsync();
            // A line without allocations moves its whole quantity with no lot or unit. Each
            // quantity gives a negated Output row at the origin and an In row at the destination,
            // and a null location skips its row: 10 from A to B gives A −10 and B +10.
            foreach (var line in document.DocumentLines)
                foreach (var (lot, handlingUnit, quantity) in line.DocumentLineAllocations.Count == 0 ? [(null, null, line.Quantity)]
                    : line.DocumentLineAllocations.Select(a => (a.Lot, a.HandlingUnit, a.Quantity)))
                    foreach (var (location, counterpart, sign, direction) in new[] {
                        (document.OriginLocation, document.DestinationLocation, -1m, StockMovementDirection.Output),
                        (document.DestinationLocation, document.OriginLocation, 1m, StockMovementDirection.In) })
                        if (location != null)
                        {
                            var movement = new StockMovement
                            {
                                Document = document, Product = line.Product!, Date = document.Date, Lot = lot, HandlingUnit = handlingUnit,
                                Quantity = sign * quantity, Direction = direction, Location = location, CounterpartLocation = counterpart,
                                FromLocation = document.OriginLocation, ToLocation = document.DestinationLocation, Customer = document.Customer
                            };
                            _dbContext.Add(movement).Property("ProductionBatchId").CurrentValue = document.ProductionBatchId;
                        }
        }));
        await RaiseSavedAsync(document, isNew);
        return document;
    }

    public async Task SetDocumentStatusAsync(Guid documentId, string statusCode)
    {
        var document = await Locked(async () =>
        {
            var d = await _dbContext.Set<Document>().FirstAsync(x => x.Id == documentId);
            // FirstAsync throws when the document or the status code is unknown, before anything
            // is saved.
            d.DocumentStatus = await _dbContext.Set<DocumentStatus>().FirstAsync(s => s.Code == statusCode);
            await _dbContext.SaveChangesAsync();
            _dbContext.ChangeTracker.Clear();
            return d;
        });
        await RaiseSavedAsync(document, false);
    }

    private static IQueryable<Document> Filter(IQueryable<Document> query, DocumentFilter? filter)
    {
        if (filter?.DocumentTypeId != null)
            query = query.Where(d => d.DocumentTypeId == filter.DocumentTypeId);
        if (filter?.SupplierId != null)
            query = query.Where(d => d.SupplierId == filter.SupplierId);
        if (filter?.DocumentStatusIds != null)
            query = query.Where(d => d.DocumentStatusId != null && filter.DocumentStatusIds.Contains(d.DocumentStatusId.Value));
        // The whole calendar day is kept: 5 March 14:30 matches from 5 March 00:00 up to, but not
        // including, 6 March 00:00.
        if (filter?.Date is DateTime date)
            query = query.Where(d => d.Date >= date.Date && d.Date < date.Date.AddDays(1));
        if (filter?.MaxDate is DateTime maxDate)
            query = query.Where(d => d.Date < maxDate.Date.AddDays(1));
        return query;
    }
}
