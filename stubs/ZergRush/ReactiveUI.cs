// Replacement for the ZergRush reactive library: ReactiveUI, views of a reactive collection laid out in a rect or a scroll.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ZergRush.ReactiveUI
{
	/// <summary>How a table places its views: one after another down (vertical) or rightwards.</summary>
	[Serializable]
	public class TableLayoutSettings
	{
		public bool vertical = true;
		/// <summary>The slot of one view.</summary>
		public Vector2 viewSize = new Vector2(100, 100);
		/// <summary>Gap between neighbouring slots.</summary>
		public float spacing;
		/// <summary>Gap around all the slots.</summary>
		public float margin;
	}

	/// <summary>
	/// Where the views of a table go: the slot of each item, measured from the content's top-left
	/// corner with y going down, and the size the content needs.
	/// </summary>
	public interface ITableLayout
	{
		Rect ItemRect(int index);
		Vector2 ContentSize();
	}

	/// <summary>
	/// The animation hook of the table views. Create is called once the view of a new item is set up
	/// by the factory; Destroy when an item leaves, after the view's connections are released: it
	/// plays its exit and then calls destroyView, which destroys the view's GameObject.
	/// </summary>
	public interface ITableViewAnimations
	{
		void Create(ReusableView view);
		void Destroy(ReusableView view, Action destroyView);
	}

	/// <summary>Slots one after another along the main axis, lineSize of them side by side across it.</summary>
	class LineLayout : ITableLayout
	{
		readonly TableLayoutSettings settings;
		readonly Func<int> count;
		readonly int lineSize;

		public LineLayout(TableLayoutSettings settings, Func<int> count, int lineSize)
		{
			this.settings = settings;
			this.count = count;
			this.lineSize = Math.Max(1, lineSize);
		}

		public Rect ItemRect(int index)
		{
			var s = settings.viewSize;
			float along = index / lineSize, across = index % lineSize;
			return settings.vertical
				? new Rect(settings.margin + across * (s.x + settings.spacing), settings.margin + along * (s.y + settings.spacing), s.x, s.y)
				: new Rect(settings.margin + along * (s.x + settings.spacing), settings.margin + across * (s.y + settings.spacing), s.x, s.y);
		}

		public Vector2 ContentSize()
		{
			int n = count(), lines = (n + lineSize - 1) / lineSize, across = Math.Min(n, lineSize);
			var s = settings.viewSize;
			Func<int, float, float> extent = (k, size) => 2 * settings.margin + k * size + Math.Max(0, k - 1) * settings.spacing;
			return settings.vertical
				? new Vector2(extent(across, s.x), extent(lines, s.y))
				: new Vector2(extent(lines, s.x), extent(across, s.y));
		}
	}

	/// <summary>Slots one after another, each as long along the main axis as the size function says for its item.</summary>
	class VariableSizeLayout<T> : ITableLayout
	{
		readonly IReactiveCollection<T> data;
		readonly Func<T, float> size;
		readonly TableLayoutSettings settings;
		List<float> offsets;

		public VariableSizeLayout(IReactiveCollection<T> data, Func<T, float> size, TableLayoutSettings settings, Action<IDisposable> connectionSink)
		{
			this.data = data;
			this.size = size;
			this.settings = settings;
			connectionSink(data.update.Listen(_ => offsets = null));
		}

		/// <summary>Offsets of every slot start along the main axis, the last entry being the end of the last slot.</summary>
		List<float> Offsets()
		{
			if (offsets != null && offsets.Count == data.current.Count + 1)
				return offsets;
			offsets = new List<float> {settings.margin};
			foreach (var item in data.current)
				offsets.Add(offsets[offsets.Count - 1] + size(item) + settings.spacing);
			return offsets;
		}

		public Rect ItemRect(int index)
		{
			var o = Offsets();
			float start = o[index], length = size(data.current[index]);
			return settings.vertical
				? new Rect(settings.margin, start, settings.viewSize.x, length)
				: new Rect(start, settings.margin, length, settings.viewSize.y);
		}

		public Vector2 ContentSize()
		{
			var o = Offsets();
			float length = o[o.Count - 1] + settings.margin - (o.Count > 1 ? settings.spacing : 0);
			return settings.vertical
				? new Vector2(settings.viewSize.x + 2 * settings.margin, length)
				: new Vector2(length, settings.viewSize.y + 2 * settings.margin);
		}
	}

	public static class RUI
	{
		public static ITableLayout GridTableLayout(ICell<int> count, TableLayoutSettings settings, int lineSize)
		{
			return new LineLayout(settings, () => count.value, lineSize);
		}

		public static ITableLayout VariableViewSizeLayout<T>(IReactiveCollection<T> data, Func<T, float> size, TableLayoutSettings settings, Action<IDisposable> connectionSink)
		{
			return new VariableSizeLayout<T>(data, size, settings, connectionSink);
		}

		/// <summary>A collection holding the items, which never changes.</summary>
		public static IReactiveCollection<T> ToStaticReactiveCollection<T>(this IEnumerable<T> items)
		{
			var collection = new ReactiveCollection<T>();
			collection.Reset(items);
			return collection;
		}

		/// <summary>
		/// Creates one view per item under rect, set up by factory, and keeps the views in step with the
		/// collection: a view per new item, a destroyed view per item gone, all placed by the layout
		/// (one line of settings.viewSize slots by default). Disposing ends the presentation and
		/// destroys the views.
		/// </summary>
		public static IDisposable PresentInRect<T, TView>(RectTransform rect, IReactiveCollection<T> data, TView prefab,
			TableLayoutSettings settings, Action<T, TView> factory, ITableLayout layout = null, ITableViewAnimations animations = null)
			where TView : ReusableView
		{
			return Present(rect, data, prefab, settings, factory, layout, animations, false);
		}

		/// <summary>
		/// As PresentInRect, in the scroll's content, which is sized to hold every view. Nothing is drawn
		/// here, so every item keeps its view rather than only those in the viewport.
		/// </summary>
		public static IDisposable PresentInScrollWithReusableViews<T, TView>(ReactiveScrollRect scroll, IReactiveCollection<T> data, TView prefab,
			TableLayoutSettings settings, Action<T, TView> factory, ITableLayout layout = null)
			where TView : ReusableView
		{
			var content = scroll.content != null ? scroll.content : scroll.transform as RectTransform;
			return Present(content, data, prefab, settings, factory, layout, null, true);
		}

		static IDisposable Present<T, TView>(RectTransform parent, IReactiveCollection<T> data, TView prefab, TableLayoutSettings settings,
			Action<T, TView> factory, ITableLayout layout, ITableViewAnimations animations, bool sizeContent)
			where TView : ReusableView
		{
			layout = layout ?? new LineLayout(settings, () => data.current.Count, 1);
			var views = new List<TView>();

			Func<T, TView> create = item =>
			{
				var view = Object.Instantiate(prefab, parent, false);
				factory(item, view);
				return view;
			};
			Action<TView, bool> destroy = (view, animate) =>
			{
				view.DisconnectAll();
				if (animate && animations != null)
					animations.Destroy(view, () => Object.Destroy(view.gameObject));
				else
					Object.Destroy(view.gameObject);
			};
			Action place = () =>
			{
				for (int i = 0; i < views.Count; i++)
				{
					views[i].transform.SetSiblingIndex(i);
					var rt = views[i].rectTransform;
					if (rt == null) continue;
					var slot = layout.ItemRect(i);
					rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
					rt.anchoredPosition = new Vector2(slot.x, -slot.y);
				}
				if (sizeContent && parent != null)
				{
					parent.anchorMin = parent.anchorMax = parent.pivot = new Vector2(0, 1);
					parent.sizeDelta = layout.ContentSize();
				}
			};
			Action<int, T> insert = (position, item) =>
			{
				var view = create(item);
				views.Insert(position, view);
				animations?.Create(view);
			};

			foreach (var item in data.current.ToList())
				insert(views.Count, item);
			place();

			var connection = data.update.Listen(e =>
			{
				switch (e.type)
				{
					case ReactiveCollectionEventType.Insert:
						insert(e.position, e.newItem);
						break;
					case ReactiveCollectionEventType.Remove:
						destroy(views[e.position], true);
						views.RemoveAt(e.position);
						break;
					case ReactiveCollectionEventType.Set:
						destroy(views[e.position], true);
						views.RemoveAt(e.position);
						insert(e.position, e.newItem);
						break;
					case ReactiveCollectionEventType.Reset:
						foreach (var v in views) destroy(v, true);
						views.Clear();
						foreach (var item in data.current.ToList())
							insert(views.Count, item);
						break;
				}
				place();
			});

			return Disposables.Create(() =>
			{
				connection.Dispose();
				foreach (var v in views)
					if (v != null) destroy(v, false);
				views.Clear();
			});
		}
	}

	/// <summary>A scroll rect that presents a reactive collection in its content.</summary>
	public class ReactiveScrollRect : ScrollRect
	{
		public IDisposable PresentInScrollWithReusableViews<T, TView>(IReactiveCollection<T> data, TView prefab, TableLayoutSettings settings,
			Action<T, TView> factory, ITableLayout layout = null)
			where TView : ReusableView
		{
			return RUI.PresentInScrollWithReusableViews(this, data, prefab, settings, factory, layout);
		}
	}
}
