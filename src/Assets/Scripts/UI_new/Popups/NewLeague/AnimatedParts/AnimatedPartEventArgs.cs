using System;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	/// <summary>
	/// Event data that says which popup section has just finished opening.
	/// </summary>
	public class AnimatedPartEventArgs : EventArgs
	{
		public readonly AnimatedPartTypeEnum AnimatedPartType;
		
		public AnimatedPartEventArgs(AnimatedPartTypeEnum animatedPartType)
		{
			AnimatedPartType = animatedPartType;
		}
	}
}
