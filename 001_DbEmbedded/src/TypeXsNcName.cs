using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// XML name without colon.
  /// </summary>
  public sealed class TypeXsNcName : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:Name";

    private TypeXsNcName()
    {
      Base = TypeXsName.Singleton;
      Name = "xs:NCName";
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
      // A name start character other than colon, then name characters without colon.
      try
      {
        System.Xml.XmlConvert.VerifyNCName(str);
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

    public static DbDataType Singleton = new TypeXsNcName();
  }
}
