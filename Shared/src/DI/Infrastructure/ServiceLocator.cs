using Microsoft.Extensions.DependencyInjection;

namespace Shared.DI.Infrastructure;

/// <summary>
/// Static front of the program's service provider, for classes the container does not build
/// (dialogs and their view models). The program sets it once at start.
/// </summary>
public static class ServiceLocator
{
    private static IServiceProvider? _provider;

    public static void Initialize(IServiceProvider provider) => _provider = provider;

    public static T GetRequiredService<T>() where T : notnull =>
        (_provider ?? throw new InvalidOperationException("ServiceLocator não inicializado")).GetRequiredService<T>();
}
