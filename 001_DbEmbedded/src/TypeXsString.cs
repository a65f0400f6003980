/*
 * Describes xs:string as a singleton DbDataType that preserves white space and supports the length
 * facets. CheckTypeXs ignores the value's runtime type and matches its string form against
 * RegPattern.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsString : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsString()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:string";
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
      WhiteSpace = WhiteSpaceValue.Preserve;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      return RegPattern.IsMatch(str);
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new System.FormatException();                      // never happens
    }

    public static DbDataType Singleton = new TypeXsString();

    /// <summary>
    /// Allowed characters are tab, line feed, carriage return, and U+0020 to U+FFFD without the
    /// surrogate block and U+FFFE/U+FFFF. So the empty string matches, and a string holding a
    /// surrogate pair does not.
    /// </summary>
    public static Regex RegPattern = new Regex(string.Format("^[{0}]*$", @"\u0009\u000A\u000D\u0020-\uD7FF\uE000-\uFFFD"));
  }
}
