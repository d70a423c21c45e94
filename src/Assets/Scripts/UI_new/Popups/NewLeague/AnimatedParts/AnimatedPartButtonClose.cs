/*
 * Close-button section: opening plays only its Animator open trigger.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	public class AnimatedPartButtonClose : AnimatedPart
	{
		#region Open Close

		public override void Open()
		{
			PlayAnimationOpen();
		}
		
		#endregion
	}
}
