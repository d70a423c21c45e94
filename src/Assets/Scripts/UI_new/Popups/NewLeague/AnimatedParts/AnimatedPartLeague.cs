using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	/// <summary>
	/// League section: plays its open animation and finishes as soon as that animation ends.
	/// </summary>
	public class AnimatedPartLeague : AnimatedPart
	{
		#region Open Close

		public override void Open()
		{
			PlayAnimationOpen();
		}
		
		protected override void OnAnimationOpenFinished()
		{
			OnFinished();
		}
		
		#endregion
	}
}
