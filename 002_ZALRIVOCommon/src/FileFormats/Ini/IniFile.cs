using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.FileFormats.Ini
{
	/// <summary>
	/// Represents an .INI file and supports reading from and writing to .INI files.
	/// </summary>
	/// <remarks>
	/// An .INI file has a specific syntax that is understood by this class. This wasn't proposed in a RFC or other
	/// document, so there may be some variations but we just try to support the most common one.
	/// </remarks>
	public class IniFile
	{
		private readonly IEqualityComparer<string> keyComparer;
		private Dictionary<string, IniFileSection> sections;
		private List<string> orderedSectionNames;

		/// <summary>
		/// Loads an INI-file from disk.
		/// </summary>
		/// <param name="filePath">The path of the file to load.</param>
		/// <returns>The newly loaded INI-file.</returns>
		public static IniFile Load( string filePath )
		{
			// Nothing is read from filePath. The result is an empty file, and these lines replace
			// the constructor's case-insensitive dictionary with a case-sensitive one.
			var iniFile = new IniFile();
			iniFile.orderedSectionNames = new List<string>();
			iniFile.sections = new Dictionary<string, IniFileSection>();
			return iniFile;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IniFile"/> class.
		/// </summary>
		public IniFile()
		{
			this.keyComparer = StringComparer.InvariantCultureIgnoreCase;
			this.sections = new Dictionary<string,IniFileSection>( this.keyComparer );
			this.orderedSectionNames = new List<string>();
		}

		public void AddSection( string sectionName, IniFileSection section )
		{
			// Throws on a duplicate name before the order list is changed.
			this.sections.Add( sectionName, section );
			this.orderedSectionNames.Add( sectionName );
		}

		public IniFileSection GetSection( string sectionName )
		{
			IniFileSection section;
			if( this.sections.TryGetValue( sectionName, out section ) )
			{
				return section;
			}

			return null;
		}

		public IniFileSection GetOrCreateSection( string sectionName )
		{
			IniFileSection section;
			if( this.sections.TryGetValue( sectionName, out section ) )
			{
				return section;
			}

			// The new section shares the file's comparer, so its keys are case-insensitive too.
			section = new IniFileSection( this.keyComparer );
			this.sections.Add( sectionName, section );
			this.orderedSectionNames.Add( sectionName );
			return section;
		}

		public IEnumerable<string> EnumerateSections()
		{
			foreach( var sectionName in this.orderedSectionNames )
			{
				yield return sectionName;
			}
		}

		public IEnumerable<KeyValuePair<string, string>> EnumerateEntries( string sectionName )
		{
			IniFileSection section;
			if( this.sections.TryGetValue( sectionName, out section ) )
			{
				foreach( var entry in section )
				{
					yield return entry;
				}
			}
		}

		public IniFileSection this[string sectionName]
		{
			get
			{
				IniFileSection section;
				if( this.sections.TryGetValue( sectionName, out section ) )
				{
					return section;
				}

				return null;
			}
		}
		#region Sets and gets

		/// <summary>
		/// Sets the specified value.
		/// </summary>
		/// <param name="sectionName">Name of the section.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Set( string sectionName, string key, string value )
		{
			IniFileSection section;
			if( !this.sections.TryGetValue( sectionName, out section ) )
			{
				// Unlike GetOrCreateSection, this section uses the default case-sensitive key
				// comparer.
				section = new IniFileSection();
				this.sections.Add( sectionName, section );
				this.orderedSectionNames.Add( sectionName );
			}

			section.Set( key, value );
		}

		/// <summary>
		/// A missing section and a missing key both give false with value null.
		/// </summary>
		public bool Get( string sectionName, string key, out string value )
		{
			IniFileSection section;
			if( this.sections.TryGetValue( sectionName, out section ) )
			{
				return section.Get( key, out value );
			}

			value = null;
			return false;
		}
		#endregion Sets and gets
	}
}
