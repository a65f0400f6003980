/*
 * Describes xs:float as a singleton DbDataType, with the same check flow as the double type. A
 * double value goes into dbl unchanged, and a float is accepted without filling dbl. Any other
 * value's string form is parsed with XAttribute's float conversion and widened into dbl, and any
 * exception from that parse gives false.
 */
using System.Numerics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsFloat : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsFloat()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:float";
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

      // The string form is obtained whenever the caller has not supplied one.
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      try
      {
        // Parsing at float precision rounds first, so "0.1" stores the float nearest to 0.1
        // widened to double, not the double 0.1.
        dbl = (float)new XAttribute("x", str);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      dbl = (float)att;
    }

    public static DbDataType Singleton = new TypeXsFloat();

    /// <summary>
    /// Also matched by XAttribute's parse: "1.5e-3", "NaN" and "-INF" fit, but "+INF" does not fit
    /// this pattern.
    /// </summary>
    public static Regex RegPattern = new Regex(@"^([+-]?(\d+(\.\d+)?|\.\d+)([eE][+-]?\d+)?|NaN|-?INF)$");    // redundant
  }
}
