/*
 * Describes xs:boolean as a singleton DbDataType whose legal lexical forms are the four strings in
 * Enumeration. CheckTypeXs accepts a boxed bool at once. For any other value it fills str if the
 * caller left it null and then looks that string up in the list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsBoolean : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anySimpleType";

    private TypeXsBoolean()
    {
      Base = TypeXsAnySimpleType.Singleton;
      Name = "xs:boolean";
      HasWhiteSpace = true;
      HasPattern = true;
      Ordered = OrderedValue.False;
      Bounded = false;
      Cardinality = CardinalityValue.Finite;
      Numeric = false;
      WhiteSpace = WhiteSpaceValue.Collapse;
      FixedWhiteSpace = true;
      Enumeration = new List<string> { "0", "1", "false", "true" };       // always sorted order
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl)
    {
      if (value.GetType() == typeof(bool)) return true;
      if (str == null) NeedString(value, ref str, ref num, ref dbl);
      // List.Contains compares strings ordinally and case-sensitively, so "TRUE" or "True" returns
      // false.
      return Enumeration.Contains(str);
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref  double? dbl)
    {
      throw new System.FormatException();                    // never happens
    }

    public static DbDataType Singleton = new TypeXsBoolean();

    public static Regex RegPattern = new Regex(@"^(0|1|false|true)$"); // superfluous
  }
}
