/*
 * Describes xs:date as a singleton DbDataType and checks candidate values against it. CheckTypeXs
 * accepts a BigDateTimeOffset only when its XsType is Date, and it accepts any DateTimeOffset or
 * DateTime outright. Otherwise it parses the string form with BigDateTimeOffset.TryParse and
 * requires the parsed kind to be Date. UTC ticks go into the ref num slot only when the caller
 * left it null, so a value already cached there is kept.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsDate : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsDate()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:date";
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
      BigDateTimeOffset bdt;
      if (t == typeof(BigDateTimeOffset))
      {
        bdt = (BigDateTimeOffset)value;
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.Date) return false;
        if (num == null) num = bdt.UtcTicks;
        return true;
      }
      if (t == typeof(System.DateTimeOffset) || t == typeof(System.DateTime))
      {
        return true;
      }
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      if (!BigDateTimeOffset.TryParse(str, out bdt))
      {
        return false;
      }
      // num is set before the kind test, so a string that parses as another kind returns false yet
      // still leaves ticks in num.
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.Date;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsDate();

    /// <summary>
    /// The year needs four or more digits with at least one non-zero: "0001" and "10000" match,
    /// "001" and "0000" do not.
    /// </summary>
    public static Regex RegPattern
      = new Regex(@"^-?(0{3,}[1-9]\d*|0{2,}[1-9]\d+|0+[1-9]\d{2,}|0*[1-9]\d{3,})"
                   + @"-(0[1-9]|1[0-2])"
                   + @"-(0[1-9]|[1-2]\d|3[0-1])"
                   + @"(Z|[+-](0\d|1[0-3]):([0-5]\d)|([+-]14))?$");           // superfluous
}
}
