using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Name of a notation; it has the lexical form of a QName.
  /// </summary>
  public sealed class TypeXsNotation : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsNotation()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:NOTATION";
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
      // An optional prefix and a local part, each an NCName, as "xs:string" or "string". The
      // prefix is not resolved against any namespace declaration.
      var colon = str.IndexOf(':');
      try
      {
        if (colon >= 0) System.Xml.XmlConvert.VerifyNCName(str.Substring(0, colon));
        System.Xml.XmlConvert.VerifyNCName(str.Substring(colon + 1));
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

    public static DbDataType Singleton = new TypeXsNotation();
  }
}
