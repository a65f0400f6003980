/*
 * Stores an XML Schema gMonth-style value as a day-aligned local tick count held in a BigInteger,
 * plus a fixed UTC offset in ticks, so years outside DateTime's range can still be held. Calendar
 * fields are read by folding the ticks into DateTime range with the 9600-year constant and, for
 * negative counts, by reflecting the position within a year; time-of-day fields are always zero.
 * Equality, ordering and hashing all work on the UTC instant (local ticks minus offset), while
 * EqualsExact also compares offset and flag. Adding time returns GDateTime values that carry the
 * offset along. TryParse builds a value from the shared BigDateTimeOffset regex, and
 * XsTypeWithOffset chooses whether ToString writes an offset suffix.
 */
using System;
using System.Numerics;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace SharedLibrary.XmlDataType {
	[Serializable]
	public struct GMonth : IComparable, IComparable<GMonth>, IEquatable<GMonth> {
		private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
		private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";
		/// <summary>
		/// Length of 9600 years in ticks. Removing whole multiples leaves month, day and weekday
		/// unchanged, which the calendar properties rely on; Year adds 9600 for each multiple it
		/// removes.
		/// </summary>
		private const long TicksPer9600Years = 3029467392000000000L;
		private const long TicksPerMillisecond = 10000L;
		private const long TicksPerSecond = 10000000L;
		private const long TicksPerMinute = 600000000L;
		private const long TicksPerHour = 36000000000L;
		private const long TicksPerDay = 864000000000L;
		private const char Zulu = 'Z';
		private const char UtcMinus = '-';
		private const char UtcPlus = '+';
		/// <summary>
		/// Capture-group indices into BigDateTimeOffset.RegDateTimeOffset, read by TryParse; they
		/// must stay in step with that pattern's group numbering.
		/// </summary>
		private const int OffsetReg = 34;
		private const int ZsReg = 36;
		private const int HourReg = 37;
		private const int MinuteReg = 39;
		private const int MonthType = 23;
		private const int MonthNumber = 24;
		/// <summary>
		/// Local wall-clock ticks counted from year 1, kept day-aligned by every constructor;
		/// negative values reach back before year 1.
		/// </summary>
		private BigInteger _localTicks;
		private readonly long _offset;

		public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;
		/// <summary>
		/// Selects the ToString form: true appends the offset suffix and false writes the bare
		/// month. Constructors set it true, while default(GMonth) and TryParse on input without an
		/// offset leave it false.
		/// </summary>
		public bool XsTypeWithOffset;

		/// <summary>
		/// A Utc kind gets offset zero; Local and Unspecified both take the machine zone's offset
		/// for that date. Date drops the time of day.
		/// </summary>
		public GMonth(DateTime dateTime) {
			var kind = dateTime.Kind;
			if (kind == DateTimeKind.Utc) {
				_offset = 0;
			}else {
				_offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
			}
			_localTicks = dateTime.Date.Ticks;
			XsTypeWithOffset = true;
		}

		public GMonth(DateTime dateTime, TimeSpan offset) {
			// 540000000000 ticks is 15 hours, the bound the other offset-taking constructors also
			// check. dateTime.Kind plays no part here.
			if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks) {
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}
			_localTicks = dateTime.Date.Ticks;
			_offset = offset.Ticks;
			XsTypeWithOffset = true;
		}

		/// <summary>
		/// Takes the local date and the value's own offset. There is no range check, because
		/// DateTimeOffset already limits its offset to plus or minus 14 hours.
		/// </summary>
		public GMonth(DateTimeOffset dateTimeOffset) {
			_localTicks = dateTimeOffset.Date.Ticks;
			_offset = dateTimeOffset.Offset.Ticks;
			XsTypeWithOffset = true;
		}

		public GMonth(GMonth date) {
			_localTicks = date._localTicks;
			_offset = date._offset;
			XsTypeWithOffset = date.XsTypeWithOffset;
		}

		public GMonth(BigInteger ticks, TimeSpan offset) {
			if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks) {
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}

			// BigInteger remainder keeps the dividend's sign, so this rounds toward zero: 1.5 days
			// of ticks becomes 1 day, and -1 tick becomes 0.
			_localTicks = ticks - ticks % TicksPerDay;
			_offset = offset.Ticks;
			XsTypeWithOffset = true;
		}

		public GMonth(TimeSpan offset, int month) {
			if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks) {
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}
			// Pins the value to day 1 of the month in year 1. DateTime throws
			// ArgumentOutOfRangeException for a month outside 1 to 12.
			_localTicks = new DateTime(1, month, 1).Ticks;
			_offset = offset.Ticks;
			XsTypeWithOffset = true;
		}

		public TimeSpan Offset {
			get {
				return new TimeSpan(_offset);
			}
		}

		public BigInteger Ticks {
			get {
				return _localTicks;
			}
		}

		public BigInteger UtcTicks {
			get {
				// Example: local midnight at +02:00 gives a UtcTicks value 72000000000 ticks (two
				// hours) earlier.
				return _localTicks - _offset;
			}
		}

		/// <summary>
		/// The value carries no time of day, so this and the next four components are constant
		/// zero.
		/// </summary>
		public int Decananosecond {
			get {
				return 0;
			}
		}

		public int Millisecond {
			get {
				return 0;
			}
		}

		public int Second {
			get {
				return 0;
			}
		}

		public int Minute {
			get {
				return 0;
			}
		}

		public int Hour {
			get {
				return 0;
			}
		}

		public int Day {
			get {
				BigDecimal ticks = _localTicks;
				// Truncating the quotient removes whole cycles and keeps the sign, which leaves
				// ticks strictly between minus and plus one cycle.
				if(_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks) {
					ticks -= BigDecimal.Truncate(ticks / TicksPer9600Years) * TicksPer9600Years;
				}
				DateTime dateTime;
				// Negative counts are reflected within a year: if -ticks lies k ticks into year y,
				// the result is k ticks before the start of year y+1. Example: ticks = -1 falls in
				// year 1, then start(2) + 0 - 1 gives December 31 of year 1.
				if(_localTicks < 0) {
					dateTime = new DateTime((long)(-ticks));
					int year = dateTime.Year;
					dateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
					long bTicks = dateTime.Ticks;
					dateTime = new DateTime(year, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(bTicks + dateTime.Ticks + ticks));
					return dateTime.Day;
				}
				dateTime = new DateTime((long)ticks);
				return dateTime.Day;
			}
		}

		public int Month {
			get {
				// Uses the same folding and reflection as Day, but reads the month. A value built
				// from a month number in year 1 takes the positive branch and returns that month.
				BigDecimal ticks = _localTicks;
				if(_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks) {
					ticks -= BigDecimal.Truncate(ticks / TicksPer9600Years) * TicksPer9600Years;
				}
				DateTime dateTime;
				if(_localTicks < 0) {
					dateTime = new DateTime((long)(-ticks));
					int year = dateTime.Year;
					dateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
					long bTicks = dateTime.Ticks;
					dateTime = new DateTime(year, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(bTicks + dateTime.Ticks + ticks));
					return dateTime.Month;
				}
				dateTime = new DateTime((long)ticks);
				return dateTime.Month;
			}
		}

		public BigInteger Year {
			get {
				// Zero ticks is the start of year 1.
				if(_localTicks.Sign == 0) {
					return 1;
				}
				int sign = _localTicks.Sign;
				// Works on the magnitude and restores the sign at the end, so years before year 1
				// come out negative and there is no year zero.
				BigDecimal ticks = BigDecimal.Abs(_localTicks);
				BigInteger years400 = 0;
				// Each pass removes one cycle and adds 9600 years, so the loop count grows with
				// the magnitude.
				while(ticks <= -TicksPer9600Years || TicksPer9600Years <= ticks) {
					ticks = BigDecimal.Truncate(ticks) - TicksPer9600Years;
					years400 += 9600;
				}
				int dateTimeYear = new DateTime((long) ticks).Year;
				years400 = (years400 + dateTimeYear) * sign;
				// A negative magnitude landing exactly on January 1 of year y belongs one year
				// nearer zero: -start(2) gives -2 and then -1, while -1 tick stays -1.
				if(sign < 0) {
					if(new DateTime(dateTimeYear, 1, 1).Ticks == ticks) {
						years400++;
					}
				}
				return years400;
			}
		}

		public GTime TimeOfDay {
			get {
				// Always midnight, at this value's offset.
				return new GTime(BigDecimal.Zero, new TimeSpan(_offset));
			}
		}

		public DayOfWeek DayOfWeek {
			get {
				// Date copies this value, so these ticks equal _localTicks.
				BigInteger ticks = Date.Ticks;
				int sign = ticks.Sign;
				long cycleTicks;
				if(ticks <= -TicksPer9600Years || TicksPer9600Years <= ticks) {
					cycleTicks = (long)(ticks % TicksPer9600Years);
				} else {
					cycleTicks = (long)ticks;
				}
				DateTime dateTime;
				// Negative ticks run forward like positive ones, and the cycle is whole weeks, so
				// shifting by one cycle gives a positive tick count with the same weekday.
				if(sign < 0) {
					return new DateTime(cycleTicks + TicksPer9600Years).DayOfWeek;
				}
				dateTime = new DateTime(cycleTicks);
				return dateTime.DayOfWeek;
			}
		}

		/// <summary>
		/// Same steps as Day. Through the reflection, -1 tick gives day 365 of year 1.
		/// </summary>
		public int DayOfYear {
			get {
				BigDecimal ticks = _localTicks;
				if(_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks) {
					ticks -= BigDecimal.Truncate(ticks / TicksPer9600Years) * TicksPer9600Years;
				}
				DateTime dateTime;
				if(_localTicks < 0) {
					dateTime = new DateTime((long)(-ticks));
					int year = dateTime.Year;
					dateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
					long bTicks = dateTime.Ticks;
					dateTime = new DateTime(year, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(bTicks + dateTime.Ticks + ticks));
					return dateTime.DayOfYear;
				}
				dateTime = new DateTime((long)ticks);
				return dateTime.DayOfYear;
			}
		}

		public GMonth Date {
			get {
				// The value is already day-aligned, so Date is a plain copy, XsTypeWithOffset
				// included.
				return new GMonth(this);
			}
		}

		public GDateTime LocalDateTime {
			get {
				// Shifts the UTC instant by the machine's offset as it is now, not at this value's
				// instant; ToLocalTime asks the zone for the instant's own offset instead.
				TimeSpan utcOffset = DateTimeOffset.Now.Offset;
				return new GDateTime(_localTicks - _offset + utcOffset.Ticks, utcOffset) { XsTypeWithOffset = true };
			}
		}

		public GDateTime DateTime {
			get {
				// Keeps the wall-clock ticks with a zero offset and XsTypeWithOffset false, so the
				// zone is dropped rather than converted.
				return new GDateTime(_localTicks, default(TimeSpan)) { XsTypeWithOffset = false };
			}
		}

		public GDateTime UtcDateTime {
			get {
				// The same instant, expressed at offset zero.
				return new GDateTime(_localTicks - _offset, default(TimeSpan)) { XsTypeWithOffset = true };
			}
		}

		public static GMonth Now {
			get {
				// Takes the date of the current local time, with the current offset.
				return new GMonth(DateTimeOffset.Now);
			}
		}

		public static GMonth UtcNow {
			get {
				// UtcNow has offset zero, so this is today's UTC date.
				return new GMonth(DateTimeOffset.UtcNow);
			}
		}

		public static GDateTime operator +(GMonth dateTimeOffset, BigTimeSpan timeSpan) {
			// Returns a GDateTime because a span can add a time of day; offset and flag carry over
			// unchanged.
			return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
		}

		public GDateTime Add(BigTimeSpan timeSpan) {
			return new GDateTime(_localTicks + timeSpan.Ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public static GDateTime operator -(GMonth dateTimeOffset, BigTimeSpan timeSpan) {
			return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
		}

		public GDateTime Subtract(BigTimeSpan value) {
			return new GDateTime(_localTicks - value.Ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public static BigTimeSpan operator -(GMonth left, GMonth right) {
			// Difference of UTC instants, so offsets count: 1 January at +01:00 minus 1 January at
			// zero offset is -1 hour.
			return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
		}

		public BigTimeSpan Subtract(GMonth value) {
			return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);
		}

		public GDateTime AddTicks(BigDecimal ticks) {
			// BigDecimal allows fractional tick amounts; the sum goes to GDateTime as it is.
			return new GDateTime(_localTicks + ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddMilliseconds(BigDecimal milliseconds) {
			return new GDateTime(_localTicks + milliseconds * TicksPerMillisecond, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddSeconds(BigDecimal seconds) {
			return new GDateTime(_localTicks + seconds * TicksPerSecond, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddMinutes(BigDecimal minutes) {
			return new GDateTime(_localTicks + minutes * TicksPerMinute, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddHours(BigDecimal hours) {
			return new GDateTime(_localTicks + hours * TicksPerHour, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddDays(BigDecimal days) {
			return new GDateTime(_localTicks + days * TicksPerDay, Offset) { XsTypeWithOffset = XsTypeWithOffset };
		}

		public GDateTime AddMonths(BigInteger months) {
			var year = Year;
			// dMonths is the target month counted from January of the current year; it may be zero
			// or less, or above 12.
			var dMonths = Month + months;
			var newYear = year;
			// Going back: month 1 with months -1 gives 0, year-1 and month 12; months -13 gives
			// -12, year-2 and month 12. Crossing from year 1 down to 0 moves to -1, since there is
			// no year zero.
			if(dMonths <= 0) {
				newYear -= -dMonths / 12 + 1;
				dMonths = dMonths % 12 + 12;
				if(year > 0 && newYear <= 0) {
					newYear--;
				}
			}else if(dMonths > 12) {
				newYear += (int)((dMonths - 1) / 12);
				dMonths = (dMonths - 1) % 12 + 1;
				if(year < 0 && newYear >= 0) {
					newYear++;
				}
			}
			// Rebuilds through GDateTime's field constructor, carrying Day over unchanged.
			var d = new GDateTime(Offset, newYear, (int) dMonths, Day, Hour, Minute, Second, Millisecond) { XsTypeWithOffset = XsTypeWithOffset };
			// Carries the tick remainder below one millisecond, which the field constructor cannot
			// take; a negative remainder gets one millisecond added. For day-aligned ticks it is
			// zero.
			var ticks = _localTicks % TicksPerMillisecond + _localTicks - BigDecimal.Truncate(_localTicks);
			if(ticks < 0) {
				ticks += TicksPerMillisecond;
			}
			return new GDateTime(d.Ticks + ticks, d.Offset);
		}

		public GDateTime AddYears(BigInteger years) {
			var year = Year;
			var yearValue = year + years;
			// Skips year zero: year 1 plus -1 gives 0, moved to -1, and year -1 plus 1 gives 0,
			// moved to 1.
			if(year > 0 && yearValue <= 0) {
				yearValue--;
			} else if(year < 0 && yearValue >= 0) {
				yearValue++;
			}
			var d = new GDateTime(Offset, yearValue, Month, Day, Hour, Minute, Second, Millisecond) { XsTypeWithOffset = XsTypeWithOffset };
			var ticks = _localTicks % TicksPerMillisecond + _localTicks - BigDecimal.Truncate(_localTicks);
			if(ticks < 0) {
				ticks += TicksPerMillisecond;
			}
			return new GDateTime(d.Ticks + ticks, d.Offset);
		}

		public static GMonth Parse(string input) {
			GMonth value;
			// Throws FormatException whenever TryParse fails, null input included.
			if (TryParse(input, out value, false)) {
				return value;
			}
			throw new FormatException();
		}

		public static GMonth Parse(string input, bool fromXAttribute) {
			GMonth value;
			if(TryParse(input, out value, fromXAttribute)) {
				return value;
			}
			throw new FormatException();
		}

		public static bool TryParse(string input, out GMonth bigDateTimeOffset) {
			return TryParse(input, out bigDateTimeOffset, false);
		}
		public static bool TryParse(string input, out GMonth bigDateTimeOffset, bool fromXAttribute) {
			bigDateTimeOffset = default(GMonth);
			if (input == null) {
				return false;
			}

			// The shared pattern matches several lexical forms. A match alone is not enough: the
			// month group is checked below, and any other form returns false.
			var result = BigDateTimeOffset.RegDateTimeOffset.Match(input);
			if(!result.Success) {
				bigDateTimeOffset = default(GMonth);
				return false;
			}
			var offset = default(TimeSpan);
			bool xsTypeWithOffset;
			// If OffsetReg matched but ZsReg did not, the offset stays zero but is still marked as
			// written.
			if (result.Groups[OffsetReg].Success) {
				if (result.Groups[ZsReg].Success) {
					// Minutes take the sign of the hours: -05:30 parses -5 hours, then subtracts
					// 30 minutes, for -5.5 hours.
					offset = new TimeSpan(long.Parse(result.Groups[HourReg].Value) * TicksPerHour);
					if (offset.Ticks < 0) {
						offset -= new TimeSpan(long.Parse(result.Groups[MinuteReg].Value) * TicksPerMinute);
					} else {
						offset += new TimeSpan(long.Parse(result.Groups[MinuteReg].Value) * TicksPerMinute);
					}
				}
				xsTypeWithOffset = true;
			} else {
				xsTypeWithOffset = false;
			}
			if(result.Groups[MonthType].Success) {
				if (!xsTypeWithOffset) {
					// With no offset written, the offset comes from parsing a fixed early date,
					// which DateTimeOffset.Parse gives the machine zone's offset for that date.
					offset = DateTimeOffset.Parse("0001-01-03").Offset;
				}
				bigDateTimeOffset = new GMonth(offset, int.Parse(result.Groups[MonthNumber].Value)) { XsTypeWithOffset = xsTypeWithOffset };
				return true;
			}
			return false;
		}

		public override string ToString() {
			if(XsTypeWithOffset) {
				return ToStringGMonthOffset();
			}
			return ToStringGMonth();
		}

		public string ToStringOffset() {
			var sb = new StringBuilder(6);
			// Zero prints Z. Otherwise the sign comes first, then two-digit hours and minutes from
			// the magnitude: -198000000000 ticks gives -05:30.
			if(_offset == 0) {
				sb.Append(Zulu);
			}else {
				var offset = _offset;
				if(offset < 0) {
					sb.Append(UtcMinus);
					offset = -offset;
				}else {
					sb.Append(UtcPlus);
				}
				var num = (int)((offset % TicksPerDay) / TicksPerHour);
				if(num < 10) {
					sb.Append('0');
				}
				sb.Append(num);
				sb.Append(':');
				num = (int)((offset % TicksPerHour) / TicksPerMinute);
				if(num < 10) {
					sb.Append('0');
				}
				sb.Append(num);
			}
			return sb.ToString();
		}

		public string ToStringTime() {
			var sb = new StringBuilder(22);
			// Hours and minutes come from the constant-zero properties. The seconds part is the
			// remainder below one minute, made positive for negative counts and divided as a
			// BigDecimal; it is zero for day-aligned ticks.
			var num = Hour;
			if(num < 10) {
				sb.Append('0');
			}
			sb.Append(num);
			sb.Append(':');
			num = Minute;
			if(num < 10) {
				sb.Append('0');
			}
			sb.Append(num);
			sb.Append(':');
			BigDecimal second = _localTicks - BigDecimal.Truncate(_localTicks / TicksPerMinute) * TicksPerMinute;
			if(second.Sign < 0) {
				second += TicksPerMinute;
			}
			second /= TicksPerSecond;
			if(second < 10) {
				sb.Append('0');
			}
			sb.Append(second);
			return sb.ToString();
		}

		public string ToStringTimeOffset() {
			return ToStringTime() + ToStringOffset();
		}

		public string ToStringGYear() {
			// Pads the magnitude to at least four digits, with a leading minus for negative years:
			// -5 gives -0005, and 12345 stays as it is.
			var sb = new StringBuilder(5);
			var year = Year;
			if(year < 0) {
				sb.Append('-');
				year = -year;
			}
			if(year < 1000) {
				sb.Append('0');
			}
			if(year < 100) {
				sb.Append('0');
			}
			if(year < 10) {
				sb.Append('0');
			}
			sb.Append(year);
			return sb.ToString();
		}

		public string ToStringGYearOffset() {
			return ToStringGYear() + ToStringOffset();
		}

		public string ToStringGMonth() {
			// Writes --MM, so month 3 gives --03.
			var month = Month;
			if(month < 10) {
				return string.Format("--0{0}", month);
			}
			return string.Format("--{0}", month);
		}

		public string ToStringGMonthOffset() {
			return ToStringGMonth() + ToStringOffset();
		}

		public string ToStringGDay() {
			// Writes ---DD. For values built from a month number, Day is 1, which gives ---01.
			var day = Day;
			if(day < 10) {
				return string.Format("---0{0}", day);
			}
			return string.Format("---{0}", day);
		}

		public string ToStringGDayOffset() {
			return ToStringGDay() + ToStringOffset();
		}

		public string ToStringGYearMonth() {
			var month = Month;
			if(month < 10) {
				return string.Format("{0}-0{1}", ToStringGYear(), month);
			}
			return string.Format("{0}-{1}", ToStringGYear(), month);
		}

		public string ToStringGYearMonthOffset() {
			return ToStringGYearMonth() + ToStringOffset();
		}

		public string ToStringGMonthDay() {
			// Produces --MM-DD by appending the day to ToStringGMonth.
			var day = Day;
			if(day < 10) {
				return string.Format("{0}-0{1}", ToStringGMonth(), day);
			}
			return string.Format("{0}-{1}", ToStringGMonth(), day);
		}

		public string ToStringGMonthDayOffset() {
			return ToStringGMonthDay() + ToStringOffset();
		}

		public string ToStringDate() {
			var day = Day;
			if(day < 10) {
				return string.Format("{0}-0{1}", ToStringGYearMonth(), day);
			}
			return string.Format("{0}-{1}", ToStringGYearMonth(), day);
		}

		public string ToStringDateOffset() {
			return ToStringDate() + ToStringOffset();
		}

		public string ToStringDateTime() {
			// Joins date and time with T; the time parts are zero here.
			return string.Format("{0}T{1}", ToStringDate(), ToStringTime());
		}

		public string ToStringDateTimeOffset() {
			return ToStringDateTime() + ToStringOffset();
		}

		public int CompareTo(GMonth other) {
			// Orders by UTC instant, so the same wall-clock date at +01:00 sorts before it does at
			// zero offset.
			return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);
		}

		public int CompareTo(object obj) {
			// null sorts before every GMonth; any other type throws ArgumentException.
			if (obj == null) {
				return 1;
			}
			if (obj is GMonth) {
				return CompareTo((GMonth)obj);
			}
			throw new ArgumentException("Object must be of type GMonth");
		}

		public static int Compare(GMonth first, GMonth second) {
			return first.CompareTo(second);
		}

		public bool EqualsExact(GMonth other) {
			// Stricter than ==: values at the same instant with different offsets, or that differ
			// only in XsTypeWithOffset, are unequal here.
			return other._localTicks.Equals(_localTicks) && other._offset.Equals(_offset) && other.XsTypeWithOffset.Equals(XsTypeWithOffset);
		}

		public bool Equals(GMonth other) {
			return this == other;
		}

		public override bool Equals(object obj) {
			return obj != null && obj is GMonth && Equals((GMonth)obj);
		}

		public static bool Equals(GMonth first, GMonth second) {
			return first.Equals(second);
		}

		public static bool operator ==(GMonth left, GMonth right) {
			// Compares UTC instants only, ignoring offset and XsTypeWithOffset.
			return left._localTicks - left._offset == right._localTicks - right._offset;
		}

		public static bool operator !=(GMonth left, GMonth right) {
			return left._localTicks - left._offset != right._localTicks - right._offset;
		}

		public static bool operator >(GMonth left, GMonth right) {
			return left._localTicks - left._offset > right._localTicks - right._offset;
		}

		public static bool operator >=(GMonth left, GMonth right) {
			return left._localTicks - left._offset >= right._localTicks - right._offset;
		}

		public static bool operator <(GMonth left, GMonth right) {
			return left._localTicks - left._offset < right._localTicks - right._offset;
		}

		public static bool operator <=(GMonth left, GMonth right) {
			return left._localTicks - left._offset <= right._localTicks - right._offset;
		}

		public static implicit operator GMonth(DateTime dateTime) {
			// Goes through the DateTime constructor, so Local and Unspecified kinds take the
			// machine zone's offset.
			return new GMonth(dateTime);
		}

		public static implicit operator GMonth(DateTimeOffset dateTimeOffset) {
			return new GMonth(dateTimeOffset);
		}

		public static explicit operator DateTime(GMonth bigDateTimeOffset) {
			// The long check guards the cast, but DateTime itself still throws
			// ArgumentOutOfRangeException for negative ticks or values past DateTime.MaxValue. The
			// offset is dropped.
			if(bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks) {
				throw new ArgumentOutOfRangeException();
			}
			return new DateTime((long)bigDateTimeOffset._localTicks);
		}

		public static explicit operator DateTimeOffset(GMonth bigDateTimeOffset) {
			if(bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks) {
				throw new ArgumentOutOfRangeException();
			}
			// January 1 of year 1 at a positive offset lies before year 1 in UTC. Moving it 9600
			// years on keeps the month.
			long ticks = (long)bigDateTimeOffset._localTicks;
			if(0 <= ticks && ticks < bigDateTimeOffset._offset) {
				ticks += TicksPer9600Years;
			}
			return new DateTimeOffset(ticks, bigDateTimeOffset.Offset);
		}

		public static explicit operator GMonth(XAttribute dateTimeOffset) {
			// Casting a null XAttribute to string gives null, which makes Parse throw
			// FormatException; the nullable overload below returns null instead.
			return Parse((string)dateTimeOffset, true);
		}

		public static explicit operator GMonth?(XAttribute dateTimeOffset) {
			if(dateTimeOffset == null) {
				return null;
			}
			return Parse((string)dateTimeOffset, true);
		}

		public static explicit operator BigDecimal(GMonth bigDateTimeOffset) {
			// Yields the UTC instant in ticks, not the local ticks.
			return bigDateTimeOffset.UtcTicks;
		}

		public static explicit operator GMonth(GDateTime g) {
			// Keeps only month, offset and flag from the source; year and day reset to year 1, day
			// 1.
			return new GMonth(g.Offset, g.Month) { XsTypeWithOffset = g.XsTypeWithOffset };
		}
		public static explicit operator GMonth(GDate g) {
			return new GMonth(g.Offset, g.Month) { XsTypeWithOffset = g.XsTypeWithOffset };
		}
		public static explicit operator GMonth(GYearMonth g) {
			return new GMonth(g.Offset, g.Month) { XsTypeWithOffset = g.XsTypeWithOffset };
		}
		public static explicit operator GMonth(GMonthDay g) {
			return new GMonth(g.Offset, g.Month) { XsTypeWithOffset = g.XsTypeWithOffset };
		}

		public override int GetHashCode() {
			unchecked {
				// Hashes the UTC instant, as == compares it, so values that compare equal share a
				// hash.
				return (_localTicks - _offset).GetHashCode();
			}
		}

		public GDateTime ToLocalTime() {
			// The modulo brings the UTC instant into DateTime range, and the system zone then
			// supplies the offset for that instant.
			var utcTicks = (_localTicks - _offset) % TicksPer9600Years;
			if(utcTicks < 0) {
				utcTicks += TicksPer9600Years;
			}
			var converted = TimeZoneInfo.Local.GetUtcOffset(new DateTime((long)utcTicks, DateTimeKind.Utc));
			return new GDateTime(_localTicks - _offset + converted.Ticks, converted);
		}

		public GDateTime ToOffset(TimeSpan offset) {
			// Re-expresses the same instant: the UTC ticks plus the new offset become the local
			// ticks.
			return new GDateTime(_localTicks - _offset + offset.Ticks, offset);
		}

		public GDateTime ToUniversalTime() {
			return new GDateTime(_localTicks - _offset, default(TimeSpan));
		}
	}
}
