using CommunityToolkit.Mvvm.ComponentModel;

namespace Shared.Client.ViewModels;

public abstract class ViewModelBase : ObservableObject, IDisposable
{
    private Task? _initialization;
    private bool _isBusy;

    public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

    /// <summary>
    /// False until InitializeAsync has completed; property-change handlers skip changes made during setup.
    /// </summary>
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Runs the screen's InitializeAsync once, when the host first shows it; later calls await that same run.
    /// </summary>
    public Task EnsureInitializedAsync() => _initialization ??= RunInitializeAsync();

    private async Task RunInitializeAsync()
    {
        await InitializeAsync();
        IsInitialized = true;
    }

    protected virtual Task InitializeAsync() => Task.CompletedTask;

    protected virtual void Dispose(bool disposing) { }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
