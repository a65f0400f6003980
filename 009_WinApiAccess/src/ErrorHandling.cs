#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace WinApiAccess
{
	public static partial class ErrorHandling
	{
		private static Dictionary<int, string> _throwOnError;

		/// <summary>
		/// Returns the calling thread's last Win32 error code from kernel32.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern UInt32 GetLastError();

		// ReSharper disable InconsistentNaming
		public static String ReadWinErrorH( string filePath )
		{
			// Lines that are blank, or hold only slashes and spaces, are skipped wherever they
			// appear.
			var rxNewlineOnly = new Regex( "^\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
			var rxSlashOnly = new Regex( "^\\s*//[\\s/]*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );

			// Matches '// MessageId: NAME' (group 2) or '// MessageId: 0x80004001L text' (group 3
			// is the 0x prefix, group 4 the digits, which must be uppercase hex and followed by
			// more text).
			var rxMessageId = new Regex( "^//\\s*MessageId: (([A-Za-z][_0-9A-Za-z]*)\\s*|(0x)?([0-9A-F]+)L?\\s+.*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
			var rxMessageTextIntroMeta = new Regex( "^//\\s*MessageText:\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
			// Any comment line with visible content; group 1 is that content without its outer
			// whitespace.
			var rxMessageText = new Regex( "^//\\s*([^\\s]+(\\s+[^\\s]+)*)\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
			// Group 1 is the defined name and group 3 an alias to another name; otherwise an
			// optional wrapping macro (group 4) and cast (group 5) surround an optional 0x (group
			// 6) and the digits (group 7). For example, '#define E_X
			// _HRESULT_TYPEDEF_(0x80004001L)' gives group 7 '80004001'. A trailing // comment is
			// allowed.
			var rxDefinitionStatus = new Regex( "^#define\\s+([A-Za-z][_0-9A-Za-z]*)\\s+(([A-Za-z][_0-9A-Za-z]*)|([_A-Za-z][_0-9A-Za-z]*)?\\(?(\\([A-Za-z][_0-9A-Za-z]*\\))?(0x)?([0-9A-F]+)L?\\)?)\\s*(//+([^\\*].*)?)?$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );

			var rxLongIndent = new Regex( "^/\\*.*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
			var rxLongUnindent = new Regex( "^.*\\*/\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );

			// Group 1 captures a leading '!' before defined(_WIN32).
			var rxPrevProcessIf = new Regex( "^#if\\s+.*?(!)?defined\\(_WIN32\\).*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );

			var rxPrevIfDefinitionIntroMeta = new Regex( "^//\\s*SymbolicName=([A-Za-z][_0-9A-Za-z]*)\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );

			var fileWinError = new StreamReader( File.OpenRead( filePath ) );

			// Members are appended to the enum during the scan and its closing brace after it.
			var enumSource = new StringBuilder();
			enumSource.AppendLine();
			enumSource.AppendLine( "\t\t// ReSharper disable InconsistentNaming" );
			enumSource.AppendLine( "\t\t// ReSharper disable UnusedMember.Local" );
			enumSource.AppendLine();
			enumSource.AppendLine( "\t\t/// <summary>" );
			enumSource.AppendLine( "\t\t/// Error code definitions for the Win32 API functions -- winerror.h" );
			enumSource.AppendLine( "\t\t/// </summary>" );
			enumSource.AppendLine( "\t\tpublic enum HWinError" );
			enumSource.AppendLine( "\t\t{" );

			// The generated ThrowOnError returns on 0 and builds its dictionary only on the first
			// non-zero call; the initializer is left open here so the scan can append one entry
			// per distinct code.
			var errorMessageSource = new StringBuilder();
			errorMessageSource.AppendLine();
			errorMessageSource.AppendLine( "\t\tprivate static Dictionary<int, string> _throwOnError;" );
			errorMessageSource.AppendLine();
			errorMessageSource.AppendLine( "\t\t/// <summary>" );
			errorMessageSource.AppendLine( "\t\t/// Throw the corresponding exception to the error value. When error is 00 (= ERROR_SUCCESS) the methode don't throw any exception" );
			errorMessageSource.AppendLine( "\t\t/// </summary>" );
			errorMessageSource.AppendLine( "\t\tpublic static void ThrowOnError( int error )" );
			errorMessageSource.AppendLine( "\t\t{" );
			errorMessageSource.AppendLine( "\t\t\tif ( error == 0 )" );
			errorMessageSource.AppendLine( "\t\t\t\treturn;" );
			errorMessageSource.AppendLine( "\t\t\tif ( _throwOnError == null )" );
			errorMessageSource.AppendLine( "\t\t\t{" );
			errorMessageSource.AppendLine( "\t\t\t\t_throwOnError = new Dictionary<int, string>" );
			errorMessageSource.AppendLine( "\t\t\t\t                \t{" );

			String text;
			Int64 line = 0;

			// Consecutive comment paragraphs are joined with spaces; reset when a new block
			// starts.
			String description = null;
			Int32 messageId = 0;
			// Maps every emitted symbol to its code. It resolves alias #defines and, through
			// ContainsValue, keeps only the first message per code in the generated dictionary.
			Dictionary<String, Int32> definitionDictionary = new Dictionary<String, Int32>();
			// Once set, the message text is emitted under this name directly instead of waiting
			// for a #define.
			String symbol = null;

			//define vars for pre-process #if
			Boolean? bInPreProcessIf = null;

			//define vars for block
			Int32 iStatus = 0;
			const Int32 ST_SCAN_PREAMBLE_COMMENT = 0; //preamble comment
			const Int32 ST_SCAN_1 = 1; //after MessageId
			const Int32 ST_SCAN_2 = 2; //after MessageText
			// 3: text collected with no SymbolicName, waiting for its #define; 4: after a #define;
			// 5: after a block was emitted, or in comments following a #define.
			const Int32 ST_SCAN_3 = 3;
			const Int32 ST_SCAN_4 = 4;
			const Int32 ST_SCAN_5 = 5;

			// Set when a nested read hits the end of the file mid-construct, so the outer loop
			// stops without reading again.
			Boolean endOfFile = false;

			while ( !endOfFile && ( text = fileWinError.ReadLine() ) != null )
			{
				line++;

				Boolean reprocessLine;
				do
				{
					// In a do-while, continue jumps to the while test; resetting the flag first
					// makes every continue below move to the next line unless a branch sets it
					// again.
					reprocessLine = false;

					// Dropping blank lines here also keeps text[0] below from being read on an
					// empty string.
					if ( rxNewlineOnly.IsMatch( text ) || rxSlashOnly.IsMatch( text ) )
						continue;

					Match m = rxMessageId.Match( text );
					if ( !m.Success )
					{
						m = rxPrevIfDefinitionIntroMeta.Match( text );
						if ( m.Success )
							symbol = m.Groups[1].Value;
					}

					if ( m.Success )
					{
						// In a started block with a symbol already known, a further match supplies
						// the numeric id: hexadecimal when the 0x group matched, else decimal.
						if ( iStatus == ST_SCAN_1 && symbol != null )
						{
							if ( m.Groups[3].Success /* $0x[0-9a-fA-F]+L$ */ )
							{
								messageId = Int32.Parse( m.Groups[4].Value, NumberStyles.HexNumber );
							}
							else
							{
								messageId = Int32.Parse( m.Groups[4].Value, NumberStyles.Integer );
							}
							continue;
						}
						// A new block may begin only from the preamble or after a #define or
						// emitted block; in states 1 to 3 the previous block is unfinished and the
						// scan throws.
						switch ( iStatus )
						{
							case ST_SCAN_PREAMBLE_COMMENT: //preamble comment
							{
							}
							break;
							case ST_SCAN_4:
							{
							}
							break;
							case ST_SCAN_5:
							{
							}
							break;
							default:
							{
								throw new Exception();
							}
						}
						description = null;
						// In a skipped _WIN32 branch the block is not opened, so its text and
						// defines are ignored.
						if ( bInPreProcessIf.HasValue && bInPreProcessIf.Value == false ) //#if defined(_WIN32)
							continue;

						iStatus = ST_SCAN_1;
						continue;
					}

					// Everything before the first MessageId or SymbolicName is preamble.
					if ( iStatus == ST_SCAN_PREAMBLE_COMMENT )
						continue;

					// Joins directives continued with a trailing backslash: '#define A' ending in
					// a backslash plus a next line ' 2L' becomes '#define A 2L'.
					if ( text[0] == '#' )
					{
						while ( text[text.Length - 1] == '\\' )
						{
							String nextText = fileWinError.ReadLine();
							line++;
							if ( nextText == null )
							{
								endOfFile = true;
								break;
							}
							text = text.Substring( 0, text.Length - 1 ) + nextText;
						}
						if ( endOfFile )
							continue;
					}

					// One level is tracked: while inside, other #if lines are dropped below, the
					// first #else flips the state and the first #endif clears it.
					if ( bInPreProcessIf.HasValue )
					{
						if ( text.StartsWith( "#endif" ) )
						{
							bInPreProcessIf = null;
							continue;
						}
						if ( text.StartsWith( "#else" ) )
						{
							bInPreProcessIf = !bInPreProcessIf.Value;
							continue;
						}
					}
					else if ( ( m = rxPrevProcessIf.Match( text ) ).Success )
					{
						// '#if defined(_WIN32)' keeps the branch, '#if !defined(_WIN32)' skips it.
						bInPreProcessIf = !m.Groups[1].Success;
						continue;
					}

					// Drops lines of a skipped branch and every directive other than #define.
					if ( ( bInPreProcessIf.HasValue && bInPreProcessIf.Value == false ) || ( text[0] == '#' && !text.StartsWith( "#define" ) ) )
						continue;

					if ( rxMessageTextIntroMeta.IsMatch( text ) )
					{
						if ( iStatus != ST_SCAN_1 ) //MessageText without a preceding MessageId
							throw new Exception();
						iStatus = ST_SCAN_2;
						continue;
					}

					if ( ( m = rxMessageText.Match( text ) ).Success )
					{
						// Text is collected only after MessageText (2) or while waiting for a
						// #define (3), where a later paragraph extends the description; comments
						// after a #define only move the state to 5.
						switch ( iStatus )
						{
							case ST_SCAN_2:
							case ST_SCAN_3:
							{
							}
							break;
							case ST_SCAN_4:
							case ST_SCAN_5:
							{
								iStatus = ST_SCAN_5;
							}
							continue;
							default:
							{
								throw new Exception();
							}
						}

						// Reads ahead while lines stay comment text, so the line ending the loop
						// is already read; the ++line test only counts it.
						do
						{
							if ( description != null )
								description += " " + m.Groups[1].Value;
							else
								description = m.Groups[1].Value;
						}
						while ( ( text = fileWinError.ReadLine() ) != null && ( ++line != 0 ) && ( m = rxMessageText.Match( text ) ).Success );

						// End of file inside the text ends the scan without emitting the block.
						if ( text == null )
						{
							endOfFile = true;
							continue;
						}

						// With a SymbolicName the block is complete: the description is escaped
						// for XML in the doc comment and for a C# string literal in the dictionary
						// entry.
						if ( symbol != null )
						{
							enumSource.AppendLine( "\t\t\t/// <summary>" );
							enumSource.AppendLine( "\t\t\t/// " + description.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ) );
							enumSource.AppendLine( "\t\t\t/// </summary>" );
							enumSource.AppendFormat( "\t\t\t{0} = {1},\r\n", symbol, messageId );

							if ( !definitionDictionary.ContainsValue( messageId ) )
							{
								errorMessageSource.AppendFormat( "\t\t\t\t                \t\t{{(int)HWinError.{0}, \"{1}\"}},\r\n", symbol, description.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) );
							}

							if ( !definitionDictionary.ContainsKey( symbol ) )
							{
								definitionDictionary.Add( symbol, messageId );
							}
							symbol = null;
							iStatus = ST_SCAN_5;
						}
						else
						{
							iStatus = ST_SCAN_3;
						}

						// The line that stopped the read-ahead is not handled yet, so it runs
						// through the loop again.
						reprocessLine = true;
						continue;
					}

					if ( ( m = rxDefinitionStatus.Match( text ) ).Success )
					{
						// A #define is valid only after message text or another #define.
						if ( iStatus != ST_SCAN_3 && iStatus != ST_SCAN_4 && iStatus != ST_SCAN_5 )
							throw new Exception();

						// An alias such as '#define B A' reuses A's code and is emitted only if A
						// is recorded; only the first #define after a text block gets the doc
						// comment.
						if ( m.Groups[3].Success /* [a-zA-Z][0-9a-zA-Z_]+ */ )
						{
							if ( iStatus == ST_SCAN_3 )
							{
								enumSource.AppendLine( "\t\t\t/// <summary>" );
								enumSource.AppendLine( "\t\t\t/// " + description.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ) );
								enumSource.AppendLine( "\t\t\t/// </summary>" );
							}

							Int32 iCodeMirror;
							if ( definitionDictionary.TryGetValue( m.Groups[3].Value, out iCodeMirror ) )
							{
								enumSource.AppendFormat( "\t\t\t{0} = {1},\r\n", m.Groups[1].Value, iCodeMirror );
							}
						}
						else if ( m.Groups[7].Success /* $0x[0-9a-fA-F]+L$*/ )
						{
							Int32 iCode;
							// HexNumber wraps into the signed range: '80004001' gives -2147467263,
							// while '2L' parses as decimal 2.
							if ( m.Groups[6].Success )
							{
								iCode = Int32.Parse( m.Groups[7].Value, NumberStyles.HexNumber );
							}
							else
							{
								iCode = Int32.Parse( m.Groups[7].Value, NumberStyles.Integer );
							}

							if ( iStatus == ST_SCAN_3 )
							{
								enumSource.AppendLine( "\t\t\t/// <summary>" );
								enumSource.AppendLine( "\t\t\t/// " + description.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ) );
								enumSource.AppendLine( "\t\t\t/// </summary>" );
							}
							enumSource.AppendFormat( "\t\t\t{0} = {1},\r\n", m.Groups[1].Value, iCode );

							if ( !definitionDictionary.ContainsValue( iCode ) )
							{
								errorMessageSource.AppendFormat( "\t\t\t\t                \t\t{{(int)HWinError.{0}, \"{1}\"}},\r\n", m.Groups[1].Value, description.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) );
							}

							if ( !definitionDictionary.ContainsKey( m.Groups[1].Value ) )
							{
								definitionDictionary.Add( m.Groups[1].Value, iCode );
							}
						}
						iStatus = ST_SCAN_4;
					}
					else if ( rxLongIndent.IsMatch( text ) )
					{
						while ( !rxLongUnindent.IsMatch( text ) )
						{
							if ( ( text = fileWinError.ReadLine() ) == null )
							{
								endOfFile = true;
								break;
							}
							line++;
						}
					}
				}
				while ( reprocessLine );
			}

			enumSource.Remove( enumSource.Length - 2, 1 );
			errorMessageSource.Remove( errorMessageSource.Length - 2, 1 );


			enumSource.AppendLine( "\t\t}" );

			errorMessageSource.AppendLine( "\t\t\t\t                \t};" );
			errorMessageSource.AppendLine( "\t\t\t}" );
			errorMessageSource.AppendLine( "\t\t\tstring message;" );
			errorMessageSource.AppendLine( "\t\t\tif ( _throwOnError.TryGetValue( error, out message ) )" );
			errorMessageSource.AppendLine( "\t\t\t\tthrow new WinException( error, message );" );
			errorMessageSource.AppendLine( "\t\t\tthrow new WinException( int.MinValue, \"Not referenced exception in WinError.h\" );" );
			errorMessageSource.AppendLine( "\t\t}" );

			errorMessageSource.AppendLine();
			errorMessageSource.AppendLine( "\t\t// ReSharper restore UnusedMember.Local" );
			errorMessageSource.AppendLine( "\t\t// ReSharper restore InconsistentNaming" );
			errorMessageSource.AppendLine();
			// The generated text closes two braces it never opens, so it is meant to sit inside a
			// class inside a namespace.
			errorMessageSource.AppendLine( "\t}" );
			errorMessageSource.AppendLine();
			errorMessageSource.AppendLine( "}" );

			// The enum comes first, followed by the method text.
			enumSource.Append( errorMessageSource );

			return enumSource.ToString();
		}
	}

	// ReSharper restore InconsistentNaming
}
