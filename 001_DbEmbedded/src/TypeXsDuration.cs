/*
 * Describes xs:duration as a singleton DbDataType. CheckTypeXs accepts a BigTimeSpan or TimeSpan
 * as it is and otherwise matches the string form against RegPattern; it never fills num or dbl.
 * GetValueTypeXs reads an attribute through BigTimeSpan and stores the result as a BigDecimal in
 * num.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsDuration : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsDuration()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:duration";
      HasMinExclusive = true;
      HasMinInclusive = true;
      HasMaxExclusive = true;
      HasMaxInclusive = true;
      HasWhiteSpace = true;
      HasEnumeration = true;
      HasPattern = true;
      Ordered = OrderedValue.Partial;
      Bounded = false;
      Cardinality = CardinalityValue.CountablyInfinite;
      Numeric = false;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      var t = value.GetType();
      if (t == typeof(BigTimeSpan) || t == typeof(TimeSpan))
      {
        return true;
      }

      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      return RegPattern.IsMatch(str);
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigTimeSpan)att;
    }

    public static DbDataType Singleton = new TypeXsDuration();

    /// <summary>
    /// Parts must come in the order Y, M, D, then T with H, M, S, and only seconds take a fraction:
    /// "-P1DT2H30M" and "PT0.5S" match, "P1.5D" does not.
    /// </summary>
    public static Regex RegPattern = new Regex(@"^-?P(\d+Y)?(\d+M)?(\d+D)?(T(\d+H)?(\d+M)?(\d+(\.\d+)?S)?)?$");
}
}
