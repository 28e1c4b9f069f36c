/*
 * Runs each test against its own server, started on a free port with a new temporary SQLite file
 * and torn down afterwards. Tests talk to it through hub clients that stand in for terminals.
 * xUnit calls InitializeAsync before every test and DisposeAsync after it.
 */
using Microsoft.Data.Sqlite;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.Interfaces;
using Shared.Client.Services;
using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace Server.Tests;

public class CentralHubTests : IAsyncLifetime
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    private WebApplication _server = null!;
    /// <summary>
    /// Each call makes a new client for the server's first bound address, so every call acts as a
    /// separate terminal.
    /// </summary>
    private ICentralHub NewTerminal() => new ApiClient(_server.Urls.First() + "/hub").Hub;

    public async Task InitializeAsync()
    {
        _server = ServerApp.Build(["--Port=0", $"--Database={_database}"]);
        await _server.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        // Pooled connections keep the file open, so the pools are cleared before the file is
        // deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }

    [Fact]
    public async Task SsccNumbers_AreDistinctAndIncreasingPerPrefixAndDigit_AcrossTerminals()
    {
        var hub = NewTerminal();
        var first = await hub.SsccSequenceCounter_GetNextSequenceNumberAsync("5601234", 1);
        Assert.True(await hub.SsccSequenceCounter_GetNextSequenceNumberAsync("5601234", 1) > first);
        // Another digit under the same prefix starts its own count at 1.
        Assert.Equal(1, await hub.SsccSequenceCounter_GetNextSequenceNumberAsync("5601234", 2));

        var terminals = new[] { hub, NewTerminal(), NewTerminal() };
        // Thirty concurrent requests are spread round robin, ten per client, to test uniqueness
        // under contention.
        var numbers = await Task.WhenAll(Enumerable.Range(0, 30)
            .Select(i => terminals[i % 3].SsccSequenceCounter_GetNextSequenceNumberAsync("5601234", 1)));
        Assert.Equal(30, numbers.Distinct().Count());
        // Assumes steps of one, so the second number above was first + 1 and every later one must
        // exceed it.
        Assert.All(numbers, n => Assert.True(n > first + 1));
    }

    [Fact]
    public async Task LotNumbers_CountPerSeriesPackingCentreAndDay()
    {
        var hub = NewTerminal();
        var series = Guid.NewGuid();
        var day = new DateTime(2025, 3, 1, 8, 0, 0);
        Assert.Equal(1, await hub.LotSequenceCounter_GetNextSequenceNumberAsync(series, null, day));
        // 17:00 on the same day is still that day, so the count goes to 2; the next day restarts
        // at 1.
        Assert.Equal(2, await hub.LotSequenceCounter_GetNextSequenceNumberAsync(series, null, day.AddHours(9)));
        Assert.Equal(1, await hub.LotSequenceCounter_GetNextSequenceNumberAsync(series, null, day.AddDays(1)));
        // A different second argument, or a null first one, keys a separate counter starting at 1.
        Assert.Equal(1, await hub.LotSequenceCounter_GetNextSequenceNumberAsync(series, Guid.NewGuid(), day));
        Assert.Equal(1, await hub.LotSequenceCounter_GetNextSequenceNumberAsync(null, null, day));
    }

    [Fact]
    public async Task PushedDocument_IsStoredWithItsLines_AndUpdatedWhenPushedAgain()
    {
        var product = new Product { Id = Guid.NewGuid() };
        var line = new DocumentLine { Id = Guid.NewGuid(), Quantity = 5, Product = product,
            DocumentLineAllocations = [new() { Id = Guid.NewGuid(), Quantity = 5, Product = product }] };
        var document = new Document { Id = Guid.NewGuid(), DocumentTypeId = DocumentType.EXId, DocumentLines = [line] };
        var hub = NewTerminal();
        Assert.True(await hub.Document_SyncAsync(document));
        line.Quantity = 7;
        Assert.True(await hub.Document_SyncAsync(document));

        using var scope = _server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Single shows the second push updated the line instead of adding another.
        var stored = db.DocumentLines.Single(l => l.DocumentId == document.Id);
        Assert.Equal(7, stored.Quantity);
        Assert.Equal(product.Id, db.Entry(stored).Property("ProductId").CurrentValue);
        // Only the product's id reference is stored; no product row is created.
        Assert.Empty(db.Products);
    }
}
