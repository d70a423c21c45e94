/*
 * Checks that the seeded generator repeats its sequence and stays in range, and that
 * SafeInt<SafeIntComplexity4> arithmetic gives the same results as plain int.
 */
using System;
using BrataVio;
using Xunit;

namespace Tests.Battle
{
    public class RandomAndSafeIntTests
    {
        [Fact]
        public void SeededRandomRepeatsItsSequenceWithinRange()
        {
            // Seeding through the constructor and through SetSeed must yield the same sequence.
            var a = new Logic.Random(12345);
            var b = new Logic.Random();
            b.SetSeed(12345);
            var other = new Logic.Random(54321);
            var differs = false;
            for (var i = 0; i < 200; i++)
            {
                var x = a.GetRandom(-3, 7);
                Assert.Equal(x, b.GetRandom(-3, 7));
                // The upper bound is excluded, so (-3, 7) gives -3 to 6.
                Assert.InRange(x, -3, 6);
                differs |= other.GetRandom() != a.GetRandom();
                // b draws an extra value to stay in step with a, which also drew one for the
                // differs check.
                b.GetRandom();
            }
            Assert.True(differs);
            // The unseeded generator starts from the same fixed seed every time.
            Assert.Equal(new Logic.Random().GetRandom(), new Logic.Random(666).GetRandom());
            // The empty range 5..5 throws DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => a.GetRandom(5, 5));
        }

        [Fact]
        public void SafeIntComputesLikeAPlainInt()
        {
            SafeInt<SafeIntComplexity4> a = 20, b = -6;
            Assert.Equal(14, (int) (a + b));
            Assert.Equal(26, (int) (a - b));
            Assert.Equal(-120, (int) (a * b));
            // 20 / -6 is -3.33; the result -3 shows truncation toward zero, as with int.
            Assert.Equal(-3, (int) (a / b));
            Assert.Equal(-20, (int) -a);
            Assert.True(b < a && a == (SafeInt<SafeIntComplexity4>) 20);
            // Division by zero leaves the dividend.
            Assert.Equal(20, (int) (a / (SafeInt<SafeIntComplexity4>) 0));
        }
    }
}
