/*
 * Checks that a value is a whole number of any size. Native integer types pass at once, text must
 * match RegPattern, and other values are converted to a big decimal and must have no fraction
 * digits. No range test is made because the type is unbounded. RegPattern is also read by the
 * bounded integer types to screen their text.
 */
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Decimal without fraction digits, of any size.
  /// </summary>
  public sealed class TypeXsInteger : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:decimal";

    private TypeXsInteger()
    {
      Base = TypeXsDecimal.Singleton;
      Name = "xs:integer";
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
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      // Native integer types of every width, signed or unsigned, pass without conversion because
      // any whole number belongs to this type; decimal and double values are not in this list.
      if (t == typeof(System.Numerics.BigInteger) || t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(sbyte) || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort) || t == typeof(byte))
      {
        return true;
      }
      // Text must be an optional sign and digits: "-12" and "+7" pass, "1.0" and "1e3" do not.
      if (t == typeof(string) && !TypeXsInteger.RegPattern.IsMatch((string)value)) return false;
      // The fraction test reads num.Value, so it relies on NeedBigDecimal having filled num
      // whenever it returns true.
      if (!NeedBigDecimal(value, ref str, ref num, ref dbl)) return false;
      // Non-text values such as doubles skip the pattern and are judged only by the fraction
      // digits of their converted number.
      return num.Value.FractionDigits() == 0;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)att;
    }

    public static DbDataType Singleton = new TypeXsInteger();

    /// <summary>
    /// Anchored at both ends: one optional sign, then one or more ASCII digits. "007" passes; "",
    /// "+" and " 1" fail.
    /// </summary>
    public static System.Text.RegularExpressions.Regex RegPattern = new System.Text.RegularExpressions.Regex(@"^[+-]?[0-9]+$");
  }
}
