// Replacement for the ZergRush reactive library: cell interfaces, constant and derived cells, and the cell operators.
using System;
using System.Collections.Generic;
using System.Linq;
using ZergRush;

namespace ZergRush
{
	/// <summary>A value that tells its listeners when it changes.</summary>
	public interface ICell<out T>
	{
		T value { get; }
		/// <summary>Calls back on each change, not with the current value.</summary>
		IDisposable ListenUpdates(Action<T> reaction);
		/// <summary>Calls back with the current value at once, then on each change.</summary>
		IDisposable Bind(Action<T> reaction);
	}

	public interface ISinkCell<T> : ICell<T>
	{
		new T value { get; set; }
	}

	/// <summary>A cell that never changes.</summary>
	public class StaticCell<T> : ICell<T>
	{
		readonly T value_;

		public StaticCell(T value)
		{
			value_ = value;
		}

		public static StaticCell<T> Default() => new StaticCell<T>(default(T));

		public T value => value_;

		public IDisposable ListenUpdates(Action<T> reaction) => Disposables.Empty;

		public IDisposable Bind(Action<T> reaction)
		{
			reaction(value_);
			return Disposables.Empty;
		}
	}

	/// <summary>A cell read through a function and listened to through another.</summary>
	class AnonymousCell<T> : ICell<T>
	{
		readonly Func<Action<T>, IDisposable> listen;
		readonly Func<T> current;

		public AnonymousCell(Func<Action<T>, IDisposable> listen, Func<T> current)
		{
			this.listen = listen;
			this.current = current;
		}

		public T value => current();

		public IDisposable ListenUpdates(Action<T> reaction) => listen(reaction);

		public IDisposable Bind(Action<T> reaction)
		{
			reaction(current());
			return listen(reaction);
		}
	}
}

/// <summary>The cell operators; global, as callers use them with no using of ZergRush.</summary>
public static class CellReactiveApi
{
	/// <summary>Wraps a reaction so that it only hears values that differ from the last one heard.</summary>
	static Action<T> Distinct<T>(T start, Action<T> reaction)
	{
		var last = start;
		return v =>
		{
			if (EqualityComparer<T>.Default.Equals(v, last)) return;
			last = v;
			reaction(v);
		};
	}

	/// <summary>A cell holding map(value); it notifies when the mapped value changes.</summary>
	public static ICell<T2> Map<T, T2>(this ICell<T> cell, Func<T, T2> map)
	{
		return new AnonymousCell<T2>(
			reaction =>
			{
				var distinct = Distinct(map(cell.value), reaction);
				return cell.ListenUpdates(v => distinct(map(v)));
			},
			() => map(cell.value));
	}

	public static ICell<T2> Select<T, T2>(this ICell<T> cell, Func<T, T2> map) => cell.Map(map);

	/// <summary>Flattens a cell of cells: follows whichever inner cell the outer one holds.</summary>
	public static ICell<T> Join<T>(this ICell<ICell<T>> cell)
	{
		return new AnonymousCell<T>(
			reaction =>
			{
				var inner = cell.value;
				var distinct = Distinct(inner.value, reaction);
				var innerConnection = inner.ListenUpdates(distinct);
				var outerConnection = cell.ListenUpdates(newInner =>
				{
					innerConnection.Dispose();
					innerConnection = newInner.ListenUpdates(distinct);
					distinct(newInner.value);
				});
				return Disposables.Create(() =>
				{
					outerConnection.Dispose();
					innerConnection.Dispose();
				});
			},
			() => cell.value.value);
	}

	/// <summary>A cell holding f(a, b), following both.</summary>
	public static ICell<T3> Merge<T, T2, T3>(this ICell<T> a, ICell<T2> b, Func<T, T2, T3> f)
	{
		return new AnonymousCell<T3>(
			reaction =>
			{
				var distinct = Distinct(f(a.value, b.value), reaction);
				var ca = a.ListenUpdates(_ => distinct(f(a.value, b.value)));
				var cb = b.ListenUpdates(_ => distinct(f(a.value, b.value)));
				return Disposables.Create(() =>
				{
					ca.Dispose();
					cb.Dispose();
				});
			},
			() => f(a.value, b.value));
	}

	/// <summary>Calls back with both values at once and whenever either changes.</summary>
	public static IDisposable MergeBind<T, T2>(this ICell<T> a, ICell<T2> b, Action<T, T2> action)
	{
		return a.Merge(b, (x, y) => Tuple.Create(x, y)).Bind(t => action(t.Item1, t.Item2));
	}

	/// <summary>
	/// Calls back with (value, previous value): at once with the current value as both, then on
	/// each change.
	/// </summary>
	public static IDisposable BufferBind<T>(this ICell<T> cell, Action<T, T> action)
	{
		var prev = cell.value;
		action(prev, prev);
		return cell.ListenUpdates(v =>
		{
			var p = prev;
			prev = v;
			action(v, p);
		});
	}

	/// <summary>Sends (new value, previous value) on each change.</summary>
	public static IEventStream<Tuple<T, T>> BufferPreviousValue<T>(this ICell<T> cell)
	{
		return new AnonymousEventStream<Tuple<T, T>>(reaction =>
		{
			var prev = cell.value;
			return cell.ListenUpdates(v =>
			{
				var p = prev;
				prev = v;
				reaction(Tuple.Create(v, p));
			});
		});
	}

	/// <summary>Sends on each change to a value that passes the predicate.</summary>
	public static IEventStream When<T>(this ICell<T> cell, Func<T, bool> predicate)
	{
		return new AnonymousEventStream(reaction => cell.ListenUpdates(v =>
		{
			if (predicate(v)) reaction();
		}));
	}

	/// <summary>Sends on each change to true.</summary>
	public static IEventStream When(this ICell<bool> cell) => cell.When(v => v);

	/// <summary>
	/// Sends once per listener: at once if the value already passes the predicate, otherwise on the
	/// first change to a value that does, after which the listener is dropped.
	/// </summary>
	public static IEventStream WhenOnce<T>(this ICell<T> cell, Func<T, bool> predicate)
	{
		return new AnonymousEventStream(reaction =>
		{
			if (predicate(cell.value))
			{
				reaction();
				return Disposables.Empty;
			}
			IDisposable connection = null;
			bool done = false;
			connection = cell.ListenUpdates(v =>
			{
				if (done || !predicate(v)) return;
				done = true;
				connection?.Dispose();
				reaction();
			});
			if (done) connection.Dispose();
			return connection;
		});
	}

	public static IEventStream WhenOnce(this ICell<bool> cell) => cell.WhenOnce(v => v);

	/// <summary>A cell holding the values of the cells, in order; it notifies when any of them changes.</summary>
	public static ICell<List<T>> ToCellOfCollection<T>(this IEnumerable<ICell<T>> cells)
	{
		var list = cells.ToList();
		Func<List<T>> read = () => list.Select(c => c.value).ToList();
		return new AnonymousCell<List<T>>(
			reaction =>
			{
				var last = read();
				var connections = new List<IDisposable>();
				foreach (var c in list)
					connections.Add(c.ListenUpdates(_ =>
					{
						var now = read();
						if (now.SequenceEqual(last)) return;
						last = now;
						reaction(now);
					}));
				return Disposables.All(connections);
			},
			read);
	}
}
