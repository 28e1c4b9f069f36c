// Stand-in for the central server: builds the host of its SignalR hub, used by Program.cs and by the tests.
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;

namespace Server;

public static class ServerApp
{
    /// <summary>
    /// The hub at http://127.0.0.1:{Port}/hub over the SQLite file of the Database setting (both from
    /// appsettings.json, overridable as --Port=… --Database=…); the database is created here.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var config = builder.Configuration;
        builder.WebHost.UseUrls($"http://127.0.0.1:{config["Port"]}");
        builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = null);
        // Pushed documents refer to products and places this server does not hold, so foreign keys are not enforced.
        var db = Path.Combine(AppContext.BaseDirectory, config["Database"]!);
        builder.Services.AddDbContext<AppDbContext>(o => o.UseSqlite($"Data Source={db};Foreign Keys=False"));
        var app = builder.Build();
        using (var scope = app.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();
        app.MapHub<CentralHub>("/hub");
        return app;
    }
}
