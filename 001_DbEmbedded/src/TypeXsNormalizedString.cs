/*
 * Checks that a value, read as text, holds only characters from an allowed range, which keeps out
 * carriage return, line feed and tab. White space is marked for replacement rather than collapse,
 * and unlike the text types that fix it, this setting is not fixed. Facet flags allow length,
 * enumeration and pattern.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// String without carriage return, line feed or tab.
  /// </summary>
  public sealed class TypeXsNormalizedString : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:string";

    private TypeXsNormalizedString()
    {
      Base = TypeXsString.Singleton;
      Name = "xs:normalizedString";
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
      WhiteSpace = WhiteSpaceValue.Replace;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      // Text left by an earlier check in str is reused, so the value is converted at most once.
      return RegPattern.IsMatch(str);
    }

    /// <summary>
    /// Text values have no range facets, so this only throws.
    /// </summary>
    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new System.FormatException();                      // never happens
    }

    public static DbDataType Singleton = new TypeXsNormalizedString();

    /// <summary>
    /// Each character must lie in U+0020 to U+D7FF or U+E000 to U+FFFD. "a\tb" fails because tab is
    /// U+0009, and the empty string passes because the class may repeat zero times.
    /// </summary>
    public static Regex RegPattern = new Regex(string.Format("^[{0}]*$", @"\u0020-\uD7FF\uE000-\uFFFD"));
  }
}
