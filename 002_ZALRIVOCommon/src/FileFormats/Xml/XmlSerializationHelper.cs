using System;
using System.Text.RegularExpressions;


namespace ZALRIVO.Common.FileFormats.Xml
{
	/// <summary>
	/// Helper class used for XML serialization.
	/// </summary>
	public static class XmlSerializationHelper
	{
		/// <summary>
		/// Escapes the value so it can be used in an XML attribute.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <returns>The escaped value.</returns>
		public static string EscapeAttributeValue( string value )
		{
			// Backslashes are doubled first so the escapes below stay apart from them. "\r\n" must
			// be replaced before the single "\r" and "\n", or a Windows line end would turn into two
			// escapes.
			return
				value
					.Replace( "\\", "\\\\" )			// Backslash
					.Replace( "\r\n", "\\n" )		// Windows EOL
					.Replace( "\n", "\\n" )			// Unix EOL
					.Replace( "\r", "\\n" )			// Classic Mac EOL
					.Replace( "\t", "\\t" )			// TAB
				;
		}

		/// <summary>
		/// Unescapes an attribute value.
		/// </summary>
		/// <param name="value">The escaped value.</param>
		/// <returns>The unescaped value.</returns>
		public static string UnescapeAttributeValue( string value )
		{
			// Not an exact inverse: every line ending comes back as "\n". The escapes are read in
			// one pass, so an escaped backslash followed by n or t stays as it was written.
			return
				Regex.Replace( value, @"\\([\\nt])", match =>
					match.Groups[1].Value == "n" ? "\n"		// Unix EOL
					: match.Groups[1].Value == "t" ? "\t"	// TAB
					: "\\" )								// Backslash
				;
		}
	}
}
