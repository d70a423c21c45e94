/*
 * Checks the fixed-point type and its 2D and 3D vectors against double arithmetic. F builds the
 * expected values from exact raw numbers; results are compared either exactly or, through Near,
 * within a tolerance on their float form. The tests share no state.
 */
using System;
using Mathfp;
using Xunit;

namespace Tests.Battle
{
    /// <summary>The fixed-point maths the battle simulation runs on.</summary>
    public class FixedPointTests
    {
        /// <summary>
        /// Scales by 65536 and rounds to the nearest raw unit, so F(1.5) is raw 98304 and F(4.99)
        /// rounds to 327025; the tests take 65536 raw units as 1.0.
        /// </summary>
        private static FixedPoint F(double v) { return FixedPoint.FromRaw((int) Math.Round(v * 65536)); }

        /// <summary>
        /// Compares after ToFloat, so the tolerance has to cover both the fixed-point rounding and
        /// the float conversion.
        /// </summary>
        private static void Near(double expected, FixedPoint actual, double tolerance)
        {
            Assert.InRange(actual.ToFloat(), expected - tolerance, expected + tolerance);
        }

        [Fact]
        public void IntegersMixWithFixedPointAsWholeNumbers()
        {
            // Three integer widths check that each one converts to a whole fixed-point value
            // before the operation.
            int three = 3;
            ushort level = 4;
            short sign = -1;

            // 3 * 0.5 gives raw 98304, the same as F(1.5).
            Assert.Equal(F(1.5), three * FixedPoint.Float05);
            Assert.Equal(F(3.5), three + FixedPoint.Float05);
            Assert.Equal(F(6), FixedPoint.Two * three);
            Assert.Equal(F(8), FixedPoint.Two * level);
            Assert.Equal(F(-2), FixedPoint.Two * sign);
            // Gives 0.75, so the int becomes fixed-point before the division and is not truncated.
            Assert.Equal(F(0.75), three / FixedPoint.Four);
            // three * three is plain int 9 first; only then does 9 * 0.5 give 4.5.
            Assert.Equal(F(4.5), three * three * FixedPoint.Float05);
            // A fixed-point value divided by integer zero gives Zero instead of throwing.
            Assert.Equal(FixedPoint.Zero, FixedPoint.One / 0);
        }

        [Fact]
        public void SinTableIsAQuarterWaveFrom0To1()
        {
            var table = MathConst.SinTable;
            // The 1024 entries span 0 to PI/2 inclusive, so index i is the angle i/1023 of a
            // quarter turn and the last entry is exactly 1.0.
            Assert.Equal(1024, table.Length);
            Assert.Equal(0, table[0]);
            Assert.Equal(65536, table[1023]);
            for (var i = 0; i < table.Length; i++)
            {
                // Integer-built, yet within one raw unit of the float value at i/1023 of PI/2.
                var expected = Math.Sin(Math.PI / 2 * i / 1023) * 65536;
                Assert.InRange(table[i], expected - 1, expected + 1);
            }
        }

        [Fact]
        public void SinAndCosFollowTheCircleInEveryQuadrant()
        {
            // Exact at the quadrant edges.
            Assert.Equal(FixedPoint.Zero, FixedPoint.Zero.Sin());
            Assert.Equal(FixedPoint.One, FixedPoint.PIDiv2.Sin());
            Assert.Equal(FixedPoint.Zero, FixedPoint.PI.Sin());
            // PI + PI/2 lies in the third quadrant, where the quarter-wave table has to be
            // mirrored and negated.
            Assert.Equal(-FixedPoint.One, (FixedPoint.PI + FixedPoint.PIDiv2).Sin());
            Assert.Equal(FixedPoint.One, FixedPoint.Zero.Cos());
            Assert.Equal(-FixedPoint.One, FixedPoint.PI.Cos());

            // Within 0.0025 everywhere (one table step is 0.0015), negative angles included.
            for (var a = -7.0; a <= 7.0; a += 0.01)
            {
                // Seven radians is a little over one turn, so both wrapping and negative angles go
                // through the table; F(a) rounds the angle first, which adds far less error than
                // the tolerance.
                Near(Math.Sin(a), F(a).Sin(), 0.0025);
                Near(Math.Cos(a), F(a).Cos(), 0.0025);
            }
        }

        [Fact]
        public void VectorLengthsAndNormalize()
        {
            // A 3-4-5 vector: its squared length 25 is exact, while the square root is only close
            // to 5.
            var v = new FixedPointVector2(3, 4);
            Assert.Equal(F(25), v.GetLengthSquared());
            Near(5, v.GetLength(), 0.001);
            Assert.Equal(v.GetLength(), v.Magnitude);
            // Normalize() and Normalized must both give (0.6, 0.8).
            Near(0.6, v.Normalize().X, 0.001);
            Near(0.8, v.Normalized.Y, 0.001);
            // The zero vector normalizes to zero, as the collision code relies on.
            Assert.Equal(FixedPointVector2.Zero, FixedPointVector2.Zero.Normalized);

            var a = new FixedPointVector2(1, 1);
            Assert.Equal(F(25), FixedPointVector2.DistanceSquared(a, a + v));
            Near(5, FixedPointVector2.Distance(a, a - v), 0.001);
            // A distance of exactly 5 counts as in range and 4.99 does not, so the check includes
            // its boundary.
            Assert.True(FixedPointVector2.FastInRangeCheck(a, a + v, 5));
            Assert.False(FixedPointVector2.FastInRangeCheck(a, a + v, F(4.99)));

            // The vector (2, 3, 6) has length 7; the wider 0.01 tolerance allows for the extra
            // rounding in three components.
            var z = new FixedPointVector3(F(2), F(3), F(6));
            Near(7, (z - new FixedPointVector3(0, 0, 0)).Magnitude, 0.01);
            // Converting a 2D vector to 3D sets Z to zero.
            Assert.Equal(FixedPoint.Zero, ((FixedPointVector3) v).Z);
        }

        [Fact]
        public void VectorRotationsDotAndCross()
        {
            var east = FixedPointVector2.Identity;
            var north = new FixedPointVector2(0, 1);
            // The exact 90-degree turns map (1, 0) to (0, 1) counter-clockwise and to (0, -1)
            // clockwise.
            Assert.Equal(north, east.RotateLeft90Deg());
            Assert.Equal(-north, east.RotateRight90Deg());

            // Rotating by an arbitrary angle goes through Sin and Cos, so the result is only close
            // to exact.
            var turned = east.Rotate(FixedPoint.PIDiv2);
            Near(0, turned.X, 0.002);
            Near(1, turned.Y, 0.002);
            // A length-2 vector turned by 225 degrees lands at (-√2, -√2).
            turned = new FixedPointVector2(2, 0).Rotate(FixedPoint.PI + FixedPoint.PIDiv4);
            Near(-Math.Sqrt(2), turned.X, 0.01);
            Near(-Math.Sqrt(2), turned.Y, 0.01);

            var v = new FixedPointVector2(2, 3);
            // 2*4 + 3*(-5) = -7.
            Assert.Equal(F(2 * 4 + 3 * -5), FixedPointVector2.Dot(v, new FixedPointVector2(4, -5)));
            Assert.Equal(FixedPoint.Zero, FixedPointVector2.Dot(v, v.RotateLeft90Deg()));
            // Positive when the second vector lies counter-clockwise of the first.
            Assert.Equal(FixedPoint.One, FixedPointVector2.Cross3D(east, north));
            Assert.Equal(-FixedPoint.One, FixedPointVector2.Cross3D(north, east));
            // x1*y2 - y1*x2: 2*4 - 3*(-1) = 11.
            Assert.Equal(F(2 * 4 - 3 * -1), FixedPointVector2.Cross3D(v, new FixedPointVector2(-1, 4)));
        }
    }
}
