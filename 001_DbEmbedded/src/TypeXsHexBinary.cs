/*
 * Checks whether a value is written as xs:hexBinary text: an even number of hexadecimal digits, in
 * either case. CheckTypeXs gets the text through NeedString when the caller passes none, then
 * matches it against RegPattern. GetValueTypeXs only throws, because this type has no range
 * facets.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Binary data written as pairs of hexadecimal digits, as "0FB7".
  /// </summary>
  public sealed class TypeXsHexBinary : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsHexBinary()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:hexBinary";
      HasLength = true;
      HasMinLength = true;
      HasMaxLength = true;
      HasWhiteSpace = true;
      HasEnumeration = true;
      HasPattern = true;
      Ordered = OrderedValue.False;
      Bounded = false;
      Cardinality = CardinalityValue.CountablyInfinite;
      Numeric = false;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      // The text made here is passed back through str.
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      return RegPattern.IsMatch(str);
    }

    /// <summary>
    /// Text values have no range facets, so this only throws.
    /// </summary>
    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new System.FormatException();                      // never happens
    }

    public static DbDataType Singleton = new TypeXsHexBinary();

    /// <summary>
    /// Only whole pairs match, so "0FB" fails while "0fb7" and the empty text pass.
    /// </summary>
    public static Regex RegPattern = new Regex(@"^([0-9a-fA-F]{2})*$");
  }
}
