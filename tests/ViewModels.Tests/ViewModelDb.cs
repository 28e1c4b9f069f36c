using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Shared.DB.Tests;
using Shared.DI.Infrastructure;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViewModels.Tests;

/// <summary>
/// A test database behind the services, with UI work run inline and messages recorded instead of
/// shown; the service locator that dialogs use points at it.
/// </summary>
public static class ViewModelDb
{
    public static TestDb Create(Action<IServiceCollection>? configure = null)
    {
        var db = new TestDb(s =>
        {
            s.AddSingleton<InlineUIThread>()
                .AddSingleton<Shared.Interfaces.IUIThreadHelper>(sp => sp.GetRequiredService<InlineUIThread>())
                .AddSingleton<Shared.Ui.Interfaces.IUIThreadHelper>(sp => sp.GetRequiredService<InlineUIThread>())
                .AddSingleton<IMessageDialogService, Messages>();
            configure?.Invoke(s);
        });
        ServiceLocator.Initialize(db.Get<IServiceProvider>());
        return db;
    }

    public static List<string> Shown(this TestDb db) => ((Messages)db.Get<IMessageDialogService>()).Shown;

    /// <summary>
    /// Waits up to ten seconds for a condition that background work sets.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
    }

    /// <summary>
    /// Runs a test as the dialogs run on the dispatcher: under a context that runs the work posted
    /// to it one piece at a time on this thread, each only after the current step.
    /// </summary>
    public static void OnDispatcher(Func<Task> test)
    {
        var dispatcher = new PostedWorkQueue();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(dispatcher);
        try
        {
            var run = test();
            while (!run.IsCompleted)
                dispatcher.RunNext();
            run.GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    private sealed class PostedWorkQueue : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Work, object? State)> _posted = [];

        public override void Post(SendOrPostCallback d, object? state) => _posted.Add((d, state));

        public void RunNext()
        {
            var (work, state) = _posted.Take();
            work(state);
        }
    }

    private sealed class InlineUIThread : Shared.Interfaces.IUIThreadHelper, Shared.Ui.Interfaces.IUIThreadHelper
    {
        public void RunOnUIThread(Action action) => action();
        public Task RunOnUIThreadAsync(Action action) { action(); return Task.CompletedTask; }
        public Task RunOnUIThreadAsync(Func<Task> asyncAction) => asyncAction();
    }

    private sealed class Messages : IMessageDialogService
    {
        public List<string> Shown { get; } = [];

        public MessageDialogResult Show(string messageBoxText, string caption = "", MessageDialogButton button = MessageDialogButton.OK, MessageDialogIcon icon = MessageDialogIcon.None)
        {
            Shown.Add(messageBoxText);
            return default;
        }
    }
}
