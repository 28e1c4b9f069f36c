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
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        File.Delete(Path.Combine(AppContext.BaseDirectory, "sync-test.db"));
        await using var server = ServerApp.Build([$"--Port={port}", "--Database=sync-test.db"]);
        await server.StartAsync();
        using var db = new TestDb(s => s.AddSingleton<IApiClient>(new ApiClient($"http://127.0.0.1:{port}/hub")));
        var document = await db.Get<IDocumentService>().SaveDocumentAsync(new Document { DocumentTypeId = DocumentType.EXId, DocumentLines = [new() { Quantity = 2 }] });
        var synchronizer = db.Get<IDocumentSynchronizer>();

        Assert.True(await synchronizer.TrySyncDocument(document.Id!.Value));
        Assert.False(await synchronizer.TrySyncDocument(Guid.NewGuid()));
        using (var scope = server.Services.CreateScope())
            Assert.Equal(2m, scope.ServiceProvider.GetRequiredService<AppDbContext>().DocumentLines.Single(l => l.DocumentId == document.Id).Quantity);
        await server.StopAsync();
        Assert.False(await new DBSyncManager(db.Get<AppDbContext>(), new ApiClient($"http://127.0.0.1:{port}/hub")).TrySyncDocument(document.Id.Value));
    }
}
