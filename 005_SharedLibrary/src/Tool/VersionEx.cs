/*
 * Represents a dotted version number of one to four non-negative components, kept in a fixed
 * four-slot array where -1 marks an absent component, so 1.2 and 1.2.0 stay distinct values.
 * Constructors, setters and the Length property keep absent slots only at the end, and fill any
 * skipped earlier slot with 0. Comparison and the relational operators treat an absent component
 * like 0, while Equals and GetHashCode compare the raw slots. The arithmetic operators, Round and
 * AddModulus build new instances. The Parse family reads separated text, fixed-width digit runs,
 * or the best version-like run found inside free text; the ToString overloads write values back
 * with a chosen separator or a fixed width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SharedLibrary.Tool
{
    public class VersionEx :
        ICloneable,
        IComparable,
        IComparable<VersionEx>,
        IEquatable<VersionEx>,
        IEnumerable<int>
    {
        /// <summary>
        /// Only the major component is present, at 0; the other three slots are absent, so it
        /// prints as "0".
        /// </summary>
        public static readonly VersionEx Zero = new VersionEx();
        /// <summary>
        /// Every slot holds int.MaxValue, so CompareTo finds no instance greater than this one.
        /// </summary>
        public static readonly VersionEx MaxVersion = new VersionEx(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);
        /// <summary>
        /// Matches a digit run, optionally followed by up to three more parts that must all use the
        /// same non-word, non-space separator. Group 2 captures that separator and the
        /// backreferences reuse it. Groups 1, 3 and 5 begin at the first, second and third
        /// separator, and SearchParse ranks matches by which of them succeeded. Digits after a
        /// separator may be empty, so "1." also matches.
        /// </summary>
        public static Regex RegexVersion = new Regex(@"\d+(([^\w\s])\d*((\2)\d*((\2)\d*)?)?)?", RegexOptions.Singleline | RegexOptions.Multiline);
        
        /// <summary>
        /// Slots hold major, minor, build and revision in that order. A negative value means the
        /// component is absent, and absent slots only ever follow present ones. The constructors
        /// and the Major setter keep major non-negative.
        /// </summary>
        private readonly int[] _version;

        public int Major
        {
            get
            {
                if (_version[0] <= 0)
                    return 0;
                else
                    return _version[0];
            }
            set
            {
                // Major can never be absent, so a negative value is rejected instead of being
                // treated as truncation like in the other setters.
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                _version[0] = value;
            }
        }
        public int Minor
        {
            // An absent minor reads as 0, so this getter cannot tell 1 from 1.0; use Length or the
            // indexer when that difference matters.
            get
            {
                if (_version[1] <= 0)
                    return 0;
                else
                    return _version[1];
            }
            set
            {
                // CheckSetValue truncates the version on a negative value, or fills gaps with 0
                // before storing a non-negative one.
                CheckSetValue(value, 1);
            }
        }
        public int Build
        {
            get
            {
                if (_version[2] <= 0)
                    return 0;
                else
                    return _version[2];
            }
            set
            {
                CheckSetValue(value, 2);
            }
        }
        public int Revision
        {
            get
            {
                if (_version[3] <= 0)
                    return 0;
                else
                    return _version[3];
            }
            set
            {
                CheckSetValue(value, 3);
            }
        }
        /// <summary>
        /// Returns the raw slot, so an absent component reads as -1. An index outside 0 to 3 throws
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public int this[int index]
        {
            get
            {
                return _version[index];
            }
        }
        public int Length
        {
            get
            {
                // Scans from revision down to the first present slot, which gives the component
                // count only because absent slots are always trailing.
                if (_version[3] >= 0)
                    return 4;
                if (_version[2] >= 0)
                    return 3;
                if (_version[1] >= 0)
                    return 2;
                return 1;
            }
            set
            {
                if (value < 1 || value > 4)
                    throw new ArgumentOutOfRangeException();

                // The first loop ends with i at value - 1, and the second loop continues from
                // there toward minor, stopping at the first slot that is already present.
                int i = 3;
                for (int ni = value - 1; i > ni; --i)
                {
                    if (_version[i] >= 0)
                        _version[i] = -1;
                }
                for (; i > 0; --i)
                {
                    if (_version[i] >= 0)
                        break;

                    _version[i] = 0;
                }
            }
        }

        public VersionEx()
        {
            // The parameterless form is the single-component version "0"; Parse starts from it so
            // that slots it never reaches stay absent.
            _version = new int[4] { 0, -1, -1, -1 };
        }

        public VersionEx(int major)
        {
            if (major < 0)
                throw new ArgumentOutOfRangeException();

            _version = new int[4];
            _version[0] = major;
            _version[1] = -1;
            _version[2] = -1;
            _version[3] = -1;
        }

        public VersionEx(int major, int minor)
        {
            if (major < 0)
                throw new ArgumentOutOfRangeException();

            _version = new int[4];
            _version[0] = major;
            if (minor >= 0)
            {
                _version[1] = minor;
            }
            else
            {
                _version[1] = -1;
            }
            _version[2] = -1;
            _version[3] = -1;
        }

        /// <summary>
        /// A build without a minor would leave a gap, so that combination throws ArgumentException;
        /// a negative build simply leaves the version at two components.
        /// </summary>
        public VersionEx(int major, int minor, int build)
        {
            if (major < 0)
                throw new ArgumentOutOfRangeException();

            _version = new int[4];
            _version[0] = major;
            if (minor < 0)
            {
                if (build >= 0)
                    throw new ArgumentException();

                _version[1] = -1;
            }
            else
            {
                _version[1] = minor;
                if (build >= 0)
                {
                    _version[2] = build;
                }
                else
                {
                    _version[2] = -1;
                }
            }
            _version[3] = -1;
        }

        /// <summary>
        /// Any given component following an absent one throws ArgumentException. Trailing negative
        /// arguments just shorten the version, so (1, 2, -1, -1) gives "1.2".
        /// </summary>
        public VersionEx(int major, int minor, int build, int revision)
        {
            if (major < 0)
                throw new ArgumentOutOfRangeException();

            _version = new int[4];
            _version[0] = major;
            if (minor < 0)
            {
                if (build >= 0 || revision >= 0)
                    throw new ArgumentException();

                _version[1] = -1;
            }
            else
            {
                _version[1] = minor;
                if (build < 0)
                {
                    if (revision >= 0)
                        throw new ArgumentException();

                    _version[2] = -1;
                }
                else
                {
                    _version[2] = build;
                    if (revision >= 0)
                    {
                        _version[3] = revision;
                    }
                    else
                    {
                        _version[3] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Copies through the setters in order, so a negative source slot truncates the new version
        /// through CheckSetValue. A null other throws NullReferenceException when its array is
        /// read.
        /// </summary>
        public VersionEx(VersionEx other)
        {
            _version = new int[4];
            Major = other._version[0];
            Minor = other._version[1];
            Build = other._version[2];
            Revision = other._version[3];
        }

        /// <summary>
        /// A negative value marks pos and every later slot absent. A non-negative value written
        /// into an absent slot first sets each absent slot before it to 0, walking back to the
        /// first present one. Example: "1" with Build set to 5 becomes "1.0.5".
        /// </summary>
        private void CheckSetValue(int value, int pos)
        {
            if (value < 0)
            {
                for (int i = pos;i < 4; i++)
                    _version[i] = -1;
            }
            else
            {
                if (_version[pos] < 0)
                {
                    for (int i = pos - 1; i >= 0; i--)
                    {
                        if (_version[i] >= 0)
                            break;
                        
                        _version[i] = 0;
                    }
                }
            }
            _version[pos] = value;
        }

        public object Clone()
        {
            // The copy constructor allocates a new array, so the clone shares no state with this
            // instance.
            return new VersionEx(this);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VersionEx))
                return false;

            return Equals((VersionEx)obj);
        }

        public bool Equals(VersionEx obj)
        {
            // Compares raw slots, so "1" and "1.0" are unequal here even though == and CompareTo
            // report them equal.
            return _version[0] == obj._version[0]
                && _version[1] == obj._version[1]
                && _version[2] == obj._version[2]
                && _version[3] == obj._version[3];
        }
        
        public override int GetHashCode()
        {
            // Uses the same raw slots as Equals, so equal instances always hash alike.
            return (((_version[0] * 397) ^ _version[1]) * 397 ^ _version[2]) * 397 ^ _version[3];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields major, then each following component up to the first absent slot, which gives
            // Length values in total.
            yield return _version[0];
            for (int i = 1; i < 4; i++)
            {
                if (_version[i] < 0)
                    yield break;
                yield return _version[i];
            }
        }

        IEnumerator<int> IEnumerable<int>.GetEnumerator()
        {
            yield return _version[0];
            for (int i = 1; i < 4; i++)
            {
                if (_version[i] < 0)
                    yield break;
                yield return _version[i];
            }
        }

        /// <summary>
        /// Puts null before any instance and treats two nulls as equal. This is what lets the
        /// operators, Min and Max take null operands; only obj1 is cast, and obj2 goes through
        /// CompareTo(VersionEx).
        /// </summary>
        private static int CompareTo(object obj1, object obj2)
        {
            if (obj1 == null)
            {
                if (obj2 == null)
                    return 0;

                return -1;
            }
            if (obj2 == null)
                return 1;
            
            return ((VersionEx)obj1).CompareTo(obj2 as VersionEx);
        }
        public int CompareTo(object version)
        {
            // Null and any non-VersionEx object sort before this instance.
            if (!(version is VersionEx))
                return 1;

            return CompareTo(version as VersionEx);
        }
        /// <summary>
        /// Walks the slots from major down. Both absent ends the walk as equal, and an absent slot
        /// facing 0 moves on to the next slot. Example: 1.0 against 1 goes on past minor and
        /// returns 0 at build, while 1.0.1 against 1 returns 1 at build.
        /// </summary>
        public int CompareTo(VersionEx version)
        {
            if ((object)version == null)
                return 1;

            for (int i = 0; i < 4; i++)
            {
                int me = _version[i];
                int he = version._version[i];

                if (he < 0)
                {
                    if (me < 0)
                        return 0;
                    if (me > 0)
                        return 1;
                }
                else
                {
                    if (me < 0)
                    {
                        if (he > 0)
                            return -1;
                        continue;
                    }

                    if (me < he)
                        return -1;
                    if (me > he)
                        return 1;
                }
            }

            return 0;
        }
        public static bool operator ==(VersionEx v1, VersionEx v2)
        {
            // Goes through CompareTo rather than Equals, so null == null is true and 1 == 1.0 is
            // true.
            return CompareTo(v1, v2) == 0;
        }
        public static bool operator !=(VersionEx v1, VersionEx v2)
        {
            return CompareTo(v1, v2) != 0;
        }
        public static bool operator >(VersionEx v1, VersionEx v2)
        {
            return CompareTo(v1, v2) > 0;
        }
        public static bool operator >=(VersionEx v1, VersionEx v2)
        {
            return CompareTo(v1, v2) >= 0;
        }
        public static bool operator <(VersionEx v1, VersionEx v2)
        {
            return CompareTo(v1, v2) < 0;
        }
        public static bool operator <=(VersionEx v1, VersionEx v2)
        {
            return CompareTo(v1, v2) <= 0;
        }
        
        public static VersionEx Min(VersionEx v1, VersionEx v2)
        {
            // On a tie, Min returns v1 and Max returns v2.
            if (CompareTo(v1, v2) > 0)
                return v2;
            return v1;
        }
        public static VersionEx Max(VersionEx v1, VersionEx v2)
        {
            if (CompareTo(v1, v2) > 0)
                return v1;
            return v2;
        }

        public static VersionEx operator ++(VersionEx v)
        {
            if (v._version[3] >= 0)
            {
                if (v._version[3] == int.MaxValue)
                    throw new ArgumentOutOfRangeException();

                return new VersionEx(v._version[0], v._version[1], v._version[2], v._version[3] + 1);
            }
            if (v._version[2] >= 0)
            {
                if (v._version[2] == int.MaxValue)
                    throw new ArgumentOutOfRangeException();

                return new VersionEx(v._version[0], v._version[1], v._version[2] + 1);
            }
            if (v._version[1] >= 0)
            {
                if (v._version[1] == int.MaxValue)
                    throw new ArgumentOutOfRangeException();

                return new VersionEx(v._version[0], v._version[1] + 1);
            }

            if (v._version[0] == int.MaxValue)
                throw new ArgumentOutOfRangeException();

            return new VersionEx(v._version[0] + 1);
        }
        /// <summary>
        /// Decrements the last present component without borrowing from earlier ones. If that
        /// component is 0 it throws, so 1.2.0 cannot be decremented while 1.2 becomes 1.1; a
        /// major-only 0 reaches the final throw.
        /// </summary>
        public static VersionEx operator --(VersionEx v)
        {
            if (v._version[3] > 0)
            {
                return new VersionEx(v._version[0], v._version[1], v._version[2], v._version[3] - 1);
            }
            if (v._version[3] == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (v._version[2] > 0)
            {
                return new VersionEx(v._version[0], v._version[1], v._version[2] - 1);
            }
            if (v._version[2] == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (v._version[1] > 0)
            {
                return new VersionEx(v._version[0], v._version[1] - 1);
            }
            if (v._version[1] == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (v._version[0] > 0)
            {
                return new VersionEx(v._version[0] - 1);
            }

            throw new ArgumentOutOfRangeException();
        }

        public VersionEx Round()
        {
            if (_version[3] > 0)
            {
                return new VersionEx(this);
            }
            if (_version[2] > 0)
            {
                return new VersionEx(_version[0], _version[1], _version[2]);
            }
            if (_version[1] > 0)
            {
                return new VersionEx(_version[0], _version[1]);
            }

            return new VersionEx(_version[0]);
        }

        /// <summary>
        /// Adds component by component starting from a copy of v1. A slot present in v2 but absent
        /// in v1 takes v2's value, and the loop stops where both are absent. Example: 1 + 0.0.5
        /// gives 1.0.5, and 1.2.3 + 0.1 gives 1.3.3.
        /// </summary>
        public static VersionEx operator +(VersionEx v1, VersionEx v2)
        {
            VersionEx v = new VersionEx(v1);
            v._version[0] += v2._version[0];
            for (int i = 1; i < 4; i++)
            {
                if (v2._version[i] >= 0)
                {
                    if (v._version[i] >= 0)
                    {
                        v._version[i] += v2._version[i];
                    }
                    else
                    {
                        v._version[i] = v2._version[i];
                    }
                }
                else if (v._version[i] < 0)
                    break;
            }

            return v;
        }
        /// <summary>
        /// Subtracts component by component and throws as soon as any slot goes negative. A
        /// component present only in v2 is negated, so it passes only when it is 0. Example: 1.5 -
        /// 0.2 gives 1.3, while 1 - 0.0.3 throws at build.
        /// </summary>
        public static VersionEx operator -(VersionEx v1, VersionEx v2)
        {
            VersionEx v = new VersionEx(v1);
            v._version[0] -= v2._version[0];
            if (v._version[0] < 0)
                throw new ArgumentOutOfRangeException();

            for (int i = 1; i < 4; i++)
            {
                if (v2._version[i] >= 0)
                {
                    if (v._version[i] >= 0)
                    {
                        v._version[i] -= v2._version[i];
                    }
                    else
                    {
                        v._version[i] = -v2._version[i];
                    }
                    if (v._version[i] < 0)
                        throw new ArgumentOutOfRangeException();
                }
                else if (v._version[i] < 0)
                    break;

            }

            return v;
        }

        /// <summary>
        /// Adds value to the last present component, then carries or borrows in base mod toward
        /// major; major itself is never reduced mod. Example: 1.2.9 plus 3 with mod 10 gives 1.3.2.
        /// A mod of 2 or less throws.
        /// </summary>
        public VersionEx AddModulus(int value, int mod)
        {
            if (mod <= 2)
                throw new ArgumentOutOfRangeException();

            int len = Length - 1;
            VersionEx S = new VersionEx(this);
            S._version[len] += value;
            for (int i = len; i >= 1; i--)
            {
                if (S._version[i] >= mod)
                {
                    S._version[i - 1] += S._version[i] / mod;
                    S._version[i] = S._version[i] % mod;
                }
                else if (S._version[i] < 0)
                {
                    // Borrows enough to bring the slot back into 0 to mod-1. Example: 1.0.1 minus
                    // 3 with mod 10 sets build to -2, borrows 1 from minor and leaves build 8;
                    // minor -1 then borrows from major and becomes 9, giving 0.9.8.
                    S._version[i - 1] += ((S._version[i] + 1) / mod) - 1;
                    S._version[i] = ((S._version[i] % mod) + mod) % mod;
                }
            }
            // A borrow that runs past major, for example 0.0 minus 1, throws a plain Exception.
            if (S._version[0] < 0)
                throw new Exception();

            return S;
        }
        public VersionEx SubModulus(int value, int mod)
        {
            return AddModulus(-value, mod);
        }

        public override string ToString()
        {
            // Uses the first character of the current culture's decimal separator, so the same
            // value can print as "1.2" or "1,2" depending on the locale.
            return ToString(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
        }
        public string ToString(CultureInfo c)
        {
            return ToString(c.NumberFormat.NumberDecimalSeparator[0], c);
        }
        public string ToString(char separator)
        {
            return ToString(separator, CultureInfo.CurrentCulture);
        }
        public string ToString(char separator, CultureInfo c)
        {
            // A digit separator would blend into the numbers, so it is rejected.
            if (char.IsDigit(separator))
                throw new ArgumentException();

            // Only major is formatted with c; the later components go through
            // StringBuilder.Append(int). Output stops at the first absent slot.
            StringBuilder version = new StringBuilder(_version[0].ToString(c));
            for (int i = 1; i < 4 && _version[i] >= 0; i++)
            {
                version.Append(separator);
                version.Append(_version[i]);
            }
            return version.ToString();
        }

        public string ToString(int lengthPerValue)
        {
            return ToString(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], lengthPerValue, CultureInfo.CurrentCulture);
        }
        public string ToString(int lengthPerValue, CultureInfo c)
        {
            return ToString(c.NumberFormat.NumberDecimalSeparator[0], lengthPerValue, c);
        }
        public string ToString(char? separator, int lengthPerValue)
        {
            return ToString(separator, lengthPerValue, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Pads each component on the left with the culture's zero string to lengthPerValue. With a
        /// null separator the padded components are simply joined, so 1.23 at width 3 gives
        /// "001023".
        /// </summary>
        public string ToString(char? separator, int lengthPerValue, CultureInfo c)
        {
            if (separator != null && char.IsDigit((char)separator))
                throw new ArgumentException();

            if (lengthPerValue <= 0)
                throw new ArgumentOutOfRangeException();

            string null_str = 0.ToString(c);
            string val_str = _version[0].ToString(c);

            StringBuilder version = new StringBuilder();
            for (int i = 0; i + val_str.Length < lengthPerValue; i++)
            {
                version.Append(null_str);
            }

            // Without a separator, a component wider than lengthPerValue would shift every later
            // field, so it throws FormatException. With a separator, such a component is written
            // at its full length.
            if (separator == null && val_str.Length > lengthPerValue)
                throw new FormatException();
            version.Append(val_str);
            for (int i = 1; i < 4; i++)
            {
                if (_version[i] < 0)
                    break;

                if (separator != null)
                    version.Append(separator.Value);

                val_str = _version[i].ToString(c);
                for (int ai = 0; ai + val_str.Length < lengthPerValue; ai++)
                {
                    version.Append(null_str);
                }

                if (separator == null && val_str.Length > lengthPerValue)
                    throw new FormatException();
                version.Append(val_str);
            }
            return version.ToString();
        }

        public static VersionEx Parse(string text, IFormatProvider provider)
        {
            // Takes the separator from the provider's NumberFormatInfo decimal separator, so the
            // provider must supply one.
            return Parse(text, ((NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo)))
                .NumberDecimalSeparator[0],
                provider);
        }
        public static VersionEx Parse(string text, char separator)
        {
            return Parse(text, separator, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Splits on separator by hand, up to four components, and parses each piece with
        /// int.Parse. An empty piece throws FormatException: a leading or doubled separator is
        /// caught here, and a trailing one reaches int.Parse as an empty string. Negative numbers
        /// throw OverflowException.
        /// </summary>
        public static VersionEx Parse(string text, char separator, IFormatProvider provider)
        {
            if (text == null)
                throw new ArgumentNullException();

            if (text.Length == 0)
                throw new FormatException();

            if (char.IsDigit(separator))
                throw new ArgumentException();

            if (provider == null)
                throw new ArgumentNullException();

            VersionEx version = new VersionEx();

            int idx = 0;
            int idx_nxt = text.IndexOf(separator, idx);
            if (idx_nxt < 0)
            {
                version._version[0] = int.Parse(text.Substring(idx, text.Length - idx), provider);
                if (version._version[0] < 0)
                    throw new OverflowException();
                return version;
            }

            if (idx_nxt == idx)
                throw new FormatException();

            version._version[0] = int.Parse(text.Substring(idx, idx_nxt), provider);
            if (version._version[0] < 0)
                throw new OverflowException();
            idx = idx_nxt + 1;
            idx_nxt = text.IndexOf(separator, idx);
            if (idx_nxt < 0)
            {
                version._version[1] = int.Parse(text.Substring(idx, text.Length - idx), provider);
                if (version._version[1] < 0)
                    throw new OverflowException();
                return version;
            }

            if (idx_nxt == idx)
                throw new FormatException();

            version._version[1] = int.Parse(text.Substring(idx, idx_nxt - idx), provider);
            if (version._version[1] < 0)
                throw new OverflowException();
            idx = idx_nxt + 1;
            idx_nxt = text.IndexOf(separator, idx);
            if (idx_nxt < 0)
            {
                version._version[2] = int.Parse(text.Substring(idx, text.Length - idx), provider);
                if (version._version[2] < 0)
                    throw new OverflowException();
                return version;
            }

            if (idx_nxt == idx)
                throw new FormatException();

            version._version[2] = int.Parse(text.Substring(idx, idx_nxt - idx), provider);
            if (version._version[2] < 0)
                throw new OverflowException();
            idx = idx_nxt + 1;
            // The fourth piece takes the rest of the text, so any further separator ends up inside
            // the string given to int.Parse.
            version._version[3] = int.Parse(text.Substring(idx), provider);
            if (version._version[3] < 0)
                throw new OverflowException();

            return version;
        }

        public static VersionEx Parse(string text, int valuesize)
        {
            return Parse(text, valuesize, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Reads fixed-width components: the text must hold one to four whole chunks of valuesize
        /// characters. Example: "010203" with valuesize 2 gives 1.2.3.
        /// </summary>
        public static VersionEx Parse(string text, int valuesize, IFormatProvider provider)
        {
            if (text == null)
                throw new ArgumentNullException();

            if (valuesize <= 0)
                throw new ArgumentException();

            if (text.Length < valuesize
                || valuesize * 4 < text.Length
                || text.Length % valuesize != 0)
                throw new FormatException();

            if (provider == null)
                throw new ArgumentNullException();

            VersionEx version = new VersionEx();

            version._version[0] = int.Parse(text.Substring(0, valuesize), provider);
            if (text.Length <= valuesize)
                return version;

            version._version[1] = int.Parse(text.Substring(valuesize, valuesize), provider);
            if (text.Length <= valuesize * 2)
                return version;

            version._version[2] = int.Parse(text.Substring(valuesize * 2, valuesize), provider);
            if (text.Length <= valuesize * 3)
                return version;

            version._version[3] = int.Parse(text.Substring(valuesize * 3, valuesize), provider);
            return version;
        }

        public static bool TryParse(string text, out VersionEx version)
        {
            return TryParse(text, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], CultureInfo.CurrentCulture, out version);
        }
        public static bool TryParse(string text, IFormatProvider provider, out VersionEx version)
        {
            return TryParse(text, ((NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo)))
                .NumberDecimalSeparator[0],
                provider,
                out version);
        }
        public static bool TryParse(string text, char separator, out VersionEx version)
        {
            return TryParse(text, separator, CultureInfo.CurrentCulture, out version);
        }
        public static bool TryParse(string text, char separator, IFormatProvider provider, out VersionEx version)
        {
            // Any exception from Parse yields false and a fresh "0" instance instead of
            // propagating.
            try
            {
                version = Parse(text, separator, provider);
            }
            catch
            {
                version = new VersionEx();
                return false;
            }
            return true;
        }
        public static bool TryParse(string text, int valuesize, out VersionEx version)
        {
            return TryParse(text, valuesize, CultureInfo.CurrentCulture, out version);
        }
        public static bool TryParse(string text, int valuesize, IFormatProvider provider, out VersionEx version)
        {
            try
            {
                version = Parse(text, valuesize, provider);
            }
            catch
            {
                version = new VersionEx();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans the text for every match of RegexVersion and keeps the one with the most
        /// separators. That match is parsed with its own separator; a separator-free run is split
        /// into fixed-width chunks or read as a single major. Text with no digits throws
        /// ArgumentException.
        /// </summary>
        public static VersionEx SearchParse(string text)
        {
            if (text == null)
                throw new ArgumentNullException();

            Match max_match = null;
            int max_matchRank = -1;
            int index = 0;
            // The next search resumes just after the last separator matched, or after the whole
            // match when it has none, so runs that overlap earlier matches are tried too.
            for (Match m = RegexVersion.Match(text, index); m.Success; m = RegexVersion.Match(text, index))
            {
                int mRank;
                if (m.Groups[5].Success)
                {
                    index = m.Groups[5].Index + 1;
                    mRank = 3;
                }
                else if (m.Groups[3].Success)
                {
                    index = m.Groups[3].Index + 1;
                    mRank = 2;
                }
                else if (m.Groups[1].Success)
                {
                    index = m.Groups[1].Index + 1;
                    mRank = 1;
                }
                else
                {
                    index = m.Index + m.Length;
                    mRank = 0;
                }
                // The strict comparison keeps the earliest match among those with the same rank.
                if (mRank > max_matchRank)
                {
                    max_match = m;
                    max_matchRank = mRank;
                }
            }
            if (max_match == null)
                throw new ArgumentException();

            if (max_matchRank > 0)
                return Parse(max_match.Value.TrimEnd(max_match.Groups[2].Value[0]), max_match.Groups[2].Value[0]);
            
            // A separator-free run of six or more digits is split into two to four equal chunks,
            // trying the smallest width from 2 upward. Example: "010203" becomes 1.2.3, and
            // "123456" becomes 12.34.56.
            if (max_match.Value.Length >= 6)
            {
                for (int i = 2; i <= max_match.Value.Length / 2; i++)
                {
                    for (int version_len = 2; version_len <= 4 && version_len * i <= max_match.Value.Length; version_len++)
                    {
                        if (i * version_len == max_match.Value.Length)
                            return Parse(max_match.Value, i);
                    }
                }
            }

            // Shorter runs, and runs no width divides into two to four chunks, become a
            // single-component version; "12345" gives 12345.
            return new VersionEx(int.Parse(max_match.Value));
        }

        public static explicit operator VersionEx(XAttribute value)
        {
            if (value == null)
                return null;

            // Always splits on '.', whatever the culture's decimal separator, though the numbers
            // are parsed with the current culture. A null attribute maps to null.
            return Parse((string)value, '.');
        }

        public static implicit operator VersionEx(System.Version value)
        {
            if (value == null)
                return null;

            // System.Version reports -1 for an undefined Build or Revision, which lands directly
            // in the absent-slot encoding.
            return new VersionEx(value.Major, value.Minor, value.Build, value.Revision);
        }
    }
}
