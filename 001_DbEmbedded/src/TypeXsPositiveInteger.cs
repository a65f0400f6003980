/*
 * Describes the XML Schema positiveInteger type, a child of nonNegativeInteger with only a lower
 * bound. The constructor records the parent, the allowed facets and the inclusive minimum of 1.
 * CheckTypeXs tests text against the integer pattern, converts through NeedBigDecimal and compares
 * with that minimum. GetValueTypeXs reads facet attributes as BigDecimal. Singleton holds the one
 * instance.
 */
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Integer of 1 or more.
  /// </summary>
  public sealed class TypeXsPositiveInteger : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:nonNegativeInteger";

    private TypeXsPositiveInteger()
    {
      Base = TypeXsNonNegativeInteger.Singleton;
      Name = "xs:positiveInteger";
      HasMinExclusive = true;
      HasMinInclusive = true;
      HasMaxExclusive = true;
      HasMaxInclusive = true;
      HasTotalDigits = true;
      HasFractionDigits = true;
      HasWhiteSpace = true;
      HasEnumeration = true;
      HasPattern = true;
      Ordered = OrderedValue.Total;
      Bounded = false;
      Cardinality = CardinalityValue.CountablyInfinite;
      Numeric = true;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
      FractionDigits = 0;
      FixedFractionDigits = true;
      // Only the lower bound is set, in line with Bounded = false.
      BdMinInclusive = (BigDecimal)1;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      // Text must be an optional sign and digits: "-12" and "+7" pass, "1.0" and "1e3" do not.
      if (t == typeof(string) && !TypeXsInteger.RegPattern.IsMatch((string)value)) return false;
      if (!NeedBigDecimal(value, ref str, ref num, ref dbl)) return false;
      // There is no native-type shortcut here, so every value is converted. "0" passes the pattern
      // but fails 1 <= 0. Non-text values skip the pattern, so the FractionDigits test is what
      // rejects a fractional number.
      return num.Value.FractionDigits() == 0 && BdMinInclusive.Value <= num.Value;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)att;
    }

    public static DbDataType Singleton = new TypeXsPositiveInteger();
  }
}
