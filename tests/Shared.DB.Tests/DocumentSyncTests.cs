/*
 * Checks end to end that a document saved on the client side reaches the server with its lines,
 * allocation and locations. Syncing an unknown id must give false, and syncing with the server
 * stopped must give false instead of throwing.
 */
using BarnEntry.Managers;
using Microsoft.Extensions.DependencyInjection;
using Server;
using Shared.Client.Interfaces;
using Shared.Client.Services;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Interfaces;
using System.Net;
using System.Net.Sockets;

namespace Shared.DB.Tests;

public class DocumentSyncTests
{
    [Fact]
    public async Task TrySyncDocument_StoresOnTheServer_FalseForUnknownIdOrUnreachableServer()
    {
        // Binds port 0 to get a free port from the system, then frees it for the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Removes a database file left by an earlier run.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "sync-test.db"));
        await using var server = ServerApp.Build([$"--Port={port}", "--Database=sync-test.db"]);
        await server.StartAsync();
        using var db = new TestDb(s => s.AddSingleton<IApiClient>(new ApiClient($"http://127.0.0.1:{port}/hub")));
        var (product, lot, from, to) = (new Product { Name = "Ovos" }, new Lot { Code = "L1" }, new Location { Name = "Armazém" }, new Location { Name = "Linha" });
        db.Seed(product, lot, from, to);
        var document = await db.Get<IDocumentService>().SaveDocumentAsync(new Document { DocumentTypeId = DocumentType.EXId, OriginLocation = from, DestinationLocation = to,
            DocumentLines = [new() { Quantity = 2, Product = product, DocumentLineAllocations = [new() { Quantity = 2, Lot = lot }] }] });
        var synchronizer = db.Get<IDocumentSynchronizer>();

        Assert.True(await synchronizer.TrySyncDocument(document.Id!.Value));
        // An id never saved locally gives false.
        Assert.False(await synchronizer.TrySyncDocument(Guid.NewGuid()));
        using (var scope = server.Services.CreateScope())
        {
            var stored = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var line = stored.DocumentLines.Single(l => l.DocumentId == document.Id);
            // The shadow foreign key values show the server kept references to the client's
            // product, lot and locations.
            Assert.Equal((2m, product.Id), (line.Quantity, stored.Entry(line).Property("ProductId").CurrentValue));
            Assert.Equal(lot.Id, stored.Entry(stored.DocumentLineAllocations.Single()).Property("LotId").CurrentValue);
            var header = stored.Entry(stored.Documents.Single(d => d.Id == document.Id));
            Assert.Equal((from.Id, to.Id), (header.Property("OriginLocationId").CurrentValue, header.Property("DestinationLocationId").CurrentValue));
        }
        await server.StopAsync();
        // A synchronizer built directly on the same context, with the server stopped, must return
        // false without throwing.
        Assert.False(await new DBSyncManager(db.Get<AppDbContext>(), new ApiClient($"http://127.0.0.1:{port}/hub")).TrySyncDocument(document.Id.Value));
    }
}
