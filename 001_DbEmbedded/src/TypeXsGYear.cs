/*
 * Describes xs:gYear as a singleton DbDataType and checks candidate values against it. CheckTypeXs
 * passes a BigDateTimeOffset only if its XsType is GYear and passes DateTimeOffset or DateTime
 * without looking further. For other values it parses the string form with
 * BigDateTimeOffset.TryParse and requires the GYear kind. Ticks are cached in num only when the
 * slot is empty, and GetValueTypeXs fills num from an attribute via BigDateTimeOffset.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsGYear : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsGYear()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:gYear";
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
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.GYear) return false;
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
      // num is filled before the kind check, so a string that parses as a full date returns false
      // but still leaves its ticks.
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.GYear;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsGYear();

    /// <summary>
    /// A leading minus and a trailing offset are both optional: "-0050Z" and "10000+02:00" match.
    /// </summary>
    public static Regex RegPattern
      = new Regex(@"^-?(0{3,}[1-9]\d*|0{2,}[1-9]\d+|0+[1-9]\d{2,}|0*[1-9]\d{3,})"
                 + @"(Z|[+-](0\d|1[0-3]):([0-5]\d)|([+-]14))?$");           // superfluous
}
}
