/*
 * Checks that a value is a whole number from -2147483648 to 2147483647. A native int passes at
 * once, text must match the shared integer pattern, and every other value goes through big-decimal
 * conversion before the fraction and range tests. Facet attributes are read as big decimals so
 * they compare with the same bounds.
 */
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Integer from -2147483648 to 2147483647.
  /// </summary>
  public sealed class TypeXsInt : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:long";

    private TypeXsInt()
    {
      Base = TypeXsLong.Singleton;
      Name = "xs:int";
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
      // The inclusive bounds read by CheckTypeXs; as BigDecimal they compare directly with any
      // converted value.
      BdMinInclusive = (BigDecimal)int.MinValue;
      BdMaxInclusive = (BigDecimal)int.MaxValue;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      if (t == typeof(int))
      {
        return true;
      }
      // Text must be an optional sign and digits: "-12" and "+7" pass, "1.0" and "1e3" do not.
      if (t == typeof(string) && !TypeXsInteger.RegPattern.IsMatch((string)value)) return false;
      // The test below reads num.Value, so it relies on NeedBigDecimal having filled num whenever
      // it returns true.
      if (!NeedBigDecimal(value, ref str, ref num, ref dbl)) return false;
      // Example: "3000000000" matches the pattern but fails because it exceeds int.MaxValue; a
      // native long 5 is not an int, so it is converted and passes here.
      return num.Value.FractionDigits() == 0 && BdMinInclusive.Value <= num.Value && num.Value <= BdMaxInclusive.Value;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)att;
    }

    public static DbDataType Singleton = new TypeXsInt();
  }
}
