/*
 * Describes xs:gMonthDay as a singleton DbDataType and checks candidate values against it. A
 * BigDateTimeOffset is accepted only with XsType GMonthDay, and DateTimeOffset and DateTime pass
 * directly. Other values are turned into their string form, parsed with
 * BigDateTimeOffset.TryParse, and accepted only if the parsed kind is GMonthDay. num gets UTC
 * ticks only while it is null, and GetValueTypeXs converts an attribute through BigDateTimeOffset
 * into num.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsGMonthDay : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsGMonthDay()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:gMonthDay";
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
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.GMonthDay) return false;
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
      // Assigned ahead of the kind comparison, so a string of another kind can return false with
      // ticks left in num.
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.GMonthDay;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsGMonthDay();

    /// <summary>
    /// The form has two leading hyphens and no year, for example "--01-15Z".
    /// </summary>
    public static Regex RegPattern
      = new Regex(@"^--(0[1-9]|1[0-2])"
                  + @"-(0[1-9]|[1-2]\d|3[0-1])"
                  + @"(Z|[+-](0\d|1[0-3]):([0-5]\d)|([+-]14))?$");           // superfluous
  }
}
