using System.IO;
using System.Windows;
using Backoffice.UI.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.Interfaces;
using Shared.Client.Services;
using Shared.Client.Wpf.Services;
using Shared.Data.DbContexts;
using Shared.DB;
using Shared.DI.Infrastructure;
using Shared.Ui.Interfaces;

namespace Backoffice.UI;

/// <summary>
/// Reads appsettings.json beside the program, registers every service the Backoffice resolves,
/// creates the local database and opens the traceability screen.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var settings = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .Build();

        var services = new ServiceCollection();
        // The shared registration also holds the event store, ExportService and ImportService.
        services.AddSharedDb($"Data Source={Path.Combine(AppContext.BaseDirectory, settings["Database"]!)}");
        // DBSyncManager of the shared registration needs the hub client.
        services.AddSingleton<IApiClient>(new ApiClient(settings["ServerUrl"]!));
        services.AddSingleton<UIThreadHelper>();
        services.AddSingleton<IUIThreadHelper>(sp => sp.GetRequiredService<UIThreadHelper>());
        services.AddSingleton<Shared.Ui.Interfaces.IUIThreadHelper>(sp => sp.GetRequiredService<UIThreadHelper>());
        services.AddSingleton<IMessageDialogService, MessageDialogService>();
        services.AddTransient<TraceabilityVM>();
        var provider = services.BuildServiceProvider();
        ServiceLocator.Initialize(provider);

        using (var scope = provider.CreateScope())
            scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();

        MainWindow = new MainWindow { DataContext = provider.GetRequiredService<TraceabilityVM>() };
        MainWindow.Show();
    }
}
