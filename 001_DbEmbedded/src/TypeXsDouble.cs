/*
 * Describes xs:double as a singleton DbDataType. CheckTypeXs stores a double in dbl and accepts a
 * float without touching dbl. For any other value it parses the string form with XAttribute's
 * double conversion, which goes through XmlConvert and so also takes the XML spellings "INF",
 * "-INF" and "NaN". Any exception raised by that parse gives false.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsDouble : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsDouble()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:double";
      HasMinExclusive = true;
      HasMinInclusive = true;
      HasMaxExclusive = true;
      HasMaxInclusive = true;
      HasWhiteSpace = true;
      HasEnumeration = true;
      HasPattern = true;
      Ordered = OrderedValue.Total;
      Bounded = true;
      Cardinality = CardinalityValue.Finite;
      Numeric = true;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      if (t == typeof(double))
      {
        dbl = (double)value;
        return true;
      }
      if (t == typeof(float))
      {
        return true;
      }

      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      try
      {
        dbl = (double)new XAttribute("x", str);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      dbl = (double)att;
    }

    public static DbDataType Singleton = new TypeXsDouble();

    /// <summary>
    /// Shares TypeXsFloat's single Regex instance, so reading this field runs TypeXsFloat's static
    /// initialisation first.
    /// </summary>
    public static Regex RegPattern = TypeXsFloat.RegPattern;
}
}
