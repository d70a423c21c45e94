// Replacement for the ZergRush reactive library: the reactive collection, its events and the collection operators.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZergRush
{
	/// <summary>
	/// One change of a collection. Insert carries position and newItem, Remove position and oldItem,
	/// Set all three; after a Reset the collection's current holds the new items.
	/// </summary>
	public class ReactiveCollectionEvent<T>
	{
		public ReactiveCollectionEventType type;
		public int position;
		public T newItem;
		public T oldItem;
	}

	public class ReactiveCollection<T> : IReactiveCollection<T>
	{
		protected List<T> data_ = new List<T>();
		EventStream<ReactiveCollectionEvent<T>> update_;

		public IEventStream<ReactiveCollectionEvent<T>> update => update_ = update_ ?? new EventStream<ReactiveCollectionEvent<T>>();

		public List<T> current => data_;

		public int Count => data_.Count;

		public T this[int index]
		{
			get => data_[index];
			set
			{
				var old = data_[index];
				data_[index] = value;
				Send(ReactiveCollectionEventType.Set, index, value, old);
			}
		}

		public void Add(T item) => Insert(data_.Count, item);

		public void Insert(int index, T item)
		{
			data_.Insert(index, item);
			Send(ReactiveCollectionEventType.Insert, index, item, default(T));
		}

		public void RemoveAt(int index)
		{
			var old = data_[index];
			data_.RemoveAt(index);
			Send(ReactiveCollectionEventType.Remove, index, default(T), old);
		}

		/// <summary>Replaces every item; null empties the collection.</summary>
		public void Reset(IEnumerable<T> items)
		{
			var copy = items == null ? new List<T>() : new List<T>(items);
			data_.Clear();
			data_.AddRange(copy);
			Send(ReactiveCollectionEventType.Reset, 0, default(T), default(T));
		}

		void Send(ReactiveCollectionEventType type, int position, T newItem, T oldItem)
		{
			update_?.Send(new ReactiveCollectionEvent<T> {type = type, position = position, newItem = newItem, oldItem = oldItem});
		}

		public IEnumerator<T> GetEnumerator() => data_.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class CollectionReactiveApi
	{
		/// <summary>A collection of map(item) that follows every change of the source for as long as the source lives.</summary>
		public static IReactiveCollection<T2> Map<T, T2>(this IReactiveCollection<T> collection, Func<T, T2> map)
		{
			var result = new ReactiveCollection<T2>();
			result.Reset(collection.current.Select(map));
			collection.update.Listen(e =>
			{
				switch (e.type)
				{
					case ReactiveCollectionEventType.Insert: result.Insert(e.position, map(e.newItem)); break;
					case ReactiveCollectionEventType.Remove: result.RemoveAt(e.position); break;
					case ReactiveCollectionEventType.Set: result[e.position] = map(e.newItem); break;
					case ReactiveCollectionEventType.Reset: result.Reset(collection.current.Select(map)); break;
				}
			});
			return result;
		}

		/// <summary>A cell holding a copy of the items; it notifies on every change of the collection.</summary>
		public static ICell<List<T>> AsCell<T>(this IReactiveCollection<T> collection)
		{
			return new AnonymousCell<List<T>>(
				reaction => collection.update.Listen(_ => reaction(new List<T>(collection.current))),
				() => new List<T>(collection.current));
		}

		/// <summary>A cell holding the item at index, or the default value while the collection is shorter.</summary>
		public static ICell<T> AtIndex<T>(this IReactiveCollection<T> collection, int index)
		{
			Func<T> read = () => index < collection.current.Count ? collection.current[index] : default(T);
			return new AnonymousCell<T>(
				reaction =>
				{
					var last = read();
					return collection.update.Listen(_ =>
					{
						var now = read();
						if (EqualityComparer<T>.Default.Equals(now, last)) return;
						last = now;
						reaction(now);
					});
				},
				read);
		}

		public static ICell<int> CountCell<T>(this IReactiveCollection<T> collection)
		{
			return new AnonymousCell<int>(
				reaction =>
				{
					var last = collection.current.Count;
					return collection.update.Listen(_ =>
					{
						if (collection.current.Count == last) return;
						last = collection.current.Count;
						reaction(last);
					});
				},
				() => collection.current.Count);
		}

		/// <summary>Calls back for each item now and for each item that enters the collection later.</summary>
		public static IDisposable BindEach<T>(this IReactiveCollection<T> collection, Action<T> action)
		{
			foreach (var item in collection.current.ToList())
				action(item);
			return collection.update.Listen(e =>
			{
				switch (e.type)
				{
					case ReactiveCollectionEventType.Insert:
					case ReactiveCollectionEventType.Set:
						action(e.newItem);
						break;
					case ReactiveCollectionEventType.Reset:
						foreach (var item in collection.current.ToList())
							action(item);
						break;
				}
			});
		}

		/// <summary>Sends whatever any stream of the collection sends, following the streams that come and go.</summary>
		public static IEventStream<T> MergeCollectionOfStreams<T>(this IReactiveCollection<IEventStream<T>> collection)
		{
			return new AnonymousEventStream<T>(reaction =>
			{
				var connections = collection.current.Select(s => s.Listen(reaction)).ToList();
				var updates = collection.update.Listen(e =>
				{
					switch (e.type)
					{
						case ReactiveCollectionEventType.Insert:
							connections.Insert(e.position, e.newItem.Listen(reaction));
							break;
						case ReactiveCollectionEventType.Remove:
							connections[e.position].Dispose();
							connections.RemoveAt(e.position);
							break;
						case ReactiveCollectionEventType.Set:
							connections[e.position].Dispose();
							connections[e.position] = e.newItem.Listen(reaction);
							break;
						case ReactiveCollectionEventType.Reset:
							foreach (var c in connections) c.Dispose();
							connections = collection.current.Select(s => s.Listen(reaction)).ToList();
							break;
					}
				});
				return Disposables.Create(() =>
				{
					updates.Dispose();
					foreach (var c in connections) c.Dispose();
				});
			});
		}

		public static void ForeachWithIndices<T>(this IEnumerable<T> items, Action<T, int> action)
		{
			int i = 0;
			foreach (var item in items)
				action(item, i++);
		}

		/// <summary>Position of the first item that passes the predicate, or -1.</summary>
		public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			int i = 0;
			foreach (var item in items)
			{
				if (predicate(item)) return i;
				i++;
			}
			return -1;
		}
	}
}
