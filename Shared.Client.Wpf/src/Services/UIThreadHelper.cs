using System.Windows;

namespace Shared.Client.Wpf.Services;

/// <summary>
/// Runs work on the dispatcher of the WPF application; registered under both IUIThreadHelper names.
/// </summary>
public class UIThreadHelper : Shared.Interfaces.IUIThreadHelper, Shared.Ui.Interfaces.IUIThreadHelper
{
    public void RunOnUIThread(Action action) => Application.Current.Dispatcher.Invoke(action);

    public Task RunOnUIThreadAsync(Action action) => Application.Current.Dispatcher.InvokeAsync(action).Task;

    public Task RunOnUIThreadAsync(Func<Task> asyncAction) => Application.Current.Dispatcher.InvokeAsync(asyncAction).Task.Unwrap();
}
