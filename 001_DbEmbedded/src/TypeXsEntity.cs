using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// Name of an unparsed entity; an NCName (the entity is not resolved here).
  /// </summary>
  public sealed class TypeXsEntity : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:NCName";

    private TypeXsEntity()
    {
      Base = TypeXsNcName.Singleton;
      Name = "xs:ENTITY";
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

    public static DbDataType Singleton = new TypeXsEntity();
  }
}
