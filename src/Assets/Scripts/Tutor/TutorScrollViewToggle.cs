/*
 * A static set of marker names, shared by all instances, decides scrolling. While the tutor is
 * active, only names in the set may scroll, and null or empty names are always forbidden. Outside
 * the tutor, nothing is forbidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Tutor
{
	public class TutorScrollViewToggle : MonoBehaviour
	{
		private static HashSet<string> _enabledMarkers = new HashSet<string>();

		public void Enable(string markerName)
		{
			// Adding a name twice has no extra effect, and a single Disable removes it.
			_enabledMarkers.Add(markerName);
		}

		public void Disable(string markerName)
		{
			_enabledMarkers.Remove(markerName); 
		}

		public static bool IsScrollForbidden(string markerName)
		{
			if (Tutor.isTutorActive)
			{
				if (string.IsNullOrEmpty(markerName))
				{
					return true;
				}
				else if(_enabledMarkers.Contains(markerName))
				{
					return false;
				}
				return true;
			}
			return false;
		}
	}
}
