namespace Shared.Events.Interfaces;

public interface IEntityEventStore
{
    /// <summary>
    /// The handler hears every raised event whose runtime type is a TEvent. Disposing the result
    /// unregisters it.
    /// </summary>
    IDisposable RegisterHandler<TEvent>(Action<TEvent> handler);

    Task Raise<TEvent>(TEvent evt);
}
