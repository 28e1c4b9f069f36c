/*
 * Tests the in-process event store. A raised event reaches handlers for its exact type and for its
 * base type, in the order they were registered, but not handlers for another entity. Disposing the
 * handle returned by registration stops further delivery.
 */
using Shared.Data.Entities;
using Shared.Events;

namespace Shared.Tests;

public class EntityEventStoreTests
{
    private readonly EntityEventStore _store = new();

    [Fact]
    public async Task Raise_ReachesHandlersOfTheEventTypeAndOfItsBase()
    {
        List<string> heard = [];
        _store.RegisterHandler<EntityChangedEvent<Document>>(e => heard.Add("changed " + e.GetType().Name));
        _store.RegisterHandler<EntityCreatedEvent<Document>>(_ => heard.Add("created"));
        _store.RegisterHandler<EntityChangedEvent<ProductionRun>>(_ => heard.Add("run"));

        await _store.Raise(new EntityCreatedEvent<Document>(new Document()));
        await _store.Raise(new EntityUpdatedEvent<Document>(new Document()));

        // The run handler never fires, and the base handler receives the concrete event type.
        Assert.Equal(["changed EntityCreatedEvent`1", "created", "changed EntityUpdatedEvent`1"], heard);
    }

    [Fact]
    public async Task DisposingTheRegistration_StopsDelivery()
    {
        var count = 0;
        var registration = _store.RegisterHandler<EntityUpdatedEvent<Document>>(_ => count++);

        await _store.Raise(new EntityUpdatedEvent<Document>(new Document()));
        registration.Dispose();
        await _store.Raise(new EntityUpdatedEvent<Document>(new Document()));

        // Only the raise before Dispose was counted.
        Assert.Equal(1, count);
    }
}
