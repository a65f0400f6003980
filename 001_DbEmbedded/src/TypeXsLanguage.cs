/*
 * Checks that a value, read as text, is a language tag. The tag is one to eight letters, followed
 * by any number of hyphen-led parts of one to eight letters or digits. Facet flags allow length,
 * enumeration and pattern but no range.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Language identifier (RFC 3066), as "en", "de-CH" or "i-klingon".
  /// </summary>
  public sealed class TypeXsLanguage : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:token";

    private TypeXsLanguage()
    {
      Base = TypeXsToken.Singleton;
      Name = "xs:language";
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

    public static DbDataType Singleton = new TypeXsLanguage();

    /// <summary>
    /// "de-CH" matches; "abcdefghi" fails with nine letters in its first part, "en-" fails on an
    /// empty part, and "1en" fails because the first part must be letters.
    /// </summary>
    public static Regex RegPattern = new Regex(@"^[a-zA-Z]{1,8}(-[a-zA-Z0-9]{1,8})*$");
  }
}
