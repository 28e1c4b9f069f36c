/*
 * Each handler is wrapped in a type test, so Raise offers the event to every entry and only
 * matching ones run, in turn, before a completed task returns. Raise works on a copy, so handlers
 * may register or unregister meanwhile.
 */
using Shared.Common.Disposables;
using Shared.Events.Interfaces;

namespace Shared.Events;

/// <summary>
/// In-process store, one per program. Handlers run on the raising thread.
/// </summary>
public class EntityEventStore : IEntityEventStore
{
    private readonly List<Action<object>> _handlers = [];

    public IDisposable RegisterHandler<TEvent>(Action<TEvent> handler)
    {
        Action<object> entry = evt => { if (evt is TEvent e) handler(e); };
        lock (_handlers) _handlers.Add(entry);
        return new DisposableAction(() => { lock (_handlers) _handlers.Remove(entry); });
    }

    public Task Raise<TEvent>(TEvent evt)
    {
        Action<object>[] handlers;
        lock (_handlers) handlers = [.. _handlers];
        foreach (var handler in handlers)
            handler(evt!);
        return Task.CompletedTask;
    }
}
