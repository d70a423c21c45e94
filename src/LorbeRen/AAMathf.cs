/*
 * Angle helpers in degrees: a sector test, mapping an angle to one of totalDir evenly spaced
 * direction slots, and wrap functions that bring a value into the range from zero up to, but
 * excluding, range.
 */
using UnityEngine;

namespace LorbeRen
{
	//--------------------------------------------------------------------------
	public static class AAMathf
	{
		//----------------------------------------------------------------------
		public static bool IsAngleInSector(float currentAngle, float startAngle, float endAngle)
		{
			// Ordinary sector: true only for startAngle <= currentAngle < endAngle.
			if( startAngle <= endAngle ) {
				if( currentAngle < startAngle || currentAngle >= endAngle ) {
					return false;
				}
			} else {
				// Sector crossing zero, e.g. start 300, end 60: an angle of 10 is below 300 but
				// also below 60, so it counts as inside.
				if( currentAngle < startAngle && currentAngle >= endAngle ) {
					return false;
				}
			}

			return true;
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Converts angle to attack angle index.
		/// </summary>
		public static int Angle2Direction(float angle, int totalDir)
		{
			// Adding half a slot rounds to the nearest slot; e.g. 350 with 8 slots gives 7.78 +
			// 0.5 = 8.28, which wraps to 0.28 and truncates to 0.
			angle = angle * totalDir / 360f + 0.5f;
            return (int)WrapTo(totalDir, angle);
		}

		//----------------------------------------------------------------------
		public static int Angle2DirectionUnclamped( float angle, int totalDir )
		{
			angle = angle * totalDir / 360f + 0.5f;
            // No wrap here: negative angles can give a negative result, e.g. -100 with 8 slots
            // gives -1.72, truncated to -1.
            return ( int )angle % totalDir;
		}

		//----------------------------------------------------------------------
		public static float WrapTo(float range, float n)
		{
            n %= range;
            // The % keeps the sign of n, so -30 with range 360 stays -30 and becomes 330 here.
            if( n < 0 ) n += range;
            return n;
		}

		//----------------------------------------------------------------------
		public static int WrapTo( int range, int n )
		{
			if( range <= 0 )
				return 0;
			// Adding range before the second % lifts a negative remainder, e.g. n = -3 with range
			// 8 gives 5.
			return ( n % range + range ) % range;
		}

		//----------------------------------------------------------------------
		public static float WrapTo360(float angle)
		{
            return WrapTo( 360, angle );
		}
	}
}
