/*
 * Describes xs:decimal as a singleton DbDataType with total ordering and the digit facets.
 * CheckTypeXs copies a BigDecimal value into num. It accepts BigInteger, decimal and the eight
 * built-in integer types without filling num, and it matches the string form of anything else
 * against RegPattern.
 */
using System.Numerics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsDecimal : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsDecimal()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:decimal";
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
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      if (t == typeof(BigDecimal))
      {
        // num is overwritten here even when the caller already set it, unlike the date kinds,
        // which keep an existing value.
        num = (BigDecimal)value;
        return true;
      }
      if (t == typeof(BigInteger) || t == typeof(decimal)
          || t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(sbyte)
          || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort) || t == typeof(byte))
      {
        return true;
      }
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      return RegPattern.IsMatch(str);
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)att;
    }

    public static DbDataType Singleton = new TypeXsDecimal();

    /// <summary>
    /// Takes an optional sign and then digits, digits.digits or .digits: "-12.5" and ".5" match,
    /// while "12." and "1e3" do not.
    /// </summary>
    public static Regex RegPattern = new Regex(@"^[+-]?([0-9]+(\.[0-9]+)?|\.[0-9]+)$");    // redundant
  }
}
