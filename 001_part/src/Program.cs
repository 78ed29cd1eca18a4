/*
 * Checks Fixed.LongMultiply against double multiplication and times the run. Main runs the whole
 * suite twice and prints the elapsed seconds of the second pass. The parameterless
 * TestLongMultiply sends random, shrinking fractional and integer operand pairs, in every sign
 * combination, to the two-argument overload. That overload reports any product whose error is too
 * large.
 */
using System;

internal static class Program
{
    private static void Main()
    {
        TestLongMultiply();
        // The clock starts only after the first pass has finished.
        long ticks = DateTime.Now.Ticks;
        TestLongMultiply();
        Console.WriteLine((DateTime.Now.Ticks - ticks) / (double)TimeSpan.TicksPerSecond);
    }

    private static void TestLongMultiply(double d1, double d2)
    {
        var f1 = (Fixed)d1;
        var f2 = (Fixed)d2;
        var f3 = Fixed.LongMultiply(f1, f2);
        // The reference uses the operands converted back from Fixed, so conversion rounding is not
        // counted as multiply error.
        var d1f = (double)f1;
        var d2f = (double)f2;
        var d3f = d1f * d2f;
        var error = Math.Abs((double)f3 - d3f);
        if (error > (double)(Fixed)1024)
        {
            Console.WriteLine($"TestMultiply: d1={d1f}, d2={d2f}, d1*d2={d3f}, f1={f1}, f2={f2}, f1*f2={f3}, error={error}, inverror={1 / error}");
        }
    }

    private static void TestLongMultiply()
    {
        Console.WriteLine("TestLongMultiply");
        var r = new Random(3);
        // Operands stay at or below the square root of Fixed.MaxValue, so their product fits.
        var maxValue = Math.Floor(Math.Sqrt((double)Fixed.MaxValue));
        const int TestCount = 10000000;
        // Caps the integer sweeps. For example, a maxValue of 500 gives 500 iterations.
        var checkCount = Math.Min(TestCount, (long)maxValue);

        for (var i = 0; i < TestCount; i++)
        {
            TestLongMultiply((r.NextDouble() * 2 - 1) * maxValue, (r.NextDouble() * 2 - 1) * maxValue);
            // As i grows, 50/(i+1) shrinks toward zero, which exercises small fractional products.
            TestLongMultiply(50.0 / (i + 1), 50.0 / (i + 1));
            TestLongMultiply(50.0 / (i + 1), -50.0 / (i + 1));
            TestLongMultiply(-50.0 / (i + 1), 50.0 / (i + 1));
            TestLongMultiply(-50.0 / (i + 1), -50.0 / (i + 1));
        }

        for (var i = 0; i < checkCount; i++)
        {
            TestLongMultiply(i, i);
            TestLongMultiply(i, -i);
            TestLongMultiply(-i, i);
            TestLongMultiply(-i, -i);
        }

        for (var i = 0; i < checkCount; i++)
        {
            var v1 = (double)(i);
            // v2 counts down from maxValue, so small v1 values are paired with values near the
            // overflow bound.
            var v2 = maxValue - i;
            TestLongMultiply(v1, v1);
            TestLongMultiply(v1, -v1);
            TestLongMultiply(-v1, v1);
            TestLongMultiply(-v1, -v1);
            TestLongMultiply(v2, v2);
            TestLongMultiply(v2, -v2);
            TestLongMultiply(-v2, v2);
            TestLongMultiply(-v2, -v2);
            TestLongMultiply(v1, v2);
            TestLongMultiply(-v1, v2);
            TestLongMultiply(v1, -v2);
            TestLongMultiply(-v1, -v2);
        }
    }
}
