// Stand-in for the central server: the hub methods that the client's ICentralHub calls, under the same names.
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace Server;

public class CentralHub(AppDbContext db) : Hub
{
    public Task<long> SsccSequenceCounter_GetNextSequenceNumberAsync(string gs1Prefix, int extensionDigit)
        => NextAsync(db.SsccSequenceCounters.Where(c => c.Gs1Prefix == gs1Prefix && c.ExtensionDigit == extensionDigit),
            () => new SsccSequenceCounter { Gs1Prefix = gs1Prefix, ExtensionDigit = extensionDigit, NextNumber = 1 },
            c => c.NextNumber++);

    public async Task<int> LotSequenceCounter_GetNextSequenceNumberAsync(Guid? seriesId, Guid? packingCenterLocationId, DateTime productionDate)
        => (int)await NextAsync(db.LotSequenceCounters.Where(c => c.SeriesId == seriesId
                && c.PackingCenterLocationId == packingCenterLocationId && c.ProductionDate == productionDate.Date),
            () => new LotSequenceCounter { SeriesId = seriesId, PackingCenterLocationId = packingCenterLocationId, ProductionDate = productionDate.Date, NextNumber = 1 },
            c => c.NextNumber++);

    /// <summary>
    /// Takes the counter's next number and raises it in the same save. A counter row is created on first
    /// use; a save that loses against another terminal (ConcurrencyVersion, or the unique index on a
    /// row created at the same time) is retried, so no two callers get one number.
    /// </summary>
    private async Task<long> NextAsync<T>(IQueryable<T> counter, Func<T> create, Func<T, long> takeNext) where T : BaseDbEntity
    {
        while (true)
        {
            var row = await counter.FirstOrDefaultAsync();
            if (row == null)
                db.Add(row = create());
            var number = takeNext(row);
            try
            {
                await db.SaveChangesAsync();
                return number;
            }
            catch (DbUpdateException)
            {
                db.ChangeTracker.Clear();
            }
        }
    }

    /// <summary>
    /// Stores the document with its lines and their allocations, new or changed. Rows they refer to are not
    /// stored; their ids are kept in the foreign keys (some exist only as navigations on the wire).
    /// </summary>
    public async Task<bool> Document_SyncAsync(Document document)
    {
        db.ChangeTracker.TrackGraph(document, n =>
        {
            if (n.Entry.Entity is not (Document or DocumentLine or DocumentLineAllocation))
                return;
            n.Entry.State = n.Entry.GetDatabaseValues() == null ? EntityState.Added : EntityState.Modified;
            foreach (var reference in n.Entry.References)
                if (reference.CurrentValue is BaseDbEntity target && reference.Metadata is INavigation { IsOnDependent: true } navigation)
                    n.Entry.Property(navigation.ForeignKey.Properties[0].Name).CurrentValue = target.Id;
        });
        await db.SaveChangesAsync();
        return true;
    }
}
