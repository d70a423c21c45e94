// Replacement for the ZergRush reactive library: event streams, their operators and the disposables they hand out.
using System;
using System.Collections.Generic;

namespace ZergRush
{
	public interface IEventStream
	{
		IDisposable Listen(Action reaction);
	}

	public interface IEventStream<out T> : IEventStream
	{
		IDisposable Listen(Action<T> reaction);
	}

	/// <summary>A list of reactions; each Add hands out the disposable that removes it.</summary>
	sealed class Reactions<TAction> where TAction : class
	{
		sealed class Entry : IDisposable
		{
			public TAction action;
			public Reactions<TAction> owner;

			public void Dispose()
			{
				if (owner == null) return;
				owner.entries.Remove(this);
				owner = null;
			}
		}

		readonly List<Entry> entries = new List<Entry>();

		public IDisposable Add(TAction action)
		{
			var e = new Entry {action = action, owner = this};
			entries.Add(e);
			return e;
		}

		/// <summary>
		/// Calls the reactions present when the send starts; one disposed during the send is skipped,
		/// one added during it waits for the next send.
		/// </summary>
		public void ForEach(Action<TAction> call)
		{
			if (entries.Count == 0) return;
			foreach (var e in entries.ToArray())
				if (e.owner != null)
					call(e.action);
		}
	}

	public class EventStream : IEventStream
	{
		Reactions<Action> reactions;

		public void Send()
		{
			reactions?.ForEach(a => a());
		}

		public IDisposable Listen(Action reaction)
		{
			return (reactions = reactions ?? new Reactions<Action>()).Add(reaction);
		}
	}

	public class EventStream<T> : IEventStream<T>
	{
		Reactions<Action<T>> reactions;

		public void Send(T value)
		{
			reactions?.ForEach(a => a(value));
		}

		public IDisposable Listen(Action<T> reaction)
		{
			return (reactions = reactions ?? new Reactions<Action<T>>()).Add(reaction);
		}

		public IDisposable Listen(Action reaction)
		{
			return Listen(_ => reaction());
		}
	}

	/// <summary>A stream whose Listen is the given function.</summary>
	public class AnonymousEventStream : IEventStream
	{
		readonly Func<Action, IDisposable> listen;

		public AnonymousEventStream(Func<Action, IDisposable> listen)
		{
			this.listen = listen;
		}

		public IDisposable Listen(Action reaction)
		{
			return listen(reaction);
		}
	}

	class AnonymousEventStream<T> : IEventStream<T>
	{
		readonly Func<Action<T>, IDisposable> listen;

		public AnonymousEventStream(Func<Action<T>, IDisposable> listen)
		{
			this.listen = listen;
		}

		public IDisposable Listen(Action<T> reaction)
		{
			return listen(reaction);
		}

		public IDisposable Listen(Action reaction)
		{
			return listen(_ => reaction());
		}
	}

	/// <summary>A stream that never sends.</summary>
	public class AbandonedStream : IEventStream
	{
		public IDisposable Listen(Action reaction)
		{
			return Disposables.Empty;
		}
	}

	static class Disposables
	{
		sealed class EmptyDisposable : IDisposable
		{
			public void Dispose() { }
		}

		sealed class ActionDisposable : IDisposable
		{
			Action action;
			public ActionDisposable(Action action) { this.action = action; }

			public void Dispose()
			{
				var a = action;
				action = null;
				a?.Invoke();
			}
		}

		public static readonly IDisposable Empty = new EmptyDisposable();

		/// <summary>Runs the action on the first Dispose only.</summary>
		public static IDisposable Create(Action action) => new ActionDisposable(action);

		public static IDisposable All(IList<IDisposable> list) => Create(() =>
		{
			foreach (var d in list) d?.Dispose();
			list.Clear();
		});
	}

	public static class StreamAPI
	{
		/// <summary>Sends whenever any of the streams sends.</summary>
		public static IEventStream Merge(params IEventStream[] streams)
		{
			return new AnonymousEventStream(reaction =>
			{
				var connections = new List<IDisposable>();
				foreach (var s in streams)
					connections.Add(s.Listen(reaction));
				return Disposables.All(connections);
			});
		}

		public static IEventStream MergeWith(IEventStream stream, params IEventStream[] others)
		{
			var all = new IEventStream[others.Length + 1];
			all[0] = stream;
			others.CopyTo(all, 1);
			return Merge(all);
		}
	}

	public static class StreamReactiveApi
	{
		public static IEventStream<T> Filter<T>(this IEventStream<T> stream, Func<T, bool> predicate)
		{
			return new AnonymousEventStream<T>(reaction => stream.Listen(v =>
			{
				if (predicate(v)) reaction(v);
			}));
		}

		public static IEventStream<T2> Map<T, T2>(this IEventStream<T> stream, Func<T, T2> map)
		{
			return new AnonymousEventStream<T2>(reaction => stream.Listen(v => reaction(map(v))));
		}

		/// <summary>
		/// A cell that starts at initial and takes each value the stream sends, with the connection
		/// that feeds it (disposing it freezes the cell).
		/// </summary>
		public static Tuple<ICell<T>, IDisposable> Hold<T>(this IEventStream<T> stream, T initial)
		{
			var cell = new Cell<T>(initial);
			var connection = stream.Listen(v => cell.value = v);
			return Tuple.Create((ICell<T>) cell, connection);
		}
	}
}
