/*
 * Callback type that takes the new charge as a float and returns nothing.
 */
namespace LorbeRen
{
	public delegate void ChargeUpdateDelegate(float newCharge);
}
