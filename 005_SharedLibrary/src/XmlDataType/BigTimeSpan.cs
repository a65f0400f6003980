/*
 * Represents a signed duration as a count of 100-nanosecond TimeSpan ticks held in a BigDecimal,
 * so it can go beyond TimeSpan's long range and can hold fractional ticks. Constructors, From
 * factories, arithmetic and conversions all reduce their inputs to Ticks. Every component, total,
 * comparison and hash is derived from that one value. Text uses XML Schema-style ISO 8601 duration
 * strings: TryParse reads them through RegDuration and the ToString methods write them. Both
 * directions treat a year as 365 days and a month as 30 days.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;


namespace SharedLibrary.XmlDataType
{
    [Serializable]
    public struct BigTimeSpan : IComparable, IComparable<BigTimeSpan>, IEquatable<BigTimeSpan>
    {
        public BigTimeSpan(BigDecimal ticks)
            : this()
        {
            Ticks = ticks;
        }
        /// <summary>
        /// Each unit is scaled by its TimeSpan tick count and the products are summed. For example,
        /// (1, 30, 0) gives 36,000,000,000 + 18,000,000,000 = 54,000,000,000 ticks. Inputs are not
        /// range-checked, so 90 minutes is accepted and equals 1 hour 30.
        /// </summary>
        public BigTimeSpan(int hours, int minutes, int seconds)
            : this()
        {
            Ticks = hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond;
        }
        public BigTimeSpan(long days, int hours, int minutes, int seconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond;
        }
        /// <summary>
        /// Same sum as the long overload, but days is a BigInteger, so the day term is multiplied
        /// in BigInteger arithmetic.
        /// </summary>
        public BigTimeSpan(BigInteger days, int hours, int minutes, int seconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond;
        }
        public BigTimeSpan(long days, int hours, int minutes, int seconds, int milliseconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond + milliseconds * TimeSpan.TicksPerMillisecond;
        }
        public BigTimeSpan(BigInteger days, int hours, int minutes, int seconds, int milliseconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond + milliseconds * TimeSpan.TicksPerMillisecond;
        }
        /// <summary>
        /// Milliseconds as BigDecimal allow fractions of a millisecond; 0.5 ms adds 5,000 ticks.
        /// </summary>
        public BigTimeSpan(long days, int hours, int minutes, int seconds, BigDecimal milliseconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond + milliseconds * TimeSpan.TicksPerMillisecond;
        }
        public BigTimeSpan(BigInteger days, int hours, int minutes, int seconds, BigDecimal milliseconds)
            : this()
        {
            Ticks = days * TimeSpan.TicksPerDay + hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute + seconds * TimeSpan.TicksPerSecond + milliseconds * TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// This is the only stored state; it may be negative and need not be a whole number. The
        /// setter is private, so every operation returns a new instance rather than changing this
        /// one.
        /// </summary>
        public BigDecimal Ticks { get; private set; }
        /// <summary>
        /// BigInteger division truncates toward zero, so a span of minus one and a half days gives
        /// -1, not -2.
        /// </summary>
        public BigInteger Days { get { return (BigInteger)Ticks / TimeSpan.TicksPerDay; } }
        /// <summary>
        /// Hours within the current day: total whole hours minus whole days times 24. For 1 day 5
        /// hours, Ticks / TicksPerHour is 29 and days * 24 is 24, giving 5. For negative spans both
        /// parts truncate toward zero, so the result carries the span's sign (-5).
        /// </summary>
        public int Hours
        {
            get
            {
                BigInteger wholeUnits;

                wholeUnits = (BigInteger)Ticks / TimeSpan.TicksPerDay;
                wholeUnits *= 24;
                return (int)((BigInteger)Ticks / TimeSpan.TicksPerHour - wholeUnits);
            }
        }
        /// <summary>
        /// Same pattern one level down: whole minutes minus whole hours times 60, giving 0 to 59
        /// for positive spans.
        /// </summary>
        public int Minutes
        {
            get
            {
                BigInteger wholeUnits;

                wholeUnits = (BigInteger)Ticks / TimeSpan.TicksPerHour;
                wholeUnits *= 60;
                return (int)((BigInteger)Ticks / TimeSpan.TicksPerMinute - wholeUnits);
            }
        }
        /// <summary>
        /// Whole seconds minus whole minutes times 60.
        /// </summary>
        public int Seconds
        {
            get
            {
                BigInteger wholeUnits;

                wholeUnits = (BigInteger)Ticks / TimeSpan.TicksPerMinute;
                wholeUnits *= 60;
                return (int)((BigInteger)Ticks / TimeSpan.TicksPerSecond - wholeUnits);
            }
        }
        /// <summary>
        /// Whole milliseconds minus whole seconds times 1000. Anything finer than a millisecond is
        /// dropped here, unlike in TotalMilliseconds.
        /// </summary>
        public int Milliseconds
        {
            get
            {
                BigInteger wholeUnits;

                wholeUnits = (BigInteger)Ticks / TimeSpan.TicksPerSecond;
                wholeUnits *= 1000;
                return (int)((BigInteger)Ticks / TimeSpan.TicksPerMillisecond - wholeUnits);
            }
        }
        /// <summary>
        /// The Total properties divide the BigDecimal Ticks directly, without the whole-number cast
        /// used by Days and the component properties, so partial units stay in the quotient.
        /// </summary>
        public BigDecimal TotalDays { get { return Ticks / TimeSpan.TicksPerDay; } }
        public BigDecimal TotalHours { get { return Ticks / TimeSpan.TicksPerHour; } }
        public BigDecimal TotalMinutes { get { return Ticks / TimeSpan.TicksPerMinute; } }
        public BigDecimal TotalSeconds { get { return Ticks / TimeSpan.TicksPerSecond; } }
        public BigDecimal TotalMilliseconds { get { return Ticks / TimeSpan.TicksPerMillisecond; } }
        /// <summary>
        /// Add and the binary + are equivalent; both sum the two tick counts into a new instance.
        /// </summary>
        public BigTimeSpan Add(BigTimeSpan ts)
        {
            return new BigTimeSpan(Ticks + ts.Ticks);
        }
        public static BigTimeSpan operator +(BigTimeSpan t1, BigTimeSpan t2)
        {
            return new BigTimeSpan(t1.Ticks + t2.Ticks);
        }
        public BigTimeSpan Subtract(BigTimeSpan ts)
        {
            return new BigTimeSpan(Ticks - ts.Ticks);
        }
        public static BigTimeSpan operator -(BigTimeSpan t1, BigTimeSpan t2)
        {
            return new BigTimeSpan(t1.Ticks - t2.Ticks);
        }
        /// <summary>
        /// Unary plus returns a copy with the same Ticks.
        /// </summary>
        public static BigTimeSpan operator +(BigTimeSpan t)
        {
            return new BigTimeSpan(t.Ticks);
        }
        public BigTimeSpan Negate()
        {
            return new BigTimeSpan(-Ticks);
        }
        public static BigTimeSpan operator -(BigTimeSpan t)
        {
            return new BigTimeSpan(-t.Ticks);
        }
        /// <summary>
        /// Returns the length of the span with the sign dropped.
        /// </summary>
        public BigTimeSpan Duration()
        {
            return new BigTimeSpan(BigDecimal.Abs(Ticks));
        }
        /// <summary>
        /// The double is converted to BigDecimal before scaling, so the multiplication is not done
        /// in double. For example, FromHours(1.5) yields 54,000,000,000 ticks.
        /// </summary>
        public static BigTimeSpan FromDays(double value)
        {
            return new BigTimeSpan((BigDecimal)value * TimeSpan.TicksPerDay);
        }
        public static BigTimeSpan FromHours(double value)
        {
            return new BigTimeSpan((BigDecimal)value * TimeSpan.TicksPerHour);
        }
        public static BigTimeSpan FromMinutes(double value)
        {
            return new BigTimeSpan((BigDecimal)value * TimeSpan.TicksPerMinute);
        }
        public static BigTimeSpan FromSeconds(double value)
        {
            return new BigTimeSpan((BigDecimal)value * TimeSpan.TicksPerSecond);
        }
        public static BigTimeSpan FromMilliseconds(double value)
        {
            return new BigTimeSpan((BigDecimal)value * TimeSpan.TicksPerMillisecond);
        }
        #region Comparison Member
        public int CompareTo(BigTimeSpan value)
        {
            return Ticks.CompareTo(value.Ticks);
        }
        /// <summary>
        /// Null sorts before any BigTimeSpan (the method returns 1). Any other non-BigTimeSpan type
        /// throws rather than being compared.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is BigTimeSpan)) throw new ArgumentException("Object must be of type BigTimeSpan");
            return CompareTo((BigTimeSpan)obj);
        }
        public static int Compare(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.CompareTo(t2);
        }
        #endregion

        #region Equals Member
        public bool Equals(BigTimeSpan other)
        {
            return Ticks.Equals(other.Ticks);
        }
        /// <summary>
        /// Null or a different type is never equal. A boxed BigTimeSpan is compared by Ticks
        /// through the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            return
                obj == null ? false :
                !(obj is BigTimeSpan) ? false :
                Equals((BigTimeSpan)obj);
        }
        public static bool Equals(BigTimeSpan first, BigTimeSpan second)
        {
            return first.Equals(second);
        }
        public static bool operator ==(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks == t2.Ticks;
        }
        public static bool operator !=(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks != t2.Ticks;
        }
        public static bool operator <=(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks <= t2.Ticks;
        }
        public static bool operator <(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks < t2.Ticks;
        }
        public static bool operator >(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks > t2.Ticks;
        }
        public static bool operator >=(BigTimeSpan t1, BigTimeSpan t2)
        {
            return t1.Ticks >= t2.Ticks;
        }
        #endregion


        public static readonly BigTimeSpan Zero = new BigTimeSpan(BigDecimal.Zero);
        /// <summary>
        /// The pattern is anchored to the whole string and allows XML whitespace (tab, LF, CR,
        /// space) on either side. Groups: 2 is the minus sign, 3/4 years, 5/6 months, 7/8 days, 9
        /// the T part, 10/11 hours, 12/13 minutes, and 14/15 seconds with an optional fraction.
        /// Every field is optional here, so TryParse must reject a match that has no field.
        /// </summary>
        public static readonly Regex RegDuration = new Regex(@"^[\u0009\u000A\u000D\u0020]*((-)?P((\d+)Y)?((\d+)M)?((\d+)D)?(T((\d+)H)?((\d+)M)?((\d+(\.\d+)?)S)?)?)[\u0009\u000A\u000D\u0020]*$");
        /// <summary>
        /// Throws FormatException for null or any text that TryParse rejects.
        /// </summary>
        public static BigTimeSpan Parse(string input)
        {
            BigTimeSpan bigTimeSpan;

            if (TryParse(input, out bigTimeSpan))
                return bigTimeSpan;
            throw new FormatException();
        }
        public static bool TryParse(string input, out BigTimeSpan bigTimeSpan)
        {
            Match match;
            BigDecimal ticks;

            // Null yields the default value and false instead of throwing.
            if (input == null)
            {
                bigTimeSpan = new BigTimeSpan();
                return false;
            }
            match = RegDuration.Match(input);
            // A match is refused when it has no Y, M or D and either no T or a T with no H, M or
            // S. So "P" and "PT" fail even though the regex accepts them.
            if (!match.Success || (!match.Groups[3].Success && !match.Groups[5].Success && !match.Groups[7].Success &&
                (!match.Groups[9].Success || (!match.Groups[10].Success && !match.Groups[12].Success && !match.Groups[14].Success))))
            {
                bigTimeSpan = new BigTimeSpan();
                return false;
            }

            // Fields are summed in ticks using fixed lengths: a year is 365 days and a month 30
            // days, matching the ToString methods. Only seconds are parsed as BigDecimal, since
            // only they may carry a fraction. Example: "-P1DT0.5S" gives 864,000,000,000 +
            // 5,000,000 ticks, which is then negated.
            ticks = BigDecimal.Zero;
            if (match.Groups[3].Success)
                ticks += (BigDecimal)(BigInteger.Parse(match.Groups[4].Value) * TimeSpan.TicksPerDay * 365);
            if (match.Groups[5].Success)
                ticks += (BigDecimal)(BigInteger.Parse(match.Groups[6].Value) * TimeSpan.TicksPerDay * 30);
            if (match.Groups[7].Success)
                ticks += (BigDecimal)(BigInteger.Parse(match.Groups[8].Value) * TimeSpan.TicksPerDay);
            if (match.Groups[9].Success)
            {
                if (match.Groups[10].Success)
                    ticks += (BigDecimal)(BigInteger.Parse(match.Groups[11].Value) * TimeSpan.TicksPerHour);
                if (match.Groups[12].Success)
                    ticks += BigInteger.Parse(match.Groups[13].Value) * TimeSpan.TicksPerMinute;
                if (match.Groups[14].Success)
                    ticks += BigDecimal.Parse(match.Groups[15].Value) * TimeSpan.TicksPerSecond;
            }
            // The sign applies to the whole duration, not to individual fields.
            if (match.Groups[2].Success)
                bigTimeSpan = new BigTimeSpan(-ticks);
            else
                bigTimeSpan = new BigTimeSpan(ticks);
            return true;
        }
        /// <summary>
        /// Defaults to the full form with years, months, days and time.
        /// </summary>
        public override string ToString()
        {
            return ToStringYearMonthDayTime();
        }
        /// <summary>
        /// Writes only years and months; anything shorter than a 30-day month is dropped. Zero
        /// gives "P0D".
        /// </summary>
        public string ToStringYearMonth()
        {
            StringBuilder stringBuilder;
            BigDecimal ticks;
            BigInteger value;

            if (Ticks.Sign == 0)
                return "P0D";
            stringBuilder = new StringBuilder();
            ticks = Ticks;
            // The sign is written once, and the rest of the method works on the magnitude.
            if (ticks.Sign < 0)
            {
                stringBuilder.Append('-');
                ticks = -ticks;
            }
            stringBuilder.Append('P');
            value = (BigInteger)ticks / (TimeSpan.TicksPerDay * 365);
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('Y');
                ticks -= (BigDecimal)(value * TimeSpan.TicksPerDay * 365);
            }
            // Months are not subtracted afterwards because no smaller unit follows.
            value = (BigInteger)ticks / (TimeSpan.TicksPerDay * 30);
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('M');
            }
            // If neither years nor months were written (a nonzero span under 30 days), this emits
            // "P0M" (or "-P0M") so the output still names a field.
            if (stringBuilder[stringBuilder.Length - 1] == 'P')
                stringBuilder.Append("0M");

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Writes days and a time part but no years or months, so the day count can exceed 365.
        /// Example: 1 day 2 h 30 min 1.5 s gives "P1DT2H30M1.5S".
        /// </summary>
        public string ToStringDayTime()
        {
            StringBuilder stringBuilder;
            BigDecimal ticks;
            BigInteger value;

            if (Ticks.Sign == 0)
                return "P0D";
            stringBuilder = new StringBuilder();
            ticks = Ticks;
            if (ticks.Sign < 0)
            {
                stringBuilder.Append('-');
                ticks = -ticks;
            }
            stringBuilder.Append('P');
            value = Days;
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('D');
                ticks -= (BigDecimal)(value * TimeSpan.TicksPerDay);
            }

            // The T section is emitted only when some time remains after whole days, so an exact
            // number of days ends at "D".
            if (ticks.Sign > 0)
            {
                stringBuilder.Append('T');
                value = (BigInteger)ticks / TimeSpan.TicksPerHour;
                if (value.Sign > 0)
                {
                    stringBuilder.Append(value);
                    stringBuilder.Append('H');
                    ticks -= (BigDecimal)(value * TimeSpan.TicksPerHour);
                }
                value = (BigInteger)ticks / TimeSpan.TicksPerMinute;
                if (value.Sign > 0)
                {
                    stringBuilder.Append(value);
                    stringBuilder.Append('M');
                    ticks -= (BigDecimal)(value * TimeSpan.TicksPerMinute);
                }
                // What remains is under a minute. Dividing as BigDecimal keeps fractional seconds,
                // so 1.5 seconds is written as 1.5 rather than truncated.
                ticks /= TimeSpan.TicksPerSecond;
                if (ticks.Sign > 0)
                {
                    stringBuilder.Append(ticks);
                    stringBuilder.Append('S');
                }
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Breaks the magnitude into 365-day years, 30-day months, days, hours, minutes and
        /// seconds, largest first, writing only nonzero fields. For example, 400 days gives
        /// "P1Y1M5D", which TryParse turns back into 365 + 30 + 5 = 400 days.
        /// </summary>
        public string ToStringYearMonthDayTime()
        {
            StringBuilder stringBuilder;
            BigDecimal ticks;
            BigInteger value;

            if (Ticks.Sign == 0)
                return "P0D";
            stringBuilder = new StringBuilder();
            ticks = Ticks;
            if (ticks.Sign < 0)
            {
                stringBuilder.Append('-');
                ticks = -ticks;
            }
            stringBuilder.Append('P');
            value = (BigInteger)ticks / (TimeSpan.TicksPerDay * 365);
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('Y');
                ticks -= (BigDecimal)(value * TimeSpan.TicksPerDay * 365);
            }
            value = (BigInteger)ticks / (TimeSpan.TicksPerDay * 30);
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('M');
                ticks -= (BigDecimal)(value * TimeSpan.TicksPerDay * 30);
            }
            value = (BigInteger)ticks / TimeSpan.TicksPerDay;
            if (value.Sign > 0)
            {
                stringBuilder.Append(value);
                stringBuilder.Append('D');
                ticks -= (BigDecimal)(value * TimeSpan.TicksPerDay);
            }

            // T appears only if time below a day remains; 12 hours alone gives "PT12H".
            if (ticks.Sign > 0)
            {
                stringBuilder.Append('T');
                value = (BigInteger)ticks / TimeSpan.TicksPerHour;
                if (value.Sign > 0)
                {
                    stringBuilder.Append(value);
                    stringBuilder.Append('H');
                    ticks -= (BigDecimal)(value * TimeSpan.TicksPerHour);
                }
                value = (BigInteger)ticks / TimeSpan.TicksPerMinute;
                if (value.Sign > 0)
                {
                    stringBuilder.Append(value);
                    stringBuilder.Append('M');
                    ticks -= (BigDecimal)(value * TimeSpan.TicksPerMinute);
                }
                ticks /= TimeSpan.TicksPerSecond;
                if (ticks.Sign > 0)
                {
                    stringBuilder.Append(ticks);
                    stringBuilder.Append('S');
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Every TimeSpan tick count fits in Ticks, so this conversion is implicit.
        /// </summary>
        public static implicit operator BigTimeSpan(TimeSpan duration) { return new BigTimeSpan(duration.Ticks); }
        /// <summary>
        /// This conversion is explicit because the BigDecimal tick count is narrowed to long, and
        /// TimeSpan cannot hold fractional ticks.
        /// </summary>
        public static explicit operator TimeSpan(BigTimeSpan duration) { return new TimeSpan((long)duration.Ticks); }

        /// <summary>
        /// A missing attribute converts to a null string, which Parse rejects with FormatException.
        /// Use the nullable form to get null instead.
        /// </summary>
        public static explicit operator BigTimeSpan(XAttribute duration) { return Parse((string)duration); }
        public static explicit operator BigTimeSpan?(XAttribute duration) { return duration == null ? (BigTimeSpan?)null : Parse((string)duration); }

        public static explicit operator BigDecimal(BigTimeSpan duration) { return duration.Ticks; }


        /// <summary>
        /// Built from Ticks, the same value that Equals and == compare.
        /// </summary>
        public override int GetHashCode()
        {
            return Ticks.GetHashCode();
        }
    }
}
