using System.Xml.Linq;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
  /// <summary>
  /// A built-in XML Schema type: it checks a value against its own lexical and value space and
  /// parses the facet literals of the types derived from it.
  /// </summary>
  public interface ITypeXs
  {
    bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl);

    void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl);
  }
}
