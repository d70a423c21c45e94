/*
 * Carries the name of a scene that finished loading to LevelChanged subscribers.
 */
using System;

public class LevelLoadedEventArgs : EventArgs
{
	public string SceneName { get; private set; }

	public LevelLoadedEventArgs(string sceneName)
	{
		SceneName = sceneName;
	}
}
