using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// XML name: a name start character followed by name characters; colons are allowed.
  /// </summary>
  public sealed class TypeXsName : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:token";

    private TypeXsName()
    {
      Base = TypeXsToken.Singleton;
      Name = "xs:Name";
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
      // A name start character, then name characters.
      try
      {
        System.Xml.XmlConvert.VerifyName(str);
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

    public static DbDataType Singleton = new TypeXsName();
  }
}
