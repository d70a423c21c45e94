// Replacement for the ZergRush Unity utilities: the global Utils helpers (with the project's own InstantiateAsChild and SetEnabledWithBW).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Utils
{
	/// <summary>Sets the object active or inactive; a missing object is skipped, an unchanged state left alone.</summary>
	public static void SetActiveSafe(GameObject go, bool active)
	{
		if (go != null && go.activeSelf != active)
			go.SetActive(active);
	}

	public static void SetActiveSafe(Component component, bool active)
	{
		if (component != null)
			SetActiveSafe(component.gameObject, active);
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		var c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static void InvokeSafe(this Action action)
	{
		if (action != null)
			action();
	}

	/// <summary>The value under key, created and stored first when there is none.</summary>
	public static TValue TryGetOrNew<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
	{
		if (!dictionary.TryGetValue(key, out var value))
		{
			value = new TValue();
			dictionary.Add(key, value);
		}
		return value;
	}

	/// <summary>Removes the item at index and returns it.</summary>
	public static T Take<T>(List<T> list, int index)
	{
		var item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static int IndexOf<T>(T[] array, T item)
	{
		return Array.IndexOf(array, item);
	}

	public static void SetPositionX(this Transform transform, float x)
	{
		var p = transform.position;
		transform.position = new Vector3(x, p.y, p.z);
	}

	/// <summary>A copy of prefab placed under parent, keeping the prefab's local placement.</summary>
	public static T InstantiateAsChild<T>(this GameObject parent, T prefab) where T : Object
	{
		return Object.Instantiate(prefab, parent.transform, false);
	}

	/// <summary>
	/// Makes the button clickable or not. The black-and-white look of a disabled button is a drawing
	/// matter, and nothing is drawn here.
	/// </summary>
	public static void SetEnabledWithBW(this Button button, bool enabled)
	{
		button.interactable = enabled;
	}

	/// <summary>
	/// Plays the animator's current state again from a random point at a random speed, so that many
	/// copies of one animation don't move in step. The stand-in Animator animates nothing and keeps
	/// neither playback time nor speed, only the current state, which a restart leaves current: so
	/// there is nothing to change.
	/// </summary>
	public static void RestartCurrentStateWIthRandomSpeedAndShift(this Animator animator)
	{
	}

	static bool Horizontal(ScrollRect scroll) => scroll.horizontal && !scroll.vertical;

	/// <summary>The normalized position along the scroll's axis (horizontal when it scrolls only that way, else vertical).</summary>
	public static float GetNormalizedPosition(ScrollRect scroll)
	{
		return Horizontal(scroll) ? scroll.horizontalNormalizedPosition : scroll.verticalNormalizedPosition;
	}

	public static void SetNormalizedPosition(ScrollRect scroll, float position)
	{
		if (Horizontal(scroll))
			scroll.horizontalNormalizedPosition = position;
		else
			scroll.verticalNormalizedPosition = position;
	}

	/// <summary>The viewport's width or height, along the scroll's axis.</summary>
	public static float GetViewportSizeForScrollAxis(ScrollRect scroll)
	{
		var viewport = (scroll.content != null ? scroll.content.parent as RectTransform : null) ?? (RectTransform) scroll.transform;
		return Horizontal(scroll) ? viewport.rect.width : viewport.rect.height;
	}
}

/// <summary>
/// The extension forms of Utils.SetActiveSafe: callers also call it by its simple name through
/// `using static Utils`, which reaches plain static methods only.
/// </summary>
public static class UnityExtensions
{
	public static void SetActiveSafe(this GameObject go, bool active) => Utils.SetActiveSafe(go, active);

	public static void SetActiveSafe(this Component component, bool active) => Utils.SetActiveSafe(component, active);
}
