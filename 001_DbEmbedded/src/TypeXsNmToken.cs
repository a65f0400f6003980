using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// One or more XML name characters.
  /// </summary>
  public sealed class TypeXsNmToken : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:token";

    private TypeXsNmToken()
    {
      Base = TypeXsToken.Singleton;
      Name = "xs:NMTOKEN";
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
      // One or more name characters; the empty text fails.
      try
      {
        System.Xml.XmlConvert.VerifyNMTOKEN(str);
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

    public static DbDataType Singleton = new TypeXsNmToken();
  }
}
