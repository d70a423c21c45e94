using System;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	/// <summary>
	/// Contract that the popup relies on to set up, open and speed up each section.
	/// </summary>
	public interface IAnimatedPart
	{
		event EventHandler<AnimatedPartEventArgs> Opened;

		AnimatedPartTypeEnum AnimatedPartType { get; }
		
		void Init(object args);
		void Open();
		void IncreaseSpeed();
	}
}
