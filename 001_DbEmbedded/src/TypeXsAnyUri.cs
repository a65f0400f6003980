/*
 * Checks that a value, read as text, parses as an absolute or relative URI reference. The type is
 * used only through its one shared instance, and its facet flags allow length, enumeration,
 * pattern and collapsed white space but no range facets.
 */
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Absolute or relative URI reference.
  /// </summary>
  public sealed class TypeXsAnyUri : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsAnyUri()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:anyURI";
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
      // Text already made by an earlier check arrives through the shared ref arguments and is
      // reused; only when str is still null is the value converted.
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      System.Uri uri;
      // Relative forms such as "a/b" pass as well as absolute ones; the parsed Uri is thrown away,
      // since only the success flag matters.
      return System.Uri.TryCreate(str, System.UriKind.RelativeOrAbsolute, out uri);
    }

    /// <summary>
    /// Text values have no range facets, so this only throws.
    /// </summary>
    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new System.FormatException();                      // never happens
    }

    public static DbDataType Singleton = new TypeXsAnyUri();
  }
}
