/*
 * Represents an XML Schema year-month value as a signed BigInteger count of local ticks from the
 * start of year 1 plus a UTC offset in ticks, so it can hold years far outside DateTime's range
 * and years before 1 (there is no year 0). The year-and-month constructor, which TryParse also
 * uses, folds years of 9601 and beyond, or -9601 and below, into whole 9600-year cycles of
 * 3029467392000000000 ticks. The calendar getters strip those cycles again before asking DateTime
 * for the year, month or day. Comparison, equality and hashing use the UTC instant, local ticks
 * minus offset. Arithmetic and conversions produce GDateTime values carrying the same offset, and
 * XsTypeWithOffset decides whether the offset is written out.
 */
using System;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
namespace SharedLibrary.XmlDataType
{
	[Serializable]
	public struct GYearMonth : IComparable, IComparable<GYearMonth>, IEquatable<GYearMonth>
	{
		/// <summary>
		/// Parameter name and message for the ArgumentOutOfRangeException thrown by every
		/// constructor that takes a TimeSpan offset; the bound those constructors check,
		/// ±540000000000 ticks, is the 15 hours the message states.
		/// </summary>
		private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
		private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";

		/// <summary>
		/// ローカルタイムにおける、西暦1年1月1日0時0分0秒からの経過tick数。タイムゾーン情報(offset情報)は含まない。
		/// </summary>
		private BigInteger _localTicks;

		/// <summary>
		/// _localTicksが表す日時のUTC情報との差分のtick数
		/// Utc = local - offsetと言う感じ
		/// </summary>
		private readonly long _offset;


		/// <summary>
		/// XsType.Dateは1年1月1日0時0分0秒からX年X月X日X時X分X秒までしか計算に含まなくする
		/// XsType.DateTimeOffsetはオーバーフロー計算に含む
		/// </summary>
		public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;
		/// <summary>
		/// When true, ToString appends the offset or Z. TryParse sets it from whether the input
		/// carried an offset, the constructors set it to true, and the copy constructor and
		/// conversions carry it over.
		/// </summary>
		public bool XsTypeWithOffset;
		/// <summary>
		/// ローカルタイムオフセット(システム時間で指定)で初期化する
		/// </summary>
		/// <param name="dateTime"></param>
		public GYearMonth(DateTime dateTime)
		{
			// Utc kind gives offset zero; Local and Unspecified both take the offset
			// TimeZone.CurrentTimeZone reports for this DateTime.
			var kind = dateTime.Kind;
			switch (kind)
			{
				case DateTimeKind.Utc:
				{
					//offsetを指定しないとUTCになるので自身でUTCを指定する
					this._offset = 0;
				}
					break;
				default:
				{
					//DateTimeOffsetのoffsetは、タイムゾーンに基づいて現在の日付の時刻と、UTC（協定世界時）の差を表すTimeSpanオブジェクト。
					//つまり、、、+11:00 = DateTimeOffset.Offset
					this._offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
				}
					break;
			}

			//ticksを指定しているのはDateTime(Local)型のクラスに変換するため
			this._localTicks = dateTime.Date.Ticks;
			this.XsTypeWithOffset = true;
		}
		/// <summary>
		/// 任意のオフセットタイムで初期化する
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="offset"></param>
		public GYearMonth(DateTime dateTime, TimeSpan offset)
		{
			// Rejects offsets beyond ±15 hours before any field is set.
			if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
			{
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}

			//ticksを指定しているのはDateTime(Local)型のクラスに変換するため
			this._localTicks = dateTime.Date.Ticks;
			this._offset = offset.Ticks;
			this.XsTypeWithOffset = true;
		}
		public GYearMonth(DateTimeOffset dateTimeOffset)
		{
			//ticksを指定しているのはDateTime(Local)型のクラスに変換するため
			this._localTicks = dateTimeOffset.Date.Ticks;
			// Date keeps the local calendar date of the DateTimeOffset, so the stored ticks are
			// local midnight and the offset is carried unchanged.
			this._offset = dateTimeOffset.Offset.Ticks;
			this.XsTypeWithOffset = true;
		}
		/// <summary>
		/// Copies all three fields, including XsTypeWithOffset; Date relies on this to return a
		/// copy.
		/// </summary>
		public GYearMonth(GYearMonth date)
		{
			this._localTicks = date._localTicks;
			this._offset = date._offset;
			this.XsTypeWithOffset = date.XsTypeWithOffset;
		}

		/// <summary>
		/// Rounds the tick count to a whole day toward zero, because the BigInteger remainder keeps
		/// the dividend's sign: 1.5 days becomes 1 day and -1.5 days becomes -1 day. The GYear and
		/// GMonth conversions go through here.
		/// </summary>
		public GYearMonth(BigInteger ticks, TimeSpan offset)
		{
			if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
			{
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}

			//ticksを指定しているのはDateTime(Local)型のクラスに変換するため
			this._localTicks = ticks - ticks % TimeSpan.TicksPerDay;
			this._offset = offset.Ticks;
			this.XsTypeWithOffset = true;
		}

		public GYearMonth(TimeSpan offset, BigInteger year, int month)
		{
			if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
			{
				throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
			}

			// Year 9601 becomes year 1 plus one cycle: DivRem(9600, 9600) gives quotient 1 and
			// remainder 0, and the sign is then added back. Year -9601 likewise becomes year -1
			// minus one cycle. Subtracting the sign first keeps the remainder in 0 to 9599 for
			// positive years, so the year handed to DateTime stays within 1 to 9600.
			int yearSign = year.Sign;
			BigInteger yearTicks = 0;
			if (year <= -9601 || 9601 <= year)
			{
				yearTicks = BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
				year = year + yearSign;
			}

			// Year 0 falls to the positive branch and, like a month outside 1 to 12, makes
			// DateTime throw ArgumentOutOfRangeException.
			if (yearSign < 0)
			{
				// Negative years mirror positive ones: year -1 is laid out like year 1 but moved
				// back by the length of year 1, so it fills the ticks just below zero. For year -1
				// and month 3, the March 1 ticks (59 days) minus the year-2 start (365 days) minus
				// the year-1 start (0) give -306 days.
				DateTime dateTime = new DateTime((int)-year, month, 1);
				var dateTicks = dateTime.Ticks;
				int dateYear = dateTime.Year;
				this._localTicks = (dateTicks - new DateTime(1 + dateYear, 1, 1).Ticks - new DateTime(dateYear, 1, 1).Ticks);
			}
			else
			{
				this._localTicks = new DateTime((int)year, month, 1).Ticks;
			}

			// Adds back the folded cycles, so year 9601 ends up exactly one cycle above year 1.
			this._localTicks = this._localTicks + yearTicks;
			this._offset = offset.Ticks;
			this.XsTypeWithOffset = true;
		}
		public TimeSpan Offset { get { return new TimeSpan(this._offset); } }
		public BigInteger Ticks { get { return this._localTicks; } }
		/// <summary>
		/// Same value that CompareTo, the equality and ordering operators and GetHashCode compute
		/// inline; a local midnight at +09:00 maps to 9 hours earlier.
		/// </summary>
		public BigInteger UtcTicks { get { return this._localTicks - this._offset; } }
		/// <summary>
		/// Time parts are fixed at zero; the stored ticks are not read.
		/// </summary>
		public int Decananosecond { get { return 0; } }
		public int Millisecond { get { return 0; } }
		public int Second { get { return 0; } }
		public int Minute{ get { return 0; } }
		public int Hour { get { return 0; } }
		public int Day
		{
			get
			{
				// Same cycle removal and negative-year mirroring as Month below, returning
				// DateTime's day of the month.
				BigDecimal tmp = this._localTicks;
				if (this._localTicks <= -3029467392000000000L ||
					3029467392000000000L <= this._localTicks)
				{
					tmp -= BigDecimal.Truncate(tmp / (3029467392000000000L)) * (3029467392000000000L);
				}

				int relativeYear;
				DateTime dateTime;
				if (this._localTicks.Sign < 0)
				{
					dateTime = new DateTime((long)-tmp);
					relativeYear = dateTime.Year;
					dateTime = new DateTime(1 + relativeYear, 1, 1, 0, 0, 0);
					long yearTs = dateTime.Ticks;
					dateTime = new DateTime(relativeYear, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(yearTs + dateTime.Ticks + tmp));
					return dateTime.Day;
				}

				dateTime = new DateTime((long)tmp);
				return dateTime.Day;
			}
		}
		public int Month
		{
			get
			{
				// Only whole cycles are removed and the sign is kept, so tmp ends up strictly
				// between minus and plus one cycle.
				BigDecimal tmp = this._localTicks;
				if (this._localTicks <= -3029467392000000000L ||
					3029467392000000000L <= this._localTicks)
				{
					tmp -= BigDecimal.Truncate(tmp / (3029467392000000000L)) * (3029467392000000000L);
				}

				int relativeYear;
				DateTime dateTime;
				if (this._localTicks.Sign < 0)
				{
					// A negative tick count is placed in the positive year it mirrors. With tmp at
					// -306 days, the positive 306 days fall in year 1, the year-2 start is 365
					// days and the year-1 start is 0, so 365 + 0 - 306 = 59 days, which is 1 March
					// and gives month 3. This inverts the layout the year-and-month constructor
					// builds.
					dateTime = new DateTime((long)-tmp);
					relativeYear = dateTime.Year;
					dateTime = new DateTime(1 + relativeYear, 1, 1, 0, 0, 0);
					long yearTs = dateTime.Ticks;
					dateTime = new DateTime(relativeYear, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(yearTs + dateTime.Ticks + tmp));
					return dateTime.Month;
				}

				dateTime = new DateTime((long)tmp);
				return dateTime.Month;
			}
		}

		/// <summary>
		/// こちらはDateTime.Yearと違ってマイナスの値も取ります。
		/// 0は存在しません。
		/// </summary>
		public BigInteger Year
		{
			get
			{
				if (this._localTicks.Sign == 0)
				{
					//西暦1年
					return 1;
				}

				// Counts 9600-year cycles on the absolute value, adds DateTime's year of what is
				// left, then restores the sign.
				int sign = this._localTicks.Sign;
				BigDecimal tmp = BigDecimal.Abs(this._localTicks);
				BigInteger result = 0;
				while (tmp <= -3029467392000000000L ||
					   3029467392000000000L <= tmp)
				{
					tmp = BigDecimal.Truncate(tmp) - 3029467392000000000L;
					result += 9600;
				}
				var year = new DateTime((long)tmp).Year;
				result = (result + year) * sign;

				// Exactly on a negative year boundary the absolute value lands one year too far.
				// -365 days becomes 365 days, which DateTime reads as 1 January of year 2, so the
				// result -2 is raised to -1. Any other value in year -1, such as -306 days, reads
				// as year 1 and stays -1.
				if (sign < 0)
				{
					if (new DateTime(year, 1, 1).Ticks == tmp)
					{
						result++;
					}
				}

				return result;
			}
		}

		public GTime TimeOfDay
		{
			get
			{
				// Midnight with this value's offset.
				return new GTime(0, new TimeSpan(this._offset));
			}
		}
		public DayOfWeek DayOfWeek
		{
			get
			{
				// BigInteger % keeps the dividend's sign, so a negative value stays negative after
				// whole cycles are removed and takes the day-count path below.
				BigInteger ticks = this.Date.Ticks;
				int sign = ticks.Sign;
				long tmp;
				if (ticks <= -3029467392000000000L ||
					3029467392000000000L <= ticks)
				{
					tmp = (long)(ticks % 3029467392000000000L);
				}
				else
				{
					tmp = (long)ticks;
				}

				DateTime dateTime;
				if (sign < 0)
				{
					// Weekdays run on with the day count: tick 0 is a Monday, so day d falls on
					// (d + 1) mod 7.
					long days = tmp / TimeSpan.TicksPerDay;
					// Division truncates toward zero, so a partial negative day is moved down one:
					// -1 tick gives day -1, and (-1 + 8) mod 7 = 0 is Sunday. Adding 8 instead of
					// 1 keeps the sum positive, because days % 7 can be as low as -6.
					if (tmp % TimeSpan.TicksPerDay < 0)
					{
						days--;
					}
					return (DayOfWeek)(int)(((days % 7) + 8) % 7);
				}

				// Non-negative ticks below one cycle fit in DateTime, which supplies the weekday.
				dateTime = new DateTime(tmp);
				return dateTime.DayOfWeek;
			}
		}

		public int DayOfYear
		{
			get
			{
				// Same cycle removal and negative-year mirroring as Month, returning DateTime's
				// day of the year.
				BigDecimal tmp = this._localTicks;
				if (this._localTicks <= -3029467392000000000L ||
					3029467392000000000L <= this._localTicks)
				{
					tmp -= BigDecimal.Truncate(tmp / (3029467392000000000L)) * (3029467392000000000L);
				}

				int relativeYear;
				DateTime dateTime;
				if (this._localTicks.Sign < 0)
				{
					dateTime = new DateTime((long)-tmp);
					relativeYear = dateTime.Year;
					dateTime = new DateTime(1 + relativeYear, 1, 1, 0, 0, 0);
					long yearTs = dateTime.Ticks;
					dateTime = new DateTime(relativeYear, 1, 1, 0, 0, 0);
					dateTime = new DateTime((long)(yearTs + dateTime.Ticks + tmp));
					return dateTime.DayOfYear;
				}

				dateTime = new DateTime((long)tmp);
				return dateTime.DayOfYear;
			}
		}

		public GYearMonth Date
		{
			get
			{
				// Returns an unchanged copy; no time of day is removed here.
				return new GYearMonth(this);
			}
		}

		public GDateTime LocalDateTime
		{
			get
			{
				// Uses the offset in effect now, not the one for the stored date, when moving the
				// UTC instant to local time.
				TimeSpan zone = DateTimeOffset.Now.Offset;
				return new GDateTime(this._localTicks - this._offset + zone.Ticks, zone)
				{
					XsTypeWithOffset = true,
				};
			}
		}

		public GDateTime DateTime
		{
			get
			{
				// Local ticks with zero offset and XsTypeWithOffset false, so the offset is
				// dropped rather than applied.
				return new GDateTime(this._localTicks, new TimeSpan())
				{
					XsTypeWithOffset = false,
				};
			}
		}

		public GDateTime UtcDateTime
		{
			get
			{
				// Applies the offset: local midnight at +09:00 becomes 15:00 of the previous day
				// at offset zero.
				return new GDateTime(this._localTicks - this._offset, new TimeSpan())
				{
					XsTypeWithOffset = true,
				};
			}
		}

		#region Public Static Properties

		public static GYearMonth Now
		{
			get
			{
				// Takes the local date and offset of the current moment; UtcNow below gives the
				// UTC date with offset zero.
				return new GYearMonth(DateTimeOffset.Now);
			}
		}

		public static GYearMonth UtcNow
		{
			get
			{
				return new GYearMonth(DateTimeOffset.UtcNow);
			}
		}
		#endregion Public Static Properties

		#region Public Operators

		public static GDateTime operator +(GYearMonth dateTimeOffset, BigTimeSpan timeSpan)
		{
			// Adding a span yields a GDateTime, since the result can carry a time of day; the
			// offset and flag are kept.
			return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset)
			{
				XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset,
			};
		}

		public GDateTime Add(BigTimeSpan timeSpan)
		{
			return new GDateTime(this._localTicks + timeSpan.Ticks, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public static GDateTime operator -(GYearMonth dateTimeOffset, BigTimeSpan timeSpan)
		{
			return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset)
			{
				XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset,
			};
		}

		public GDateTime Subtract(BigTimeSpan value)
		{
			return new GDateTime(this._localTicks - value.Ticks, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		/// <summary>
		/// Difference of the two UTC instants, so offsets count: equal local ticks at +01:00 on the
		/// left and at offset zero on the right give minus one hour.
		/// </summary>
		public static BigTimeSpan operator -(GYearMonth left, GYearMonth right)
		{
			return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
		}

		public BigTimeSpan Subtract(GYearMonth value)
		{
			return new BigTimeSpan((this._localTicks - this._offset) - (value._localTicks - value._offset));
		}


		#endregion Public Operators
		/// <summary>
		/// Adds the ticks as given, fractions included; AddMilliseconds through AddDays below scale
		/// their argument to ticks the same way.
		/// </summary>
		public GDateTime AddTicks(BigDecimal ticks)
		{
			return new GDateTime(this._localTicks + ticks, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public GDateTime AddMilliseconds(BigDecimal milliseconds)
		{
			return new GDateTime(this._localTicks + milliseconds * TimeSpan.TicksPerMillisecond,
				this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public GDateTime AddSeconds(BigDecimal seconds)
		{
			return new GDateTime(this._localTicks + seconds * TimeSpan.TicksPerSecond, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public GDateTime AddMinutes(BigDecimal minutes)
		{
			return new GDateTime(this._localTicks + minutes * TimeSpan.TicksPerMinute, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public GDateTime AddHours(BigDecimal hours)
		{
			return new GDateTime(this._localTicks + hours * TimeSpan.TicksPerHour, this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		public GDateTime AddDays(BigDecimal days)
		{
			return new GDateTime(this._localTicks + (days * TimeSpan.TicksPerDay),
				this.Offset)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
		}

		/// <summary>
		/// 値を0にすると正の数の計算が狂うのでずらして計算する。
		/// バケツリレーさせて0を飛び越えた時に計算を-1しています。
		/// ex:
		/// 年を-100から13ヶ月進める
		/// 年には-100セットしているので2進める
		/// TimeSpan.TicksPerDay * 365は-99年には行きつかないため。
		/// ↓
		/// 年を0から13ヶ月進める
		/// 年には0をセットして1進める
		/// ↓
		/// 年を-100から13ヶ月進める
		/// 年には-100をセットして2進める
		/// </summary>
		public GDateTime AddMonths(BigInteger months)
		{
			// Example: year 2, month 1, minus 13 months gives month -12. Then newYear = 2 + (-12 /
			// 12 - 1) = 0 and month = 0 + 12 = 12. Since the year crossed from positive to
			// non-positive, newYear becomes -1, giving December of year -1.
			BigInteger year = this.Year;
			BigInteger month = this.Month + months;
			BigInteger newYear = year;
			if (month <= 0)
			{
				//月換算と年換算は違うため
				//年は今年と仮に見立てて月を計算し、年数を引く
				//結果、evenDivと余りのmonth(かならず1以上12以下)となる
				newYear += month / 12 - 1;
				month = month % 12 + 12;
				if (year > 0 && newYear <= 0)
				{
					newYear--;
				}
			}
			else if (month > 12)
			{
				// Example: month 25 adds 2 years and gives month 1; a negative year that reaches 0
				// or above is raised by one so that year 0 is skipped.
				newYear += (int)((month - 1) / 12);
				month = (month - 1) % 12 + 1;
				if (year < 0 && newYear >= 0)
				{
					newYear++;
				}
			}

			// Day comes from this value; Hour, Minute, Second and Millisecond are always 0 for
			// this type.
			GDateTime result = new GDateTime(this.Offset, newYear, (int)month, this.Day, this.Hour, this.Minute,
				this.Second, this.Millisecond)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
			// Carries the part of the tick count below one millisecond, moved into 0 to
			// TicksPerMillisecond - 1 when negative, because the components passed above stop at
			// milliseconds.
			BigDecimal ticks = this._localTicks % TimeSpan.TicksPerMillisecond + this._localTicks -
							BigDecimal.Truncate(this._localTicks);
			if (ticks < 0)
			{
				ticks += TimeSpan.TicksPerMillisecond;
			}
			return new GDateTime(result.Ticks + ticks, result.Offset);
		}

		public GDateTime AddYears(BigInteger years)
		{
			BigInteger year = this.Year;
			BigInteger newYear = year + years;
			// Year 0 is skipped: year 1 plus -1 gives -1, and year -1 plus 1 gives 1.
			if (year > 0 && newYear <= 0)
			{
				newYear -= 1;
			}
			else if (year < 0 && newYear >= 0)
			{
				newYear += 1;
			}
			GDateTime result = new GDateTime(this.Offset, newYear, this.Month, this.Day, this.Hour, this.Minute,
				this.Second, this.Millisecond)
			{
				XsTypeWithOffset = this.XsTypeWithOffset,
			};
			BigDecimal ticks = this._localTicks % TimeSpan.TicksPerMillisecond + this._localTicks -
							BigDecimal.Truncate(this._localTicks);
			if (ticks < 0)
			{
				ticks += TimeSpan.TicksPerMillisecond;
			}
			return new GDateTime(result.Ticks + ticks, result.Offset);
		}

		public static GYearMonth Parse(string input)
		{
			GYearMonth result;
			// Throws FormatException whenever TryParse fails, a null input included.
			if (GYearMonth.TryParse(input, out result, false))
			{
				return result;
			}
			throw new FormatException();
		}

		public static GYearMonth Parse(string input, bool fromXAttribute)
		{
			GYearMonth result;
			if (GYearMonth.TryParse(input, out result, fromXAttribute))
			{
				return result;
			}
			throw new FormatException();
		}

		public static bool TryParse(string input, out GYearMonth bigDateTimeOffset)
		{
			return TryParse(input, out bigDateTimeOffset, false);
		}

		public static bool TryParse(string input, out GYearMonth bigDateTimeOffset, bool fromXAttribute)
		{
			// On every failure path the out value is the default: tick 0, offset zero,
			// XsTypeWithOffset false.
			bigDateTimeOffset = new GYearMonth();
			if (input == null)
			{
				return false;
			}
			Match match;
			// The pattern is shared with BigDateTimeOffset, and the group numbers used below index
			// into it.
			match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
			if (!match.Success)
			{
				bigDateTimeOffset = new GYearMonth();
				return false;
			}

			bool offsetFlag;
			TimeSpan offset;
			offset = new TimeSpan();
			//offsetの算出
			if (match.Groups[34].Success)
			{
				// When group 34 matched without group 36, the offset stays zero. Otherwise group
				// 37 gives hours and group 39 minutes, and the minutes take the sign of the hours,
				// so -05:30 becomes minus 5.5 hours.
				if (match.Groups[36].Success)
				{
					offset = new TimeSpan(long.Parse(match.Groups[37].Value) * TimeSpan.TicksPerHour);
					if (offset.Ticks < 0)
					{
						offset -= new TimeSpan(long.Parse(match.Groups[39].Value) * TimeSpan.TicksPerMinute);
					}
					else
					{
						offset += new TimeSpan(long.Parse(match.Groups[39].Value) * TimeSpan.TicksPerMinute);
					}
				}

				offsetFlag = true;
			}
			else
			{
				offsetFlag = false;
			}

			// Group 27 must match for a year-month; without it parsing fails even though the whole
			// pattern matched.
			if (match.Groups[27].Success)
			{
				if (!offsetFlag)
				{
					// With no offset in the text, the local time zone's offset for that date is
					// used, and XsTypeWithOffset stays false so ToString omits it.
					offset = DateTimeOffset.Parse("0001-01-03").Offset;
				}
				// An offset beyond ±15:00, a month outside 1 to 12 or year 0 makes the constructor
				// throw ArgumentOutOfRangeException, and TryParse then returns false.
				try
				{
					bigDateTimeOffset = new GYearMonth(offset, BigInteger.Parse(match.Groups[28].Value),
						int.Parse(match.Groups[30].Value))
					{
						XsTypeWithOffset = offsetFlag,
					};
				}
				catch (ArgumentOutOfRangeException)
				{
					bigDateTimeOffset = new GYearMonth();
					return false;
				}

				return true;
			}


			return false;
		}

		public override string ToString()
		{
			if (this.XsTypeWithOffset)
			{
				return ToStringGYearMonthOffset();
			}
			return ToStringGYearMonth();
		}

		public string ToStringOffset()
		{
			// Writes Z for zero, otherwise a sign followed by two-digit hours and two-digit
			// minutes from the absolute offset, so -5.5 hours gives -05:30.
			StringBuilder sb = new StringBuilder(6);
			if (this._offset == 0)
			{
				sb.Append('Z');
			}
			else
			{
				long offset = this._offset;
				if (offset < 0)
				{
					sb.Append('-');
					offset = -offset;
				}
				else
				{
					sb.Append('+');
				}

				int p = (int)((offset % TimeSpan.TicksPerDay) / TimeSpan.TicksPerHour);
				if (p < 10)
				{
					sb.Append('0');
				}
				sb.Append(p);
				sb.Append(':');

				p = (int)((offset % TimeSpan.TicksPerHour) / TimeSpan.TicksPerMinute);
				if (p < 10)
				{
					sb.Append('0');
				}
				sb.Append(p);
			}
			return sb.ToString();
		}

		public string ToStringTime()
		{
			//time
			StringBuilder sb = new StringBuilder(22);

			var hour = this.Hour;
			if (hour < 10)
			{
				sb.Append('0');
			}
			sb.Append(hour);
			sb.Append(':');

			var minute = this.Minute;
			if (minute < 10)
			{
				sb.Append('0');
			}
			sb.Append(minute);
			sb.Append(':');

			// Seconds are the ticks left within the current minute, moved up by one minute when
			// negative, then divided into seconds, which may keep a fraction.
			BigDecimal sec = this._localTicks - BigDecimal.Truncate(this._localTicks / TimeSpan.TicksPerMinute) *
					  TimeSpan.TicksPerMinute;
			if (sec.Sign < 0)
			{
				sec += TimeSpan.TicksPerMinute;
			}
			sec /= TimeSpan.TicksPerSecond;
			if (sec < 10)
			{
				sb.Append('0');
			}
			sb.Append(sec);

			return sb.ToString();
		}

		public string ToStringTimeOffset()
		{
			return ToStringTime() + ToStringOffset();
		}

		public string ToStringGYear()
		{
			StringBuilder sb = new StringBuilder(5);
			// Pads to at least four digits after the sign, so year -5 gives -0005 and year 12345
			// is written in full.
			var year = this.Year;
			if (year < 0)
			{
				sb.Append('-');
				year = -year;
			}
			if (year < 1000)
			{
				sb.Append('0');
			}
			if (year < 100)
			{
				sb.Append('0');
			}
			if (year < 10)
			{
				sb.Append('0');
			}
			sb.Append(year);

			return sb.ToString();
		}

		public string ToStringGYearOffset()
		{
			return ToStringGYear() + ToStringOffset();
		}

		public string ToStringGMonth()
		{
			var month = this.Month;
			// Month 3 gives --03, the gMonth form.
			return month < 10 ? string.Format("--0{0}", month) : string.Format("--{0}", month);
		}

		public string ToStringGMonthOffset()
		{
			return ToStringGMonth() + ToStringOffset();
		}

		public string ToStringGDay()
		{
			var day = this.Day;
			// Day 7 gives ---07.
			return day < 10 ? string.Format("---0{0}", day) : string.Format("---{0}", day);
		}

		public string ToStringGDayOffset()
		{
			return ToStringGDay() + ToStringOffset();
		}

		public string ToStringGYearMonth()
		{
			// Year -5 and month 3 give -0005-03.
			var month = this.Month;
			return month < 10 ? string.Format("{0}-0{1}", ToStringGYear(), month) : string.Format("{0}-{1}", ToStringGYear(), month);
		}

		public string ToStringGYearMonthOffset()
		{
			return ToStringGYearMonth() + ToStringOffset();
		}

		public string ToStringGMonthDay()
		{
			var day = this.Day;
			return day < 10 ? string.Format("{0}-0{1}", ToStringGMonth(), day) : string.Format("{0}-{1}", ToStringGMonth(), day);
		}

		public string ToStringGMonthDayOffset()
		{
			return ToStringGMonthDay() + ToStringOffset();
		}

		public string ToStringDate()
		{
			var day = this.Day;
			return day < 10 ? string.Format("{0}-0{1}", ToStringGYearMonth(), day) : string.Format("{0}-{1}", ToStringGYearMonth(), day);
		}

		public string ToStringDateOffset()
		{
			return ToStringDate() + ToStringOffset();
		}

		public string ToStringDateTime()
		{
			// Joins the date and the time with T.
			return string.Format("{0}T{1}", ToStringDate(), ToStringTime());
		}

		public string ToStringDateTimeOffset()
		{
			return ToStringDateTime() + ToStringOffset();
		}

		#region Public Methods

		public int CompareTo(GYearMonth other)
		{
			// Orders by UTC instant, so values with different offsets compare by the moment they
			// denote.
			return (this._localTicks - this._offset).CompareTo(other._localTicks - other._offset);
		}

		public int CompareTo(Object obj)
		{
			// Null sorts before any value, and an object of another type throws ArgumentException.
			if (obj == null)
				return 1;

			if (!(obj is GYearMonth))
				throw new ArgumentException(
					"Object must be of type GYearMonth");

			return CompareTo((GYearMonth)obj);
		}

		public static int Compare(GYearMonth first,
										GYearMonth second)
		{
			return first.CompareTo(second);
		}

		/// <summary>
		/// Stricter than Equals: local ticks, offset and XsTypeWithOffset must all match, so the
		/// same instant at two offsets is not exactly equal.
		/// </summary>
		public bool EqualsExact(GYearMonth other)
		{
			if (other._localTicks.Equals(this._localTicks))
			{
				if (other._offset.Equals(this._offset))
				{
					return other.XsTypeWithOffset.Equals(this.XsTypeWithOffset);
				}
			}
			return false;

		}

		public bool Equals(GYearMonth other)
		{
			// Equality is by UTC instant through ==, which matches GetHashCode.
			return this == other;

		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is GYearMonth && this.Equals((GYearMonth)obj);
		}

		public static bool Equals(GYearMonth first,
										GYearMonth second)
		{
			return first.Equals(second);
		}
		#endregion Public Methods

		#region Public Operators

		public static bool operator ==(GYearMonth left,
							   GYearMonth right)
		{
			// Local midnight at +01:00 equals 23:00 of the previous day at offset zero, as both
			// are the same UTC instant.
			return left._localTicks - left._offset == right._localTicks - right._offset;
		}

		public static bool operator !=(GYearMonth left,
									   GYearMonth right)
		{
			return left._localTicks - left._offset != right._localTicks - right._offset;
		}

		public static bool operator >(GYearMonth left, GYearMonth right)
		{
			return (left._localTicks - left._offset) > (right._localTicks - right._offset);

		}

		public static bool operator >=(GYearMonth left, GYearMonth right)
		{
			return (left._localTicks - left._offset) >= (right._localTicks - right._offset);
		}

		public static bool operator <(GYearMonth left, GYearMonth right)
		{
			return (left._localTicks - left._offset) < (right._localTicks - right._offset);
		}

		public static bool operator <=(GYearMonth left, GYearMonth right)
		{
			return (left._localTicks - left._offset) <= (right._localTicks - right._offset);
		}

		public static implicit operator GYearMonth(DateTime dateTime)
		{
			return new GYearMonth(dateTime);
		}

		public static implicit operator GYearMonth(DateTimeOffset dateTimeOffset)
		{
			return new GYearMonth(dateTimeOffset);
		}

		public static explicit operator DateTime(GYearMonth bigDateTimeOffset)
		{
			// Values outside long are rejected here, and DateTime itself then throws for negative
			// ticks or ticks past its maximum. The offset is dropped.
			if (bigDateTimeOffset._localTicks < long.MinValue ||
				long.MaxValue < bigDateTimeOffset._localTicks)
			{
				throw new ArgumentOutOfRangeException();
			}
			return new DateTime((long)(bigDateTimeOffset._localTicks));
		}

		public static explicit operator DateTimeOffset(GYearMonth bigDateTimeOffset)
		{
			if (bigDateTimeOffset._localTicks < long.MinValue ||
				long.MaxValue < bigDateTimeOffset._localTicks)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Keeps the local ticks and attaches the offset; DateTimeOffset throws on values it
			// cannot hold.
			return new DateTimeOffset((long)(bigDateTimeOffset._localTicks), bigDateTimeOffset.Offset);
		}

		public static explicit operator GYearMonth(XAttribute dateTimeOffset)
		{
			// A missing attribute casts to a null string, which makes Parse throw FormatException;
			// the nullable operator below returns null instead.
			return GYearMonth.Parse((string)dateTimeOffset, true);
		}

		public static explicit operator GYearMonth?(XAttribute dateTimeOffset)
		{
			if (dateTimeOffset == null)
			{
				return null;
			}
			return GYearMonth.Parse((string)dateTimeOffset, true);
		}

		public static explicit operator BigDecimal(GYearMonth bigDateTimeOffset)
		{
			// Yields the UTC instant, not the local ticks.
			return bigDateTimeOffset.UtcTicks;
		}

		public static explicit operator GYearMonth(GDateTime g)
		{
			// Rebuilds from year and month alone, so the source's day and time are dropped and the
			// result lies on the first of the month.
			return new GYearMonth(g.Offset, g.Year, g.Month)
			{
				XsTypeWithOffset = g.XsTypeWithOffset,
			};
		}

		public static explicit operator GYearMonth(GDate g)
		{
			return new GYearMonth(g.Offset, g.Year, g.Month)
			{
				XsTypeWithOffset = g.XsTypeWithOffset,
			};
		}

		public static implicit operator GYearMonth(GYear g)
		{
			// Keeps the source's ticks, rounded to a whole day toward zero by the ticks
			// constructor; the month and day are not reset.
			return new GYearMonth(g.Ticks, g.Offset)
			{
				XsTypeWithOffset = g.XsTypeWithOffset,
			};
		}

		public static implicit operator GYearMonth(GMonth g)
		{
			return new GYearMonth(g.Ticks, g.Offset)
			{
				XsTypeWithOffset = g.XsTypeWithOffset,
			};
		}
		#endregion Public Operators

		#region Methods
		public override int GetHashCode()
		{
			// Uses the UTC instant only, as == does.
			return (this._localTicks - this._offset).GetHashCode();
		}

		public GDateTime ToLocalTime()
		{
			// The remainder is used only to ask the platform for the local offset; the instant is
			// rebuilt from the full ticks. Negative ticks are moved up by one cycle first. A UTC
			// time outside DateTime's range makes DateTimeOffset throw.
			BigInteger remainder = this._localTicks % 3029467392000000000L;
			if (remainder.Sign < 0)
			{
				remainder += 3029467392000000000L;
			}
			DateTimeOffset result = new DateTimeOffset(
				(long)remainder,
				this.Offset).ToLocalTime();
			// Moves the UTC instant by the local offset found for the reduced value.
			return new GDateTime
				(
				this._localTicks - this._offset + result.Offset.Ticks,
				result.Offset
				);
		}

		public GDateTime ToOffset(TimeSpan offset)
		{
			// Same instant, written with the given offset.
			return new GDateTime(
				this._localTicks - this._offset + offset.Ticks,
				offset
				);
		}

		public GDateTime ToUniversalTime()
		{
			// Same instant at offset zero.
			return new GDateTime(this._localTicks - this._offset, new TimeSpan());
		}
		#endregion Methods
	}
}
