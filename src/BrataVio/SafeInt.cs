/*
 * Holds an int spread over several slots, each XORed with a per-instance random mask, and treats
 * the sum of the unmasked slots as the real value. The slot count comes from the L type's
 * Complexity.Length. Every arithmetic operator builds a new instance with its own mask and writes
 * the operands' full values into randomly chosen slots. The conversions, comparisons, equality
 * checks and hash all read that sum.
 */
using System;

namespace BrataVio
{
    public class SafeInt<L> where L: ISafeIntComplexity, new()
    {
        readonly Random Rand = new Random();
        readonly ISafeIntComplexity Complexity = new L();
        /// <summary>
        /// One masked entry per slot; slots never written stay raw zero.
        /// </summary>
        readonly int[] _value;
        /// <summary>
        /// XOR mask chosen once at construction and shared by every slot of this instance.
        /// </summary>
        readonly int _x;

        public SafeInt()
        {
            _value = new int[Complexity.Length];
            _x = Rand.Next();
        }

        int GetValue(int index)
        {
            // A raw zero is returned as zero rather than unmasked, which is what lets untouched
            // slots add nothing to the sum.
            return _value[index] == 0 ? 0 : _value[index] ^ _x;
        }

        void SetValue(int index, int val)
        {
            _value[index] = val ^ _x;
        }

        void AddValue(int index, int val)
        {
            SetValue(index, GetValue(index) + val);
        }

        void MulValue(int index, int val)
        {
            SetValue(index, GetValue(index) * val);
        }

        void DivValue(int index, int val)
        {
            if(val != 0)
            {
                SetValue(index, GetValue(index) / val);
            }
        }

        /// <summary>
        /// Example with three slots that unmask to 5, 0 and -2: the loop returns 3.
        /// </summary>
        int GetFullValue()
        {
            int sum = 0;

            for (int i = 0; i < Complexity.Length; i++)
            {
                sum += GetValue(i);
            }

            return sum;
        }

        int GetRandomIndex()
        {
            return Rand.Next(Complexity.Length);
        }

        public static implicit operator SafeInt<L>(int val)
        {
            var value = new SafeInt<L>();
            // Only one random slot receives the value; the rest stay zero.
            value.SetValue(value.GetRandomIndex(), val);
            return value;
        }

        public static implicit operator int(SafeInt<L> val)
        {
            return val.GetFullValue();
        }

        public static SafeInt<L> operator -(SafeInt<L> v)
        {
            SafeInt<L> result = new SafeInt<L>();

            // Negating every slot negates the sum, and each slot is re-masked with the result's
            // own mask.
            for (int i = 0; i < result.Complexity.Length; i++)
            {
                result.SetValue(i, -v.GetValue(i));
            }

            return result;
        }

        public static SafeInt<L> operator +(SafeInt<L> v1, SafeInt<L> v2)
        {
            SafeInt<L> result = new SafeInt<L>();
            // The two random indices may coincide, in which case AddValue accumulates both
            // operands into one slot.
            result.AddValue(result.GetRandomIndex(), v1.GetFullValue());
            result.AddValue(result.GetRandomIndex(), v2.GetFullValue());

            return result;
        }

        public static SafeInt<L> operator -(SafeInt<L> v1, SafeInt<L> v2)
        {
            SafeInt<L> result = new SafeInt<L>();
            result.AddValue(result.GetRandomIndex(), v1.GetFullValue());
            result.AddValue(result.GetRandomIndex(), -v2.GetFullValue());

            return result;
        }

        public static SafeInt<L> operator *(SafeInt<L> v1, SafeInt<L> v2)
        {
            SafeInt<L> result = new SafeInt<L>();
            int index = result.GetRandomIndex();
            result.SetValue(index, v1.GetFullValue());
            // The multiply acts on the same slot the first operand was written to, so that slot
            // holds the whole product and the others stay zero.
            result.MulValue(index, v2.GetFullValue());

            return result;
        }

        public static SafeInt<L> operator /(SafeInt<L> v1, SafeInt<L> v2)
        {
            SafeInt<L> result = new SafeInt<L>();
            int index = result.GetRandomIndex();
            result.SetValue(index, v1.GetFullValue());
            // With a zero divisor the slot is left unchanged, so the result equals v1 and nothing
            // throws.
            result.DivValue(index, v2.GetFullValue());

            return result;
        }

        public static bool operator ==(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() == v2.GetFullValue();
        }

        public static bool operator !=(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() != v2.GetFullValue();
        }

        public static bool operator >(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() > v2.GetFullValue();
        }

        public static bool operator <(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() < v2.GetFullValue();
        }

        public static bool operator >=(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() >= v2.GetFullValue();
        }

        public static bool operator <=(SafeInt<L> v1, SafeInt<L> v2)
        {
            return v1.GetFullValue() <= v2.GetFullValue();
        }

        public override bool Equals(object obj)
        {
            return obj is SafeInt<L>? ((SafeInt<L>)obj).GetFullValue() == GetFullValue() : false;
        }

        public bool Equals(SafeInt<L> other)
        {
            return GetFullValue() == other.GetFullValue();
        }

        public override int GetHashCode()
        {
            return GetFullValue().GetHashCode();
        }

        public int CompareTo(SafeInt<L> other)
        {
            return GetFullValue().CompareTo(other.GetFullValue());
        }

        public override string ToString()
        {
            return "SafeInt: " + GetFullValue();
        }
    }
}
