using System;
using System.Collections.Generic;
using System.Numerics;

namespace Paprika.Shared.Ingredients
{
    /// <summary>
    /// An exact rational number, always kept reduced with a positive denominator, so equal values
    /// compare equal.
    /// </summary>
    public class Fraction
    {
        // The values of the single-character vulgar fractions that CharExtensions.IsFraction knows.
        private static readonly Dictionary<char, (int, int)> VulgarFractions = new Dictionary<char, (int, int)>
        {
            ['¼'] = (1, 4), ['½'] = (1, 2), ['¾'] = (3, 4), ['⅓'] = (1, 3), ['⅔'] = (2, 3),
            ['⅕'] = (1, 5), ['⅖'] = (2, 5), ['⅗'] = (3, 5), ['⅘'] = (4, 5), ['⅙'] = (1, 6),
            ['⅚'] = (5, 6), ['⅛'] = (1, 8), ['⅜'] = (3, 8), ['⅝'] = (5, 8), ['⅞'] = (7, 8)
        };

        // The values of the amount words listed in Ingredients/amounts.json.
        private static readonly Dictionary<string, (int, int)> AmountWords = new Dictionary<string, (int, int)>
        {
            ["a"] = (1, 1), ["an"] = (1, 1), ["one"] = (1, 1), ["two"] = (2, 1), ["three"] = (3, 1),
            ["four"] = (4, 1), ["five"] = (5, 1), ["six"] = (6, 1), ["seven"] = (7, 1), ["eight"] = (8, 1),
            ["nine"] = (9, 1), ["ten"] = (10, 1), ["eleven"] = (11, 1), ["twelve"] = (12, 1),
            ["dozen"] = (12, 1), ["half"] = (1, 2), ["quarter"] = (1, 4), ["third"] = (1, 3), ["couple"] = (2, 1)
        };

        public BigInteger Numerator { get; }
        public BigInteger Denominator { get; }

        public Fraction(BigInteger numerator) : this(numerator, BigInteger.One)
        {
        }

        private Fraction(BigInteger numerator, BigInteger denominator)
        {
            if (denominator.IsZero)
            {
                throw new DivideByZeroException();
            }
            var gcd = BigInteger.GreatestCommonDivisor(numerator, denominator);
            if (denominator.Sign < 0)
            {
                gcd = -gcd;
            }
            Numerator = numerator / gcd;
            Denominator = denominator / gcd;
        }

        /// <summary>
        /// Reads a number as decimal.TryParse does in the current culture ("2", "1.5", "1,000"),
        /// exactly; null when it is not a number.
        /// </summary>
        public static Fraction ParseNumber(string text)
        {
            if (text == null || !decimal.TryParse(text, out decimal value))
            {
                return null;
            }
            var bits = decimal.GetBits(value);
            var numerator = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            if (value < 0)
            {
                numerator = -numerator;
            }
            return new Fraction(numerator, BigInteger.Pow(10, (bits[3] >> 16) & 0xFF));
        }

        /// <summary>
        /// Reads "3/4", one vulgar fraction character such as "½", a mixed "1 1/2" or a plain
        /// number (scale strings such as "2"); null when none fits or the denominator is zero.
        /// </summary>
        public static Fraction ParseFraction(string text)
        {
            if (text == null)
            {
                return null;
            }
            text = text.Trim();
            if (text.Length == 1 && VulgarFractions.TryGetValue(text[0], out var vulgar))
            {
                return new Fraction(vulgar.Item1, vulgar.Item2);
            }
            var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                return ParseMixed(parts[0], parts[1]);
            }
            var slash = text.IndexOf('/');
            if (slash < 0)
            {
                return ParseNumber(text);
            }
            if (BigInteger.TryParse(text.Substring(0, slash), out var numerator) && BigInteger.TryParse(text.Substring(slash + 1), out var denominator) && !denominator.IsZero)
            {
                return new Fraction(numerator, denominator);
            }
            return null;
        }

        /// <summary>
        /// Reads an amount word such as "a", "half" or "dozen"; null for any other word.
        /// </summary>
        public static Fraction ParseAmount(string text)
        {
            if (text != null && AmountWords.TryGetValue(text.Trim().ToLowerInvariant(), out var amount))
            {
                return new Fraction(amount.Item1, amount.Item2);
            }
            return null;
        }

        /// <summary>
        /// A whole number and a fraction, e.g. "1" and "1/2" give 3/2; null if either is unreadable.
        /// </summary>
        public static Fraction ParseMixed(string whole, string fraction)
        {
            var left = ParseNumber(whole);
            var right = ParseFraction(fraction);
            if (left == null || right == null)
            {
                return null;
            }
            return left + right;
        }

        /// <summary>
        /// The simplest fraction within a billionth (relative) of the value, by continued
        /// fractions, so 0.333… gives 1/3.
        /// </summary>
        public static Fraction ParseDouble(double value)
        {
            var x = Math.Abs(value);
            BigInteger p0 = 0, q0 = 1, p1 = 1, q1 = 0;
            var rest = x;
            for (var i = 0; i < 64; i++)
            {
                var a = Math.Floor(rest);
                var whole = new BigInteger(a);
                (p0, p1) = (p1, whole * p1 + p0);
                (q0, q1) = (q1, whole * q1 + q0);
                if (Math.Abs(x - (double)p1 / (double)q1) <= 1e-9 * Math.Max(1, x) || rest - a == 0)
                {
                    break;
                }
                rest = 1 / (rest - a);
            }
            return new Fraction(value < 0 ? -p1 : p1, q1);
        }

        public double ToDouble()
        {
            return (double)Numerator / (double)Denominator;
        }

        /// <summary>
        /// Decimal form with at most two decimals, in the current culture, e.g. "591.47".
        /// </summary>
        public string ToDecimalString()
        {
            return Math.Round(ToDouble(), 2).ToString("0.##");
        }

        /// <summary>
        /// The nearest fraction whose denominator is at most maxDenominator, as a mixed number.
        /// </summary>
        public string ToFractionString(int maxDenominator)
        {
            return LimitDenominator(maxDenominator).ToMixedNumberString();
        }

        /// <summary>
        /// "1 1/2", "3/4" or "2".
        /// </summary>
        public string ToMixedNumberString()
        {
            var whole = BigInteger.DivRem(Numerator, Denominator, out var remainder);
            if (remainder.IsZero)
            {
                return whole.ToString();
            }
            var fraction = BigInteger.Abs(remainder) + "/" + Denominator;
            if (whole.IsZero)
            {
                return (Numerator.Sign < 0 ? "-" : "") + fraction;
            }
            return whole + " " + fraction;
        }

        public Fraction Copy()
        {
            return new Fraction(Numerator, Denominator);
        }

        public override string ToString()
        {
            return Denominator.IsOne ? Numerator.ToString() : Numerator + "/" + Denominator;
        }

        /// <summary>
        /// Best rational approximation with a bounded denominator (continued fractions; of two
        /// equally close bounds the one with the smaller denominator wins).
        /// </summary>
        private Fraction LimitDenominator(int maxDenominator)
        {
            if (Denominator <= maxDenominator)
            {
                return this;
            }
            BigInteger p0 = 0, q0 = 1, p1 = 1, q1 = 0;
            BigInteger n = BigInteger.Abs(Numerator), d = Denominator;
            while (true)
            {
                var a = n / d;
                var q2 = q0 + a * q1;
                if (q2 > maxDenominator)
                {
                    break;
                }
                (p0, q0, p1, q1) = (p1, q1, p0 + a * p1, q2);
                (n, d) = (d, n - a * d);
            }
            var k = (maxDenominator - q0) / q1;
            var sign = Numerator.Sign;
            var bound1 = new Fraction(sign * (p0 + k * p1), q0 + k * q1);
            var bound2 = new Fraction(sign * p1, q1);
            return Abs(bound2 - this) <= Abs(bound1 - this) ? bound2 : bound1;
        }

        private static double Abs(Fraction value) => Math.Abs(value.ToDouble());

        public static Fraction operator +(Fraction a, Fraction b) => new Fraction(a.Numerator * b.Denominator + b.Numerator * a.Denominator, a.Denominator * b.Denominator);
        public static Fraction operator -(Fraction a, Fraction b) => new Fraction(a.Numerator * b.Denominator - b.Numerator * a.Denominator, a.Denominator * b.Denominator);
        public static Fraction operator *(Fraction a, Fraction b) => new Fraction(a.Numerator * b.Numerator, a.Denominator * b.Denominator);
        public static Fraction operator /(Fraction a, Fraction b) => new Fraction(a.Numerator * b.Denominator, a.Denominator * b.Numerator);

        public static bool operator ==(Fraction a, Fraction b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));
        public static bool operator !=(Fraction a, Fraction b) => !(a == b);

        public override bool Equals(object obj) => obj is Fraction other && Numerator == other.Numerator && Denominator == other.Denominator;
        public override int GetHashCode() => HashCode.Combine(Numerator, Denominator);
    }
}
