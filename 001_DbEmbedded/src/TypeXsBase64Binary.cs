using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Binary data written in base64, as "R0lGOD==".
  /// </summary>
  public sealed class TypeXsBase64Binary : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsBase64Binary()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:base64Binary";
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
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      // The text is valid when Convert can decode it; it skips white space as the XML Schema
      // lexical form allows.
      try
      {
        System.Convert.FromBase64String(str);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Text values have no range facets, so this only throws.
    /// </summary>
    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new System.FormatException();                      // never happens
    }

    public static DbDataType Singleton = new TypeXsBase64Binary();
  }
}
