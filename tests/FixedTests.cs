/*
 * Tests a signed fixed-point number type through conversions, comparisons, operators, math helpers
 * and text formatting. The expected values point to 16 fractional bits: MaxValue prints as 2^47 −
 * 1 plus 65535/65536, and conversions from double round to the nearest step of 1/65536.
 */
using System;
using System.Globalization;
using Xunit;

public class FixedTests {
    [Fact]
    public void ConversionsInAndOut() {
        Assert.Equal(-3, (int)(Fixed)(-3));
        Assert.Equal(-5L, (long)(Fixed)(-5L));
        Assert.Equal(-2.5f, (float)(Fixed)(-2.5f));
        Assert.Equal(-2.75, (double)(Fixed)(-2.75));
        // Large magnitudes such as 1e12 still round-trip exactly through double and float.
        Assert.Equal(1e12, (double)(Fixed)1e12);
        Assert.Equal(1e12f, (float)(Fixed)1e12f);
        // Values smaller than half a step round to a raw value of zero.
        Assert.Equal(0, ((Fixed)1e-30).Raw);
        // -0.1 × 65536 = -6553.6, which rounds to -6554; -6554 / 65536 = -0.100006103515625.
        Assert.Equal(-0.100006103515625, (double)(Fixed)(-0.1));
        // Converting to long truncates toward zero, so -2.75 becomes -2 and 2.75 becomes 2.
        Assert.Equal(-2L, (long)(Fixed)(-2.75));
        Assert.Equal(2L, (long)(Fixed)2.75);
    }

    [Fact]
    public void ComparisonAndEquality() {
        Fixed a = -1.5, b = 2;
        Assert.True(a < b && a <= b && b > a && b >= a && a != b && a == (Fixed)(-1.5));
        Assert.False(a > b || a >= b || b < a || b <= a || a == b);
        Assert.Equal(new[] { -1, 1, 0 }, new[] { a.CompareTo(b), b.CompareTo(a), a.CompareTo(a) });
        Assert.True(a.Equals((object)(Fixed)(-1.5)) && a.Equals((Fixed)(-1.5)));
        // A boxed double holding the same number is not equal, because the object overload only
        // matches a Fixed.
        Assert.False(a.Equals((object)(-1.5)) || a.Equals(b));
        Assert.Equal(((Fixed)(-1.5)).GetHashCode(), a.GetHashCode());
    }

    [Fact]
    public void ArithmeticOperators() {
        Fixed a = -1.5, b = 2;
        Assert.Equal((Fixed)0.5, a + b);
        Assert.Equal((Fixed)(-3.5), a - b);
        Assert.Equal((Fixed)(-3), a * b);
        Assert.Equal((Fixed)(-0.75), a / b);
        // The remainder takes the sign of the dividend, as C# integer % does: 7 % -2 is 1 and -7 %
        // 2 is -1.
        Assert.Equal((Fixed)1, (Fixed)7 % -2);
        Assert.Equal((Fixed)(-1), (Fixed)(-7) % 2);
        // Shifts scale the value by powers of two: -1.5 << 2 is -6 and -1.5 >> 1 is -0.75.
        Assert.Equal((Fixed)(-6), a << 2);
        Assert.Equal((Fixed)(-0.75), a >> 1);
        Assert.Equal((Fixed)1.5, -a);
        Assert.Equal(a, +a);
        // The product 1.2e13 is below 2^47, so it is representable, yet the * operator throws on
        // it.
        Assert.Throws<InvalidOperationException>(() => (Fixed)3000000 * 4000000);
        Assert.Throws<DivideByZeroException>(() => b / 0);
    }

    [Fact]
    public void LongMultiplyBeyondTheRangeOfMultiply() {
        // LongMultiply returns 1.2e13 for the same operands that make * throw.
        Assert.Equal(-12000000000000L, (long)Fixed.LongMultiply(3000000, -4000000));
        Assert.Equal((Fixed)3, Fixed.LongMultiply(-1.5, -2));
        Assert.Equal((Fixed)(-3), Fixed.LongMultiply(-1.5, 2));
        Assert.Equal((Fixed)(-3), Fixed.LongMultiply(1.5, -2));
        Assert.Equal((Fixed)0.25, Fixed.LongMultiply(0.5, 0.5));
    }

    [Fact]
    public void MathFunctions() {
        // The result may be up to two epsilons away from √2 on either side.
        Assert.InRange((double)Fixed.Sqrt(2), 1.41421356 - 2 * (double)Fixed.Epsilon, 1.41421356 + 2 * (double)Fixed.Epsilon);
        Assert.Equal((Fixed)0, Fixed.Sqrt(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => Fixed.Sqrt(-1));
        Assert.Equal((Fixed)(-3), Fixed.Floor(-2.5));
        Assert.Equal((Fixed)(-2), Fixed.Ceiling(-2.5));
        // -2.5 rounds to -2 here, while Floor gives -3.
        Assert.Equal((Fixed)(-2), Fixed.Round(-2.5));
        Assert.Equal((Fixed)(-3), Fixed.Round(-2.75));
        Assert.Equal((Fixed)3, Fixed.Abs(-3));
        Assert.Equal(new Fixed[] { 0, 1, 2 }, new[] { Fixed.Clamp(-1, 0, 2), Fixed.Clamp(1, 0, 2), Fixed.Clamp(5, 0, 2) });
        Assert.Equal(new Fixed[] { 0, 0.5, 1 }, new[] { Fixed.Saturate(-0.5), Fixed.Saturate(0.5), Fixed.Saturate(2) });
        Assert.Equal(new Fixed[] { -1, -2, -3 }, new[] { Fixed.Min(3, -1), Fixed.Min(1, -2, 0), Fixed.Min(4, 0, 2, -3) });
        Assert.Equal(new Fixed[] { 3, 2, 4 }, new[] { Fixed.Max(3, -1), Fixed.Max(1, -2, 2), Fixed.Max(4, 0, 2, -3) });
        Assert.Equal((Fixed)(-1), Fixed.Lerp(-2, 2, 0.25));
        Assert.Equal((Fixed)9, Fixed.Sqr(-3));
        Assert.Equal(new Fixed[] { 1, -1, 0 }, new[] { Fixed.Sign(5), Fixed.Sign(-3), Fixed.Sign(0) });
        // The trigonometric results only need to match to four decimal places.
        Assert.Equal(0.5, (double)Fixed.Sin(Fixed.PI / 6), 4);
        Assert.Equal(-1, (double)Fixed.Cos(Fixed.PI), 4);
    }

    [Fact]
    public void Formatting() {
        // Setting the invariant culture fixes '.' as the decimal separator for the expected
        // strings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("-1.25", ((Fixed)(-1.25)).ToString("R"));
        Assert.Equal("-0.25", ((Fixed)(-0.25)).ToString("R"));
        // "R" prints the stored value -0.100006103515625 to six decimals and drops trailing zeros,
        // as "7" shows.
        Assert.Equal("-0.100006", ((Fixed)(-0.1)).ToString("R"));
        Assert.Equal("7", ((Fixed)7).ToString("R"));
        Assert.Equal("140737488355327.999985", Fixed.MaxValue.ToString("R"));
        Assert.Equal("3.14", Fixed.PI.ToString("F2"));
    }
}
