/*
 * Describes xs:time as a singleton DbDataType and checks candidate values against it. A
 * BigDateTimeOffset passes only with XsType Time, and DateTimeOffset and DateTime pass outright.
 * Any other value's string form goes through BigDateTimeOffset.TryParse and must parse to the Time
 * kind. num receives UTC ticks only when still null, and GetValueTypeXs reads an attribute into
 * num through BigDateTimeOffset.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsTime : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsTime()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:time";
      HasMinExclusive = true;
      HasMinInclusive = true;
      HasMaxExclusive = true;
      HasMaxInclusive = true;
      HasWhiteSpace = true;
      HasEnumeration = true;
      HasPattern = true;
      Ordered = OrderedValue.Partial;
      Bounded = false;
      Cardinality = CardinalityValue.CountablyInfinite;
      Numeric = false;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      BigDateTimeOffset bdt;
      if (t == typeof(BigDateTimeOffset))
      {
        bdt = (BigDateTimeOffset)value;
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.Time) return false;
        if (num == null) num = bdt.UtcTicks;
        return true;
      }
      if (t == typeof(System.DateTimeOffset) || t == typeof(System.DateTime))
      {
        return true;
      }
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      if (!BigDateTimeOffset.TryParse(str, out bdt))
      {
        return false;
      }
      // num is set before the kind comparison, so a date string can return false while leaving
      // ticks in num.
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.Time;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsTime();

    /// <summary>
    /// Seconds may take a fraction and the offset is optional: "13:45:00.5" and "08:00:00Z" both
    /// match.
    /// </summary>
    public static Regex RegPattern
      = new Regex(@"^[0-5]\d:[0-5]\d:[0-5]\d(\.\d+)?(Z|[+-](0\d|1[0-3]):([0-5]\d)|([+-]14))?$");    // superfluous
}
}
