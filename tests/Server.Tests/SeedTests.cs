/*
 * Builds the schema, seed data included, in an in-memory SQLite database. Its connection stays
 * open for the whole test, since such a database is gone once its connection closes.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace Server.Tests;

public class SeedTests
{
    [Fact]
    public void Lookups_AreSeededWithTheCodesAndWellKnownIdsTheCodeUses()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite(connection).Options);
        db.Database.EnsureCreated();

        // Checks the well-known ids map to these codes in this order.
        Assert.Equal(["OP", "LP", "EX", "RF"],
            new[] { DocumentType.OPId, DocumentType.LPId, DocumentType.EXId, DocumentType.RFId }.Select(id => db.DocumentTypes.Find(id)!.Code));
        Assert.All(new[] { DocumentStatus.OpenId, DocumentStatus.ClosedId, DocumentStatus.ConfirmedId }, id => Assert.NotNull(db.DocumentStatuses.Find(id)));
        Assert.Equal("finished", db.DocumentStatuses.Find(DocumentStatus.FinishedId)!.Code);
        Assert.NotNull(db.LotTypes.Find(LotType.FinishedProductId));

        HasCodes(db.DocumentTypes.Select(x => x.Code), "RM", "MS");
        HasCodes(db.DocumentStatuses.Select(x => x.Code), "in_progress");
        HasCodes(db.ProductionRunStatuses.Select(x => x.Code), "draft", "in_progress", "stopped", "finished");
        // Production states use inProgress where run statuses use in_progress;
        // ProductionRunProductModel compares against inProgress.
        HasCodes(db.ProductionStates.Select(x => x.Code), "draft", "inProgress", "paused", "stopped", "finished");
        HasCodes(db.ProductionRunSupplyStatuses.Select(x => x.Code), "waiting", "active");
        HasCodes(db.ProductTypes.Select(x => x.Code), "rawegg", "packagedegg");
        HasCodes(db.EggDefects.Select(x => x.Code), "dirty", "cracked");
        // Codes are compared as their ToString text.
        HasCodes(db.EggProductionSystems.Select(x => x.Code.ToString()), "0", "1", "2", "3");
    }

    /// <summary>
    /// Passes when every given code is seeded; extra seeded codes are allowed.
    /// </summary>
    private static void HasCodes(IQueryable<string> seeded, params string[] codes)
        => Assert.Subset(seeded.ToHashSet(), codes.ToHashSet());
}
