/*
 * Static wrappers that expose Unity's current screen width and height in pixels.
 */
using UnityEngine;

internal class ScreenResolution {
	public static int width { get { return Screen.width; } }
	public static int height { get { return Screen.height; } }
}
