/*
 * Wraps a BigDecimal in a value type that adds the floating-point special states NaN, positive
 * infinity and negative infinity, so that arbitrary-precision decimal arithmetic follows
 * double-like rules. Each instance pairs a state tag with a BigDecimal. The value only has meaning
 * when the state is Normal, and the special states carry BigDecimal.Zero. Operators and math
 * functions first settle every combination that involves a special state, and only two Normal
 * values reach the matching BigDecimal member. Parsing and formatting deal with the culture's NaN
 * and infinity symbols here and leave ordinary digits to BigDecimal, while the XAttribute
 * conversions parse with the XML number culture from XmlTool.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Xml.Linq;
using SharedLibrary.Tool;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    ///     浮動小数点のように扱える BigDecimal
    /// </summary>
    [Serializable]
    public struct BigFloat : IConvertible, IFormattable, IComparable, IComparable<BigFloat>, IEquatable<BigFloat>
    {
        /// <summary>
        ///     状態フラグ
        /// </summary>
        /// <remarks>ビットフラグではない</remarks>
        public enum StatOption
        {
            /// <summary>通常</summary>
            Normal,

            /// <summary>Not-A-Number</summary>
            NaN,

            /// <summary>正の無限大</summary>
            PositiveInfinity,

            /// <summary>負の無限大</summary>
            NegativeInfinity
        }

        /// <summary>
        ///     1
        /// </summary>
        public static readonly BigFloat One = new BigFloat(BigDecimal.One);

        /// <summary>
        ///     -1
        /// </summary>
        public static readonly BigFloat MinusOne = new BigFloat(BigDecimal.MinusOne);

        /// <summary>
        ///     0
        /// </summary>
        public static readonly BigFloat Zero = new BigFloat(StatOption.Normal);

        /// <summary>
        ///     正の無限大
        /// </summary>
        public static readonly BigFloat PositiveInfinity = new BigFloat(StatOption.PositiveInfinity);

        /// <summary>
        ///     負の無限大
        /// </summary>
        public static readonly BigFloat NegativeInfinity = new BigFloat(StatOption.NegativeInfinity);

        /// <summary>
        ///     Not-A-Number
        /// </summary>
        public static readonly BigFloat NaN = new BigFloat(StatOption.NaN);

        /// <summary>
        ///     状態
        /// </summary>
        private readonly StatOption _stat;

        /// <summary>
        ///     値
        /// </summary>
        private BigDecimal _value;

        /// <summary>
        ///     状態値による初期化
        /// </summary>
        /// <param name="stat">状態値</param>
        public BigFloat(StatOption stat)
        {
            // Any state is accepted. Passing Normal yields zero because the value is set to
            // BigDecimal.Zero, which is how Zero itself is built. The special states keep this
            // zero, so their hash code and ToBoolean result do not vary.
            _stat = stat;
            _value = BigDecimal.Zero;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(BigFloat value)
        {
            // Copies both the state and the value, so a special state stays special. Unary plus,
            // Max and Min use this to hand back a copy of an operand.
            _stat = value._stat;
            _value = value._value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(BigDecimal value)
        {
            // The state is always Normal: a BigDecimal has no way to express NaN or infinity, so
            // wrapping one never produces a special state.
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="mantis">仮数部</param>
        /// <param name="scale">倍率</param>
        public BigFloat(BigInteger mantis, BigInteger scale)
        {
            // Builds the value from a mantissa and a scale through BigDecimal's own two-argument
            // constructor. The meaning of the pair is BigDecimal's, and the result is always
            // Normal.
            _stat = StatOption.Normal;
            _value = new BigDecimal(mantis, scale);
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(BigInteger value)
        {
            // The assignment compiles only through an implicit conversion from BigInteger to
            // BigDecimal. The decimal and integer overloads below rely on the same kind of
            // conversion from their own types.
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(decimal value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(double value)
        {
            // Both fields are assigned before any early return because a struct constructor must
            // leave every field definitely assigned. The special branches then only overwrite the
            // state.
            _stat = StatOption.Normal;
            _value = BigDecimal.Zero;
            // The double special values map onto the three states in turn. For example,
            // double.PositiveInfinity leaves _value at zero and sets PositiveInfinity. Only a
            // finite double reaches the BigDecimal(double) constructor.
            if (double.IsNaN(value))
            {
                _stat = StatOption.NaN;
                return;
            }
            if (double.IsPositiveInfinity(value))
            {
                _stat = StatOption.PositiveInfinity;
                return;
            }
            if (double.IsNegativeInfinity(value))
            {
                _stat = StatOption.NegativeInfinity;
                return;
            }
            _value = new BigDecimal(value);
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(float value)
        {
            // Follows the same pattern as the double overload: both fields are assigned first,
            // then NaN and the infinities are peeled off so only finite floats reach
            // BigDecimal(float).
            _stat = StatOption.Normal;
            _value = BigDecimal.Zero;
            if (float.IsNaN(value))
            {
                _stat = StatOption.NaN;
                return;
            }
            if (float.IsPositiveInfinity(value))
            {
                _stat = StatOption.PositiveInfinity;
                return;
            }
            if (float.IsNegativeInfinity(value))
            {
                _stat = StatOption.NegativeInfinity;
                return;
            }
            _value = new BigDecimal(value);
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(long value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(ulong value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(int value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(uint value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(short value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(ushort value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(sbyte value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     値による初期化
        /// </summary>
        /// <param name="value">値</param>
        public BigFloat(byte value)
        {
            _stat = StatOption.Normal;
            _value = value;
        }

        /// <summary>
        ///     小数点以下の値を最小化する
        /// </summary>
        public void Optimize()
        {
            // Special states carry no digits to trim, so only Normal values are passed on to
            // BigDecimal.Optimize.
            if (_stat != StatOption.Normal)
                return;
            _value.Optimize();
        }

        /// <summary>
        ///     0かどうかを検査し、0だった場合には小数点以下の値を最小化する
        /// </summary>
        public void OptimizeToZero()
        {
            // As in Optimize, only Normal values are passed to BigDecimal, and the special states
            // are left as they are.
            if (_stat != StatOption.Normal)
                return;
            _value.OptimizeToZero();
        }

        /// <summary>
        ///     仮数部と倍率を釣り合わせる。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static void Balance(ref BigFloat left, ref BigFloat right)
        {
            // Balancing is skipped entirely if either side is special, leaving both untouched.
            // Otherwise both BigDecimal fields are passed by ref, so whatever BigDecimal.Balance
            // rewrites lands in the caller's two variables. Passing the field by ref is also why
            // _value cannot be readonly.
            if (left._stat != StatOption.Normal || right._stat != StatOption.Normal)
                return;
            BigDecimal.Balance(ref left._value, ref right._value);
        }

        /// <summary>
        ///     インスタンスの符号
        /// </summary>
        public int Sign
        {
            get
            {
                // For Normal values the sign comes from BigDecimal. The infinities report +1 and
                // -1, and NaN reports 0, so a zero Sign alone does not mean zero. The multiply and
                // divide operators therefore rule out NaN before testing Sign == 0.
                if (_stat == StatOption.Normal)
                    return _value.Sign;
                if (_stat == StatOption.PositiveInfinity)
                    return 1;
                if (_stat == StatOption.NegativeInfinity)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        ///     無限大かどうか
        /// </summary>
        /// <param name="value">検査対象の値</param>
        /// <returns>真の場合、無限大である</returns>
        public static bool IsInfinity(BigFloat value)
        {
            return value._stat == StatOption.PositiveInfinity || value._stat == StatOption.NegativeInfinity;
        }

        /// <summary>
        ///     Not-A-Numberかどうか
        /// </summary>
        /// <param name="value">検査対象の値</param>
        /// <returns>真の場合、NaNである</returns>
        public static bool IsNaN(BigFloat value)
        {
            return value._stat == StatOption.NaN;
        }

        /// <summary>
        ///     負の無限大かどうか
        /// </summary>
        /// <param name="value">検査対象の値</param>
        /// <returns>真の場合、とても小さい値である</returns>
        public static bool IsNegativeInfinity(BigFloat value)
        {
            return value._stat == StatOption.NegativeInfinity;
        }

        /// <summary>
        ///     正の無限大かどうか
        /// </summary>
        /// <param name="value">検査対象の値</param>
        /// <returns>真の場合、とても大きい値である</returns>
        public static bool IsPositiveInfinity(BigFloat value)
        {
            return value._stat == StatOption.PositiveInfinity;
        }

        /// <summary>
        ///     通常の値かどうか
        /// </summary>
        /// <param name="value">検査対象の値</param>
        /// <returns>真の場合、通常の値である</returns>
        public static bool IsNormal(BigFloat value)
        {
            return value._stat == StatOption.Normal;
        }

        /// <summary>
        ///     加算
        /// </summary>
        /// <param name="left">加算する値</param>
        /// <param name="right">加算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat Add(BigFloat left, BigFloat right)
        {
            return left + right;
        }

        /// <summary>
        ///     加算
        /// </summary>
        /// <param name="left">加算する値</param>
        /// <param name="right">加算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat operator +(BigFloat left, BigFloat right)
        {
            // NaN on either side is checked first, so it wins over every infinity rule that
            // follows.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            // A left +∞ absorbs any right operand except −∞. The sum of opposite infinities has no
            // value and becomes NaN, and the next block mirrors this for a left −∞.
            if (left._stat == StatOption.PositiveInfinity)
            {
                if (right._stat == StatOption.NegativeInfinity)
                    return new BigFloat(StatOption.NaN);
                return new BigFloat(StatOption.PositiveInfinity);
            }
            if (left._stat == StatOption.NegativeInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return new BigFloat(StatOption.NaN);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            // Here left is known to be Normal and right cannot be NaN, so a non-Normal right is an
            // infinity that decides the sum. For example, 5 + (−∞) returns −∞.
            if (right._stat != StatOption.Normal)
                return right;
            // Only two Normal operands reach BigDecimal addition, and the result is always Normal.
            return new BigFloat(left._value + right._value);
        }

        /// <summary>
        ///     減算
        /// </summary>
        /// <param name="left">減算する値</param>
        /// <param name="right">減算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat Subtract(BigFloat left, BigFloat right)
        {
            return left - right;
        }

        /// <summary>
        ///     減算
        /// </summary>
        /// <param name="left">減算する値</param>
        /// <param name="right">減算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat operator -(BigFloat left, BigFloat right)
        {
            // As in addition, NaN on either side is checked before any infinity rule.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            // A left infinity minus the same infinity is undefined and gives NaN. Minus anything
            // else it stays that infinity, for example +∞ − (−∞) = +∞.
            if (left._stat == StatOption.PositiveInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return new BigFloat(StatOption.NaN);
                return new BigFloat(StatOption.PositiveInfinity);
            }
            if (left._stat == StatOption.NegativeInfinity)
            {
                if (right._stat == StatOption.NegativeInfinity)
                    return new BigFloat(StatOption.NaN);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            // With left Normal, subtracting an infinity flips its sign: 7 − (+∞) gives −∞ and 7 −
            // (−∞) gives +∞.
            if (right._stat == StatOption.PositiveInfinity)
                return new BigFloat(StatOption.NegativeInfinity);
            if (right._stat == StatOption.NegativeInfinity)
                return new BigFloat(StatOption.PositiveInfinity);
            return new BigFloat(left._value - right._value);
        }

        /// <summary>
        ///     乗算
        /// </summary>
        /// <param name="left">乗算する値</param>
        /// <param name="right">乗算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat Multiply(BigFloat left, BigFloat right)
        {
            return left * right;
        }

        /// <summary>
        ///     乗算
        /// </summary>
        /// <param name="left">乗算する値</param>
        /// <param name="right">乗算される値</param>
        /// <returns>計算後の値</returns>
        public static BigFloat operator *(BigFloat left, BigFloat right)
        {
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            // A left infinity follows sign rules. Two infinities multiply like signs, and a zero
            // right operand gives NaN because ∞ × 0 is undefined. Otherwise the right operand's
            // sign picks the result, for example +∞ × −2 = −∞.
            if (left._stat == StatOption.PositiveInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return new BigFloat(StatOption.PositiveInfinity);
                if (right._stat == StatOption.NegativeInfinity)
                    return new BigFloat(StatOption.NegativeInfinity);
                if (right.Sign == 0)
                    return new BigFloat(StatOption.NaN);
                if (right.Sign > 0)
                    return new BigFloat(StatOption.PositiveInfinity);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            // Mirrors the +∞ block with every resulting sign flipped, for example −∞ × −2 = +∞.
            if (left._stat == StatOption.NegativeInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return new BigFloat(StatOption.NegativeInfinity);
                if (right._stat == StatOption.NegativeInfinity)
                    return new BigFloat(StatOption.PositiveInfinity);
                if (right.Sign == 0)
                    return new BigFloat(StatOption.NaN);
                if (right.Sign > 0)
                    return new BigFloat(StatOption.NegativeInfinity);
                return new BigFloat(StatOption.PositiveInfinity);
            }
            // Left is Normal from here on. A zero left times a Normal right is zero, but zero
            // times an infinity is NaN. The NaN branch can only be reached with an infinity on the
            // right, since NaN operands were handled first.
            if (left.Sign == 0)
            {
                if (right._stat == StatOption.Normal)
                    return Zero;
                return new BigFloat(StatOption.NaN);
            }
            // A nonzero Normal left times an infinity takes the product of the two signs, for
            // example −3 × +∞ = −∞.
            if (right._stat == StatOption.PositiveInfinity)
            {
                if (left.Sign > 0)
                    return new BigFloat(StatOption.PositiveInfinity);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            if (right._stat == StatOption.NegativeInfinity)
            {
                if (left.Sign > 0)
                    return new BigFloat(StatOption.NegativeInfinity);
                return new BigFloat(StatOption.PositiveInfinity);
            }
            // A zero right operand short-circuits to the shared Zero without calling BigDecimal
            // multiplication.
            if (right.Sign == 0)
                return Zero;
            return new BigFloat(left._value * right._value);
        }

        /// <summary>
        ///     除算
        /// </summary>
        /// <param name="left">負荷の値</param>
        /// <param name="right">除数</param>
        /// <returns>計算後の値</returns>
        /// <remarks>演算の精度は-100桁</remarks>
        public static BigFloat operator /(BigFloat left, BigFloat right)
        {
            // Routes through Divide, so the operator and the named method share one set of
            // special-case rules and the same default limitScale.
            return Divide(left, right);
        }

        /// <summary>
        ///     除算
        /// </summary>
        /// <param name="dividend">負荷の値</param>
        /// <param name="divisor">除数</param>
        /// <returns>計算後の値</returns>
        /// <remarks>演算の精度は-100桁</remarks>
        public static BigFloat Divide(BigFloat dividend, BigFloat divisor)
        {
            return Divide(dividend, divisor, -100);
        }

        /// <summary>
        ///     除算
        /// </summary>
        /// <param name="dividend">負荷の値</param>
        /// <param name="divisor">除数</param>
        /// <param name="limitScale">演算の精度</param>
        /// <returns>計算後の値</returns>
        public static BigFloat Divide(BigFloat dividend, BigFloat divisor, BigInteger limitScale)
        {
            // The checks run in a fixed order: NaN, then an infinite dividend, then a zero
            // dividend, then an infinite divisor, then a zero divisor. Each later check relies on
            // the earlier ones having ruled their cases out.
            if (dividend._stat == StatOption.NaN || divisor._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            // An infinite dividend over another infinity is NaN, since the divisor cannot be NaN
            // here. Over a Normal divisor only the divisor's sign matters, and zero counts as
            // positive because its Sign is 0, not negative. So +∞ / 0 = +∞ and +∞ / −2 = −∞.
            if (dividend._stat == StatOption.PositiveInfinity)
            {
                if (divisor._stat != StatOption.Normal)
                    return new BigFloat(StatOption.NaN);
                if (divisor.Sign < 0)
                    return new BigFloat(StatOption.NegativeInfinity);
                return new BigFloat(StatOption.PositiveInfinity);
            }
            if (dividend._stat == StatOption.NegativeInfinity)
            {
                if (divisor._stat != StatOption.Normal)
                    return new BigFloat(StatOption.NaN);
                if (divisor.Sign < 0)
                    return new BigFloat(StatOption.PositiveInfinity);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            // The dividend is a Normal value from here on. 0 / 0 is NaN, and 0 divided by any
            // nonzero Normal value or by an infinity is Zero.
            if (dividend.Sign == 0)
            {
                if (divisor._stat == StatOption.Normal && divisor.Sign == 0)
                    return new BigFloat(StatOption.NaN);
                return Zero;
            }
            // A nonzero finite dividend over either infinity is Zero whatever the signs, for
            // example −5 / +∞ = 0.
            if (divisor._stat == StatOption.PositiveInfinity || divisor._stat == StatOption.NegativeInfinity)
                return Zero;
            // Division by a Normal zero takes the dividend's sign: 3 / 0 = +∞ and −3 / 0 = −∞.
            if (divisor.Sign == 0)
            {
                if (dividend.Sign > 0)
                    return new BigFloat(StatOption.PositiveInfinity);
                return new BigFloat(StatOption.NegativeInfinity);
            }
            // Both operands are nonzero Normal values here. limitScale is passed unchanged to
            // BigDecimal.Divide, and the quotient is converted to BigFloat on return.
            return BigDecimal.Divide(dividend._value, divisor._value, limitScale);
        }

        /// <summary>
        ///     符号を逆にした値を返す
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>-1倍した値</returns>
        public static BigFloat Negate(BigFloat value)
        {
            return -value;
        }

        /// <summary>
        ///     符号を逆にした値を返す
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>-1倍した値</returns>
        public static BigFloat operator -(BigFloat value)
        {
            // NaN stays NaN and the two infinities swap. A zero returns the shared Zero rather
            // than negating its BigDecimal, and any other Normal value has its BigDecimal negated.
            if (value._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            if (value._stat == StatOption.PositiveInfinity)
                return new BigFloat(StatOption.NegativeInfinity);
            if (value._stat == StatOption.NegativeInfinity)
                return new BigFloat(StatOption.PositiveInfinity);
            if (value.Sign == 0)
                return Zero;
            return new BigFloat(-value._value);
        }

        /// <summary>
        ///     符号なしの値を返す
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>自身の値</returns>
        public static BigFloat operator +(BigFloat value)
        {
            // Returns a copy with state and value intact, so +NaN is still NaN and +(−∞) is still
            // −∞.
            return new BigFloat(value);
        }

        /// <summary>
        ///     インクリメント
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BigFloat operator ++(BigFloat value)
        {
            // Special states pass through unchanged, so ++ on +∞ stays +∞. A Normal value gets one
            // added through BigDecimal arithmetic with an int operand, and C# stores the returned
            // value back into the variable for both x++ and ++x.
            if (value._stat != StatOption.Normal)
                return new BigFloat(value._stat);
            return new BigFloat(value._value + 1);
        }

        /// <summary>
        ///     デクリメント
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BigFloat operator --(BigFloat value)
        {
            // Mirrors increment: special states are kept, and a Normal value has one subtracted.
            if (value._stat != StatOption.Normal)
                return new BigFloat(value._stat);
            return new BigFloat(value._value - 1);
        }

        /// <summary>
        ///     自然対数
        /// </summary>
        /// <param name="value">対象の値</param>
        /// <returns>自然対数</returns>
        public static double Log(BigFloat value)
        {
            // Returns a double, not a BigFloat. The log of +∞ is +∞, and the log of a negative
            // value is NaN, which includes −∞ because its Sign is −1. The log of zero is −∞, and
            // only positive finite values other than one reach BigDecimal.Log.
            if (value._stat == StatOption.NaN)
                return double.NaN;
            if (value._stat == StatOption.PositiveInfinity)
                return double.PositiveInfinity;
            if (value.Sign < 0)
                return double.NaN;
            if (value.Sign == 0)
                return double.NegativeInfinity;
            // The literal 1 goes through the implicit int conversion, and == compares state and
            // value, so only a Normal value equal to one takes this shortcut to 0.
            if (value == 1)
                return 0;
            return BigDecimal.Log(value._value);
        }

        /// <summary>
        ///     もう1つの底を指定した対数
        /// </summary>
        /// <param name="value">対象の値</param>
        /// <param name="baseValue">底</param>
        /// <returns>計算結果</returns>
        public static double Log(BigFloat value, double baseValue)
        {
            // The first guard collects every input that has no logarithm whatever the other
            // argument is. These are NaN on either side, a negative value (including −∞, whose
            // Sign is −1), a negative base, and a base of one. Math.Abs(b − 1) < double.Epsilon
            // holds only when the base is exactly 1.0, because double.Epsilon is the smallest
            // positive double.
            if (value._stat == StatOption.NaN || double.IsNaN(baseValue)
                || value.Sign < 0 || baseValue < 0 || Math.Abs(baseValue - 1) < double.Epsilon)
                return double.NaN;
            // For a value of +∞ the base decides. A base of 0 (negatives are already gone) or +∞
            // gives NaN, a base between 0 and 1 gives −∞, and a base above 1 gives +∞. For
            // example, log base 0.5 of +∞ is −∞.
            if (value._stat == StatOption.PositiveInfinity)
            {
                if (baseValue <= 0 || double.IsPositiveInfinity(baseValue))
                    return double.NaN;
                if (baseValue < 1)
                    return double.NegativeInfinity;
                return double.PositiveInfinity;
            }
            // The log of 1 is 0 for any base still left. This is checked before the base-0 and
            // base-∞ rejection below, so Log(1, 0) and Log(1, +∞) both return 0.
            if (value == One)
                return 0;
            // Math.Abs(b) < double.Epsilon holds only for a base of exactly zero. Such a base, or
            // a base of +∞, makes every remaining value NaN.
            if (Math.Abs(baseValue) < double.Epsilon || double.IsPositiveInfinity(baseValue))
                return double.NaN;
            // The log of zero is −∞ for a base above 1 and +∞ for a base below 1. For example,
            // base 10 gives −∞ and base 0.5 gives +∞.
            if (value.Sign == 0)
            {
                if (baseValue < 1)
                    return double.PositiveInfinity;
                return double.NegativeInfinity;
            }
            // Only a positive, finite value other than one, with a finite positive base other than
            // one, reaches BigDecimal.Log.
            return BigDecimal.Log(value._value, baseValue);
        }

        /// <summary>
        ///     底を10とした対数
        /// </summary>
        /// <param name="value">対象の値</param>
        /// <returns>底を10とした対数</returns>
        public static double Log10(BigFloat value)
        {
            // Uses the same special-case mapping as the natural-log overload, with
            // BigDecimal.Log10 used for the remaining positive values.
            if (value._stat == StatOption.NaN)
                return double.NaN;
            if (value._stat == StatOption.PositiveInfinity)
                return double.PositiveInfinity;
            if (value.Sign < 0)
                return double.NaN;
            if (value.Sign == 0)
                return double.NegativeInfinity;
            if (value == 1)
                return 0;
            return BigDecimal.Log10(value._value);
        }

        /// <summary>
        ///     指数関数
        /// </summary>
        /// <param name="x">対象の値</param>
        /// <param name="y">何乗するのか</param>
        /// <returns>値</returns>
        /// <remarks>演算の精度は-100桁</remarks>
        public static BigFloat Pow(BigFloat x, BigFloat y)
        {
            return Pow(x, y, -100);
        }

        /// <summary>
        ///     指数関数
        /// </summary>
        /// <param name="x">対象の値</param>
        /// <param name="y">何乗するのか</param>
        /// <param name="limitScale">演算の精度</param>
        /// <returns>値</returns>
        public static BigFloat Pow(BigFloat x, BigFloat y, BigInteger limitScale)
        {
            // Special cases are settled in blocks, first by the base x and then by an infinite
            // exponent y. Only two Normal operands whose power has a real result reach
            // BigDecimal.Pow.
            if (x._stat == StatOption.NaN || y._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            // For (+∞)^y, an infinite exponent gives +∞ or 0 by its sign, and y = 0 gives 1. A
            // finite y gives +∞ when positive and 0 when negative, for example (+∞)^−2 = 0.
            if (x._stat == StatOption.PositiveInfinity)
            {
                if (y._stat == StatOption.PositiveInfinity)
                    return PositiveInfinity;
                if (y._stat == StatOption.NegativeInfinity)
                    return Zero;
                if (y.Sign == 0)
                    return One;
                if (y.Sign > 0)
                    return PositiveInfinity;
                return Zero;
            }
            // For (−∞)^y, infinite and zero exponents behave as for +∞, and a negative finite y
            // gives 0. A positive y keeps the negative sign only when it is an odd integer.
            if (x._stat == StatOption.NegativeInfinity)
            {
                if (y._stat == StatOption.PositiveInfinity)
                    return PositiveInfinity;
                if (y._stat == StatOption.NegativeInfinity)
                    return Zero;
                if (y.Sign == 0)
                    return One;
                if (y.Sign < 0)
                    return Zero;
                BigDecimal rest;
                // Truncate splits y into a BigInteger integer part and a fractional rest, and y
                // counts as an integer only when the rest is zero. So (−∞)^3 = −∞, while (−∞)^2
                // and (−∞)^2.5 both give +∞.
                BigInteger integer = BigDecimal.Truncate(y._value, out rest);
                if (rest.Sign == 0 && !integer.IsEven)
                    return NegativeInfinity;
                return PositiveInfinity;
            }
            // x^(+∞) depends on where x sits relative to ±1, using the comparison operators below.
            // x < −1 gives +∞, x = −1 gives NaN, and −1 < x < 1 gives 0 (for example 0.5 or −0.5).
            // x = 1 stays 1, and x > 1 gives +∞.
            if (y._stat == StatOption.PositiveInfinity)
            {
                if (x < MinusOne)
                    return PositiveInfinity;
                if (x == MinusOne)
                    return NaN;
                if (x < One)
                    return Zero;
                if (x == One)
                    return One;
                return PositiveInfinity;
            }
            // x^(−∞) is the reciprocal picture. |x| > 1 gives 0, x = −1 gives NaN, −1 < x < 1
            // (zero included) gives +∞, and x = 1 gives 1.
            if (y._stat == StatOption.NegativeInfinity)
            {
                if (x < MinusOne)
                    return Zero;
                if (x == MinusOne)
                    return NaN;
                if (x < One)
                    return PositiveInfinity;
                if (x == One)
                    return One;
                return Zero;
            }
            // A negative finite base has a real power only for an integer exponent, so a nonzero
            // fractional part of y gives NaN, for example (−8)^0.5. Integer exponents such as
            // (−2)^3 fall through to BigDecimal.Pow.
            if (x.Sign < 0)
            {
                BigDecimal rest;
                BigDecimal.Truncate(y._value, out rest);
                if (rest.Sign != 0)
                    return NaN;
            }
            else if (x.Sign == 0 && y.Sign < 0)
            {
                // Zero raised to a negative power is treated as one over zero and gives +∞,
                // whatever the exponent's parity.
                return PositiveInfinity;
            }
            // limitScale is passed unchanged, and the result is converted to BigFloat on return.
            return BigDecimal.Pow(x._value, y._value, limitScale);
        }

        /// <summary>
        ///     絶対値を返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BigFloat Abs(BigFloat value)
        {
            // NaN stays NaN and both infinities become +∞. Normal values take BigDecimal.Abs.
            if (value._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            if (value._stat != StatOption.Normal)
                return new BigFloat(StatOption.PositiveInfinity);
            return new BigFloat(BigDecimal.Abs(value._value));
        }

        /// <summary>
        ///     大きい方を返す
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static BigFloat Max(BigFloat left, BigFloat right)
        {
            // NaN on either side gives NaN, and +∞ on either side wins. −∞ loses to the other
            // operand, which is returned as a copy, so only two Normal values reach
            // BigDecimal.Max.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            if (left._stat == StatOption.PositiveInfinity || right._stat == StatOption.PositiveInfinity)
                return new BigFloat(StatOption.PositiveInfinity);
            if (left._stat == StatOption.NegativeInfinity)
                return new BigFloat(right);
            if (right._stat == StatOption.NegativeInfinity)
                return new BigFloat(left);
            return new BigFloat(BigDecimal.Max(left._value, right._value));
        }

        /// <summary>
        ///     小さい方を返す
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static BigFloat Min(BigFloat left, BigFloat right)
        {
            // Mirrors Max: NaN gives NaN, −∞ on either side wins, and +∞ yields a copy of the
            // other operand.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return new BigFloat(StatOption.NaN);
            if (left._stat == StatOption.NegativeInfinity || right._stat == StatOption.NegativeInfinity)
                return new BigFloat(StatOption.NegativeInfinity);
            if (left._stat == StatOption.PositiveInfinity)
                return new BigFloat(right);
            if (right._stat == StatOption.PositiveInfinity)
                return new BigFloat(left);
            return new BigFloat(BigDecimal.Min(left._value, right._value));
        }

        /// <summary>
        ///     大きい方に丸める
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static BigFloat Ceiling(BigFloat d)
        {
            // Ceiling, Floor, Round and Truncate all return a special state as a fresh instance of
            // the same state, since there are no digits to round. Normal values go to the
            // BigDecimal counterpart.
            if (d._stat != StatOption.Normal)
                return new BigFloat(d._stat);
            return BigDecimal.Ceiling(d._value);
        }

        /// <summary>
        ///     小さい方に丸める
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static BigFloat Floor(BigFloat d)
        {
            if (d._stat != StatOption.Normal)
                return new BigFloat(d._stat);
            return BigDecimal.Floor(d._value);
        }

        /// <summary>
        ///     四捨五入する
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static BigFloat Round(BigFloat d)
        {
            // Defaults to zero decimal places and MidpointRounding.ToEven, the banker's mode where
            // a midpoint goes to the even neighbour. This matches the default of Math.Round.
            return Round(d, BigInteger.Zero, MidpointRounding.ToEven);
        }

        /// <summary>
        ///     四捨五入する
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static BigFloat Round(BigFloat d, BigInteger decimals)
        {
            return Round(d, decimals, MidpointRounding.ToEven);
        }

        /// <summary>
        ///     丸め方を指定した四捨五入する
        /// </summary>
        /// <param name="d"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static BigFloat Round(BigFloat d, MidpointRounding mode)
        {
            return Round(d, BigInteger.Zero, mode);
        }

        /// <summary>
        ///     丸め方を指定した四捨五入する
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimals"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static BigFloat Round(BigFloat d, BigInteger decimals, MidpointRounding mode)
        {
            // decimals and mode go unchanged to BigDecimal.Round once special states have been
            // handled.
            if (d._stat != StatOption.Normal)
                return new BigFloat(d._stat);
            return BigDecimal.Round(d._value, decimals, mode);
        }

        /// <summary>
        ///     切り捨てる
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static BigFloat Truncate(BigFloat d)
        {
            if (d._stat != StatOption.Normal)
                return new BigFloat(d._stat);
            return BigDecimal.Truncate(d._value);
        }

        /// <summary>
        ///     切り捨てる
        /// </summary>
        /// <param name="d"></param>
        /// <param name="rest">余りの小数部分</param>
        /// <returns></returns>
        public static BigFloat Truncate(BigFloat d, out BigFloat rest)
        {
            // For a special state the fractional remainder has no meaning, so rest is set to NaN
            // and the state itself is returned. For example, Truncate(+∞, out r) gives +∞ with r =
            // NaN.
            if (d._stat != StatOption.Normal)
            {
                rest = NaN;
                return new BigFloat(d._stat);
            }
            BigDecimal r;
            // The two-argument BigDecimal overload returns the integer part as a BigInteger, as
            // its use in Pow also shows, and the remainder through r. Both are converted to
            // BigFloat implicitly.
            var result = BigDecimal.Truncate(d._value, out r);
            rest = r;
            return result;
        }

        /// <summary>
        ///     比較
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(BigFloat other)
        {
            // NaN
            if (_stat == StatOption.NaN)
            {
                // This total order places NaN below everything, even −∞, and treats NaN as equal
                // to NaN, unlike the < and == operators. That gives sorting a consistent order
                // when NaN values are present.
                if (other._stat == StatOption.NaN)
                    return 0;
                return -1;
            }

            // 正の無限大
            if (_stat == StatOption.PositiveInfinity)
            {
                // +∞ is above everything except another +∞, NaN included.
                if (other._stat == StatOption.PositiveInfinity)
                    return 0;
                return 1;
            }

            // 負の無限大
            if (_stat == StatOption.NegativeInfinity)
            {
                if (other._stat == StatOption.NegativeInfinity)
                    return 0;
                // −∞ sits above NaN only.
                if (other._stat == StatOption.NaN)
                    return 1;
                return -1;
            }

            // 比較対象の状態
            if (other._stat == StatOption.NaN)
                return 1;
            // This instance is Normal here, so it lies above NaN and −∞ and below +∞. Only Normal
            // pairs reach BigDecimal.CompareTo.
            if (other._stat == StatOption.PositiveInfinity)
                return -1;
            if (other._stat == StatOption.NegativeInfinity)
                return 1;
            return _value.CompareTo(other._value);
        }

        /// <summary>
        ///     比較する
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null object sorts before any BigFloat. A boxed BigFloat is unboxed and compared,
            // and any other type throws ArgumentException.
            if (obj == null)
                return 1;
            if (obj is BigFloat)
                return CompareTo((BigFloat)obj);
            throw new ArgumentException("obj is not a BigFloat");
        }

        /// <summary>
        ///     比較
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static int Compare(BigFloat left, BigFloat right)
        {
            return left.CompareTo(right);
        }

        /// <summary>
        ///     等価性を検査
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(BigFloat other)
        {
            // Equals treats two NaNs, or two like infinities, as equal and ignores _value for
            // special states. This differs from ==, where NaN equals nothing, and keeps Equals
            // reflexive for use as a key in hashed collections.
            return _stat == other._stat && (_stat != StatOption.Normal || _value == other._value);
        }

        /// <summary>
        ///     オブジェクトの等価性を検査
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Objects that are not BigFloat, including a boxed double or decimal, are never equal,
            // even when they are numerically the same.
            return obj != null && obj is BigFloat && Equals((BigFloat)obj);
        }

        /// <summary>
        ///     オブジェクトの等価性を検査
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool Equals(BigFloat left, BigFloat right)
        {
            return left.Equals(right);
        }

        /// <summary>
        ///     等価性を検査
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(BigFloat left, BigFloat right)
        {
            // Follows IEEE rules: NaN is unequal to everything, itself included, so x == x is
            // false for NaN while x.Equals(x) is true. Like infinities are equal, and Normal
            // values compare their BigDecimal values.
            return left._stat != StatOption.NaN && right._stat != StatOption.NaN
                   && left._stat == right._stat && (left._stat != StatOption.Normal || left._value == right._value);
        }

        /// <summary>
        ///     等価性を検査
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(BigFloat left, BigFloat right)
        {
            // Exact negation of ==. Any NaN makes this true, as does a state mismatch or, for two
            // Normal values, differing BigDecimal values.
            return left._stat == StatOption.NaN || right._stat == StatOption.NaN
                   || left._stat != right._stat || (left._stat == StatOption.Normal && left._value != right._value);
        }

        /// <summary>
        ///     leftの方が大きい
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >(BigFloat left, BigFloat right)
        {
            // Any NaN makes the comparison false. A left −∞ or a right +∞ rules out left being
            // strictly greater, so +∞ > +∞ is false. Past those checks a left +∞ beats everything
            // remaining, and a right −∞ loses to any Normal left.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return false;
            if (left._stat == StatOption.NegativeInfinity)
                return false;
            if (right._stat == StatOption.PositiveInfinity)
                return false;
            if (left._stat == StatOption.PositiveInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return false;
                return true;
            }
            if (right._stat == StatOption.NegativeInfinity)
                return true;
            return left._value > right._value;
        }

        /// <summary>
        ///     rightの方が大きい
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <(BigFloat left, BigFloat right)
        {
            // Mirror of >: any NaN gives false, and a left +∞ or right −∞ can never be strictly
            // smaller. A left −∞ is below anything else that remains, and a right +∞ is above any
            // Normal left.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return false;
            if (left._stat == StatOption.PositiveInfinity)
                return false;
            if (right._stat == StatOption.NegativeInfinity)
                return false;
            if (left._stat == StatOption.NegativeInfinity)
            {
                if (right._stat == StatOption.NegativeInfinity)
                    return false;
                return true;
            }
            if (right._stat == StatOption.PositiveInfinity)
                return true;
            return left._value < right._value;
        }

        /// <summary>
        ///     leftの方が以上に大きい
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >=(BigFloat left, BigFloat right)
        {
            // >= is true whenever left is +∞ or right is −∞, so +∞ >= +∞ and −∞ >= −∞ both hold.
            // Otherwise a left −∞ gives false, a right +∞ against a Normal left gives false, and
            // NaN gives false even against NaN.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return false;
            if (left._stat == StatOption.PositiveInfinity)
                return true;
            if (right._stat == StatOption.NegativeInfinity)
                return true;
            if (left._stat == StatOption.NegativeInfinity)
            {
                if (right._stat == StatOption.NegativeInfinity)
                    return true;
                return false;
            }
            if (right._stat == StatOption.PositiveInfinity)
                return false;
            return left._value >= right._value;
        }

        /// <summary>
        ///     rightの方が以上に大きい
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <=(BigFloat left, BigFloat right)
        {
            // Mirror of >=: true whenever left is −∞ or right is +∞. A left +∞ against anything
            // but +∞ gives false, as does a right −∞ against a Normal left, and NaN always gives
            // false.
            if (left._stat == StatOption.NaN || right._stat == StatOption.NaN)
                return false;
            if (left._stat == StatOption.NegativeInfinity)
                return true;
            if (right._stat == StatOption.PositiveInfinity)
                return true;
            if (left._stat == StatOption.PositiveInfinity)
            {
                if (right._stat == StatOption.PositiveInfinity)
                    return true;
                return false;
            }
            if (right._stat == StatOption.NegativeInfinity)
                return false;
            return left._value <= right._value;
        }

        /// <summary>
        ///     ダブル型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">ダブル型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(double value)
        {
            // Can be implicit because every double has a BigFloat form: NaN and the infinities
            // become the special states through the double constructor instead of failing.
            return new BigFloat(value);
        }

        /// <summary>
        ///     シングル型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">シングル型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(float value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     BigDecimalのインスタンスからインスタンスを作成する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator BigFloat(BigDecimal value)
        {
            // Methods above that return the result of a BigDecimal call as a BigFloat rely on this
            // conversion or the BigInteger one. The result is always Normal.
            return new BigFloat(value);
        }

        /// <summary>
        ///     BigIntegerのインスタンスからインスタンスを作成する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator BigFloat(BigInteger value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     デシマル型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">デシマル型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(decimal value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     64bit符号付き整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">64bit符号付き整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(long value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     64bit符号無し整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">64bit符号無し整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(ulong value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     32bit符号付き整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">32bit符号付き整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(int value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     32bit符号無し整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">32bit符号無し整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(uint value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     16bit符号付き整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">16bit符号付き整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(short value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     16bit符号無し整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">16bit符号無し整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(ushort value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     8bit符号付き整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">8bit符号付き整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(sbyte value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     8bit符号無し整数型の値からインスタンスを作成する
        /// </summary>
        /// <param name="value">8bit符号無し整数型の値</param>
        /// <returns>生成した値</returns>
        public static implicit operator BigFloat(byte value)
        {
            return new BigFloat(value);
        }

        /// <summary>
        ///     BigDecimalのインスタンスに変換する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator BigDecimal(BigFloat value)
        {
            // BigDecimal has no form for NaN or infinity, so casting a special state throws
            // InvalidCastException instead of returning the placeholder zero held in _value.
            if (value._stat == StatOption.NaN || value._stat == StatOption.NegativeInfinity
                || value._stat == StatOption.PositiveInfinity)
                throw new InvalidCastException();
            return value._value;
        }

        /// <summary>
        ///     BigIntegerのインスタンスに変換する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator BigInteger(BigFloat value)
        {
            if (value._stat == StatOption.NaN || value._stat == StatOption.NegativeInfinity
                || value._stat == StatOption.PositiveInfinity)
                throw new InvalidCastException();
            // The cast itself is BigDecimal's explicit conversion to BigInteger, which decides how
            // any fractional part is handled.
            return (BigInteger)value._value;
        }

        /// <summary>
        ///     デシマル型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>デシマル型の値</returns>
        public static explicit operator decimal(BigFloat value)
        {
            if (value._stat == StatOption.NaN || value._stat == StatOption.NegativeInfinity
                || value._stat == StatOption.PositiveInfinity)
                throw new InvalidCastException();
            return (decimal)value._value;
        }

        /// <summary>
        ///     ダブル型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>ダブル型の値</returns>
        public static explicit operator double(BigFloat value)
        {
            // double and float can express all three special states, so these casts never throw on
            // them and map each to the matching constant. Only a Normal value goes through
            // BigDecimal's conversion.
            if (value._stat == StatOption.NaN)
                return double.NaN;
            if (value._stat == StatOption.PositiveInfinity)
                return double.PositiveInfinity;
            if (value._stat == StatOption.NegativeInfinity)
                return double.NegativeInfinity;
            return (double)value._value;
        }

        /// <summary>
        ///     シングル型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>シングル型の値</returns>
        public static explicit operator float(BigFloat value)
        {
            if (value._stat == StatOption.NaN)
                return float.NaN;
            if (value._stat == StatOption.PositiveInfinity)
                return float.PositiveInfinity;
            if (value._stat == StatOption.NegativeInfinity)
                return float.NegativeInfinity;
            return (float)value._value;
        }

        /// <summary>
        ///     64bit符号付き整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>64bit符号付き整数型の値</returns>
        public static explicit operator long(BigFloat value)
        {
            // The integer casts reject every special state. Range and fractional handling for
            // Normal values is left to BigDecimal's explicit conversion.
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (long)value._value;
        }

        /// <summary>
        ///     64bit符号無し整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>64bit符号無し整数型の値</returns>
        public static explicit operator ulong(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (ulong)value._value;
        }

        /// <summary>
        ///     32bit符号付き整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>32bit符号付き整数型の値</returns>
        public static explicit operator int(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (int)value._value;
        }

        /// <summary>
        ///     32bit符号無し整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>32bit符号無し整数型の値</returns>
        public static explicit operator uint(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (uint)value._value;
        }

        /// <summary>
        ///     16bit符号付き整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>16bit符号付き整数型の値</returns>
        public static explicit operator short(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (short)value._value;
        }

        /// <summary>
        ///     16bit符号無し整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>16bit符号無し整数型の値</returns>
        public static explicit operator ushort(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (ushort)value._value;
        }

        /// <summary>
        ///     8bit符号付き整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>8bit符号付き整数型の値</returns>
        public static explicit operator sbyte(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (sbyte)value._value;
        }

        /// <summary>
        ///     8bit符号無し整数型の値に変換する
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <returns>8bit符号無し整数型の値</returns>
        public static explicit operator byte(BigFloat value)
        {
            if (value._stat != StatOption.Normal)
                throw new InvalidCastException();
            return (byte)value._value;
        }

        /// <summary>
        ///     XmlAttributeから数値を作成する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator BigFloat(XAttribute value)
        {
            // Parses the attribute text with surrounding whitespace, a leading sign and a decimal
            // point allowed, but no exponent, thousands separator or currency symbol, using
            // XmlTool.CultureInfoXsNumber as the provider. Text matching that provider's NaN or
            // infinity symbols becomes a special state, and unparseable text throws
            // FormatException. A null attribute is dereferenced here; the nullable overload is the
            // one that maps it to null.
            return Parse(value.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                      | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                XmlTool.CultureInfoXsNumber);
        }

        /// <summary>
        ///     XmlAttributeから数値を作成する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator BigFloat?(XAttribute value)
        {
            // A missing attribute yields null. A present one is parsed exactly as in the
            // non-nullable conversion, so bad text still throws FormatException.
            if (value == null)
                return null;
            return Parse(value.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                      | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                XmlTool.CultureInfoXsNumber);
        }


        #region インターフェース実装:IConvertible

        /// <summary>
        ///     型コードの取得
        /// </summary>
        /// <returns></returns>
        TypeCode IConvertible.GetTypeCode()
        {
            // Reports Double, so code that branches on the type code treats BigFloat like a
            // double-precision number.
            return TypeCode.Double;
        }

        /// <summary>
        ///     そのほかの型にキャストする
        /// </summary>
        /// <param name="conversionType"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // Dispatches to the explicit casts above, so the same rules apply. Special states
            // throw for BigDecimal, decimal and integer targets and map to NaN or infinity for
            // double and float. Any type not listed, string included, throws InvalidCastException.
            if (conversionType == typeof(BigFloat))
                return this;
            if (conversionType == typeof(BigDecimal))
                return (BigDecimal)this;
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
        ///     ブール型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            // Only _value is tested, and special states hold zero there, so NaN and both
            // infinities convert to false while any nonzero Normal value is true.
            return _value.Sign != 0;
        }

        /// <summary>
        ///     符号付き8bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            // Each numeric IConvertible member defers to the matching explicit cast and ignores
            // the provider.
            return (sbyte)this;
        }

        /// <summary>
        ///     符号無し8bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return (byte)this;
        }

        /// <summary>
        ///     符号付き16bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return (short)this;
        }

        /// <summary>
        ///     符号無し16bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return (ushort)this;
        }

        /// <summary>
        ///     符号付き32bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return (int)this;
        }

        /// <summary>
        ///     符号無し32bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return (uint)this;
        }

        /// <summary>
        ///     符号付き64bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return (long)this;
        }

        /// <summary>
        ///     符号無し64bit整数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return (ulong)this;
        }

        /// <summary>
        ///     単精度浮動小数点数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return (float)this;
        }

        /// <summary>
        ///     倍精度浮動小数点数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return (double)this;
        }

        /// <summary>
        ///     10進数型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return (decimal)this;
        }

        /// <summary>
        ///     日時型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            // DateTime and char have no numeric mapping here, so both of these members always
            // throw InvalidCastException.
            throw new InvalidCastException();
        }

        /// <summary>
        ///     文字型に変換する
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        #endregion

        #region パーサ
        /// <summary>
        ///     数値の構文
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <returns>数値</returns>
        public static BigFloat Parse(string s)
        {
            // The overloads without a style use NumberStyles.Float, and those without a provider
            // use the current culture, which is also what ToString() falls back to.
            return Parse(s, NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///     数値の構文
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <param name="style"></param>
        /// <returns>数値</returns>
        public static BigFloat Parse(string s, NumberStyles style)
        {
            return Parse(s, style, CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///     数値の構文
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <param name="provider"></param>
        /// <returns>数値</returns>
        public static BigFloat Parse(string s, IFormatProvider provider)
        {
            return Parse(s, NumberStyles.Float, provider);
        }

        /// <summary>
        ///     数値の構文
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <param name="style"></param>
        /// <param name="provider"></param>
        /// <returns>数値</returns>
        public static BigFloat Parse(string s, NumberStyles style, IFormatProvider provider)
        {
            BigFloat result;
            // All parsing goes through TryParse. A false result becomes FormatException, while
            // argument errors thrown by TryParse propagate unchanged.
            if (!TryParse(s, style, provider, out result))
                throw new FormatException();
            return result;
        }

        /// <summary>
        ///     構文が正しい場合は真が返る
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <param name="bigDecimal"></param>
        /// <returns></returns>
        public static bool TryParse(string s, out BigFloat bigDecimal)
        {
            return TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out bigDecimal);
        }

        /// <summary>
        ///     数値の構文解析を試みる
        /// </summary>
        /// <param name="s"></param>
        /// <param name="style"></param>
        /// <param name="provider"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParse(string s, NumberStyles style, IFormatProvider provider,
            out BigFloat result)
        {
            #region 注意 条件分岐処理はコピペしただけ 汎用性はないので、.NETの仕様が変更になったら、見直す必要がある
            // Null input throws ArgumentNullException rather than returning false.
            if (s == null)
                throw new ArgumentNullException();
            // AllowHexSpecifier combined with any sign, parentheses, decimal point, thousands,
            // exponent or currency flag is rejected as an invalid style. Hex on its own passes
            // this check but fails further down.
            if ((style & NumberStyles.AllowHexSpecifier) != 0 &&
                (style & (NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                          NumberStyles.AllowParentheses | NumberStyles.AllowDecimalPoint |
                          NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                          NumberStyles.AllowCurrencySymbol)) != 0)
                throw new ArgumentException();
            // The provider's NumberFormatInfo supplies the NaN and infinity symbols. A null
            // provider, or one that returns null, falls back to the current culture, and an object
            // of any other type from GetFormat throws InvalidCastException at the cast.
            NumberFormatInfo nfi = null;
            if (provider != null)
                nfi = (NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo));
            if (nfi == null)
                nfi = CultureInfo.CurrentCulture.NumberFormat;

            // result starts as the Normal Zero, so every early false return leaves a defined
            // value. The final BigDecimal branch then only has to fill in _value while the state
            // stays Normal.
            result = Zero;
            var i = 0;
            // An empty string returns false before the hex check is reached, so an empty string
            // with a hex style still returns false.
            if (s.Length <= i)
                return false;
            var ch1 = s[i++];

            // Hex parsing throws NotImplementedException for any non-empty input.
            if ((style & NumberStyles.AllowHexSpecifier) != 0)
                throw new NotImplementedException();

            // Leading whitespace is skipped only when the style allows it, and a string made
            // entirely of whitespace returns false. After the loop ch1 is the first non-space
            // character and i points one past it, so the symbol matches start at i − 1.
            if ((style & NumberStyles.AllowLeadingWhite) != 0)
                while (char.IsWhiteSpace(ch1))
                {
                    if (s.Length <= i)
                        return false;
                    ch1 = s[i++];
                }

            // ReSharper disable once SimplifyConditionalTernaryExpression
            var isPositiveInfinity = s.Length >= i + nfi.PositiveInfinitySymbol.Length - 1
                                     && string.CompareOrdinal(s, i - 1, nfi.PositiveInfinitySymbol, 0,
                                         nfi.PositiveInfinitySymbol.Length) == 0;
            // Each symbol test needs (i − 1) + symbol length ≤ s.Length, written as s.Length >= i
            // + length − 1, followed by a case-sensitive ordinal compare from i − 1. With the
            // invariant symbol "Infinity" and s = "  Infinity", ch1 is at index 2 and i = 3; 10 >=
            // 3 + 8 − 1 holds and the compare matches. The guards make the three flags exclusive,
            // so at most one symbol is consumed.
            var isNegativeInfinity = !isPositiveInfinity && s.Length >= i + nfi.NegativeInfinitySymbol.Length - 1
                                     && string.CompareOrdinal(s, i - 1, nfi.NegativeInfinitySymbol, 0,
                                         nfi.NegativeInfinitySymbol.Length) == 0;
            var isNaN = !isPositiveInfinity && !isNegativeInfinity && s.Length >= i + nfi.NaNSymbol.Length - 1
                                     && string.CompareOrdinal(s, i - 1, nfi.NaNSymbol, 0, nfi.NaNSymbol.Length) == 0;

            // Once a symbol has matched, i moves on by its length minus one, because its first
            // character was already consumed as ch1. In the example above i becomes 10, the end of
            // the string, and the parse succeeds.
            if (isPositiveInfinity || isNegativeInfinity || isNaN)
            {
                if (isPositiveInfinity)
                {
                    result = PositiveInfinity;
                    i += nfi.PositiveInfinitySymbol.Length - 1;
                }
                if (isNegativeInfinity)
                {
                    result = NegativeInfinity;
                    i += nfi.NegativeInfinitySymbol.Length - 1;
                }
                if (isNaN)
                {
                    result = NaN;
                    i += nfi.NaNSymbol.Length - 1;
                }

                // Anything after the symbol must be whitespace permitted by AllowTrailingWhite,
                // otherwise false is returned. For example, "NaN " succeeds when trailing white is
                // allowed, while "NaN1" fails. result already holds the special value when false
                // is returned.
                if (s.Length <= i)
                    return true;
                ch1 = s[i++];
                if ((style & NumberStyles.AllowTrailingWhite) != 0)
                    while (char.IsWhiteSpace(ch1))
                    {
                        if (s.Length <= i)
                            return true;
                        ch1 = s[i++];
                    }
                return false;
            }
            // Anything not starting with one of the three symbols is handed whole to
            // BigDecimal.TryParse with the original style and provider. It writes straight into
            // result._value, so the Normal state set above is kept.
            return BigDecimal.TryParse(s, style, provider, out result._value);
            #endregion
        }

        /// <summary>
        ///     文字列に変換
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The parameterless and single-argument forms pass null for the missing pieces, and
            // the double and BigDecimal formatting below receive them as they are.
            return ToString(null, null);
        }

        /// <summary>
        ///     文字列に変換
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            return ToString(null, provider);
        }

        /// <summary>
        ///     文字列に変換
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(string format)
        {
            return ToString(format, null);
        }

        /// <summary>
        ///     文字列に変換
        /// </summary>
        /// <param name="format"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider provider)
        {
            // Special states are formatted by double, so they come out as the provider's NaN and
            // infinity symbols, the same ones TryParse looks for. Any format string is applied to
            // them as it would be for a double.
            if (_stat == StatOption.NaN)
                return double.NaN.ToString(format, provider);
            if (_stat == StatOption.PositiveInfinity)
                return double.PositiveInfinity.ToString(format, provider);
            if (_stat == StatOption.NegativeInfinity)
                return double.NegativeInfinity.ToString(format, provider);
            return _value.ToString(format, provider);
        }

        /// <summary>
        ///     小数点を除いた桁数
        /// </summary>
        /// <returns></returns>
        public BigInteger TotalDigits()
        {
            // Special states report one digit here, and no fraction digits and a BigDecimal.Zero
            // epsilon below, so callers get fixed figures rather than ones derived from the
            // placeholder zero.
            if (_stat != StatOption.Normal)
                return BigInteger.One;
            return _value.TotalDigits();
        }

        /// <summary>
        ///     小数点以下の桁数
        /// </summary>
        /// <returns></returns>
        public BigInteger FractionDigits()
        {
            // Special states report zero fraction digits, and Normal values defer to BigDecimal.
            if (_stat != StatOption.Normal)
                return BigInteger.Zero;
            return _value.FractionDigits();
        }

        /// <summary>
        ///     誤差の小さな値に置き換えた値を返す
        /// </summary>
        /// <param name="precision"></param>
        /// <returns></returns>
        public BigDecimal Epsilon(BigInteger precision)
        {
            // Special states return BigDecimal.Zero, and Normal values pass precision unchanged to
            // BigDecimal.Epsilon.
            if (_stat != StatOption.Normal)
                return BigDecimal.Zero;
            return _value.Epsilon(precision);
        }
        #endregion

        /// <summary>
        ///     HashCodeを計算する
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this is (state hash × 397) XOR value hash,
            // which spreads the four states apart. Special states always hold zero in _value, so
            // equal specials hash alike, as Equals requires.
            return _stat.GetHashCode() * 397 ^ _value.GetHashCode();
        }
    }
}
