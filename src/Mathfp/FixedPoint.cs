/*
 * Represents a signed 16.16 fixed-point number as one int, so the value is the raw int divided by
 * 65536 and all arithmetic stays in integers. Multiplication and division widen to long and shift
 * by 16 to keep the scale, while comparison and equality compare raw values directly. Sine and
 * cosine map the angle onto 4096 steps per turn and read a table at indices 0 to 1023 per quarter
 * turn. Inverse trig builds on a ratio polynomial in Atan2, and Sqrt uses a fixed number of Newton
 * steps.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Mathfp
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedPoint : IEquatable<FixedPoint>, IComparable<FixedPoint>
    {
        private static readonly int Shift = 16;

        private static readonly int _PIMul2 = 411774;
        private static readonly int _RPIMul2 = 10430; //65536.0f/(FP_PI_MUL_2);

        /// <summary>
        /// Each constant's raw value is the decimal times 65536, truncated; for example, 0.5 gives
        /// 32768.
        /// </summary>
        public static readonly FixedPoint Float001 = new FixedPoint(655);
        public static readonly FixedPoint Float005 = new FixedPoint(3277);
        public static readonly FixedPoint Float01  = new FixedPoint(6553);
        public static readonly FixedPoint Float02  = new FixedPoint(13107);
        public static readonly FixedPoint Float025 = new FixedPoint(16384);
        public static readonly FixedPoint Float03  = new FixedPoint(19660);
        public static readonly FixedPoint Float05  = new FixedPoint(32768);
        public static readonly FixedPoint Float075 = new FixedPoint(49152);
        public static readonly FixedPoint Float15  = new FixedPoint(98302);
        public static readonly FixedPoint Zero     = new FixedPoint(0);
        public static readonly FixedPoint One      = new FixedPoint(1 << 16);
        public static readonly FixedPoint Two      = new FixedPoint(2 << 16);
        public static readonly FixedPoint Three    = new FixedPoint(196605);
        public static readonly FixedPoint Four     = new FixedPoint(4 << 16);
        public static readonly FixedPoint Ten      = new FixedPoint(10 << 16);
        public static readonly FixedPoint Sixteen  = new FixedPoint(1048560);
        public static readonly FixedPoint Sixty    = new FixedPoint(60 << 16);

        public static FixedPoint Sqrt2
        {
            get { return new FixedPoint(92681); } // 1.4142f, 2^.5 = 1.41421356237
        }

        public static readonly FixedPoint PI = new FixedPoint(205887); // 3.14159265358979323846
        public static readonly FixedPoint PI2 = new FixedPoint(_PIMul2);
        public static readonly FixedPoint PIDiv2 = new FixedPoint(102943);
        public static readonly FixedPoint PIDiv4 = new FixedPoint(51471);
        public static readonly FixedPoint PIDiv8 = new FixedPoint(25735);
        public static readonly FixedPoint PIDiv16 = new FixedPoint(12867);
        public static readonly FixedPoint Deg2Rad = new FixedPoint(1143);
        public static readonly FixedPoint Rad2Deg = new FixedPoint(3754936);

        /// <summary>
        /// SerializeField lets Unity serialize this private field.
        /// </summary>
        [SerializeField]
        private int _raw;

        public int Raw
        {
            get { return _raw; }
        }

        private FixedPoint(int raw)
        {
            _raw = raw;
        }

        #region integer math

        private static int Add(int s1, int s2)
        {
            return (s1 + s2);
        }

        private static int Sub(int s1, int s2)
        {
            return (s1 - s2);
        }

        private static int Mul(int s1, int s2)
        {
            // The product of two raw values carries a scale of 2^32, and shifting right by 16
            // restores 2^16. For example, 1.5 × 2.0 is 98304 × 131072 >> 16 = 196608, which is
            // 3.0.
            return (int) ((((long) s1 * s2) >> Shift));
        }

        private static int Div(int s1, int s2)
        {
            // The dividend is pre-scaled by 2^16 so the quotient keeps the scale. A zero divisor
            // returns 0 instead of throwing.
            return (s2 != 0 ? (int) ((((long) s1 << Shift) / s2)) : 0);
        }

        private static int Rem(int s1, int s2)
        {
            // Both operands share the same scale, so the raw remainder is already scaled; its sign
            // follows the dividend.
            return (int) (((long) s1 % s2));
        }

        #endregion

        #region math

        public FixedPoint Sin()
        {
            var r = _raw;

            // Adds a full turn, the raw value of PI2, until the angle is non-negative. Large
            // positive angles need no reduction because only the low bits are read below.
            while (r < 0)
            {
                r = r + _PIMul2;
            }

            // Scaling by 65536/(2π) and then shifting by 4 gives 4096 steps per turn. Bits 0 to 9
            // index within a quarter, bit 10 mirrors the index for the second and fourth quarters,
            // and bit 11 flips the sign for the second half. For example, π/2 (raw 102943) becomes
            // 16383, then 1023, which reads SinTable[1023] unsigned.
            r = Mul(r, _RPIMul2);
            r = r >> 4;

            var v = ((r & 1024) != 0)
                ? MathConst.SinTable[1023 - (r & 1023)]
                : MathConst.SinTable[r & 1023];

            // Multiplying by the raw value of One leaves v as it is, so table entries are used
            // directly as raw values.
            v = Mul(v, (1 << Shift));

            if ((r & 2048) != 0)
            {
                v = -v;
            }

            return new FixedPoint(v);
        }

        public FixedPoint Cos()
        {
            var r = _raw;

            while (r < 0)
            {
                r = r + _PIMul2;
            }

            r = Mul(r, _RPIMul2);

            // Shifting the phase by a quarter turn makes the same table lookup yield cosine.
            r = r + 16384; //PI/2
            r = r >> 4;

            var v = ((r & 1024) != 0)
                ? MathConst.SinTable[1023 - (r & 1023)]
                : MathConst.SinTable[r & 1023];

            v = Mul(v, (1 << Shift));

            if ((r & 2048) != 0)
            {
                v = -v;
            }

            return new FixedPoint(v);
        }

        public static FixedPoint Asin(FixedPoint f)
        {
            var x = f;
            // (1 + f)(1 - f) is 1 - f², so asin(f) = atan2(f, sqrt(1 - f²)); Acos swaps the two
            // arguments.
            var s = (One + f)*(One - f);
            return Atan2(x, s.Sqrt());
        }

        public static FixedPoint Acos(FixedPoint f)
        {
            var y = (One + f)*(One - f);
            var x = f;
            return Atan2(y.Sqrt(), x);
        }

        private static FixedPoint _Atan2C1 = new FixedPoint(5694); //0.0868243f
        private static FixedPoint _Atan2C2 = new FixedPoint(22079); //0.3369769f

        public static FixedPoint Atan2(FixedPoint y, FixedPoint x)
        {
            FixedPoint a = Zero;

            // Equal arguments are handled directly: 16384 is 0.25 and 81920 is 1.25 in units of π,
            // and x = y = 0 returns zero.
            if (y == x)
            {
                if (y > Zero)
                {
                    a._raw = 16384;
                }
                else if (y < Zero)
                {
                    a._raw = 81920;
                }
            }
            else
            {
                // NAbs returns minus the absolute value, so absx < absy means |x| > |y|. Negating
                // a positive int never overflows.
                var absy = NAbs(y);
                var absx = NAbs(x);

                if (absx < absy)
                {
                    // The divisor has the larger magnitude, so |v| ≤ 1 for the polynomial. For x <
                    // 0, one half-turn (65536, which is 1.0) is added.
                    var v = (y/x);
                    var r = _Atan2C1*NAbs(v);
                    var c = (_Atan2C2 + r)*v;

                    if (x > Zero)
                    {
                        a._raw = c._raw;
                    }
                    else
                    {
                        a._raw = 65536 + c._raw;
                    }
                }
                else
                {
                    // Here the ratio is x / y. The polynomial is subtracted from 0.5 or 1.5, in
                    // units of π, depending on the sign of y.
                    var v = (x/y);
                    //atan(V)
                    var r = _Atan2C1*(NAbs(v));
                    var c = (_Atan2C2 + r)*v;

                    if (y > Zero)
                    {
                        a._raw = 32768 - c._raw;
                    }
                    else
                    {
                        a._raw = 98304 - c._raw;
                    }
                }
            }

            // The intermediate value is in units of π, so multiplying by PI converts it to
            // radians.
            return a*PI;
        }
        #endregion

        #region operators

        public static FixedPoint operator -(FixedPoint v)
        {
            return new FixedPoint(-v._raw);
        }

        public static FixedPoint operator +(FixedPoint v1, FixedPoint v2)
        {
            return new FixedPoint(Add(v1._raw, v2._raw));
        }

        public static FixedPoint operator -(FixedPoint v1, FixedPoint v2)
        {
            return new FixedPoint(Sub(v1._raw, v2._raw));
        }

        public static FixedPoint operator *(FixedPoint v1, FixedPoint v2)
        {
            return new FixedPoint(Mul(v1._raw, v2._raw));
        }
        
        public static FixedPoint operator /(FixedPoint v1, FixedPoint v2)
        {
            return new FixedPoint(Div(v1._raw, v2._raw));
        }

        public static FixedPoint operator %(FixedPoint v1, FixedPoint v2)
        {
            return new FixedPoint(Rem(v1._raw, v2._raw));
        }

        public static bool operator ==(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw == v2._raw);
        }

        public static bool operator !=(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw != v2._raw);
        }

        public static bool operator >(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw > v2._raw);
        }

        public static bool operator <(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw < v2._raw);
        }

        public static bool operator >=(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw >= v2._raw);
        }

        public static bool operator <=(FixedPoint v1, FixedPoint v2)
        {
            return (v1._raw <= v2._raw);
        }

        /// <summary>
        /// Shifts act on the raw value, so &gt;&gt; 1 halves the number: 3.0 &gt;&gt; 1 is 1.5.
        /// </summary>
        public static FixedPoint operator >>(FixedPoint v, int shift)
        {
            return FixedPoint.FromRaw(v._raw >> shift);
        }

        public static FixedPoint operator <<(FixedPoint v, int shift)
        {
            return FixedPoint.FromRaw(v._raw << shift);
        }
        
        #endregion

        public FixedPoint Sqrt()
        {
            if (_raw == 0)
            {
                return FixedPoint.Zero;
            }

            // Newton's method starting from (x + 1) / 2, halved while it is above twice the root,
            // with a fixed six iterations so the result is deterministic.
            var ret = (_raw + (1 << Shift)) >> 1;
            while (ret > 1 && (long) ret * ret > ((long) _raw << (Shift + 2))) ret >>= 1;

            // Div(_raw, ret) equals (raw << 16) / ret, so the iteration settles at sqrt(raw ×
            // 65536), the raw root. For 4.0 (raw 262144), the start value 163840 passes the check,
            // and the steps go 134348, then 131111, then toward 131072, which is 2.0.
            for (var i = 0; i < 6; i++)
            {
                ret = (ret + Div(_raw, ret)) >> 1;
            }

            return new FixedPoint(ret);
        }

        public int Floor()
        {
            // The arithmetic shift rounds toward negative infinity: -1.5 (raw -98304) gives -2.
            return _raw >> Shift;
        }

        public int Ceil()
        {
            // Adding 65535 before the shift pushes any fractional part up to the next integer, so
            // 1.25 gives 2 and 2.0 stays 2.
            return ((_raw + ((1 << Shift) - 1)) >> Shift);
        }

        public short Sign()
        {
            return (short) Math.Sign(_raw);
        }

        public static FixedPoint ConstrainAngle(FixedPoint a)
        {
            // C# % keeps the dividend's sign, so negative results are shifted up by PI2 to land in
            // 0 up to 2π.
            a._raw = a._raw % PI2._raw;

            if (a < FixedPoint.Zero)
            {
                a += PI2;
            }

            return a;
        }

        public static FixedPoint AngleDiff(FixedPoint a, FixedPoint b)
        {
            FixedPoint r;
            // Offsetting by π before wrapping and subtracting it afterwards gives the signed
            // difference b - a from -π up to π. For example, a = 0.1 and b = 6.2 give about -0.18.
            var v = (b - a + PI);

            r._raw = (v._raw % PI2._raw);

            if (r < Zero)
            {
                r += FixedPoint.PI2;
            }

            return (r - FixedPoint.PI);
        }

        public static FixedPoint Max(FixedPoint f1, FixedPoint f2)
        {
            // (f1 - f2) >> 31 is all ones when f1 < f2 and zero otherwise, so the masks pick f2 or
            // f1 without a branch; Min swaps the roles.
            return FixedPoint.FromRaw((f2._raw & ((f1._raw - f2._raw) >> 31)) |
                                      (f1._raw & ~((f1._raw - f2._raw) >> 31)));
        }

        public static FixedPoint Min(FixedPoint f1, FixedPoint f2)
        {
            return FixedPoint.FromRaw((f1._raw & ((f1._raw - f2._raw) >> 31)) |
                                      (f2._raw & ~((f1._raw - f2._raw) >> 31)));
        }

        public static FixedPoint Abs(FixedPoint value)
        {
            return value._raw >= 0 ? value : -value;
        }

        public static FixedPoint NAbs(FixedPoint value)
        {
            return value._raw <= 0 ? value : -value;
        }

        public static FixedPoint Clamp(FixedPoint value, FixedPoint min, FixedPoint max)
        {
            if (value <= min)
            {
                return min;
            }

            if (value >= max)
            {
                return max;
            }

            return value;
        }

        public static bool IsSameSign(FixedPoint f1, FixedPoint f2)
        {
            // Zero counts as non-negative: IsSameSign(0, 5) is true and IsSameSign(0, -5) is
            // false.
            return ((f1._raw >= 0) ^ (f2._raw < 0));
        }

        public static FixedPoint Sqr(FixedPoint f)
        {
            return (f * f);
        }

        public override bool Equals(object obj)
        {
            return (obj is FixedPoint) && (((FixedPoint) obj)._raw == _raw);
        }

        public bool Equals(FixedPoint other)
        {
            return _raw == other._raw;
        }

        public override int GetHashCode()
        {
            return _raw.GetHashCode();
        }

        public int CompareTo(FixedPoint other)
        {
            return _raw.CompareTo(other._raw);
        }

        public override string ToString()
        {
            return "Float: " + ToFloat() + ", FP: " + Raw;
        }

        #region convert to/from primitive
        
        public static implicit operator FixedPoint(short value)
        {
            return new FixedPoint(value << Shift);
        }

        public static explicit operator FixedPoint(ushort value)
        {
            return new FixedPoint(value << Shift);
        }

        /// <summary>
        /// Shifting by 16 keeps the value only for integers from -32768 to 32767; larger magnitudes
        /// lose their high bits.
        /// </summary>
        public static implicit operator FixedPoint(int value)
        {
            return new FixedPoint(value << Shift);
        }

        public static explicit operator FixedPoint(float value)
        {
            // The cast truncates toward zero: 0.3f × 65536 = 19660.8 becomes 19660, the raw value
            // of Float03.
            return new FixedPoint((int) (value * (1 << Shift)));
        }

        public byte ToByte()
        {
            return (byte) (_raw >> Shift);
        }

        public short ToShort()
        {
            return (short) (_raw >> Shift);
        }

        public ushort ToUShort()
        {
            return (ushort) (_raw >> Shift);
        }

        public int ToInt()
        {
            return (_raw >> Shift);
        }

        public uint ToUInt()
        {
            return (uint) (_raw) >> Shift;
        }

        public float ToFloat()
        {
            return _raw/((float) (1 << Shift));
        }

        public string ToSignedHexString()
        {
            var sign = _raw < 0;
            var i = Math.Abs(ToInt());
            var f = Math.Abs(_raw)%(1 << Shift);
            // Prints the integer part and the 16-bit fraction in hex; for example, 1.5 yields
            // 0x1.8000.
            return string.Format("{0}0x{1:X}.{2:X4}",
                sign ? "-" : string.Empty,
                i,
                f);
        }

        #endregion
        #region conversion from raw v2

        /// <summary>
        /// Takes a raw scaled value as it is, so FromRaw(65536) equals One.
        /// </summary>
        public static FixedPoint FromRaw(int value)
        {
            return new FixedPoint(value);
        }
        #endregion

    }
}
