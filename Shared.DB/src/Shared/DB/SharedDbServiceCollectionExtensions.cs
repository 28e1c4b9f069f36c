/*
 * Registers the local SQLite context, one shared entity event store and every repository and
 * service of this layer with the dependency injection container, then returns the collection for
 * chaining. Repositories are registered under their service interfaces, while a few services are
 * registered as their own class. Every registration is transient except the event store and the
 * context options.
 */
using BarnEntry.Managers;
using BarnEntry.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shared.Client.Interfaces;
using Shared.Common.Services;
using Shared.Data.DbContexts;
using Shared.DB.Interfaces;
using Shared.DB.Repositories;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.ImportExport.Services;
using Shared.Interfaces;
using Shared.Services;

namespace Shared.DB;

public static class SharedDbServiceCollectionExtensions
{
    /// <summary>
    /// The local SQLite database and every repository under its interface. Context and repositories are
    /// transient: each repository has its own context and runs its calls one at a time, so screens may
    /// call their services concurrently. The event store is one for the whole program. The programs add
    /// IApiClient, which DBSyncManager needs.
    /// </summary>
    public static IServiceCollection AddSharedDb(this IServiceCollection services, string connectionString)
    {
        // The context is transient, so every repository that is resolved gets its own instance.
        // Its options are a singleton, built once from the connection string and shared by all
        // contexts.
        services.AddDbContext<AppDbContext>(o => o.UseSqlite(connectionString), ServiceLifetime.Transient, ServiceLifetime.Singleton);
        // TryAdd keeps any event store the program registered earlier; otherwise every repository
        // receives the same EntityEventStore instance.
        services.TryAddSingleton<IEntityEventStore, EntityEventStore>();
        // Each resolution creates a new repository with a new context, so two services never share
        // a context. A later AddTransient for the same interface would take precedence over these
        // when a single service is resolved.
        return services
            .AddTransient<IDocumentService, DBDocumentRepository>()
            .AddTransient<IDocumentStatusService, DBDocumentStatusRepository>()
            .AddTransient<IDocumentTypeService, DBDocumentTypeRepository>()
            .AddTransient<IDocumentLeaseStore, DBDocumentLeaseRepository>()
            .AddTransient<ICustomerService, DBCustomerRepository>()
            .AddTransient<IEggGraderService, DBEggGraderRepository>()
            .AddTransient<IEggGraderProductService, DBEggGraderProductRepository>()
            .AddTransient<IEggProductionSystemService, DBEggProductionSystemRepository>()
            .AddTransient<IHandlingUnitService, DBHandlingUnitRepository>()
            .AddTransient<IInventoryService, DBStockMovementRepository>()
            .AddTransient<ILocationService, DBLocationRepository>()
            .AddTransient<ILotService, DBLotRepository>()
            .AddTransient<IProductService, DBProductRepository>()
            .AddTransient<IProductTypeService, DBProductTypeRepository>()
            .AddTransient<IProductionBatchService, DBProductionBatchRepository>()
            .AddTransient<IProductionRunService, DBProductionRunRepository>()
            .AddTransient<IProductionRunStatusService, DBProductionRunStatusRepository>()
            .AddTransient<IProductionRunSupplyStatusService, DBProductionRunSupplyStatusRepository>()
            .AddTransient<IProductionStateService, DBProductionStateRepository>()
            .AddTransient<ISeriesService, DBSeriesRepository>()
            .AddTransient<ISupplierService, DBSupplierRepository>()
            .AddTransient<ITerminalService, DBTerminalRepository>()
            .AddTransient<ITradeLotService, DBTradeLotRepository>()
            .AddTransient<IUOMService, DBUOMRepository>()
            .AddTransient<IVersionInfoRepository, DBVersionInfoRepository>()
            .AddTransient<ProductionReplenishmentService>()
            .AddTransient<StockMovementHelperService>()
            .AddTransient<ExportService>()
            .AddTransient<ImportService>()
            .AddTransient<DBSyncManager>()
            .AddTransient<IDocumentSynchronizer, DocumentSynchronizer>();
    }
}
