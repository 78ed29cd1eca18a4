/*
 * Implements a signed fixed-point number stored in one 64-bit raw integer whose low 16 bits are
 * the fraction, so 1.0 is raw 65536 and Epsilon is 1/65536. Conversions from int, long, float and
 * double build the raw value by shifting. Comparisons, hashing and equality work on Raw directly.
 * Arithmetic, rounding and square root work on the raw integers. Sin, Cos and most formatting go
 * through floating point and convert back.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

[StructLayout(LayoutKind.Sequential)]
public struct Fixed : IEquatable<Fixed>, IComparable<Fixed>, IFormattable {
    public static readonly Fixed MinValue = new Fixed(long.MinValue);
    public static readonly Fixed MaxValue = new Fixed(long.MaxValue);
    public static readonly Fixed Epsilon = new Fixed(1);

    public const int FractionBits = 16;
    public const int FractionMask = (1 << FractionBits) - 1;
    public const int FractionRange = 1 << FractionBits;

    public static readonly Fixed PI = (Fixed)Math.PI;
    public static readonly Fixed E = (Fixed)Math.E;

    public const long MaxMultiplyResult = int.MaxValue;
    /// <summary>
    /// Largest raw value that still fits in 63 value bits after shifting left by FractionBits, as
    /// the divide operator does to its dividend.
    /// </summary>
    public const long MaxDividend = (1L << (63 - FractionBits)) - 1L;

    public readonly long Raw;

    #region Constructors

    Fixed(long raw) {
        Raw = raw;
    }

    public static Fixed FromRaw(long raw) {
        return new Fixed(raw);
    }

    #endregion

    #region Conversions

    public static implicit operator Fixed(int v) {
        return new Fixed((long)v << FractionBits);
    }

    public static implicit operator Fixed(long v) {
        return new Fixed(v << FractionBits);
    }

    /// <summary>
    /// Reads the IEEE bit pattern and restores the hidden leading 1 bit. It then shifts the 24-bit
    /// significand so its binary point lands at FractionBits. For 1.0f the exponent is 0 and the
    /// shift is 23-16-0=7, so 1&lt;&lt;23 becomes 65536. A shift of 64 or more either way gives
    /// zero, and that case covers 0.0f because its exponent is -127.
    /// </summary>
    public static unsafe implicit operator Fixed(float v) {
        unchecked {
            uint vi = *(uint*)&v;
            int significand = (int)(vi & 0x07fffff) | (1 << 23);
            int exponent = (int)((vi >> 23) & 0xff) - 127;
            if ((vi & (1U << 31)) != 0)
                significand = -significand;
            int shift = 23 - FractionBits - exponent;
            if (shift > 0) {
                if (shift >= 64)
                    return new Fixed(0);
                else
                    return new Fixed((long)significand >> shift);
            } else {
                if (shift <= -64)
                    return new Fixed(0);
                else
                    return new Fixed((long)significand << -shift);
            }
        }
    }

    /// <summary>
    /// Same scheme as the float conversion with a 53-bit significand. For 1.0 the shift is
    /// 52-16-0=36, turning 1&lt;&lt;52 into 65536.
    /// </summary>
    public static unsafe implicit operator Fixed(double v) {
        unchecked {
            ulong vi = *(ulong*)&v;
            long significand = (long)(vi & 0x0fffffffffffff) | (1L << 52);
            int exponent = (int)((vi >> 52) & 0x7ffL) - 1023;
            if ((vi & (1UL << 63)) != 0)
                significand = -significand;
            int shift = 52 - FractionBits - exponent;
            if (shift > 0) {
                if (shift >= 64)
                    return new Fixed(0);
                else
                    return new Fixed(significand >> shift);
            } else {
                if (shift <= -64)
                    return new Fixed(0);
                else
                    return new Fixed(significand << -shift);
            }
        }
    }

    public static explicit operator int(Fixed v) {
        return (int)(long)v;
    }

    /// <summary>
    /// Truncates toward zero. A positive raw value shifts down directly. Adding FractionMask first
    /// makes the arithmetic shift round a negative raw value up, so -1.5 (raw -98304) becomes
    /// -32769&gt;&gt;16 = -1.
    /// </summary>
    public static explicit operator long(Fixed v) {
        unchecked {
            if (v.Raw > 0)
                return v.Raw >> FractionBits;
            return (v.Raw + FractionMask) >> FractionBits;
        }
    }

    public static explicit operator float(Fixed v) {
        return (float)(double)v;
    }

    /// <summary>
    /// The arithmetic shift floors the integer part, and the masked low bits add a non-negative
    /// fraction. For -1.5 that is -2 + 32768/65536 = -1.5.
    /// </summary>
    public static explicit operator double(Fixed v) {
        unchecked {
            return (v.Raw >> FractionBits) + ((v.Raw & FractionMask) / (double)FractionRange);
        }
    }
    
    #endregion

    #region Operators

    public static bool operator ==(Fixed v1, Fixed v2) {
        return v1.Raw == v2.Raw;
    }

    public static bool operator !=(Fixed v1, Fixed v2) {
        return v1.Raw != v2.Raw;
    }

    public static bool operator <(Fixed v1, Fixed v2) {
        return v1.Raw < v2.Raw;
    }

    public static bool operator <=(Fixed v1, Fixed v2) {
        return v1.Raw <= v2.Raw;
    }

    public static bool operator >(Fixed v1, Fixed v2) {
        return v1.Raw > v2.Raw;
    }

    public static bool operator >=(Fixed v1, Fixed v2) {
        return v1.Raw >= v2.Raw;
    }

    public static Fixed operator +(Fixed v) {
        return v;
    }

    public static Fixed operator -(Fixed v) {
        return new Fixed(-v.Raw);
    }

    public static Fixed operator +(Fixed v1, Fixed v2) {
        unchecked {
            return new Fixed(v1.Raw + v2.Raw);
        }
    }

    public static Fixed operator -(Fixed v1, Fixed v2) {
        return new Fixed(v1.Raw - v2.Raw);
    }

    /// <summary>
    /// The product is formed both in double and in wrapping long arithmetic. A difference above 1
    /// means the 64-bit raw product wrapped, and that throws. Otherwise the doubled scale is
    /// shifted back down: 2*3 gives raw 131072*196608 = 3&lt;&lt;33, and &gt;&gt;16 gives 393216 =
    /// 6.0.
    /// </summary>
    public static Fixed operator *(Fixed v1, Fixed v2) {
        double rawfloat = (double)v1.Raw * (double)v2.Raw;
        long rawlong = v1.Raw * v2.Raw;
        if (Math.Abs(rawfloat - rawlong) > 1) {
            throw new InvalidOperationException("xxx");
        }
        unchecked {
            return new Fixed((v1.Raw * v2.Raw) >> FractionBits);
        }
    }

    /// <summary>
    /// Shifting the dividend up by FractionBits first keeps 16 fraction bits in the integer
    /// quotient: 1/2 gives (65536&lt;&lt;16)/131072 = 32768 = 0.5.
    /// </summary>
    public static Fixed operator /(Fixed v1, Fixed v2) {
        return new Fixed((v1.Raw << FractionBits) / v2.Raw);
    }

    public static Fixed operator %(Fixed lhs, Fixed rhs) {
        return new Fixed(lhs.Raw % rhs.Raw);
    }

    public static Fixed operator <<(Fixed v, int n) {
        return new Fixed(v.Raw << n);
    }

    public static Fixed operator >>(Fixed v, int n) {
        return new Fixed(v.Raw >> n);
    }
    
    #endregion

    #region Math functions

    public static Fixed Sqr(Fixed v) {
        return v * v;
    }

    /// <summary>
    /// Taking the integer square root of raw&lt;&lt;16 gives sqrt(x)*65536 directly. For 4.0 the
    /// input is 2^34 and the root is 2^17 = 2.0.
    /// </summary>
    public static Fixed Sqrt(Fixed v) {
        unchecked {
            if (v.Raw < 0)
                throw new ArgumentOutOfRangeException("value", "Value must be non-negative.");
            else if (v.Raw == 0)
                return (Fixed)0;
            else
                return new Fixed(SqrtULong((ulong)(v.Raw << FractionBits)));
        }
    }

    /// <summary>
    /// Goes through float, so precision is limited to float's 24-bit significand.
    /// </summary>
    public static Fixed Sin(Fixed v) {
        return (Fixed)Math.Sin((float)v);
    }

    public static Fixed Cos(Fixed v) {
        return (Fixed)Math.Cos((float)v);
    }

    public static Fixed Sign(Fixed v) {
        return (Fixed)Math.Sign(v.Raw);
    }

    public static Fixed Abs(Fixed v) {
        return new Fixed(Math.Abs(v.Raw));
    }

    public static Fixed Clamp(Fixed v, Fixed min, Fixed max) {
        return v < min ? min : (v > max ? max : v);
    }

    public static Fixed Saturate(Fixed v) {
        return v < 0 ? (Fixed)0 : (v > 1 ? (Fixed)1 : v);
    }

    /// <summary>
    /// Adding FractionMask carries any non-zero fraction into the integer part before the fraction
    /// bits are cleared.
    /// </summary>
    public static Fixed Ceiling(Fixed v) {
        return new Fixed((v.Raw + FractionMask) & ~((long)FractionMask));
    }

    /// <summary>
    /// Clearing the fraction bits of a two's-complement value rounds toward negative infinity, so
    /// -1.5 becomes -2.
    /// </summary>
    public static Fixed Floor(Fixed v) {
        return new Fixed((v.Raw & ~((long)FractionMask)));
    }

    /// <summary>
    /// Adds one half and then floors, so ties go upward: 2.5 becomes 3 and -2.5 becomes -2.
    /// </summary>
    public static Fixed Round(Fixed v) {
        return new Fixed((v.Raw + (FractionRange >> 1)) & ~((long)FractionMask));
    }

    public static Fixed Min(Fixed v1, Fixed v2) {
        return v1 < v2 ? v1 : v2;
    }

    public static Fixed Min(Fixed v1, Fixed v2, Fixed v3) {
        return Min(Min(v1, v2), v3);
    }

    public static Fixed Min(Fixed v1, Fixed v2, Fixed v3, Fixed v4) {
        return Min(Min(Min(v1, v2), v3), v4);
    }

    public static Fixed Max(Fixed v1, Fixed v2) {
        return v1 > v2 ? v1 : v2;
    }

    public static Fixed Max(Fixed v1, Fixed v2, Fixed v3) {
        return Max(Max(v1, v2), v3);
    }

    public static Fixed Max(Fixed v1, Fixed v2, Fixed v3, Fixed v4) {
        return Max(Max(Max(v1, v2), v3), v4);
    }

    /// <summary>
    /// Uses the checking multiply operator, so a large (x2 - x1) * f throws instead of wrapping.
    /// </summary>
    public static Fixed Lerp(Fixed x1, Fixed x2, Fixed f) {
        unchecked {
            return x1 + (x2 - x1) * f;
        }
    }

    /// <summary>
    /// Splits each raw value into a signed high 32 bits and an unsigned low 32 bits, then sums the
    /// partial products after scaling each by 2^-16. High*high carries 2^64 and so is shifted left
    /// 48. The cross terms carry 2^32 and are shifted left 16.
    /// </summary>
    public static Fixed LongMultiply(Fixed v1, Fixed v2) {
        unchecked {
            //https://chortle.ccsu.edu/AssemblyTutorial/Chapter-15/ass15_3.html
            long r1_high = v1.Raw >> 32;
            long r1_low = v1.Raw & 0xFFFFFFFFL;

            long r2_high = v2.Raw >> 32;
            long r2_low = v2.Raw & 0xFFFFFFFFL;

            long new_high = r1_high * r2_high << 48;
            long new_middle = ((r1_high * r2_low) + (r2_high * r1_low)) << FractionBits;
            // The product of two 32-bit unsigned halves fits in 64 bits, so reading it as ulong
            // keeps it exact and the shift stays logical.
            long new_low = (long)((ulong)(r1_low * r2_low) >> FractionBits);

            return new Fixed(new_high + new_middle + new_low);
        }
    }
    
    #endregion

    #region Overrides

    public override int GetHashCode() {
        return Raw.GetHashCode();
    }

    public override bool Equals(object obj) {
        return obj is Fixed && (Fixed)obj == this;
    }

    public bool Equals(Fixed v) {
        return Raw == v.Raw;
    }

    public int CompareTo(Fixed v) {
        return Raw > v.Raw ? 1 : (Raw < v.Raw ? -1 : 0);
    }

    public override string ToString() {
        return ToString(null, null);
    }

    public string ToString(string format) {
        return ToString(format, null);
    }

    /// <summary>
    /// Format "R" builds the text from the raw bits: sign, the integer magnitude, then up to six
    /// rounded decimal digits with trailing zeros trimmed. Every other format goes through double.
    /// </summary>
    public string ToString(string format, IFormatProvider formatProvider) {
        format = format ?? "G";

        if (format.ToUpperInvariant() == "R") {
            StringBuilder builder = new StringBuilder();

            if (Raw < 0) {
                builder.Append(CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
            }

            long integral = (long)this;

            integral = integral < 0 ? -integral : integral;

            builder.Append(integral.ToString());

            ulong fract = (ulong)(Raw & FractionMask);

            if (fract != 0) {
                // For negative values the integral part was truncated toward zero, so the fraction
                // is taken from the other side. For -1.5 the integral is 1 and the fraction is
                // 65536-32768 = 32768.
                fract = (Raw < 0) ? FractionRange - fract : fract;
                // Scales to millionths and adds half a unit before the shift, so the result rounds
                // to nearest. 32768 gives 500000, which prints as "5".
                fract *= 1000000;
                fract += (FractionRange / 2);
                fract >>= FractionBits;
                builder.Append(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                builder.Append(fract.ToString("D6").TrimEnd('0'));
            }

            return builder.ToString();
        }

        return ((double)this).ToString(format, formatProvider);
    }

    #endregion

    #region Statics

    /// <summary>
    /// Newton iteration for the integer square root. One of four starting guesses is picked by the
    /// magnitude of v. The loop stops once successive guesses differ only in the lowest bit.
    /// </summary>
    static long SqrtULong(ulong v) {
        unchecked {
            ulong g;

            if (v > (1UL << 40)) {
                if (v > (1UL << 52)) {
                    g = 2181038080UL;
                } else {
                    g = 34078720UL;
                }
            } else {
                if (v > (1UL << 28)) {
                    g = 532480UL;
                } else {
                    g = 8320UL;
                }
            }

            while (true) {
                ulong g2 = (g + v / g) >> 1;

                if ((g ^ g2) <= 1) {
                    return (long)g2;
                }

                g = g2;
            }
        }
    }

    #endregion
}
