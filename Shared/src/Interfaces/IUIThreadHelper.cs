namespace Shared.Interfaces;

/// <summary>
/// Platform-agnostic interface for UI thread dispatching.</summary>
public interface IUIThreadHelper
{
    void RunOnUIThread(Action action);
    /// <summary>
    /// Completes after the action runs; marshalling waits for the UI thread.
    /// </summary>
    Task RunOnUIThreadAsync(Action action);
    /// <summary>
    /// Task completes after the returned task finishes, not just starts.
    /// </summary>
    Task RunOnUIThreadAsync(Func<Task> asyncAction);
}
