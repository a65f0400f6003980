/*
 * Root of the data type chain: its Base is null, and each other type class sets its Base to this
 * Singleton. Because the root is never a concrete type to check, both check methods only throw
 * ConstraintException.
 */
using System.Data;
using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  public sealed class TypeXsAnySimpleType : DbDataType, ITypeXs
  {
    public const string BaseTypeXs = "xs:anyType";

    public TypeXsAnySimpleType()
    {
      Base = null;
      Name = "xs:anySimpleType";
    }

    public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl) 
    {
      throw new ConstraintException();                          // s.b. un-reachable
    }

    public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl)
    {
      throw new ConstraintException();                          // s.b. un-reachable
    }

    internal static DbDataType Singleton = new TypeXsAnySimpleType();
  }
}
