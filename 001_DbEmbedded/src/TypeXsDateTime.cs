/*
 * Describes xs:dateTime as a singleton DbDataType and checks candidate values against it. A
 * BigDateTimeOffset passes only if its XsType is Datetime, and DateTimeOffset and DateTime values
 * pass without further checks. Any other value is turned into its string form and parsed with
 * BigDateTimeOffset.TryParse, and the parsed kind must be Datetime. num receives UTC ticks only
 * when it is still null, and GetValueTypeXs reads an attribute into num through the same
 * BigDateTimeOffset type.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsDateTime : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsDateTime()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:dateTime";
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
        if (bdt.XsType != BigDateTimeOffset.XsTypeOption.Datetime) return false;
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
      // Ticks are stored before the kind comparison, so a parse of some other kind returns false
      // with num already filled.
      if (num == null) num = bdt.UtcTicks;
      return bdt.XsType == BigDateTimeOffset.XsTypeOption.Datetime;
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      num = (BigDecimal)(BigDateTimeOffset)att;
    }

    public static DbDataType Singleton = new TypeXsDateTime();

    /// <summary>
    /// Seconds may carry any number of fraction digits, and the optional offset is Z, a sign with
    /// hours 00 to 13 and minutes, or a bare sign with 14.
    /// </summary>
    public static Regex RegPattern
      = new Regex(@"^-?(0{3,}[1-9]\d*|0{2,}[1-9]\d+|0+[1-9]\d{2,}|0*[1-9]\d{3,})"
                 + @"-(0[1-9]|1[0-2])"
                 + @"-(0[1-9]|[1-2]\d|3[0-1])"
                 + @"T[0-5]\d:[0-5]\d:[0-5]\d(\.\d+)?(Z|[+-](0\d|1[0-3]):([0-5]\d)|([+-]14))?$");    // superfluous
}
}
