// Replacement for the ZergRush reactive library: holders of connections (the disposables that listeners get).
using System;
using System.Collections.Generic;

/// <summary>Connections kept together to be disconnected at once.</summary>
public class Connections : List<IDisposable>
{
	public IDisposable collect
	{
		set { Add(value); }
	}

	public void DisconnectAll()
	{
		ConnectionCollection.DisconnectAll(this);
	}
}

public static class ConnectionCollection
{
	/// <summary>Disposes a connection that may be null.</summary>
	public static void DisconnectSafe(this IDisposable connection)
	{
		if (connection != null)
			connection.Dispose();
	}

	/// <summary>Disposes every connection of the list and empties it.</summary>
	public static void DisconnectAll(List<IDisposable> connections)
	{
		var all = connections.ToArray();
		connections.Clear();
		foreach (var c in all)
			c.DisconnectSafe();
	}
}
