/*
 * Defines a single shared unsigned-byte data type whose base is the unsigned-short type; its
 * constructor fixes whitespace collapse and zero fraction digits and sets an inclusive range of 0
 * to 255, which the value check then applies.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedLibrary;
using SharedLibrary.XmlDataType;

namespace DbEmbedded {
	public sealed class TypeXsUnsignedByte : DbDataType, ITypeXs {
		public static DbDataType Singleton = new TypeXsUnsignedByte();
		/// <summary>
		/// Matches an optional plus sign followed by digits, so "+42" matches and "-1" does not.
		/// </summary>
		public static Regex RegPattern = new Regex(@"^\+?\d+$");
		private TypeXsUnsignedByte() {
			Base = TypeXsUnsignedShort.Singleton;
			Name = "xs:unsignedByte";
			HasMinExclusive = true;
			HasMinInclusive = true;
			HasMaxExclusive = true;
			HasMaxInclusive = true;
			HasTotalDigits = true;
			HasFractionDigits = true;
			HasWhiteSpace = true;
			HasEnumeration = true;
			HasPattern = true;
			Ordered = OrderedValue.Total;
			Bounded = true;
			Cardinality = CardinalityValue.Finite;
			Numeric = true;
			WhiteSpace = WhiteSpaceValue.Collapse;
			FixedWhiteSpace = true;
			FractionDigits = 0;
			FixedFractionDigits = true;
			BdMinInclusive = (BigDecimal)(byte)0;
			BdMaxInclusive = (BigDecimal)(byte)255;
		}
		// ITypeXs Members
		public bool CheckTypeXs(object value, ref string str, ref BigDecimal? num, ref double? dbl) {
			// A boxed byte passes at once, because every byte already lies in 0 to 255.
			if (value.GetType() == typeof(byte))
				return true;
			if (!NeedBigDecimal(value, ref str, ref num, ref dbl)) return false;
			// For example, 255 passes, 256 fails the upper bound and 2.5 fails the zero-fraction
			// test.
			return num.Value.FractionDigits() == 0 && BdMinInclusive.Value <= num.Value && num.Value <= BdMaxInclusive.Value;
		}
		public void GetValueTypeXs(XAttribute att, ref BigDecimal? num, ref double? dbl) {
			// Only num is set, through the explicit BigDecimal conversion, and dbl is left as
			// passed in.
			num = (BigDecimal)att;
		}
	}
}
