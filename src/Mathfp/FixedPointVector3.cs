using UnityEngine;

namespace Mathfp
{
    /// <summary>
    /// 3D vector of FixedPoint coordinates: a logic position with a height (Z) above the map plane.
    /// </summary>
    public struct FixedPointVector3
    {
        public FixedPoint X;
        public FixedPoint Y;
        public FixedPoint Z;

        public FixedPointVector3(FixedPoint x, FixedPoint y, FixedPoint z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public FixedPoint Magnitude
        {
            get { return (X * X + Y * Y + Z * Z).Sqrt(); }
        }

        public static FixedPointVector3 operator -(FixedPointVector3 a, FixedPointVector3 b)
        {
            return new FixedPointVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// A map position at height zero.
        /// </summary>
        public static explicit operator FixedPointVector3(FixedPointVector2 v)
        {
            return new FixedPointVector3(v.X, v.Y, FixedPoint.Zero);
        }

        public static explicit operator Vector3(FixedPointVector3 v)
        {
            return new Vector3(v.X.ToFloat(), v.Y.ToFloat(), v.Z.ToFloat());
        }
    }
}
