/*
 * Two serializable reactive value holders. Cell notifies its update stream only when a new value
 * differs under the default equality comparer, while UncheckedCell notifies on every assignment.
 * The stream is created lazily on first access or listen and is not serialized. Bind passes the
 * current value to the callback before subscribing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZergRush
{
	[Serializable]	
	[DebuggerDisplay("{value}")]
	public class Cell<T> : ISinkCell<T>
	{
		[SerializeField]
		T value_;
		public T value
		{
			get { return value_; }
			set
			{
				// Assigning an equal value, for example 5 over 5, changes nothing and sends
				// nothing.
				if (EqualityComparer<T>.Default.Equals(value, value_)) return;
				value_ = value;
				if (updates_ != null)
					updates_.Send(value_);
			}
		}
		
		/// <summary>
		/// Not serialized, so after deserialization it is null until something reads updates or
		/// listens again.
		/// </summary>
		[NonSerialized]
		EventStream<T> updates_;
		public EventStream<T> updates
		{
			get
			{
				return updates_ = updates_ ?? new EventStream<T>();
			}
		}

		
		public Cell(T t)
		{
			value_ = t;
		}

		public Cell()
		{
		}

		public IDisposable ListenUpdates(Action<T> callback)
		{
			if (updates_ == null)
				updates_ = new EventStream<T>();
			return updates_.Listen(callback);
		}

		public IDisposable Bind(Action<T> callback)
		{
			// The callback runs once with the current value before it is subscribed, so the caller
			// starts in sync.
			callback(value_);
			return ListenUpdates(callback);
		}

		public IDisposable OnChanged(Action action)
		{
			if (updates_ == null)
				updates_ = new EventStream<T>();
			// Ignores the value and calls the action on every sent update.
			return updates_.Listen(_ => action());
		}


		public override string ToString()
		{
			return value.ToString();
		}

		public object valueObject
		{
			get { return value_; }
			// Casts the boxed value to T, so a wrong type throws; the assignment goes through the
			// value setter and its change check.
			set { this.value = (T) value; }
		}

		public Type valueType => typeof(T);
	}

	[Serializable]
	public class UncheckedCell<T> : ISinkCell<T>
	{
		[SerializeField]
		T value_;
		public T value
		{
			get { return value_; }
			set
			{
				// Sends on every assignment, even when the value is unchanged.
				value_ = value;
				if (updates_ != null)
					updates_.Send(value_);
			}
		}
		
		[NonSerialized]
		EventStream<T> updates_;
		public EventStream<T> updates
		{
			get
			{
				return updates_ = updates_ ?? new EventStream<T>();
			}
		}

		
		public UncheckedCell(T t)
		{
			value_ = t;
		}

		public UncheckedCell()
		{
		}

		public IDisposable ListenUpdates(Action<T> callback)
		{
			if (updates_ == null)
				updates_ = new EventStream<T>();
			return updates_.Listen(callback);
		}

		public IDisposable Bind(Action<T> callback)
		{
			callback(value_);
			return ListenUpdates(callback);
		}

		public IDisposable OnChanged(Action action)
		{
			if (updates_ == null)
				updates_ = new EventStream<T>();
			return updates_.Listen(_ => action());
		}

		public object valueObject
		{
			get { return value_; }
			set { this.value = (T) value; }
		}

		public Type valueType => typeof(T);
	}

}
