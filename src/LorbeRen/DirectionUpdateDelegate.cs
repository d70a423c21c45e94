/*
 * Callback type with no arguments and no return value.
 */
namespace LorbeRen
{
	public delegate void DirectionUpdateDelegate();
}
