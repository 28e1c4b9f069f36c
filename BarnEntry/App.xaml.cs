/*
 * Starts the application. It reads appsettings.json beside the executable, registers every service
 * and publishes the provider through ServiceLocator. It then prepares the local database, hooks
 * document syncing to saved documents and opens the main window. Order matters: view models and
 * dialogs fetch services from ServiceLocator as they are built, so it is initialized before the
 * database work and before any window exists.
 */
using System.IO;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.Interfaces;
using Shared.Client.Managers;
using Shared.Client.Services;
using Shared.Client.Wpf.Services;
using Shared.Client.Wpf.ViewModels;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB;
using Shared.DI.Infrastructure;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Interfaces;

namespace BarnEntry;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var settings = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();
        // A missing or malformed TerminalId gives null. In that case no terminal row is seeded and
        // SessionManager starts without a terminal.
        var terminalId = Guid.TryParse(settings["TerminalId"], out var id) ? id : (Guid?)null;

        var services = new ServiceCollection();
        services.AddLogging();
        // The database file is resolved against the executable's folder, not the working
        // directory.
        services.AddSharedDb($"Data Source={Path.Combine(AppContext.BaseDirectory, settings["Database"]!)}");
        services.AddSingleton<UIThreadHelper>();
        // Both UI thread helper interfaces resolve to the one UIThreadHelper instance.
        services.AddSingleton<Shared.Interfaces.IUIThreadHelper>(sp => sp.GetRequiredService<UIThreadHelper>());
        services.AddSingleton<Shared.Ui.Interfaces.IUIThreadHelper>(sp => sp.GetRequiredService<UIThreadHelper>());
        services.AddSingleton<IMessageDialogService, MessageDialogService>();
        services.AddSingleton<IToastManager, ToastManager>();
        services.AddSingleton(new SessionManager(terminalId));
        // One client, and so one hub connection, is shared by every service that asks for
        // IApiClient.
        services.AddSingleton<IApiClient>(new ApiClient(settings["ServerUrl"]!));
        services.AddTransient<ISsccSequenceCounterService, ApiSsccSequenceCounterService>();
        services.AddTransient<ILotSequenceCounterService, ApiLotSequenceCounterService>();
        // The printer folder is also resolved against the executable's folder.
        services.AddSingleton(new LabelPrinter(Path.Combine(AppContext.BaseDirectory, settings["PrinterFolder"]!)));
        services.AddTransient<DocumentPrintingService>();
        services.AddSingleton<ProductionRunViewModel>();
        services.AddSingleton<ProductionReplenishmentsViewModel>();
        services.AddSingleton<ProductionConfirmationViewModel>();
        services.AddSingleton<ProductionByproductsViewModel>();
        services.AddSingleton<ShippingViewModel>();
        var provider = services.BuildServiceProvider();
        ServiceLocator.Initialize(provider);

        // This context is resolved only for setup and is disposed right after.
        using (var db = provider.GetRequiredService<AppDbContext>())
        {
            // Creates the database and its schema when they do not exist; an existing database is
            // left as it is.
            db.Database.EnsureCreated();
            if (terminalId.HasValue)
                TerminalSeed.Ensure(db, terminalId.Value);
        }

        // Each saved document is pushed to the central server by a synchronizer of its own; a failed push is not retried.
        provider.GetRequiredService<IEntityEventStore>().RegisterHandler<EntityChangedEvent<Document>>(
            e => provider.GetRequiredService<IDocumentSynchronizer>().TrySyncDocument(e.Entity.Id!.Value));

        // Shown last, once services, the database and the document handler are in place.
        new MainWindow(provider).Show();
    }
}
