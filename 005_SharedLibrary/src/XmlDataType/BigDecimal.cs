using System;
using System.Globalization;
using System.Numerics;
using System.Xml.Linq;
using SharedLibrary.Tool;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// Arbitrary-precision Decimal.
    /// </summary>
    [Serializable]
    public struct BigDecimal : IConvertible, IFormattable, IComparable, IComparable<BigDecimal>, IEquatable<BigDecimal>
    {
        #region Static readonly properties

        public static readonly BigDecimal One = new BigDecimal(BigInteger.One, BigInteger.Zero);
        public static readonly BigDecimal MinusOne = new BigDecimal(BigInteger.MinusOne, BigInteger.Zero);
        public static readonly BigDecimal Zero = new BigDecimal(BigInteger.Zero, BigInteger.Zero);

        #endregion

        #region Static readonly fields

        /// <summary>
        /// ln 10 is cached for Log, which adds scale × ln 10.
        /// </summary>
        static readonly double Loge10 = Math.Log(10);

        #endregion

        #region Fields

        /// <summary>
        /// The value is _mantis × 10^_scale, and a negative scale means fraction digits. The form
        /// is not normalized: 1.5 may be held as (15, -1) or (150, -2), and every operator accepts
        /// any form. default(BigDecimal) is (0, 0), equal to Zero.
        /// </summary>
        private BigInteger _mantis;
        private BigInteger _scale;

        #endregion

        #region Constructors

        /// <summary>
        /// Create from mantis and scale.
        /// </summary>
        /// <param name="mantis">mantis part.</param>
        /// <param name="scale">10's factor part.</param>
        public BigDecimal(BigInteger mantis, BigInteger scale)
        {
            this._mantis = mantis;
            this._scale = scale;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="value">value to duplicate.</param>
        public BigDecimal(BigDecimal value)
        {
            this._mantis = value._mantis;
            this._scale = value._scale;
        }

        /// <summary>
        /// Copy from integer
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(BigInteger value)
        {
            this._mantis = value;
            this._scale = BigInteger.Zero;
        }

        /// <summary>
        /// Copy from decimal.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(decimal value)
        {
            var bits = decimal.GetBits(value);
            // Thirteen bytes, not twelve: the last byte stays zero, so BigInteger, which reads
            // little-endian two's complement, always sees the 96-bit magnitude as non-negative.
            var bytes = new byte[13];
            for (var i = 0; i < 3; ++i)
            {
                for (var j = 0; j < 4; ++j)
                {
                    // Each 32-bit word of the magnitude is written low byte first and shifted
                    // right eight bits per step. Only its four low bytes are ever taken.
                    bytes[i * 4 + j] = (byte)bits[i];
                    bits[i] >>= 8;
                }
            }
            _mantis = new BigInteger(bytes);
            // Bit 31 of the flags word holds the decimal's sign, and the magnitude above is
            // unsigned.
            if ((bits[3] & 0x80000000) != 0)
                _mantis = -_mantis;
            // Bits 16 and up hold the count of digits after the point, so it is negated here. 1.5m
            // has magnitude 15 and count 1, giving (15, -1).
            _scale = -((bits[3] >> 16) & 0x7fff);
        }

        /// <summary>
        /// Copy from double.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(double value)
        {
            // This constructor does not check for NaN or infinity. The explicit cast operator
            // checks before calling it.
            var floor = Math.Truncate(value);
            _scale = BigInteger.Zero;
            // The value is multiplied by ten until it has no fractional part, and the scale drops
            // by one each time. For example, 0.25 becomes (25, -2).
            while (Math.Abs(floor - value) > double.Epsilon)
            {
                value *= 10;
                floor = Math.Truncate(value);
                --_scale;
            }
            _mantis = (BigInteger)value;
        }

        /// <summary>
        /// Copy from single.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(float value)
        {
            var floor = (float)Math.Truncate(value);
            _scale = BigInteger.Zero;
            while (Math.Abs(floor - value) > float.Epsilon)
            {
                value *= 10;
                floor = (float)Math.Truncate(value);
                --_scale;
            }
            _mantis = (BigInteger)value;
        }

        /// <summary>
        /// Copy from int64.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(long value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }

        /// <summary>
        /// Copy from int64.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(ulong value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }

        /// <summary>
        /// Copy from int32.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(int value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }

        /// <summary>
        /// Copy from int32.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(uint value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }

        /// <summary>
        /// Copy from int16.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(short value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }
        /// <summary>
        /// Copy from int16.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(ushort value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }
        /// <summary>
        /// Copy from int8.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(sbyte value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }
        /// <summary>
        /// Copy from int8.
        /// </summary>
        /// <param name="value">value</param>
        public BigDecimal(byte value)
        {
            _mantis = (BigInteger)value;
            _scale = BigInteger.Zero;
        }

        #endregion

        #region Optimization

        /// <summary>
        /// Reduce scale and mantis as best as possible without losing digits.
        /// </summary>
        public void Optimize()
        {
            // Zero must be handled first: 0 divided by 10 always leaves remainder 0, so the loop
            // below would never end. Zero is also reset to scale 0.
            if (_mantis.Sign==0)
            {
                if (_scale.Sign != 0)
                    _scale = BigInteger.Zero;
                return;
            }
            BigInteger rest;
            var value = BigInteger.DivRem(_mantis, 10, out rest);
            // Trailing zeros are moved into the scale, which may become positive. 1200 at scale 0
            // becomes (12, 2), and 1.500 becomes (15, -1).
            while (rest.Sign == 0)
            {
                _mantis = value;
                _scale++;
                value = BigInteger.DivRem(_mantis, 10, out rest);
            }
        }

        /// <summary>
        /// Reduce scale and mantis as best as possible.
        /// </summary>
        public void OptimizeToZero()
        {
            if (_mantis.Sign==0)
            {
                if (_scale.Sign != 0)
                    _scale = BigInteger.Zero;
                return;
            }
            BigInteger rest;
            var value = BigInteger.DivRem(_mantis, 10, out rest);
            // Trailing zeros are stripped only while the scale is negative.
            while (rest.Sign == 0 && _scale.Sign < 0)
            {
                _mantis = value;
                _scale++;
                value = BigInteger.DivRem(_mantis, 10, out rest);
            }
            // Afterwards the scale is never positive: (12, 2) becomes (1200, 0). ToString relies
            // on this.
            while (_scale.Sign > 0)
            {
                _mantis *= 10;
                _scale--;
            }
        }

        #endregion

        #region Balance

        /// <summary>
        /// Makes the 2 BigDecimals have the same scale by normalization.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        public static void Balance(ref BigDecimal left, ref BigDecimal right)
        {
            // Only one of the two loops runs. The operand with the higher scale is multiplied by
            // 10 per step until both share the lower scale, and the value is unchanged. The cost
            // grows with the scale difference, one multiplication per step.
            while (right._scale>left._scale)
            {
                right._mantis *= 10;
                --right._scale;
            }
            while (left._scale > right._scale)
            {
                left._mantis *= 10;
                --left._scale;
            }
        }

        #endregion

        #region Sign

        /// <summary>
        /// The sign of the value is the mantissa's sign, since the scale only moves the decimal
        /// point.
        /// </summary>
        public int Sign
        {
            get
            {
                return _mantis.Sign;
            }
        }

        #endregion

        #region Add

        /// <summary>
        /// Addition operator, returns adding left operand to right operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>sum of left operand and right operand.</returns>
        public static BigDecimal Add(BigDecimal left, BigDecimal right)
        {
            return (left + right);
        }

        /// <summary>
        /// Addition operator, returns adding left operand to right operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>sum of left operand and right operand.</returns>
        public static BigDecimal operator+ (BigDecimal left, BigDecimal right)
        {
            // Balance works on the by-value copies, so the callers' values are not touched. The
            // sum takes the smaller scale: 1.5 + 2 gives (35, -1).
            Balance(ref left, ref right);
            return new BigDecimal(left._mantis+right._mantis, left._scale);
        }

        #endregion

        #region Subtract

        /// <summary>
        /// Subtraction operator, returns subtracting of right operand from left operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>subtracting of right operand from left operand.</returns>
        public static BigDecimal Subtract(BigDecimal left, BigDecimal right)
        {
            return (left - right);
        }

        /// <summary>
        /// Subtraction operator, returns subtracting of right operand from left operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>subtracting of right operand from left operand.</returns>
        public static BigDecimal operator- (BigDecimal left, BigDecimal right)
        {
            // As with addition, the result takes the smaller scale.
            Balance(ref left, ref right);
            return new BigDecimal(left._mantis-right._mantis, left._scale);
        }

        #endregion

        #region Multiply

        /// <summary>
        /// Multiplication operator, returns multiplying of right operand to left operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>multiplying of right operand to left operand.</returns>
        public static BigDecimal Multiply(BigDecimal left, BigDecimal right)
        {
            return (left * right);
        }

        /// <summary>
        /// Multiplication operator, returns multiplying of right operand to left operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>multiplying of right operand to left operand.</returns>
        public static BigDecimal operator* (BigDecimal left, BigDecimal right)
        {
            // Mantissas multiply and scales add, with no reduction: 1.5 × 0.2 = (15, -1) × (2, -1)
            // = (30, -2), which is 0.30.
            return new BigDecimal(left._mantis*right._mantis, left._scale+right._scale);
        }

        #endregion

        #region Divide

        /// <summary>
        /// Division operator, returns dividing of left operand by right operand.
        /// </summary>
        /// <param name="dividend">left operand.</param>
        /// <param name="divisor">right operand.</param>
        /// <returns>dividing of left operand by right operand.</returns>
        public static BigDecimal Divide(BigDecimal dividend, BigDecimal divisor)
        {
            return (dividend / divisor);
        }

        /// <summary>
        /// Division operator, returns dividing of left operand by right operand.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>dividing of left operand by right operand.</returns>
        public static BigDecimal operator/ (BigDecimal left, BigDecimal right)
        {
            // Operator / keeps at most 100 fraction digits when the quotient does not terminate.
            // Call Divide with another limitScale to change that.
            return Divide(left, right, -100);
        }

        /// <summary>
        /// Adaptive precision division operations.
        /// </summary>
        /// <param name="dividend">left operand</param>
        /// <param name="divisor">right operand</param>
        /// <param name="limitScale">limit</param>
        /// <returns>dividing of left operand by right operand.</returns>
        public static BigDecimal Divide(BigDecimal dividend, BigDecimal divisor, BigInteger limitScale)
        {
            // Only a zero divisor mantissa is checked; the scale does not matter. Any zero divisor
            // throws.
            if (divisor._mantis.Sign==0)
                throw new DivideByZeroException("divisor is 0 (zero).");

            BigInteger rest;

            // The integer quotient of the mantissas comes first, at scale dividend - divisor. Each
            // loop pass then appends one more quotient digit from the remainder and lowers the
            // scale by one. For example, 7 / 2: quotient 3, remainder 1; the next pass gives 35 at
            // scale -1, which is 3.5, and stops because the remainder is 0.
            var result = new BigDecimal(
                BigInteger.DivRem(dividend._mantis, divisor._mantis, out rest),
                dividend._scale-divisor._scale);

            // Digits are appended until the division is exact or the scale reaches limitScale.
            // With limitScale -100, 1 / 3 stops at 0.333… with 100 threes. If the starting scale
            // is already at or below limitScale, no digits are appended.
            while (rest.Sign != 0 && result._scale > limitScale)
            {
                result._mantis = 10 * result._mantis + BigInteger.DivRem(10 * rest, divisor._mantis, out rest);
                --result._scale;
            }

            // The remainder left after the last kept digit gives the next digit, which decides
            // whether the last kept digit is stepped by one. With both operands positive, 2 / 3 at
            // -100 gives ninety-nine sixes followed by a 7.
            if (rest.Sign != 0)
            {
                var rounding = (10 * rest) / divisor._mantis;
                if (5 <= rounding)
                {
                    if (rest.Sign > 0)
                        ++result._mantis;
                    else
                        --result._mantis;
                }
            }

            return result;
        }

        #endregion

        #region Negate

        /// <summary>
        /// Additive inverse of value, returns the reflection of value over y axis.
        /// </summary>
        /// <param name="value">Function to Negate.</param>
        /// <returns>Additive inverse of value, the reflection of value, note x==Negate(Negate(x)), x+Negate(x)==Zero.</returns>
        public static BigDecimal Negate(BigDecimal value)
        {
            return new BigDecimal(-value._mantis, value._scale);
        }

        /// <summary>
        /// Additive inverse of value, returns the reflection of value over y axis.
        /// </summary>
        /// <param name="value">Function to Negate.</param>
        /// <returns>Additive inverse of value, the reflection of value, note x==Negate(Negate(x)), x+Negate(x)==Zero.</returns>
        public static BigDecimal operator- (BigDecimal value)
        {
            return new BigDecimal(-value._mantis, value._scale);
        }

        /// <summary>
        /// Unary plus operator, returns value.
        /// </summary>
        /// <param name="value">operand.</param>
        /// <returns>operand, value.</returns>
        public static BigDecimal operator+ (BigDecimal value)
        {
            return value;
        }

        /// <summary>
        /// Increment value by one. x++ or ++x is equivalent to x+=1.
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>new value plus one.</returns>
        public static BigDecimal operator++ (BigDecimal value)
        {
            return value + One;
        }

        /// <summary>
        /// Decrement value by one. x-- or --x is equivalent to x-=1.
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>new value minus one.</returns>
        public static BigDecimal operator-- (BigDecimal value)
        {
            return value - One;
        }

        #endregion

        #region Log, Log10, Pow

        /// <summary>
        /// Calculate the natural logarithm (based-e) value of BigDeciaml.
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>result = log(e)(value) </returns>
        public static double Log(BigDecimal value)
        {
            if (value._mantis.Sign < 0)
                return double.NaN;
            if (value._mantis.Sign==0)
                return double.NegativeInfinity;
            // ln(m × 10^s) = ln m + s × ln 10, so huge mantissas never have to be turned into a
            // double.
            return BigInteger.Log(value._mantis)+(double)value._scale*Loge10;
        }

        /// <summary>
        /// Calculate the specified logarithm (based-ruby) value of BigDeciaml.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="baseValue">base</param>
        /// <returns>result = log(ruby)(value)</returns>
        public static double Log(BigDecimal value, double baseValue)
        {
            if (double.IsNaN(baseValue) || baseValue < 0 || Math.Abs(baseValue - 1) <= double.Epsilon)
                return double.NaN;
            if (Math.Abs(baseValue) <= double.Epsilon)
            {
                if (value._mantis == 1)
                    return 0;
                return double.NaN;
            }
            if (double.IsPositiveInfinity(baseValue))
            {
                if (value._mantis.Sign==0)
                    return double.PositiveInfinity;
                if (value._mantis==1)
                    return 0;
                return double.NaN;
            }
            if (value._mantis.Sign < 0)
                return double.NaN;
            if (value._mantis.Sign==0)
                return double.PositiveInfinity;
            return BigInteger.Log(value._mantis, baseValue) + (double)value._scale*Math.Log(10d, baseValue);
        }

        /// <summary>
        /// Calculate the base-10 logarithm value of BigDeciaml.
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>result = log10(value)</returns>
        public static double Log10(BigDecimal value)
        {
            if (value._mantis.Sign < 0)
                return double.NaN;
            if (value._mantis.Sign == 0)
                return double.NegativeInfinity;
            // log10(m × 10^s) = log10 m + s.
            return BigInteger.Log10(value._mantis) + (double)value._scale;
        }

        public static BigDecimal Pow(BigDecimal x, int exponent)
        {
            // The -64 limit only matters for negative exponents, where the result is a reciprocal.
            return Pow(x, exponent, -64);
        }

        public static BigDecimal Pow(BigDecimal x, BigDecimal exponent, BigInteger limitScale)
        {
            // A zero exponent returns One before x is looked at, so 0^0 is 1.
            if (exponent._mantis.Sign == 0)
                return One;
            if (x._mantis.Sign == 0)
            {
                if (exponent._mantis.Sign < 0)
                    throw new ArgumentException("When x == 0, y must be greater or equal 0");
                if (exponent._mantis.Sign == 0)
                    return One;
                return Zero;
            }
            BigDecimal rest;
            // The exponent is split into integer and fraction parts, and any fractional exponent
            // is rejected.
            var n = Truncate(exponent, out rest);
            if (rest.Sign != 0)
            {
                if (x._mantis.Sign < 0)
                    throw new ArgumentException("When x < 0, exponent must be integer");
                throw new NotImplementedException("Only integer on 'y' can be use to do BigDecimal.Pow(x,exponent,limitScale)");
            }
            var minus = exponent.Sign < 0;
            if (minus)
                n = -n;

            // The mantissa is raised to n and the scale is multiplied by n: (15, -1)^2 = (225,
            // -2), which is 2.25.
            var result = new BigDecimal(Pow(x._mantis, n),
                x._scale * n);

            if (minus)
                result = Divide(One, result, limitScale);

            return result;
        }

        public static BigInteger Pow(BigInteger x, BigInteger y)
        {
            // BigInteger.Pow only takes an int exponent. Larger y is split as y = yy ×
            // int.MaxValue + z, and the result is (x^int.MaxValue)^yy × x^z. y must not be
            // negative.
            if (y <= int.MaxValue)
            {
                return BigInteger.Pow(x, (int)y);
            }

            var yy = y / int.MaxValue;
            var z = (int)(y % int.MaxValue);
            var x1 = Pow(BigInteger.Pow(x, int.MaxValue), yy);
            var x2 = BigInteger.Pow(x, z);

            return x1 * x2;
        }

        #endregion

        #region Max, Min, Abs

        /// <summary>
        /// Returns the absolute value.
        /// </summary>
        /// <param name="value">operand.</param>
        /// <returns>absolute value of operand.</returns>
        public static BigDecimal Abs(BigDecimal value)
        {
            return new BigDecimal(BigInteger.Abs(value._mantis), value._scale);
        }

        /// <summary>
        /// Returns the larger value.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>greater value of operands.</returns>
        public static BigDecimal Max(BigDecimal left, BigDecimal right)
        {
            // The result carries the common, smaller scale: Max(1.5, 2) gives (20, -1).
            Balance(ref left, ref right);
            return new BigDecimal(BigInteger.Max(left._mantis, right._mantis), left._scale);
        }

        /// <summary>
        /// Returns the smaller value.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>lesser value of operands.</returns>
        public static BigDecimal Min(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return new BigDecimal(BigInteger.Min(left._mantis, right._mantis), left._scale);
        }

        #endregion

        #region Math utilities

        /// <summary>
        /// Returns the smallest integral value that is greater than or equal to the specified value.
        /// </summary>
        /// <param name="d">value</param>
        /// <returns>smallest integral value that is greater than or equal to <paramref name="d"/>.</returns>
        public static BigDecimal Ceiling(BigDecimal d)
        {
            // A scale of 0 or above means the value is already integral.
            if (d._scale.Sign >= 0 || d._mantis.Sign == 0)
                return d;

            BigDecimal rest;
            var result = (BigDecimal)Truncate(d, out rest);
            // Truncation goes toward zero, so only positive values with a fraction need +1: 2.1
            // gives 3, and -2.1 gives -2.
            if (rest.Sign != 0 && d.Sign > 0)
                result += 1;
            return result;
        }

        /// <summary>
        /// Returns the largest integral value less than or equal to the specified value.
        /// </summary>
        /// <param name="d">value</param>
        /// <returns>largest integral value less than or equal to value.</returns>
        public static BigDecimal Floor(BigDecimal d)
        {
            if (d._scale.Sign >= 0 || d._mantis.Sign == 0)
                return d;

            BigDecimal rest;
            var result = (BigDecimal)Truncate(d, out rest);
            // Truncation goes toward zero, so only negative values with a fraction need -1: -2.1
            // gives -3, and 2.1 gives 2.
            if (rest.Sign != 0 && d.Sign < 0)
                result -= 1;
            return result;
        }

        /// <summary>
        /// Returns a value that is rounded to an integral value using MidpointRounding.ToEven.
        /// </summary>
        /// <param name="d">value</param>
        /// <returns>result of rounding <paramref name="d"/> to an integer.</returns>
        public static BigDecimal Round(BigDecimal d)
        {
            return Round(d, 0, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Returns a value that is rounded to specified number of decimal using MidpointRounding.ToEven.
        /// </summary>
        /// <param name="d">value</param>
        /// <param name="decimals">number of decimal.</param>
        /// <returns>result of rounding <paramref name="d"/> to specified number of decimal.</returns>
        public static BigDecimal Round(BigDecimal d, BigInteger decimals)
        {
            return Round(d, decimals, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Returns a value that is rounded to an integral value using custom rule.
        /// </summary>
        /// <param name="d">value</param>
        /// <param name="mode">rounding rule.</param>
        /// <returns>result of rounding <paramref name="d"/> to an integer.</returns>
        public static BigDecimal Round(BigDecimal d, MidpointRounding mode)
        {
            return Round(d, 0, mode);
        }

        /// <summary>
        /// Returns a value that is rounded to specified number of decimal using custom rule.
        /// </summary>
        /// <param name="d">value</param>
        /// <param name="decimals">number of decimal.</param>
        /// <param name="mode">rounding rule.</param>
        /// <returns>result of rounding <paramref name="d"/> to specified number of decimal.</returns>
        public static BigDecimal Round(BigDecimal d, BigInteger decimals, MidpointRounding mode)
        {
            // When the value already has no more fraction digits than decimals, or is zero, it is
            // returned unchanged.
            if (d._scale >= -decimals || d._mantis.Sign == 0)
                return d;

            // Shifting the scale by decimals moves the cut point to the digit being rounded. For
            // example, 2.345 to 2 decimals is (2345, -3), which becomes (2345, -1), that is 234.5.
            // Truncation then gives 234 with remainder 0.5, and the scale is moved back by
            // decimals at the end.
            d._scale += decimals;

            BigDecimal rest;
            var result = (BigDecimal)Truncate(d, out rest);
            if (rest.Sign == 0)
            {
                result._scale -= decimals;
                return result;
            }

            // half is (5, -1), which is 0.5.
            var half = new BigDecimal(5, -1);
            // The remainder is made non-negative so the half tests work for both signs. The step
            // uses d.Sign, so negative values move away from zero.
            rest = BigDecimal.Abs(rest);
            switch(mode)
            {
                case MidpointRounding.ToEven:
                    // ToEven: -2.5 rounds to -2, 2.5 to 2, and 3.5 to 4. With the example above,
                    // 2.345 rounds to 2.34.
                    if (rest > half || (rest == half && !result._mantis.IsEven))
                        result._mantis += d.Sign;
                    result._scale -= decimals;
                    return result;
                case MidpointRounding.AwayFromZero:
                    // AwayFromZero: 2.345 rounds to 2.35 and -2.5 to -3.
                    if (rest >= half)
                        result._mantis += d.Sign;
                    result._scale -= decimals;
                    return result;
                default:
                    throw new ArgumentException("mode is not a System.MidpointRounding value.");
            }
        }

        /// <summary>
        /// Calculates the integral part of the specified decimal number.
        /// </summary>
        /// <param name="d">value</param>
        /// <returns>integral part of value</returns>
        public static BigInteger Truncate(BigDecimal d)
        {
            if (d._mantis.Sign == 0)
                return BigInteger.Zero;
            // BigInteger division truncates toward zero, so -7.9 gives -7, not -8.
            while (d._scale.Sign < 0)
            {
                d._mantis /= 10;
                // Once the mantissa reaches zero no further digit can appear, so the loop stops
                // early, for example for 0.0001.
                if (d._mantis.Sign == 0)
                    return BigInteger.Zero;
                ++d._scale;
            }
            // A positive scale is multiplied out: (12, 2) gives 1200.
            while (d._scale.Sign > 0)
            {
                d._mantis *= 10;
                --d._scale;
            }
            return d._mantis;
        }

        /// <summary>
        /// Calculates the integral part of the specified decimal number.
        /// </summary>
        /// <param name="d">value</param>
        /// <param name="rest">remainder</param>
        /// <returns>integral part of value</returns>
        public static BigInteger Truncate(BigDecimal d, out BigDecimal rest)
        {
            // rest starts at Zero, so integral inputs, including those with a positive scale,
            // report a zero remainder.
            rest = BigDecimal.Zero;
            if (d._mantis.Sign == 0)
                return BigInteger.Zero;
            while (d._scale.Sign < 0)
            {
                BigInteger restMantis;
                d._mantis = BigInteger.DivRem(d._mantis, 10, out restMantis);
                ++d._scale;
                // The remainder is rebuilt from the dropped digits, lowest first. For 12.34: after
                // the first pass the mantissa is 123 and rest is 0.4; after the second pass it is
                // 12 and rest is (0.4 + 3) / 10 = 0.34. Because BigInteger remainders follow the
                // dividend's sign, rest has the same sign as d.
                rest = (rest + restMantis) / 10;
            }
            while (d._scale.Sign > 0)
            {
                d._mantis *= 10;
                --d._scale;
            }
            return d._mantis;
        }

        #endregion

        #region Compare

        /// <summary>
        /// Compares the current instance with another BigDecimal and indicates whether the current instance is less than, equal to, or greater than the another BigDecimal.
        /// </summary>
        /// <param name="other">another BigDecimal.</param>
        /// <returns>
        /// A value that indicates the relationship between the two comparands.<p/>
        /// Value Type Condition less than zero The current instance is less than obj<p/>
        /// zero The current instance is equal to obj<p/>
        /// greater than zero The current instance is greater than obj
        /// </returns>
        public int CompareTo(BigDecimal other)
        {
            // Balance runs on this directly, so the current instance may come back with a lower
            // scale and a longer mantissa. Its numeric value does not change.
            Balance(ref this, ref other);
            return _mantis.CompareTo(other._mantis);
        }

        /// <summary>
        /// Compares this instance to a specified object.
        /// </summary>
        /// <param name="obj">another object.</param>
        /// <returns> 
        /// A value that indicates the relationship between the two comparands.<p/> 
        /// Value Type Condition less than zero The current instance is less than <paramref name="obj"/><p/> 
        /// zero The current instance is equal to <paramref name="obj"/><p/> 
        /// greater than zero The current instance is greater than <paramref name="obj"/>
        /// </returns>
        public int CompareTo(object obj)
        {
            // Any value compares greater than null. A non-BigDecimal throws instead of returning a
            // result.
            if (obj == null)
                return 1;
            if (obj is BigDecimal)
                return CompareTo((BigDecimal)obj);
            throw new ArgumentException("obj is not a BigDecimal");
        }

        /// <summary>
        /// Compares two BigDecimal number and indicates whether the left BigDecimal number is less than, equal to, or greater than the right BigDecimal number.
        /// </summary>
        /// <param name="left">Compare left.</param>
        /// <param name="right">Compare right.</param>
        /// <returns> 
        /// A value that indicates the relationship between the two comparands.<p/> 
        /// Value Type Condition less than zero The left instance is less than right<p/> 
        /// zero The current instance is equal to <paramref name="right"/><p/> 
        /// greater than zero The current instance is greater than <paramref name="right"/>
        /// </returns>
        public static int Compare(BigDecimal left, BigDecimal right)
        {
            return left.CompareTo(right);
        }

        /// <summary>
        /// Determines whether this BigDecimal number instance and a specified BigDecimal number have the same value.
        /// </summary>
        /// <param name="other">BigDecimal number</param>
        /// <returns>true if the value of the value parameter is the same as this instance; otherwise, false.</returns>
        public bool Equals(BigDecimal other)
        {
            // As in CompareTo, this instance may be rescaled in place. Equality is by value, so
            // 1.5 and 1.50 are equal.
            Balance(ref this, ref other);
            return (_mantis == other._mantis);
        }
        /// <summary>
        /// Determines whether this instance and a specified object have the same value.
        /// </summary>
        /// <param name="obj">Object to be compared to.</param>
        /// <returns>
        /// true if obj is another Object with the same value as this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Only boxed BigDecimal values can be equal. The comparison is by value, not by
            // mantissa and scale.
            return (obj != null) && (obj is BigDecimal) && Equals((BigDecimal)obj);
        }

        /// <summary>
        /// Determines whether the two BigDecimal number instance are the same value.
        /// </summary>
        /// <param name="left">BigDecimal number to compare to.</param>
        /// <param name="right">BigDecimal number to be compared.</param>
        /// <returns>
        /// true if left is another Object with the same value as this instance; otherwise, false.
        /// </returns>
        public static bool Equals(BigDecimal left, BigDecimal right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Compares two BigDecimal number instances to determine whether they are the same.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left and right are the same; otherwise, false.
        /// </returns>
        public static bool operator ==(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis == right._mantis;
        }
        /// <summary>
        /// Compares two BigDecimal number instances to determine whether they are not the same.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left and right are not the same; otherwise, false.
        /// </returns>
        public static bool operator !=(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis != right._mantis;
        }

        /// <summary>
        /// Returns a value indicating whether a specified BigDecimal is greater than another specified BigDecimal.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left is greater than right; otherwise, false.
        /// </returns>
        public static bool operator >(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis > right._mantis;
        }

        /// <summary>
        /// Returns a value indicating whether a specified BigDecimal is less than another specified BigDecimal.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left is less than right; otherwise, false.
        /// </returns>
        public static bool operator <(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis < right._mantis;
        }

        /// <summary>
        /// Returns a value indicating whether a specified BigDecimal is greater than or equal to another specified BigDecimal.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left is greater or equal to right; otherwise, false.
        /// </returns>
        public static bool operator >=(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis >= right._mantis;
        }

        /// <summary>
        /// Returns a value indicating whether a specified BigDecimal is less than or equal to another specified BigDecimal.
        /// </summary>
        /// <param name="left">left operand.</param>
        /// <param name="right">right operand.</param>
        /// <returns>
        /// true if left is less or equal to right; otherwise, false.
        /// </returns>
        public static bool operator <=(BigDecimal left, BigDecimal right)
        {
            Balance(ref left, ref right);
            return left._mantis <= right._mantis;
        }

        #endregion

        #region Cast operator

        /// <summary>
        /// Cast the BigInteger value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">BigInteger value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(BigInteger value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the decimal value to a BigDecimal.
        /// </summary>
        /// <param name="value">decimal value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(decimal value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the long value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">long value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(long value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the ulong value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">ulong value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(ulong value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the int value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">int value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(int value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the uint value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">uint value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(uint value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the short value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">long value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(short value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the ushort value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">ushort value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(ushort value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the sbyte value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">sbyte value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(sbyte value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Cast the byte value to a BigDecimal.
        /// The value converted to 0 scale value.
        /// </summary>
        /// <param name="value">byte value.</param>
        /// <returns>BigDecimal.</returns>
        public static implicit operator BigDecimal(byte value)
        {
            return new BigDecimal(value);
        }

        /// <summary>
        /// Explicit convert the double value to a BigDecimal.
        /// </summary>
        /// <param name="value">double value.</param>
        /// <returns>BigDecimal.</returns>
        public static explicit operator BigDecimal(double value)
        {
            // NaN and infinity have no decimal form, so they are rejected here before the
            // constructor runs.
            if (double.IsInfinity(value) || double.IsNaN(value))
                throw new OverflowException();
            return new BigDecimal(value);
        }

        /// <summary>
        /// Explicit convert the float value to a BigDecimal.
        /// </summary>
        /// <param name="value">float value.</param>
        /// <returns>BigDecimal.</returns>
        public static explicit operator BigDecimal(float value)
        {
            if (float.IsInfinity(value) || float.IsNaN(value))
                throw new OverflowException();
            return new BigDecimal(value);
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a BigInteger.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>BigInteger.</returns>
        public static explicit operator BigInteger(BigDecimal value)
        {
            // This truncates toward zero in the same way as Truncate: -2.7 gives -2, and (12, 2)
            // gives 1200.
            while (value._scale.Sign < 0)
            {
                value._mantis /= 10;
                ++value._scale;
            }
            while (value._scale.Sign > 0)
            {
                value._mantis *= 10;
                --value._scale;
            }
            return value._mantis;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a decimal value.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>decimal value.</returns>
        public static explicit operator decimal(BigDecimal value)
        {
            if (value._mantis.Sign == 0)
                return decimal.Zero;
            if (value._scale.Sign == 0)
                return (decimal)value._mantis;
            // A positive scale is multiplied out in decimal arithmetic, which throws
            // OverflowException beyond decimal's range.
            if (value._scale.Sign > 0)
                return (decimal)value._mantis * (decimal)Pow(10, value._scale);
            decimal fraction = 0;
            // Digits are taken from the low end into the fraction one at a time. For 12.34: the
            // fraction is 0.4, then (0.4 + 3) / 10 = 0.34, and finally 12 is added, giving 12.34.
            while (value._scale < 0)
            {
                BigInteger round;
                value._mantis = BigInteger.DivRem(value._mantis, 10, out round);
                fraction = (fraction + (decimal)round) / 10;
                ++value._scale;
                // When the mantissa runs out before the scale reaches 0, the remaining scale
                // shifts the fraction further. 0.005 = (5, -3) gives 0.5, then 0.05, then 0.005.
                if (value._mantis.Sign == 0)
                {
                    while (value._scale < 0)
                    {
                        // Once the fraction has become zero, further shifts cannot change it, so
                        // zero is returned right away.
                        if (fraction == decimal.Zero)
                            return decimal.Zero;
                        fraction /= 10;
                        ++value._scale;
                    }
                    return fraction;
                }
            }
            fraction += (decimal)value._mantis;
            return fraction;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a double value.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>double value.</returns>
        public static explicit operator double(BigDecimal value)
        {
            if (value._mantis.Sign == 0)
                return 0;
            if (value._scale.Sign == 0)
                return (double)value._mantis;
            if (value._scale.Sign > 0)
                return (double)value._mantis * (double)Pow(10, value._scale);
            double fraction = 0;
            while (value._scale.Sign < 0)
            {
                BigInteger round;
                value._mantis = BigInteger.DivRem(value._mantis, 10, out round);
                fraction = (fraction + (double)round) / 10;
                ++value._scale;
                if (value._mantis.Sign == 0)
                {
                    while (value._scale.Sign < 0)
                    {
                        // A fraction that has shrunk to the smallest double magnitude is returned
                        // as 0 instead of being divided further.
                        if (Math.Abs(fraction) <= double.Epsilon)
                            return 0;
                        fraction /= 10;
                        ++value._scale;
                    }
                    return fraction;
                }
            }
            fraction += (double)value._mantis;
            return fraction;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a float value.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>float value.</returns>
        public static explicit operator float(BigDecimal value)
        {
            if (value._mantis.Sign == 0)
                return 0;
            if (value._scale.Sign == 0)
                return (float)value._mantis;
            if (value._scale.Sign > 0)
                return (float)value._mantis * (float)Pow(10, value._scale);
            float fraction = 0;
            while (value._scale.Sign < 0)
            {
                BigInteger round;
                value._mantis = BigInteger.DivRem(value._mantis, 10, out round);
                fraction = (fraction + (float)round) / 10;
                ++value._scale;
                if (value._mantis.Sign == 0)
                {
                    while (value._scale.Sign < 0)
                    {
                        // A fraction that has shrunk to the smallest float magnitude is returned
                        // as 0 instead of being divided further.
                        if (Math.Abs(fraction) <= float.Epsilon)
                            return 0;
                        fraction /= 10;
                        ++value._scale;
                    }
                    return fraction;
                }
            }
            fraction += (float)value._mantis;
            return fraction;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a long value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>long value.</returns>
        public static explicit operator long(BigDecimal value)
        {
            // The fraction is dropped toward zero first. The BigInteger cast then throws
            // OverflowException when the integer part does not fit. The same holds for the other
            // integer casts below.
            return (long)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a ulong value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>ulong value.</returns>
        public static explicit operator ulong(BigDecimal value)
        {
            return (ulong)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a int value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>int value.</returns>
        public static explicit operator int(BigDecimal value)
        {
            return (int)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a uint value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>uint value.</returns>
        public static explicit operator uint(BigDecimal value)
        {
            return (uint)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a short value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>short value.</returns>
        public static explicit operator short(BigDecimal value)
        {
            return (short)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a ushort value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>ushort value.</returns>
        public static explicit operator ushort(BigDecimal value)
        {
            return (ushort)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to an sbyte value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>sbyte value.</returns>
        public static explicit operator sbyte(BigDecimal value)
        {
            return (sbyte)(BigInteger)value;
        }

        /// <summary>
        /// Explicit convert the BigDecimal value to a byte value.
        /// If the scale of BigDecimal value is greater than 0, ignore the decimal part.
        /// </summary>
        /// <param name="value">BigDecimal value.</param>
        /// <returns>byte value.</returns>
        public static explicit operator byte(BigDecimal value)
        {
            return (byte)(BigInteger)value;
        }

        #endregion

        #region IConvertible implement

        TypeCode IConvertible.GetTypeCode()
        {
            // Code that switches on TypeCode will treat this type like decimal.
            return TypeCode.Decimal;
        }

        /// <summary>
        /// Each target type uses the matching explicit cast of this struct, so the same truncation
        /// and overflow rules apply.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(BigFloat))
                return (BigFloat)this;
            if(conversionType == typeof(BigDecimal))
                return this;
            if (conversionType == typeof(double))
                return (double)this;
            if (conversionType == typeof(float))
                return (float)this;
            if (conversionType == typeof(decimal))
                return (decimal)this;
            if (conversionType == typeof(BigInteger))
                return (BigInteger)this;
            if (conversionType == typeof(long))
                return (long)this;
            if (conversionType == typeof(ulong))
                return (ulong)this;
            if (conversionType == typeof(int))
                return (int)this;
            if (conversionType == typeof(uint))
                return (uint)this;
            if (conversionType == typeof(short))
                return (short)this;
            if (conversionType == typeof(ushort))
                return (ushort)this;
            if (conversionType == typeof(sbyte))
                return (sbyte)this;
            if (conversionType == typeof(byte))
                return (byte)this;
            throw new InvalidCastException();
        }

        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="value">XML attribute</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static explicit operator BigDecimal(XAttribute value)
        {
            // Parsing uses leading and trailing white space, a leading sign and a decimal point
            // only. Thousands separators, exponents and currency symbols are rejected with
            // FormatException. A null attribute fails when Value is read.
            return Parse(value.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, XmlTool.CultureInfoXsNumber);
        }

        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="value">XML attribute</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static explicit operator BigDecimal?(XAttribute value)
        {
            // This form maps a missing attribute to null, for optional attributes.
            if (value == null) return null;
            return Parse(value.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, XmlTool.CultureInfoXsNumber);
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            // Any nonzero mantissa is true, whatever the scale.
            return _mantis.Sign != 0;
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return (sbyte)this;
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return (byte)this;
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return (short)this;
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return (ushort)this;
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return (int)this;
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return (uint)this;
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return (long)this;
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return (ulong)this;
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return (float)this;
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return (double)this;
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return (decimal)this;
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        #endregion

        #region Parse

        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static BigDecimal Parse(string s)
        {
            // This uses NumberStyles.Number and the current culture, so group separators are
            // accepted but exponents are not.
            return Parse(s, NumberStyles.Number, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <param name="style">NumberStyles</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static BigDecimal Parse(string s, NumberStyles style)
        {
            return Parse(s, style, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <param name="provider">object that supplies culture-specific formatting information about s.</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static BigDecimal Parse(string s, IFormatProvider provider)
        {
            return Parse(s, NumberStyles.Number, provider);
        }
        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <param name="style">NumberStyles</param>
        /// <param name="provider">object that supplies culture-specific formatting information about s.</param>
        /// <returns>BigDecimal value represented by input string.</returns>
        public static BigDecimal Parse(string s, NumberStyles style, IFormatProvider provider)
        {
            BigDecimal result;
            if (TryParse(s, style, provider, out result))
                return result;
            // A false result from TryParse becomes a FormatException. Exceptions thrown by
            // TryParse itself pass through.
            throw new FormatException();
        }

        /// <summary>
        /// Convert string to BigDecimal.
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <param name="bigDecimal">BigDecimal value represented by input string.</param>
        /// <returns>Is success.</returns>
        public static bool TryParse(string s, out BigDecimal bigDecimal)
        {
            return TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out bigDecimal);
        }

        /// <summary>
        /// Convert string to BigDecimal
        /// </summary>
        /// <param name="s">string to convert.</param>
        /// <param name="style">NumberStyles</param>
        /// <param name="provider">object that supplies culture-specific formatting information about s.</param>
        /// <param name="result">BigDecimal value represented by input string.</param>
        /// <returns>Is success.</returns>
        public static bool TryParse(string s, NumberStyles style, IFormatProvider provider, out BigDecimal result)
        {
            // A null string throws ArgumentNullException here instead of returning false. TryParse
            // can also throw ArgumentException and NotImplementedException for hex styles, so
            // callers cannot treat it as throw-free.
            if (s == null)
                throw new ArgumentNullException();

            if ((style & NumberStyles.AllowHexSpecifier) != 0
                && (style &(NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowParentheses | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent | NumberStyles.AllowCurrencySymbol)) != 0)
                throw new ArgumentException();

            NumberFormatInfo info = null;
            if (provider != null)
                info = (NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo));
            if (info == null)
                info = NumberFormatInfo.CurrentInfo;

            result = Zero;

            // The scanner keeps one rule throughout: c always holds s[index - 1], the character
            // just read, so index points one past it. Every symbol match below therefore starts at
            // index - 1. The length test s.Length >= index + symbol.Length - 1 checks that the
            // symbol fits from that position. After a match, index += symbol.Length - 1 skips the
            // rest of it, so the next read returns the character after the symbol.
            var index = 0;
            
            // An empty string fails at once. Every later read is guarded the same way before
            // s[index++].
            if (s.Length <= index)
                return false;
            
            var c = s[index++];
            
            // Hex input is rejected after the style check above, so hex with no other flags still
            // throws NotImplementedException.
            if ((style & NumberStyles.AllowHexSpecifier) != 0)
                throw new NotImplementedException();

            var hasLeadingWhite = (style & NumberStyles.AllowLeadingWhite) != 0;
            
            if (hasLeadingWhite)
            {
                // A string made only of white space fails here.
                while (char.IsWhiteSpace(c))
                {
                    if (s.Length <= index)
                        return false;
                    c = s[index++];
                }
            }

            bool hasCurrency = false;
            var hasCurrencySymbol = (style & NumberStyles.AllowCurrencySymbol) != 0;
            
            if (hasCurrencySymbol)
            {
                // The currency symbol is looked for before the sign ("$-5") and again after it at
                // the next check ("-$5"). hasCurrency stops it from being taken twice.
                hasCurrency = s.Length >= index + info.CurrencySymbol.Length - 1
                    && string.CompareOrdinal(s, index - 1, info.CurrencySymbol, 0, info.CurrencySymbol.Length) == 0;
                if (hasCurrency)
                {
                    index += info.CurrencySymbol.Length - 1;
                    if (s.Length <= index)
                        return false;
                    c = s[index++];
                }
            }

            if (hasLeadingWhite)
            {
                while (char.IsWhiteSpace(c))
                {
                    if (s.Length <= index)
                        return false;
                    c = s[index++];
                }
            }

            bool hasPositive = false, hasNegative = false;
            
            // The positive sign is tried first, and the negative sign only when the positive one
            // did not match.
            if ((style & NumberStyles.AllowLeadingSign) != 0)
            {
                hasPositive = s.Length >= index + info.PositiveSign.Length - 1
                    && string.CompareOrdinal(s, index - 1, info.PositiveSign, 0, info.PositiveSign.Length) == 0;
                if (hasPositive)
                {
                    index += info.PositiveSign.Length - 1;
                }
                else
                {
                    hasNegative = s.Length >= index + info.NegativeSign.Length - 1
                        && string.CompareOrdinal(s, index - 1, info.NegativeSign, 0, info.NegativeSign.Length) == 0;
                    if (hasNegative)
                    {
                        index += info.NegativeSign.Length - 1;
                    }
                }
            }

            bool hasParentheses = false;
            if ((style & NumberStyles.AllowParentheses) != 0)
            {
                hasParentheses = c == '(';
            }

            // When a sign or '(' matched, c still holds its first character, so one more character
            // must be read before looking for digits.
            if (hasNegative || hasPositive || hasParentheses)
            {
                if (s.Length <= index)
                    return false;
                c = s[index++];
            }

            if (hasCurrencySymbol && !hasCurrency
                && s.Length >= index + info.CurrencySymbol.Length - 1
                && string.CompareOrdinal(s, index - 1, info.CurrencySymbol, 0, info.CurrencySymbol.Length) == 0)
            {
                hasCurrency = true;
                index += info.CurrencySymbol.Length - 1;
                if (s.Length <= index)
                    return false;
                c = s[index++];
            }

            // Digits build the mantissa with a positive sign. A leading minus is held in
            // hasNegative and applied only at an exit point. For that reason every early return
            // below repeats the "hasNegative && !hasParentheses" negation; leaving one out would
            // drop the sign for strings that end at that spot.
            bool hasNumber = char.IsDigit(c);
            if (hasNumber)
            {
                result._mantis = c - '0';
                if (s.Length <= index)
                {
                    if (hasNegative && !hasParentheses)
                        result._mantis = -result._mantis;
                    return !hasParentheses;
                }
                c = s[index++];

                var allowThousand = (style & NumberStyles.AllowThousands) != 0;
                if (allowThousand)
                {
                    // Group separators are accepted after any digit, and runs of them are skipped,
                    // without checking group sizes. So "1,2,3" gives 123 when the group separator
                    // is a comma.
                    while (s.Length >= index + info.NumberGroupSeparator.Length - 1
                        && string.CompareOrdinal(s, index - 1, info.NumberGroupSeparator, 0, info.NumberGroupSeparator.Length) == 0)
                    {
                        index += info.NumberGroupSeparator.Length - 1;
                        if (s.Length <= index)
                        {
                            if (hasNegative && !hasParentheses)
                                result._mantis = -result._mantis;
                            return !hasParentheses;
                        }
                        c = s[index++];
                    }
                }

                while (char.IsDigit(c))
                {
                    result._mantis = result._mantis*10 + (c - '0');
                    if (s.Length <= index)
                    {
                        if (hasNegative && !hasParentheses)
                            result._mantis = -result._mantis;
                        return !hasParentheses;
                    }
                    c = s[index++];

                    if (allowThousand)
                    {
                        while (s.Length >= index + info.NumberGroupSeparator.Length - 1
                            && string.CompareOrdinal(s, index - 1, info.NumberGroupSeparator, 0, info.NumberGroupSeparator.Length) == 0)
                        {
                            index += info.NumberGroupSeparator.Length - 1;
                            if (s.Length <= index)
                            {
                                if (hasNegative && !hasParentheses)
                                    result._mantis = -result._mantis;
                                return !hasParentheses;
                            }
                            c = s[index++];
                        }
                    }
                }
            }

            // A decimal point may appear with no integer digits before it, so ".5" parses as
            // mantissa 5, scale -1.
            if ((style & NumberStyles.AllowDecimalPoint) != 0
                && s.Length >= index + info.NumberDecimalSeparator.Length - 1
                && string.CompareOrdinal(s, index - 1, info.NumberDecimalSeparator, 0, info.NumberDecimalSeparator.Length) == 0)
            {
                index += info.NumberDecimalSeparator.Length - 1;
                if (s.Length <= index)
                {
                    if (hasNegative && hasNumber && !hasParentheses)
                        result._mantis = -result._mantis;
                    // "12." is accepted as 12, while "." alone fails because no digit was seen.
                    return !hasParentheses & hasNumber;
                }
                c = s[index++];

                if (char.IsDigit(c))
                {
                    hasNumber = true;
                    while (true)
                    {
                        result._mantis = result._mantis * 10 + (c - '0');
                        // Each fraction digit lowers the scale by one. "3.14" becomes (314, -2),
                        // and trailing zeros are kept: "1.50" becomes (150, -2), not (15, -1).
                        --result._scale;

                        if (s.Length <= index)
                        {
                            if (hasNegative && !hasParentheses)
                                result._mantis = -result._mantis;
                            return !hasParentheses;
                        }
                        c = s[index++];

                        if (!char.IsDigit(c))
                            break;
                    }
                }
            }
            // At least one digit, before or after the decimal point, is required.
            if (!hasNumber)
                return false;

            if ((style & NumberStyles.AllowExponent) != 0)
            {
                // Only 'e' or 'E' starts an exponent. Its optional sign uses the culture's
                // PositiveSign and NegativeSign strings.
                if (c == 'e' || c == 'E')
                {
                    if (s.Length <= index)
                        return false;
                    c = s[index++];

                    var postiveExponent = s.Length >= index + info.PositiveSign.Length - 1
                        && string.CompareOrdinal(s, index - 1, info.PositiveSign, 0, info.PositiveSign.Length) == 0;
                    var negativeExponent = !postiveExponent && s.Length >= index + info.NegativeSign.Length - 1
                        && string.CompareOrdinal(s, index - 1, info.NegativeSign, 0, info.NegativeSign.Length) == 0;

                    if (postiveExponent)
                        index += info.PositiveSign.Length - 1;
                    if (negativeExponent)
                        index += info.NegativeSign.Length - 1;

                    if (postiveExponent || negativeExponent)
                    {
                        if (s.Length <= index)
                            return false;
                        c = s[index++];
                    }

                    BigInteger exponent = BigInteger.Zero;
                    // The exponent needs at least one digit, so "1e" and "1e+" fail.
                    if (!char.IsDigit(c))
                        return false;
                    while (true)
                    {
                        exponent = exponent*10 + (ushort)c - 48;
                        if (s.Length <= index)
                        {
                            if (negativeExponent)
                                exponent = -exponent;
                            // The exponent is added to the scale. "1.5e3" gives (15, -1 + 3) =
                            // (15, 2), which is 1500; "25e-1" gives (25, -1), which is 2.5.
                            result._scale += exponent;

                            if (hasNegative && !hasParentheses)
                                result._mantis = -result._mantis;
                            return !hasParentheses;
                        }
                        c = s[index++];

                        if (!char.IsDigit(c))
                            break;
                    }

                    if (negativeExponent)
                        exponent = -exponent;
                    result._scale += exponent;
                }
            }

            if (hasCurrencySymbol && !hasCurrency
                && s.Length >= index + info.CurrencySymbol.Length - 1
                && string.CompareOrdinal(s, index - 1, info.CurrencySymbol, 0, info.CurrencySymbol.Length) == 0)
            {
                hasCurrency = true;
                index += info.CurrencySymbol.Length - 1;
                if (s.Length <= index)
                {
                    if (hasNegative && !hasParentheses)
                        result._mantis = -result._mantis;
                    return !hasParentheses;
                }
                c = s[index++];
            }

            // Parentheses mean negative, and the closing ')' must come right after the number,
            // exponent or currency symbol. Without it the parse fails.
            if (hasParentheses)
            {
                if (c != ')')
                    return false;
                result._mantis = -result._mantis;
                if (s.Length <= index)
                    return true;
                c = s[index++];
            }
            else if (!hasNegative && !hasPositive && (style & NumberStyles.AllowTrailingSign) != 0)
            {
                if (s.Length >= index + info.PositiveSign.Length - 1
                    && string.CompareOrdinal(s, index - 1, info.PositiveSign, 0, info.PositiveSign.Length) == 0)
                {
                    index += info.PositiveSign.Length - 1;
                    if (s.Length <= index)
                        return true;
                    c = s[index++];
                }
                else if (s.Length >= index + info.NegativeSign.Length - 1
                    && string.CompareOrdinal(s, index - 1, info.NegativeSign, 0, info.NegativeSign.Length) == 0)
                {
                    index += info.PositiveSign.Length - 1;
                    result._mantis = -result._mantis;
                    if (s.Length <= index)
                        return true;
                    c = s[index++];
                }
            }

            // The leading minus is applied once here. The parenthesis and trailing-sign branches
            // above have already negated their own cases.
            if (hasNegative && !hasParentheses)
                result._mantis = -result._mantis;

            // The flag is reused to mean trailing white space is allowed.
            hasLeadingWhite = (style & NumberStyles.AllowTrailingWhite) != 0;
            if (hasLeadingWhite)
            {
                while (char.IsWhiteSpace(c))
                {
                    if (s.Length <= index)
                        return true;
                    c = s[index++];
                }
            }

            // A currency symbol may also follow the trailing white space, and more white space may
            // follow it.
            if (hasCurrencySymbol && !hasCurrency
                && s.Length >= index + info.CurrencySymbol.Length - 1
                && string.CompareOrdinal(s, index - 1, info.CurrencySymbol, 0, info.CurrencySymbol.Length) == 0)
            {
                index += info.CurrencySymbol.Length - 1;
                if (s.Length <= index)
                    return true;
                c = s[index++];
            }

            if (hasLeadingWhite)
            {
                while (char.IsWhiteSpace(c))
                {
                    if (s.Length <= index)
                        return true;
                    c = s[index++];
                }
            }

            // Reaching here means a character remained that no rule accepted, so the whole string
            // is rejected.
            return false;
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(IFormatProvider provider)
        {
            return ToString(null, provider);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            NumberFormatInfo info = null;
            if (provider != null)
                info = (NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo));
            if (info == null)
                info = NumberFormatInfo.CurrentInfo;

            // A null or empty format means "G".
            if (string.IsNullOrEmpty(format))
                format = "G";
            // Only a letter followed by at most two digits reaches the switch. Anything longer, or
            // with a non-digit after the letter, throws NotImplementedException at the end.
            if(format.Length<=3)
            {
                bool isNumber = true;
                var precision = 0;
                // The digits after the letter give the precision: "G12" gives 12. A precision of 0
                // means no digit limit is applied.
                for (var i = 1; i < format.Length; ++i)
                {
                    if (!char.IsDigit(format, i))
                    {
                        isNumber = false;
                        break;
                    }
                    precision = precision*10 + format[i] - 48;
                }
                if (isNumber)
                {
                    switch (format[0])
                    {
                        case 'G':
                        case 'g':
                            // Zero prints as "0" whatever its scale.
                            if (_mantis.Sign==0)
                                return 0.ToString(null, provider);
                            BigDecimal value = this;
                            // This copy has scale 0 or below and no trailing fraction zeros, so
                            // 1.500 prints as "1.5" and (12, 2) prints as "1200".
                            value.OptimizeToZero();
                            var builder = new System.Text.StringBuilder();
                            var totalDigits = (int)Math.Ceiling(BigInteger.Log10(BigInteger.Abs(value._mantis)));
                            var scientific = false;
                            if (precision != 0 && precision < totalDigits)
                            {
                                value._scale = precision - totalDigits;
                                value = Round(value, MidpointRounding.AwayFromZero);
                                scientific = _scale > precision - totalDigits;
                                if (scientific)
                                    value._scale = 1 - precision;
                                else
                                    value._scale = _scale + totalDigits - precision;
                            }
                            // Truncate puts the integer part in integer and the fraction remainder
                            // back into value.
                            var integer = Truncate(value, out value);
                            // "0" carries no sign, so a negative value whose integer part is zero
                            // needs the sign written here: -0.5 prints as "-0.5".
                            if (integer.Sign==0 && _mantis.Sign < 0)
                                builder.Append(info.NegativeSign);
                            builder.Append(integer.ToString(null, provider));
                            if (value.Sign != 0)
                            {
                                // The fraction digits are printed without a sign, which the
                                // integer part already carries.
                                value = Abs(value);
                                builder.Append(info.NumberDecimalSeparator);
                                var print = value._mantis.ToString(null, provider);
                                // Leading zeros of the fraction are padded: 0.05 is mantissa 5 at
                                // scale -2, printed as "5" with one zero in front.
                                builder.Append(0.ToString(null, provider)[0], ((int)-value._scale - print.Length));
                                builder.Append(print);
                            }
                            if (scientific)
                            {
                                // E
                                // e
                                builder.Append((char)(format[0] - 2));
                                builder.Append(info.PositiveSign);
                                builder.Append((totalDigits + _scale - 1).ToString(null, provider));
                            }
                            return builder.ToString();
                        case 'C':
                        case 'E':
                        case 'F':
                        case 'N':
                        case 'P':
                        case 'R':
                        case 'c':
                        case 'e':
                        case 'f':
                        case 'n':
                        case 'p':
                        case 'r':
                            throw new NotImplementedException();
                        case 'D':
                        case 'X':
                        case 'd':
                        case 'x':
                            // D and X apply only to integers, so they throw FormatException as
                            // they do for decimal.
                            throw new FormatException();
                    }
                }
            }
            throw new NotImplementedException();
        }

        #endregion

        #region TotalDigits, FractionDigits

        public BigInteger TotalDigits()
        {
            // Zero counts as one digit.
            if (_mantis.Sign == 0)
                return BigInteger.One;
            var digits = BigInteger.Zero;
            var abs = Abs(this);
            BigInteger rest;
            var meet = false;
            // Fraction digits are counted only from the first nonzero one upward, so trailing
            // fraction zeros are ignored. For example, 12.50 gives 3 and 123.45 gives 5.
            while (abs._scale.Sign < 0)
            {
                abs._mantis = BigInteger.DivRem(abs._mantis, 10, out rest);
                if (!meet && rest.Sign != 0)
                    meet = true;
                if (meet)
                    ++digits;
                ++abs._scale;
                if (abs._mantis.Sign == 0)
                    return digits - abs._scale + 1;
            }
            // Integer digits are counted here. A positive scale adds its trailing zeros: (12, 2)
            // gives 4.
            while (abs._mantis.Sign > 0)
            {
                abs._mantis = BigInteger.DivRem(abs._mantis, 10, out rest);
                ++digits;
            }
            return digits + abs._scale;
        }

        /// <summary>
        /// Returns the number of digits of this decimal after its decimal point.<br />
        /// example:<br />
        /// 123.456: 3
        /// </summary>
        /// <returns>The number of digits of this decimal after its decimal point</returns>
        public BigInteger FractionDigits()
        {
            // A scale of 0 or above means an integer, with no fraction digits.
            if (_scale.Sign >= 0)
                return BigInteger.Zero;
            var value = new BigDecimal(this);
            BigInteger rest;
            var mantis = BigInteger.DivRem(value._mantis, 10, out rest);
            // Trailing zeros are stripped while the scale is negative, so 12.50 gives 1, and a
            // zero mantissa at any scale gives 0.
            while (rest.Sign == 0 && value._scale.Sign < 0)
            {
                value._mantis = mantis;
                ++value._scale;
                mantis = BigInteger.DivRem(value._mantis, 10, out rest);
            }
            return -value._scale;
        }

        #endregion

        #region Epsilon

        /// <summary>
        /// Returns value of Epsilon
        /// </summary>
        /// <param name="precision">decimal precision</param>
        /// <returns>Epsilon</returns>
        public BigDecimal Epsilon(BigInteger precision)
        {
            if (_mantis.Sign == 0) return Zero;
            // n is the power of ten of the leading digit. For 123.45, log10(12345) ≈ 4.09 plus the
            // scale -2 gives a floor of 2, and the result is 10^(2 + precision); precision -3
            // gives 0.1.
            var n = (BigInteger)Math.Floor(BigInteger.Log10(BigInteger.Abs(_mantis)) + (double)_scale);
            return new BigDecimal(1, n + precision);
        }

        #endregion

        #region GetHashCode

        public override int GetHashCode()
        {
            unchecked
            {
                var value = this;
                value.Optimize();
                return (value._mantis.GetHashCode() * 397) ^ value._scale.GetHashCode();
            }
        }

        #endregion
    }
}
