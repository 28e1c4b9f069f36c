namespace Shared.Common.Disposables;

/// <summary>
/// Runs the action on the first Dispose only, whatever thread disposes.
/// </summary>
public sealed class DisposableAction(Action onDispose) : IDisposable
{
    private Action? _onDispose = onDispose;

    public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
}
