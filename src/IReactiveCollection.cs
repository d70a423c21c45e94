/*
 * Reactive collection contract: enumerable items, the current items as a List, and a stream of
 * change events.
 */
using System.Collections.Generic;
using ZergRush;

public interface IReactiveCollection<T> : IEnumerable<T>
{
    IEventStream<ReactiveCollectionEvent<T>> update { get; }
    List<T> current { get; }
}
