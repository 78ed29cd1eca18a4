/*
 * Runs LongMultiply over random, small fractional and large integer operands. Each result is
 * compared against the double product of the same converted inputs. Any case with an absolute
 * error above 1024 is printed, and only the second full run is timed.
 */
using System;

static class Program {
    static void Main() {
        TestLongMultiply();
        // Only the second run is timed, and its elapsed time is printed in seconds.
        var t0 = DateTime.Now.Ticks;
        TestLongMultiply();
        Console.WriteLine((DateTime.Now.Ticks - t0) / (double)TimeSpan.TicksPerSecond);
    }

    static void TestLongMultiply(double v1, double v2) {
        var f1 = (Fixed)v1;
        var f2 = (Fixed)v2;
        var f = Fixed.LongMultiply(f1, f2);
        var d1 = (double)f1;
        var d2 = (double)f2;
        var d12 = d1 * d2;
        var error = Math.Abs((double)f - d12);
        // Fixed 1024 converts back to the plain double 1024.0.
        if (error > (double)(Fixed)1024) {
            Console.WriteLine($"TestMultiply: d1={d1}, d2={d2}, d1*d2={d12}, f1={f1}, f2={f2}, f1*f2={f}, error={error}, inverror={1 / error}");
        }
    }

    static void TestLongMultiply() {
        Console.WriteLine("TestLongMultiply");

        const int Amount = 10000000;
        // The fixed seed makes the random operands repeat on every run.
        var random = new Random(3);
        // Roughly 11863283, so a product of two operands no larger in magnitude stays below
        // MaxValue, about 2^47.
        var max = Math.Floor(Math.Sqrt((double)Fixed.MaxValue));
        var amount = Math.Min(Amount, (long)max);

        for (int i = 0; i < Amount; i++) {
            TestLongMultiply((random.NextDouble() * 2 - 1) * max, (random.NextDouble() * 2 - 1) * max);
            TestLongMultiply(50.0 / (i + 1), (50.0 / (i + 1)));
            TestLongMultiply(50.0 / (i + 1), -(50.0 / (i + 1)));
            TestLongMultiply(-(50.0 / (i + 1)), (50.0 / (i + 1)));
            TestLongMultiply(-(50.0 / (i + 1)), -(50.0 / (i + 1)));
        }

        for (int i = 0; i < amount; i++) {
            TestLongMultiply(i, i);
            TestLongMultiply(i, -i);
            TestLongMultiply(-i, i);
            TestLongMultiply(-i, -i);
        }

        for (int i = 0; i < amount; i++) {
            double a = i;
            double b = max - i;

            TestLongMultiply(a, a); TestLongMultiply(a, -a); TestLongMultiply(-a, a); TestLongMultiply(-a, -a);
            TestLongMultiply(b, b); TestLongMultiply(b, -b); TestLongMultiply(-b, b); TestLongMultiply(-b, -b);

            TestLongMultiply(a, b); TestLongMultiply(-a, b); TestLongMultiply(a, -b); TestLongMultiply(-a, -b);
        }
    }
}
