/*
 * Describes the XML Schema unsignedShort type, a child of unsignedInt limited to the range of a
 * .NET ushort. The constructor sets the facets and the bounds 0 and 65535. CheckTypeXs accepts a
 * boxed ushort immediately. Anything else must pass the integer pattern, convert through
 * NeedBigDecimal and lie within both bounds. GetValueTypeXs turns facet attributes into BigDecimal
 * values.
 */
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Integer from 0 to 65535.
  /// </summary>
  public sealed class TypeXsUnsignedShort : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:unsignedInt";

    private TypeXsUnsignedShort()
    {
      Base = TypeXsUnsignedInt.Singleton;
      Name = "xs:unsignedShort";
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
      Bounded = true;
      Cardinality = CardinalityValue.Finite;
      Numeric = true;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
      FractionDigits = 0;
      FixedFractionDigits = true;
      BdMinInclusive = (BigDecimal)(ushort)0;
      BdMaxInclusive = (BigDecimal)ushort.MaxValue;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      // Every ushort fits the bounds. An int such as 7 still goes through the conversion below.
      if (t == typeof(ushort))
      {
        return true;
      }
      // Text must be an optional sign and digits: "-12" and "+7" pass, "1.0" and "1e3" do not.
      if (t == typeof(string) && !TypeXsInteger.RegPattern.IsMatch((string)value)) return false;
      if (!NeedBigDecimal(value, ref str, ref num, ref dbl)) return false;
      // "65536" passes the pattern and is whole but exceeds 65535, so the result is false. "+7" is
      // accepted.
      return num.Value.FractionDigits() == 0 && BdMinInclusive.Value <= num.Value && num.Value <= BdMaxInclusive.Value;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)att;
    }

    public static DbDataType Singleton = new TypeXsUnsignedShort();
  }
}
