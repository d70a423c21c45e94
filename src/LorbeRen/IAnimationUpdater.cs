using UnityEngine;

namespace LorbeRen
{
	/// <summary>
	/// deal with ITickerController.AnimationUpdate tick of incremented iTime
	/// </summary>
	public interface IAnimationUpdater : ILoggable
	{
		/// <summary>
		/// Listeners receive the integer time step.
		/// </summary>
		event AnimationUpdateDelegate AnimationUpdate_subscription;
    }
}
