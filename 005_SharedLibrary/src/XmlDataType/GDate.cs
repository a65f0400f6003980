/*
 * Holds an XML Schema date as a count of 100-nanosecond ticks for the local calendar date, plus
 * the zone offset in ticks and a flag saying whether an offset belongs to the value. Every
 * constructor leaves the tick count a whole number of days. Years outside the range DateTime
 * supports are folded into 9600-year cycles of 3029467392000000000 ticks, so the leftover ticks
 * can go to DateTime for calendar work and the cycle count is added back; years before 1 are
 * stored as negative ticks. Parsing goes through a shared regex into the year/month/day
 * constructor, and formatting rebuilds the lexical forms from Year, Month and Day. Ordering,
 * equality and hashing use the UTC instant (local ticks minus offset), while EqualsExact compares
 * the stored fields and the flag.
 */
using System;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// A default GDate has zero ticks and zero offset with the flag off, which reads back as
    /// 0001-01-01 with no offset written.
    /// </summary>
    [Serializable]
    public struct GDate : IComparable, IComparable<GDate>, IEquatable<GDate>
    {
        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";
        /// <summary>
        /// Ticks of the local date counted from 0001-01-01, always a whole number of days; negative
        /// for years before 1, and beyond plus or minus one cycle for years past 9600 in either
        /// direction.
        /// </summary>
        private BigInteger _localTicks;
        /// <summary>
        /// Offset from UTC in ticks; the constructors that take a TimeSpan keep it within plus or
        /// minus 15 hours.
        /// </summary>
        private readonly long _offset;
        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;
        /// <summary>
        /// When true, ToString writes the offset and the value counts as zoned; the parser sets it
        /// only when the input carried an offset.
        /// </summary>
        public bool XsTypeWithOffset;
		
        /// <summary>
        /// The time of day is dropped without conversion, so the stored date is the calendar date
        /// as written in the DateTime, paired with the offset that applies to it.
        /// </summary>
        public GDate(DateTime dateTime)
        {
	        DateTimeKind kind = dateTime.Kind;
            if (kind == DateTimeKind.Utc)
            {
                this._offset = 0;
            }
            else
            {
                // Local and Unspecified kinds both take the machine zone's offset for that
                // particular date, so daylight saving is taken into account.
                this._offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            }
            this._localTicks = dateTime.Date.Ticks;
            this.XsTypeWithOffset = true;
        }
		
        public GDate(DateTime dateTime, TimeSpan offset)
        {
            // 540000000000 ticks is 15 hours, so offsets from -15:00 to +15:00 inclusive pass.
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            this._localTicks = dateTime.Date.Ticks;
            this._offset = offset.Ticks;
            this.XsTypeWithOffset = true;
        }
		
        public GDate(DateTimeOffset dateTimeOffset)
        {
            this._localTicks = dateTimeOffset.Date.Ticks;
            this._offset = dateTimeOffset.Offset.Ticks;
            this.XsTypeWithOffset = true;
        }

        public GDate(GDate date)
        {
            this._localTicks = date._localTicks;
            this._offset = date._offset;
            this.XsTypeWithOffset = date.XsTypeWithOffset;
        }
	    
        public GDate(BigInteger ticks, TimeSpan offset)
        {
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            // Removes any part of a day; for example 1.5 days of ticks (1296000000000) loses
            // 432000000000 and keeps exactly one day.
            this._localTicks = ticks - ticks % (BigInteger) 864000000000;
            this._offset = offset.Ticks;
            this.XsTypeWithOffset = true;
        }
	    
        public GDate(TimeSpan offset, BigInteger year, int month, int day)
        {
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            // The sign is taken before year is overwritten by the remainder below and is needed to
            // put the sign back.
            int sign = year.Sign;
            BigInteger bigInteger = BigInteger.Zero;
            // Years 9601 and up (or -9601 and down) are reduced to a year DateTime can hold plus
            // whole cycles; year 9601 gives quotient 1 and remainder 0, so year becomes 1 and one
            // cycle of ticks is added, while 9600 stays as is.
            if (year <= (BigInteger) (-9601) || (BigInteger) 9601 <= year)
            {
                bigInteger = BigInteger.DivRem(year - (BigInteger) sign, (BigInteger) 9600, out year) * (BigInteger) 3029467392000000000;
                year += (BigInteger) sign;
            }
            if (sign < 0)
            {
                // A negative year reuses the layout of the matching positive year but is placed
                // just below zero: year -1 puts 1 January at -365 days and 31 December at -1 day,
                // so days still run forward within the year.
                long ticks = new DateTime(-(int) year, month, day).Ticks;
                int year1 = new DateTime(-(int) year, month, day).Year;
                this._localTicks = ticks - new DateTime(1 + year1, 1, 1).Ticks - new DateTime(year1, 1, 1).Ticks;
            }
            else
                this._localTicks = new DateTime((int) year, month, day).Ticks;
            // The cycle ticks are added after the in-cycle date is built, since DateTime could not
            // hold the full count.
            this._localTicks += bigInteger;
            this._offset = offset.Ticks;
            this.XsTypeWithOffset = true;
        }

        public TimeSpan Offset
        {
            get
            {
                return new TimeSpan(this._offset);
            }
        }
	    
        public BigInteger Ticks
        {
            get
            {
                return this._localTicks;
            }
        }
	    
        /// <summary>
        /// For 2020-01-01+02:00 this is the local midnight ticks minus two hours, i.e. 22:00 on 31
        /// December in UTC.
        /// </summary>
        public BigInteger UtcTicks
        {
            get
            {
                return this._localTicks - (BigInteger) this._offset;
            }
        }
	    
        /// <summary>
        /// A date carries no time of day, so this getter and the four after it return zero.
        /// </summary>
        public int Decananosecond
        {
            get
            {
                return 0;
            }
        }
	    
        public int Millisecond
        {
            get
            {
                return 0;
            }
        }
	    
        public int Second
        {
            get
            {
                return 0;
            }
        }
	    
        public int Minute
        {
            get
            {
                return 0;
            }
        }
	    
        public int Hour
        {
            get
            {
                return 0;
            }
        }
	    
        /// <summary>
        /// Reduces the ticks into a single cycle and lets DateTime find the day; Month and
        /// DayOfYear below repeat the same steps and differ only in the part they read.
        /// </summary>
        public int Day
        {
            get
            {
                BigDecimal ticks = (BigDecimal) this._localTicks;
                // Truncation toward zero keeps the sign, so a negative count stays negative and
                // lands within one cycle below zero.
                if (this._localTicks <= (BigInteger) (-3029467392000000000) || (BigInteger) 3029467392000000000 <= this._localTicks)
                    ticks -= BigDecimal.Truncate(ticks / (BigDecimal) 3029467392000000000) * (BigInteger) 3029467392000000000;
                if (this._localTicks.Sign < 0)
                {
                    // Undoes the negative layout: for 31 December of year -1 the ticks are -1 day,
                    // -ticks falls in year 1, and T(2)+T(1)-1 day gives 364 days, which is 31
                    // December of year 1; on 1 January the result lands on 1 January of a later
                    // year, so day and month still match.
                    DateTime dateTime = new DateTime((long) -ticks);
                    int year1 = dateTime.Year;
                    dateTime = new DateTime(1 + year1, 1, 1, 0, 0, 0);
                    long ticks1 = dateTime.Ticks;
                    dateTime = new DateTime(year1, 1, 1, 0, 0, 0);
                    dateTime = new DateTime((long) (ticks1 + dateTime.Ticks + ticks));
                    return dateTime.Day;
                }
                DateTime dateTime1 = new DateTime((long) ticks);
                return dateTime1.Day;
            }
        }
	    
        public int Month
        {
            get
            {
                BigDecimal ticks = (BigDecimal) this._localTicks;
                if (this._localTicks <= (BigInteger) (-3029467392000000000) || (BigInteger) 3029467392000000000 <= this._localTicks)
                    ticks -= BigDecimal.Truncate(ticks / (BigDecimal) 3029467392000000000) * (BigInteger) 3029467392000000000;
                if (this._localTicks.Sign < 0)
                {
                    DateTime dateTime = new DateTime((long) -ticks);
                    int year1 = dateTime.Year;
                    dateTime = new DateTime(1 + year1, 1, 1, 0, 0, 0);
                    long ticks1 = dateTime.Ticks;
                    dateTime = new DateTime(year1, 1, 1, 0, 0, 0);
                    dateTime = new DateTime((long) (ticks1 + dateTime.Ticks + ticks));
                    return dateTime.Month;
                }
                DateTime dateTime1 = new DateTime((long) ticks);
                return dateTime1.Month;
            }
        }
	    
        public BigInteger Year
        {
            get
            {
                // Zero ticks is 0001-01-01.
                if (this._localTicks.Sign == 0)
                    return BigInteger.One;
                int sign = this._localTicks.Sign;
                BigDecimal bigDecimal = BigDecimal.Abs((BigDecimal) this._localTicks);
                BigInteger bigInteger = BigInteger.Zero;
                // Counts whole cycles on the absolute value, adding 9600 years for each one
                // removed.
                while (bigDecimal <= (BigDecimal) (-3029467392000000000) || (BigDecimal) 3029467392000000000 <= bigDecimal)
                {
                    bigDecimal = BigDecimal.Truncate(bigDecimal) - (BigInteger) 3029467392000000000;
                    bigInteger += (BigInteger) 9600;
                }
                int year = new DateTime((long) bigDecimal).Year;
                bigInteger = (bigInteger + (BigInteger) year) * (BigInteger) sign;
                // A negative date on 1 January of its year sits exactly on the start of the next
                // positive year, so the year read from DateTime is one too far and is stepped back
                // toward zero; 1 January of -1 is -365 days, which DateTime reads as year 2,
                // giving -2 and then -1.
                if (sign < 0 && (BigDecimal) new DateTime(year, 1, 1).Ticks == bigDecimal)
                    ++bigInteger;
                return bigInteger;
            }
        }
	    
        public GTime TimeOfDay
        {
            get
            {
                return new GTime(BigDecimal.Zero, new TimeSpan(this._offset));
            }
        }

        public DayOfWeek DayOfWeek
        {
            get
            {
                // C# % keeps the sign of the dividend, so for negative ticks num stays negative
                // (or zero) and is only shifted positive in the branch below.
                BigInteger localTicks = this.Date.Ticks;
                int sign = localTicks.Sign;
                long num;
                if (localTicks <= (BigInteger) (-3029467392000000000) || (BigInteger) 3029467392000000000 <= localTicks)
                    num = (long) (localTicks % (BigInteger) 3029467392000000000);
                else
                    num = (long) localTicks;
                if (sign < 0)
                {
                    // The encoding runs days forward, and the cycle is whole weeks, so shifting by
                    // one cycle gives a positive tick count with the same weekday.
                    return new DateTime(num + 3029467392000000000L).DayOfWeek;
                }
                else
                {
                    DateTime dateTime = new DateTime(num);
                    return dateTime.DayOfWeek;
                }
            }
        }
	    
        /// <summary>
        /// Same reduction and negative-year handling as Day, returning the day number within the
        /// year from 1.
        /// </summary>
        public int DayOfYear
        {
            get
            {
                BigDecimal ticks = (BigDecimal) this._localTicks;
                if (this._localTicks <= (BigInteger) (-3029467392000000000) || (BigInteger) 3029467392000000000 <= this._localTicks)
                    ticks -= BigDecimal.Truncate(ticks / (BigDecimal) 3029467392000000000) * (BigInteger) 3029467392000000000;
                if (this._localTicks.Sign < 0)
                {
                    DateTime dateTime = new DateTime((long) -ticks);
                    int year1 = dateTime.Year;
                    dateTime = new DateTime(1 + year1, 1, 1, 0, 0, 0);
                    long ticks1 = dateTime.Ticks;
                    dateTime = new DateTime(year1, 1, 1, 0, 0, 0);
                    dateTime = new DateTime((long) (ticks1 + dateTime.Ticks + ticks));
                    return dateTime.DayOfYear;
                }
                DateTime dateTime1 = new DateTime((long) ticks);
                return dateTime1.DayOfYear;
            }
        }
	    
        /// <summary>
        /// Returns a copy; the value already has no time of day.
        /// </summary>
        public GDate Date
        {
            get
            {
                return new GDate(this);
            }
        }
	    
        public GDateTime LocalDateTime
        {
            get
            {
                // Uses the machine's offset in effect now, not at the stored date; the result
                // keeps the same UTC instant seen at that offset.
                TimeSpan offset = DateTimeOffset.Now.Offset;
                    return new GDateTime((BigDecimal)(this._localTicks - (BigInteger)this._offset + (BigInteger)offset.Ticks), offset) { XsTypeWithOffset = true };
            }
        }
	    
        public GDateTime DateTime
        {
            get
            {
	                // Local clock ticks with the offset discarded and the flag off, so the result
	                // carries no zone.
	                return new GDateTime((BigDecimal)this._localTicks, new TimeSpan()) { XsTypeWithOffset = false };
            }
        }
	    
        public GDateTime UtcDateTime
        {
            get
            {
	                // Same instant as UTC: the offset is subtracted and the result carries a zero
	                // offset.
	                return new GDateTime((BigDecimal)(this._localTicks - (BigInteger)this._offset), new TimeSpan()) { XsTypeWithOffset = true };
            }
        }
	    
        public static GDate Now
        {
            get
            {
                return new GDate(DateTimeOffset.Now);
            }
        }
	    
        public static GDate UtcNow
        {
            get
            {
                return new GDate(DateTimeOffset.UtcNow);
            }
        }
		
        public static GDateTime operator +(GDate dateTimeOffset, BigTimeSpan timeSpan)
        {
	        // Adds to the local ticks and keeps the offset and flag, so a time of day can appear
	        // and the result is a GDateTime.
	        return new GDateTime((BigDecimal)dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
        }
        
        public GDateTime Add(BigTimeSpan timeSpan)
        {
	        return new GDateTime((BigDecimal)this._localTicks + timeSpan.Ticks, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public static GDateTime operator -(GDate dateTimeOffset, BigTimeSpan timeSpan)
        {
	        return new GDateTime((BigDecimal)dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
        }
		
        public GDateTime Subtract(BigTimeSpan value)
        {
	        return new GDateTime((BigDecimal)this._localTicks - value.Ticks, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        /// <summary>
        /// Difference of UTC instants; 2020-01-02+02:00 minus 2020-01-01Z is one day less two
        /// hours, 22 hours.
        /// </summary>
        public static BigTimeSpan operator -(GDate left, GDate right)
        {
	        return new BigTimeSpan((BigDecimal)left._localTicks - (BigInteger)left._offset - right._localTicks + (BigInteger)right._offset);
        }
        
        public BigTimeSpan Subtract(GDate value)
        {
	        return new BigTimeSpan((BigDecimal)this._localTicks - (BigInteger)this._offset - value._localTicks + (BigInteger)value._offset);
        }
		
        public GDateTime AddTicks(BigDecimal ticks)
        {
            return new GDateTime((BigDecimal)this._localTicks + ticks, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            // 10000 ticks per millisecond; the methods below use 10^7 per second, 6*10^8 per
            // minute, 3.6*10^10 per hour and 8.64*10^11 per day.
            return new GDateTime((BigDecimal)this._localTicks + milliseconds * (BigDecimal)10000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDateTime AddSeconds(BigDecimal seconds)
        {
            return new GDateTime((BigDecimal)this._localTicks + seconds * (BigDecimal)10000000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDateTime AddMinutes(BigDecimal minutes)
        {
            return new GDateTime((BigDecimal)this._localTicks + minutes * (BigDecimal)600000000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDateTime AddHours(BigDecimal hours)
        {
            return new GDateTime((BigDecimal)this._localTicks + hours * (BigDecimal)36000000000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDateTime AddDays(BigDecimal days)
        {
            return new GDateTime((BigDecimal)this._localTicks + days * (BigDecimal)864000000000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDate AddDays(BigInteger days)
        {
            // Whole days keep the result a date, so this overload returns GDate through the tick
            // constructor with offset and flag kept.
            return new GDate(this._localTicks + days * (BigInteger)864000000000, this.Offset) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
		
        public GDate AddMonths(BigInteger months)
        {
            // A day the target month lacks, such as 31 in April, becomes its last day.
            BigInteger year = this.Year;
            BigInteger month = this.Month + months;
            BigInteger bigInteger = year;
            // Month at or below 0 moves back whole years; January with months = -1 gives month 0,
            // one year back, month 12, and month -12 gives two years back and month 12.
            if (month <= 0)
            {
                bigInteger -= -month / 12 + 1;
                month = month % 12 + 12;
                // Steps over year 0 when the move crosses from year 1 into negatives.
                if (year > 0 && bigInteger <= 0)
                    --bigInteger;
            }
            else if (month > 12)
            {
                // Month above 12 moves forward; 13 gives one year on and month 1, 24 gives one
                // year on and month 12, 25 gives two years on and month 1.
                bigInteger += (BigInteger) (int) ((month - 1) / 12);
                month = (month - 1) % 12 + 1;
                if (year < 0 && bigInteger >= 0)
                    ++bigInteger;
            }
            // Rebuilds through the year/month/day constructor, so years beyond 9600 are folded
            // into cycles again.
            return new GDate(this.Offset, bigInteger, (int)month, Math.Min(this.Day, GDateTime.DaysInMonth(bigInteger, (int)month))) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
        
        public GDate AddYears(BigInteger years)
        {
            // There is no year 0, so going back one year from 1 gives -1. February 29 moved to a
            // year without it becomes February 28.
            BigInteger year1 = this.Year;
            // 2024 plus -4025 gives -2001, then the year-0 skip makes it -2002.
            BigInteger year2 = year1 + years;
            if (year1 > 0 && year2 <= 0)
                --year2;
            else if (year1 < 0 && year2 >= 0)
                ++year2;
            // Offset and flag are kept.
            return new GDate(this.Offset, year2, this.Month, Math.Min(this.Day, GDateTime.DaysInMonth(year2, this.Month))) { XsTypeWithOffset = this.XsTypeWithOffset };
        }
		
        public static GDate Parse(string input)
        {
            GDate date;
            // Parse and TryParse without the flag pass false, and Parse throws a FormatException
            // with no message on any rejected input.
            if (GDate.TryParse(input, out date, false))
                return date;
            throw new FormatException();
        }
        public static GDate Parse(string input, bool fromXAttribute)
        {
            GDate date;
            if (TryParse(input, out date, fromXAttribute))
                return date;
            throw new FormatException();
        }
        public static bool TryParse(string input, out GDate bigDateTimeOffset)
        {
            return GDate.TryParse(input, out bigDateTimeOffset, false);
        }
        public static bool TryParse(string input, out GDate bigDateTimeOffset, bool fromXAttribute)
        {
            // The out value starts as the default date so every false return leaves it defined.
            bigDateTimeOffset = new GDate();
            if (input == null)
                return false;
            bool flag1;
            // The regex is shared with the other XML date types; the group numbers below depend on
            // its layout.
            Match match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!match.Success)
            {
                bigDateTimeOffset = new GDate();
                return false;
            }
            else
            {
                TimeSpan offset;
                offset = new TimeSpan();
                // Group 34 marks that an offset was written; if group 36 is absent the offset
                // stays zero.
                if (match.Groups[34].Success)
                {
                    if (match.Groups[36].Success)
                    {
                        // Hours come from group 37 and minutes from group 39; minutes are applied
                        // in the direction of the hours' sign, so -05:30 gives minus five and a
                        // half hours.
                        offset = new TimeSpan(long.Parse(match.Groups[37].Value) * 36000000000);
                        if (offset.Ticks < 0L)
                            offset -= new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000);
                        else
                            offset += new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000);
                    }
                    flag1 = true;
                }
                else
                    flag1 = false;
                if (match.Groups[16].Success)
		{
                    // With no offset in the text, parsing a bare date takes the machine zone's
                    // offset for that early date, and the flag stays false.
                    if (!flag1)
                        offset = DateTimeOffset.Parse("0001-01-03").Offset;
                    try
                    {
                        // Groups 17, 19 and 20 hold year, month and day; the constructor rejects
                        // invalid days such as 30 February and offsets beyond 15 hours.
                        bigDateTimeOffset = new GDate(offset, BigInteger.Parse(match.Groups[17].Value), int.Parse(match.Groups[19].Value), int.Parse(match.Groups[20].Value)) { XsTypeWithOffset = flag1 };
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Only ArgumentOutOfRangeException turns into false; other exceptions from
                        // parsing the numbers propagate.
                        return false;
                    }
		    return true;
		}
                else
                    return false;
            }
        }
		
        public override string ToString()
        {
            // Zoned values get the offset appended, unzoned values only the date.
            if (this.XsTypeWithOffset)
                return this.ToStringDateOffset();
            return this.ToStringDate();
        }
		
        public string ToStringOffset()
        {
            StringBuilder stringBuilder = new StringBuilder(6);
            // A zero offset is written as Z.
            if (this._offset == 0L)
            {
                stringBuilder.Append('Z');
            }
            else
            {
                long num1 = this._offset;
                if (num1 < 0L)
                {
                    stringBuilder.Append('-');
                    num1 = -num1;
                }
                else
                    stringBuilder.Append('+');
                // The absolute offset is split into hours within a day and minutes within an hour;
                // -5h30m writes '-', then 05, ':', 30, giving -05:30.
                int num2 = (int)(num1 % 864000000000L / 36000000000L);
                if (num2 < 10)
                    stringBuilder.Append('0');
                stringBuilder.Append(num2);
                stringBuilder.Append(':');
                int num3 = (int)(num1 % 36000000000L / 600000000L);
                if (num3 < 10)
                    stringBuilder.Append('0');
                stringBuilder.Append(num3);
            }
            return stringBuilder.ToString();
        }
		
        public string ToStringTime()
        {
            StringBuilder stringBuilder = new StringBuilder(22);
            int hour = this.Hour;
            if (hour < 10)
                stringBuilder.Append('0');
            stringBuilder.Append(hour);
            stringBuilder.Append(':');
            int minute = this.Minute;
            if (minute < 10)
                stringBuilder.Append('0');
            stringBuilder.Append(minute);
            stringBuilder.Append(':');
            // Ticks past the last whole minute; a negative remainder is wrapped into the range of
            // one minute so the seconds part is never negative.
            BigDecimal bigDecimal = this._localTicks - BigDecimal.Truncate(this._localTicks / (BigDecimal)600000000) * (BigInteger)600000000;
            if (bigDecimal.Sign < 0)
                bigDecimal += (BigDecimal)600000000;
            // Seconds may carry a fraction, hence BigDecimal.
            BigDecimal second = bigDecimal / (BigDecimal)10000000;
            if (second < (BigDecimal)10)
                stringBuilder.Append('0');
            stringBuilder.Append(second);
            return stringBuilder.ToString();
        }
		
        public string ToStringTimeOffset()
        {
            return this.ToStringTime() + this.ToStringOffset();
        }
		
        public string ToStringGYear()
        {
            StringBuilder stringBuilder = new StringBuilder(5);
            BigInteger bigInteger = this.Year;
            if (bigInteger < 0)
            {
                stringBuilder.Append('-');
                bigInteger = -bigInteger;
            }
            // Pads to at least four digits after the sign: -5 gives -0005 and 12345 stays 12345.
            if (bigInteger < 1000)
                stringBuilder.Append('0');
            if (bigInteger < 100)
                stringBuilder.Append('0');
            if (bigInteger < 10)
                stringBuilder.Append('0');
            stringBuilder.Append(bigInteger);
            return stringBuilder.ToString();
        }
		
        public string ToStringGYearOffset()
        {
            return this.ToStringGYear() + this.ToStringOffset();
        }
		
        public string ToStringGMonth()
        {
            int month = this.Month;
            // Produces --MM, for example --04.
            if (month < 10)
                return string.Format("--0{0}", month);
            return string.Format("--{0}", month);
        }
		
        public string ToStringGMonthOffset()
        {
            return this.ToStringGMonth() + this.ToStringOffset();
        }
		
        public string ToStringGDay()
        {
            int day = this.Day;
            // Produces ---DD, for example ---07.
            if (day < 10)
                return string.Format("---0{0}", day);
            return string.Format("---{0}", day);
        }
		
        public string ToStringGDayOffset()
        {
            return this.ToStringGDay() + this.ToStringOffset();
        }
		
        public string ToStringGYearMonth()
        {
            int month = this.Month;
            // Produces year-month, for example 2024-03 or -0005-11.
            if (month < 10)
                return string.Format("{0}-0{1}", this.ToStringGYear(), month);
            return string.Format("{0}-{1}", this.ToStringGYear(), month);
        }
		
        public string ToStringGYearMonthOffset()
        {
            return this.ToStringGYearMonth() + this.ToStringOffset();
        }
		
        public string ToStringGMonthDay()
        {
            int day = this.Day;
            // Produces --MM-DD, for example --02-29.
            if (day < 10)
                return string.Format("{0}-0{1}", this.ToStringGMonth(), day);
            return string.Format("{0}-{1}", this.ToStringGMonth(), day);
        }
		
        public string ToStringGMonthDayOffset()
        {
            return this.ToStringGMonthDay() + this.ToStringOffset();
        }
		
        public string ToStringDate()
        {
            int day = this.Day;
            // Produces the full date, for example 2024-03-07; ToString relies on this form.
            if (day < 10)
                return string.Format("{0}-0{1}", this.ToStringGYearMonth(), day);
            return string.Format("{0}-{1}", this.ToStringGYearMonth(), day);
        }
		
        public string ToStringDateOffset()
        {
            return this.ToStringDate() + this.ToStringOffset();
        }
		
        public string ToStringDateTime()
        {
            // Joins the date and time parts with T; for a date the time part is always midnight.
            return string.Format("{0}T{1}", this.ToStringDate(), this.ToStringTime());
        }
		
        public string ToStringDateTimeOffset()
        {
            return this.ToStringDateTime() + this.ToStringOffset();
        }

        public int CompareTo(GDate other)
        {
            // Ordering by UTC instant, so different dates with different offsets may compare
            // equal.
            return (this._localTicks - (BigInteger)this._offset).CompareTo(other._localTicks - (BigInteger)other._offset);
        }

        public int CompareTo(object obj)
        {
            // null sorts before any GDate; any other type is rejected.
            if (obj == null)
                return 1;
            if (obj is GDate)
                return this.CompareTo((GDate)obj);
            throw new ArgumentException("Object must be of type GDate");
        }

        public static int Compare(GDate first, GDate second)
        {
            return first.CompareTo(second);
        }
		
        public bool EqualsExact(GDate other)
        {
            // Stored fields and the flag must all match; 2020-01-02+14:00 and 2020-01-01-10:00
            // both fall at 10:00 UTC on 1 January, so == holds but EqualsExact does not.
            if (other._localTicks.Equals(this._localTicks) && other._offset.Equals(this._offset))
                return other.XsTypeWithOffset.Equals(this.XsTypeWithOffset);
            return false;
        }
		
        public bool Equals(GDate other)
        {
            // Equality is by UTC instant, in line with GetHashCode.
            return this == other;
        }
		
        public override bool Equals(object obj)
        {
            if (obj != null && obj is GDate)
                return this.Equals((GDate)obj);
            return false;
        }
		
        public static bool Equals(GDate first, GDate second)
        {
            return first.Equals(second);
        }
        public static bool operator ==(GDate left, GDate right)
        {
            // Each comparison operator below compares local ticks minus offset on both sides.
            return left._localTicks - (BigInteger)left._offset == right._localTicks - (BigInteger)right._offset;
        }
        public static bool operator !=(GDate left, GDate right)
        {
            return left._localTicks - (BigInteger)left._offset != right._localTicks - (BigInteger)right._offset;
        }
        public static bool operator >(GDate left, GDate right)
        {
            return left._localTicks - (BigInteger)left._offset > right._localTicks - (BigInteger)right._offset;
        }
        public static bool operator >=(GDate left, GDate right)
        {
            return left._localTicks - (BigInteger)left._offset >= right._localTicks - (BigInteger)right._offset;
        }
        public static bool operator <(GDate left, GDate right)
        {
            return left._localTicks - (BigInteger)left._offset < right._localTicks - (BigInteger)right._offset;
        }
        public static bool operator <=(GDate left, GDate right)
        {
            return left._localTicks - (BigInteger)left._offset <= right._localTicks - (BigInteger)right._offset;
        }
        public static explicit operator GDate(DateTime dateTime)
        {
            return new GDate(dateTime);
        }
        public static explicit operator GDate(DateTimeOffset dateTimeOffset)
        {
            return new GDate(dateTimeOffset);
        }
        public static explicit operator DateTime(GDate bigDateTimeOffset)
        {
            // Checks that the count fits in a long; the DateTime constructor then also rejects
            // counts outside its own range, so years before 1 or after 9999 throw. The offset is
            // dropped.
            if (bigDateTimeOffset._localTicks < (BigInteger)long.MinValue || (BigInteger)long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();
	    
            return new DateTime((long)bigDateTimeOffset._localTicks);
        }
        public static explicit operator DateTimeOffset(GDate bigDateTimeOffset)
        {
            if (bigDateTimeOffset._localTicks < (BigInteger)long.MinValue || (BigInteger)long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();
            // Keeps the local clock ticks and the offset, so the result shows the same calendar
            // date.
            return new DateTimeOffset((long)bigDateTimeOffset._localTicks, bigDateTimeOffset.Offset);
        }
        public static explicit operator GDate(XAttribute dateTimeOffset)
        {
            // A null attribute converts to a null string, which fails to parse and throws a
            // FormatException.
            return GDate.Parse((string)dateTimeOffset, true);
        }
        public static explicit operator GDate?(XAttribute dateTimeOffset)
        {
            // Unlike the non-nullable form, a missing attribute yields null instead of throwing.
            if (dateTimeOffset == null)
                return new GDate?();
            return new GDate?(GDate.Parse((string)dateTimeOffset, true));
        }
        public static explicit operator BigDecimal(GDate bigDateTimeOffset)
        {
	        // Converts to the UTC instant, not the local date ticks.
	        return (BigDecimal)bigDateTimeOffset.UtcTicks;
        }
        public static explicit operator GDate(GDateTime g)
        {
            return g.Date;
        }
        public static implicit operator GDate(GYear g)
        {
            // Goes through the tick constructor, which drops any part of a day, and keeps the
            // source's offset and flag; the four conversions below do the same.
            return new GDate(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static implicit operator GDate(GYearMonth g)
        {
            return new GDate(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static implicit operator GDate(GMonth g)
        {
            return new GDate(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static implicit operator GDate(GMonthDay g)
        {
            return new GDate(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static implicit operator GDate(GDay g)
        {
            return new GDate(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }

        public override int GetHashCode()
        {
            // Hashes the UTC instant so values equal under == share a hash code.
            return (this._localTicks - (BigInteger)this._offset).GetHashCode();
        }
		
        public GDateTime ToLocalTime()
        {
	        // The ticks are wrapped into [0, one cycle) with the double modulo so DateTimeOffset
	        // can hold them and the local zone's offset can be looked up for that position in the
	        // calendar; -1 day wraps to one cycle less one day.
	        DateTimeOffset dateTimeOffset = new DateTimeOffset((long)((this._localTicks % (BigInteger) 3029467392000000000 + (BigInteger) 3029467392000000000) % (BigInteger) 3029467392000000000), this.Offset).ToLocalTime();
	        // The stored instant is then shown at the local offset found above.
	        return new GDateTime((BigDecimal)(this._localTicks - (BigInteger)this._offset + (BigInteger)dateTimeOffset.Offset.Ticks), dateTimeOffset.Offset);
        }
		
        public GDateTime ToOffset(TimeSpan offset)
        {
	        // Same UTC instant expressed at the given offset, as a GDateTime since the local clock
	        // time may fall mid-day.
	        return new GDateTime((BigDecimal)(this._localTicks - (BigInteger)this._offset + (BigInteger)offset.Ticks), offset);
        }
		
        public GDateTime ToUniversalTime()
        {
	        // Same UTC instant with a zero offset.
	        return new GDateTime((BigDecimal)(this._localTicks - (BigInteger)this._offset), new TimeSpan());
        }
    }
}
