/*
 * Gathers XML Schema namespaces, prefix declaration attributes and element names as shared LINQ to
 * XML values, plus a culture for formatting and parsing schema numbers.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// XMLツール: XML Schema の名前空間・名前と数値の書式
    /// </summary>
    public static class XmlTool
    {
        /// <summary>
        /// xs:decimal / xs:double の数値書式 (小数点 ".", INF, -INF, NaN)
        /// </summary>
        public static readonly CultureInfo CultureInfoXsNumber = CreateCultureInfoXsNumber();

        private static CultureInfo CreateCultureInfoXsNumber()
        {
            // InvariantCulture is read-only, so a clone is needed to change its symbols; ReadOnly
            // then stops users of the shared instance from altering it. With this culture,
            // double.PositiveInfinity formats as "INF" and the decimal separator stays ".".
            var cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            cultureInfo.NumberFormat.PositiveInfinitySymbol = "INF";
            cultureInfo.NumberFormat.NegativeInfinitySymbol = "-INF";
            cultureInfo.NumberFormat.NaNSymbol = "NaN";
            return CultureInfo.ReadOnly(cultureInfo);
        }

        public static readonly XNamespace XsNamespace = "http://www.w3.org/2001/XMLSchema";
        public static readonly XNamespace XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        public static readonly XNamespace XmlXNamespace = XNamespace.Xml;
        public static readonly XNamespace XmlnsXNamespace = XNamespace.Xmlns;

        /// <summary>
        /// Placed on a root element, these attributes declare the xs and xsi prefixes, so LINQ to
        /// XML writes schema names with those prefixes.
        /// </summary>
        public static readonly XAttribute XmlnsXsXAttribute = new XAttribute(XmlnsXNamespace + "xs", XsNamespace.NamespaceName);
        public static readonly XAttribute XmlnsXsiXAttribute = new XAttribute(XmlnsXNamespace + "xsi", XsiNamespace.NamespaceName);

        /// <summary>
        /// This and the names below are schema-instance and schema element names, ready to match or
        /// build elements by XName.
        /// </summary>
        public static readonly XName XsiNoNamespaceSchemaLocation = XsiNamespace + "noNamespaceSchemaLocation";

        /// <summary>
        /// XName values are atomized, so these compare with elements' names by reference equality.
        /// </summary>
        public static readonly XName XsInclude = XsNamespace + "include";
        public static readonly XName XsSimpleType = XsNamespace + "simpleType";
        public static readonly XName XsComplexType = XsNamespace + "complexType";
        public static readonly XName XsElement = XsNamespace + "element";
        public static readonly XName XsSequence = XsNamespace + "sequence";
        public static readonly XName XsAttribute = XsNamespace + "attribute";
        public static readonly XName XsAnnotation = XsNamespace + "annotation";
        public static readonly XName XsDocumentation = XsNamespace + "documentation";
        public static readonly XName XsAppinfo = XsNamespace + "appinfo";
        public static readonly XName XsSelector = XsNamespace + "selector";
        public static readonly XName XsField = XsNamespace + "field";
        public static readonly XName XsUnique = XsNamespace + "unique";
        public static readonly XName XsKey = XsNamespace + "key";
        public static readonly XName XsKeyref = XsNamespace + "keyref";
    }
}
