/*
 * Contract for running work on the UI thread, either directly or awaitably.
 */
namespace Shared.Ui.Interfaces;

public interface IUIThreadHelper
{
    void RunOnUIThread(Action action);

    Task RunOnUIThreadAsync(Action action);

    Task RunOnUIThreadAsync(Func<Task> asyncAction);
}
