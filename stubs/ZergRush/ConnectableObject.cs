// Replacement for the ZergRush reactive library: the engine components that own connections and release them with themselves.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A component that keeps the connections given to collect and disconnects them on destroy.</summary>
public class ConnectableObject : MonoBehaviour
{
	[NonSerialized] List<IDisposable> connections;

	public IDisposable collect
	{
		set { (connections = connections ?? new List<IDisposable>()).Add(value); }
	}

	public Action<IDisposable> connectionSink => c => collect = c;

	public void DisconnectAll()
	{
		if (connections != null)
			ConnectionCollection.DisconnectAll(connections);
	}

	protected virtual void OnDestroy()
	{
		DisconnectAll();
	}
}

/// <summary>A view that the table presenters create per item and hand to the item's factory.</summary>
public class ReusableView : ConnectableObject
{
	public RectTransform rectTransform => transform as RectTransform;
}
