/*
 * Callback type that takes an integer time step named DeltaTime and returns nothing.
 */
namespace LorbeRen
{
	public delegate void AnimationUpdateDelegate(int DeltaTime);
}
