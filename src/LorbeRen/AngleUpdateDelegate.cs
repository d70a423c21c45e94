/*
 * Callback type that takes the new angle as a float and returns nothing.
 */
namespace LorbeRen
{
    public delegate void AngleUpdateDelegate(float newAngle);
}
