namespace Mathfp
{
    public static class MathConst
    {
        /// <summary>
        /// Quarter-wave sine table for FixedPoint.Sin and Cos, in FixedPoint raw units (65536 is
        /// 1.0). Its 1024 entries span 0 to PI/2 inclusive in 1023 equal steps, so entry 0 is 0 and
        /// entry 1023 is 1, and the mirrored index 1023 - i that Sin and Cos use for the second
        /// quarter gives the same values backwards.
        /// </summary>
        public static readonly int[] SinTable = BuildSinTable();

        /// <summary>
        /// Sums the Taylor series in 2^30 fixed point with integer operations only and rounds to
        /// 2^16, so every device builds the same table.
        /// </summary>
        private static int[] BuildSinTable()
        {
            const int bits = 30;
            const long pi = 3373259426L; // PI * 2^30
            var table = new int[1024];

            for (var i = 0; i < table.Length; i++)
            {
                var x = pi * i / (2 * (table.Length - 1));
                var x2 = (x * x) >> bits;
                var term = x;
                var sum = x;

                // term(n) = -term(n-1) * x^2 / ((2n)(2n+1)); the terms shrink to zero within a
                // dozen steps, since x is at most PI/2.
                for (var n = 1; term != 0; n++)
                {
                    term = -((term * x2) >> bits) / (2 * n * (2 * n + 1));
                    sum += term;
                }

                table[i] = (int) ((sum + (1L << (bits - 17))) >> (bits - 16));
            }

            return table;
        }
    }
}
