/*
 * Gives each test a private in-memory SQLite database, wired with the shared library's service
 * registrations, plus helpers to resolve services and seed rows. The open keep-alive connection
 * holds the database for the object's lifetime.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Shared.Data.DbContexts;

namespace Shared.DB.Tests;

/// <summary>
/// A fresh in-memory SQLite database behind the services as the programs register them.
/// </summary>
public sealed class TestDb : IDisposable
{
    private readonly SqliteConnection _keepAlive;
    private readonly ServiceProvider _services;

    public TestDb(Action<IServiceCollection>? configure = null)
    {
        // The unique name keeps databases apart, and the shared cache lets every connection opened
        // with this string reach the same one.
        var connectionString = $"Data Source=test{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
        _keepAlive = new SqliteConnection(connectionString);
        // An in-memory SQLite database is lost when its last connection closes, so this connection
        // stays open until Dispose.
        _keepAlive.Open();
        var services = new ServiceCollection().AddSharedDb(connectionString);
        configure?.Invoke(services);
        _services = services.BuildServiceProvider();
        // Builds the schema from the model before any test touches the database.
        Get<AppDbContext>().Database.EnsureCreated();
    }

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public void Seed(params object[] rows)
    {
        using var db = Get<AppDbContext>();
        db.AddRange(rows);
        db.SaveChanges();
    }

    public void Dispose()
    {
        _services.Dispose();
        _keepAlive.Dispose();
    }
}
