using System;
using UnityEngine;

namespace Mathfp
{
    /// <summary>
    /// 2D vector of FixedPoint coordinates. All arithmetic goes through FixedPoint's integer
    /// operations, so results are the same on every device.
    /// </summary>
    public struct FixedPointVector2 : IEquatable<FixedPointVector2>
    {
        public static readonly FixedPointVector2 Zero = new FixedPointVector2(FixedPoint.Zero, FixedPoint.Zero);

        /// <summary>
        /// The direction of rotation 0 (along +X), which Rotate turns into any other facing.
        /// </summary>
        public static readonly FixedPointVector2 Identity = new FixedPointVector2(FixedPoint.One, FixedPoint.Zero);

        public FixedPoint X;
        public FixedPoint Y;

        public FixedPointVector2(FixedPoint x, FixedPoint y)
        {
            X = x;
            Y = y;
        }

        public FixedPoint Magnitude
        {
            get { return GetLength(); }
        }

        public FixedPointVector2 Normalized
        {
            get { return Normalize(); }
        }

        public FixedPoint GetLengthSquared()
        {
            return X * X + Y * Y;
        }

        public FixedPoint GetLength()
        {
            return GetLengthSquared().Sqrt();
        }

        /// <summary>
        /// Returns the vector scaled to length 1; the zero vector stays zero, since FixedPoint
        /// division by zero gives zero.
        /// </summary>
        public FixedPointVector2 Normalize()
        {
            return this / GetLength();
        }

        /// <summary>
        /// Turns counter-clockwise by the angle in radians.
        /// </summary>
        public FixedPointVector2 Rotate(FixedPoint angle)
        {
            var sin = angle.Sin();
            var cos = angle.Cos();
            return new FixedPointVector2(X * cos - Y * sin, X * sin + Y * cos);
        }

        public FixedPointVector2 RotateLeft90Deg()
        {
            return new FixedPointVector2(-Y, X);
        }

        public FixedPointVector2 RotateRight90Deg()
        {
            return new FixedPointVector2(Y, -X);
        }

        public static FixedPoint Distance(FixedPointVector2 a, FixedPointVector2 b)
        {
            return (a - b).GetLength();
        }

        public static FixedPoint DistanceSquared(FixedPointVector2 a, FixedPointVector2 b)
        {
            return (a - b).GetLengthSquared();
        }

        public static FixedPoint Dot(FixedPointVector2 a, FixedPointVector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// Z of the cross product of (a, 0) and (b, 0): positive when b lies counter-clockwise of a.
        /// </summary>
        public static FixedPoint Cross3D(FixedPointVector2 a, FixedPointVector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// True when b is within range of a; compares squares, so no square root is taken.
        /// </summary>
        public static bool FastInRangeCheck(FixedPointVector2 a, FixedPointVector2 b, FixedPoint range)
        {
            return DistanceSquared(a, b) <= range * range;
        }

        public static FixedPointVector2 operator +(FixedPointVector2 a, FixedPointVector2 b)
        {
            return new FixedPointVector2(a.X + b.X, a.Y + b.Y);
        }

        public static FixedPointVector2 operator -(FixedPointVector2 a, FixedPointVector2 b)
        {
            return new FixedPointVector2(a.X - b.X, a.Y - b.Y);
        }

        public static FixedPointVector2 operator -(FixedPointVector2 v)
        {
            return new FixedPointVector2(-v.X, -v.Y);
        }

        public static FixedPointVector2 operator *(FixedPointVector2 v, FixedPoint f)
        {
            return new FixedPointVector2(v.X * f, v.Y * f);
        }

        public static FixedPointVector2 operator /(FixedPointVector2 v, FixedPoint f)
        {
            return new FixedPointVector2(v.X / f, v.Y / f);
        }

        public static bool operator ==(FixedPointVector2 a, FixedPointVector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(FixedPointVector2 a, FixedPointVector2 b)
        {
            return !(a == b);
        }

        /// <summary>
        /// To the engine's float position on the ground plane (z = 0), for display only.
        /// </summary>
        public static implicit operator Vector3(FixedPointVector2 v)
        {
            return new Vector3(v.X.ToFloat(), v.Y.ToFloat(), 0f);
        }

        public static explicit operator Vector2(FixedPointVector2 v)
        {
            return new Vector2(v.X.ToFloat(), v.Y.ToFloat());
        }

        public bool Equals(FixedPointVector2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is FixedPointVector2 && this == (FixedPointVector2) obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 397 ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + X.ToFloat() + ", " + Y.ToFloat() + ")";
        }
    }
}
