/*
 * Checks that a value is a gMonth. A BigDateTimeOffset must already be of the gMonth kind;
 * DateTimeOffset and DateTime values pass without further test. Anything else is turned into text
 * and parsed. When a gMonth is accepted and num is still empty, its UTC ticks are stored there for
 * later range checks. Facet attributes become numbers through a BigDateTimeOffset conversion.
 */
using SharedLibrary.XmlDataType;
using System.Xml.Linq;

namespace DbEmbedded
{
  /// <summary>
  /// gMonth type, as "--05"; only the GMonth kind passes.
  /// </summary>
  public sealed class TypeXsGMonth : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsGMonth()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:gMonth";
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
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.GMonth) return false;
        // num is filled only when no earlier check has set it, so a number the caller already
        // holds is kept.
        if (num == null) num = bdt.UtcTicks;
        return true;
      }
      if (t == typeof(System.DateTimeOffset) || t == typeof(System.DateTime))
      {
        return true;
      }
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      // Text that does not parse as any date or time form fails here; text that parses as another
      // kind, such as the gDay "---15", fails at the return below.
      if (!BigDateTimeOffset.TryParse(str, out bdt))
      {
        return false;
      }
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.GMonth;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      // The attribute is read as a BigDateTimeOffset and then converted to BigDecimal, so min and
      // max facets become numbers that compare against num.
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsGMonth();
  }
}
