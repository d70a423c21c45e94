/*
 * Exposes a read-write fixed-point position, a Mathfp FixedPointVector3, as LogicCoordinates.
 */
using Mathfp;

namespace Assets.Scripts.Logic
{
	public interface IFixedPointPositioned
	{
		FixedPointVector3 LogicCoordinates { get; set; }
	}
}
