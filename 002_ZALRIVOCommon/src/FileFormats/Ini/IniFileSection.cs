using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace ZALRIVO.Common.FileFormats.Ini
{
	/// <summary>
	/// Holds a section from an INI-file. Sections are named (unique) blocks or lists of entries.
	/// </summary>
	public class IniFileSection
		: IEnumerable<KeyValuePair<string, string>>
	{
		private Dictionary<string, string> contents;
		/// <summary>
		/// Non-null only while MaintainOrder is true. It must then hold exactly the keys of
		/// contents, in insertion order.
		/// </summary>
		private List<string> orderedKeys;

		private bool maintainOrder;
		/// <summary>
		/// Specifies if the order of INI file entries should be maintained.
		/// </summary>
		/// <remarks>
		/// If <code>true</code>, the order as present in the INI file will be maintained when enumerating the entries
		/// in this section.
		/// Note that this requires additional memory to store the order.
		/// </remarks>
		public bool MaintainOrder
		{
			get
			{
				return this.maintainOrder;
			}
			set
			{
				if( value != this.maintainOrder )
				{
					this.maintainOrder = value;
					if( this.maintainOrder )
					{
						// Turning order on after entries were added takes the dictionary's
						// enumeration order, not the original file order.
						this.orderedKeys = new List<string>( this.contents.Keys );
					}
					else
					{
						this.orderedKeys = null;
					}
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IniFileSection"/> class.
		/// </summary>
		public IniFileSection()
		{
			// With this constructor key case matters. IniFile.GetOrCreateSection passes its own
			// case-insensitive comparer instead.
			this.contents = new Dictionary<string,string>( StringComparer.InvariantCulture );
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="IniFileSection"/> class.
		/// </summary>
		/// <param name="keyComparer">The key comparer.</param>
		public IniFileSection( IEqualityComparer<string> keyComparer )
		{
			this.contents = new Dictionary<string,string>( keyComparer );
		}

		/// <summary>
		/// Adds a new entry to this section.
		/// </summary>
		/// <param name="key">The key of the new entry.</param>
		/// <param name="value">The value of the new entry.</param>
		public void Add( string key, string value )
		{
			// Throws if the key already exists, and that happens before the order list is touched,
			// so both stay consistent.
			this.contents.Add( key, value );
			if( this.orderedKeys != null )
			{
				this.orderedKeys.Add( key );
			}
		}

		/// <summary>
		/// Sets a value to this section. If the key already exists, it is overwritten. Otherwise, it's added.
		/// </summary>
		/// <param name="key">The key of the new entry.</param>
		/// <param name="value">The value of the new entry.</param>
		public void Set( string key, string value )
		{
			if( this.contents.ContainsKey( key ) )
			{
				// Overwriting keeps the key's original position in the order.
				this.contents[key] = value;
			}
			else
			{
				this.contents.Add( key, value );
				if( this.orderedKeys != null )
				{
					this.orderedKeys.Add( key );
				}
			}
		}

		#region Typed accessor methods

		public string GetString( string key, string defaultValue = null )
		{
			string value;
			if( this.contents.TryGetValue( key, out value ) )
			{
				return value;
			}

			return defaultValue;
		}

		public int GetInt32( string key, int defaultValue )
		{
			int value;
			if( this.Get( key, out value ) )
			{
				return value;
			}

			return defaultValue;
		}

		public uint GetUInt32( string key, uint defaultValue )
		{
			uint value;
			if( this.Get( key, out value ) )
			{
				return value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Returns the value that is associated with the specified key.
		/// </summary>
		/// <param name="key">Key value to return the associated value for.</param>
		/// <param name="value">The value that is associated with <paramref name="key"/>, if it is in the
		/// section; otherwise <code>null</code>.</param>
		/// <returns><code>true</code> if the key is present in the section; otherwise <code>false</code>.</returns>
		public bool Get( string key, out string value )
		{
			return this.contents.TryGetValue( key, out value );
		}

		/// <summary>
		/// Returns the value that is associated with the specified key, interpreted as an
		/// <see cref="Int32"/>.
		/// </summary>
		/// <param name="key">Key value to return the associated value for.</param>
		/// <param name="value">The value that is associated with <paramref name="key"/>, if it is in the
		/// section; otherwise <code>0</code>.</param>
		/// <returns><code>true</code> if the key is present in the section; otherwise <code>false</code>.</returns>
		public bool Get( string key, out int value )
		{
			string strValue;
			if( this.contents.TryGetValue( key, out strValue ) )
			{
				// Only a leading sign is allowed; whitespace and thousand separators are rejected, so
				// " 5" counts as bad format.
				var numberStyle = NumberStyles.AllowLeadingSign;
				if ( strValue.StartsWith( "0x", StringComparison.InvariantCultureIgnoreCase ) )
				{
					// Example: "0x1F" loses its prefix and parses as hex to 31. A value without
					// the prefix is parsed as decimal.
					strValue = strValue.Substring( 2 );
					numberStyle = NumberStyles.AllowHexSpecifier;
				}
				// A fresh NumberFormatInfo is culture-invariant, so the result does not depend on
				// the user's locale.
				if( int.TryParse( strValue, numberStyle, new NumberFormatInfo (), out value ) )
				{
					return true;
				}

				// A key that is present but unparsable throws rather than returning false, so
				// GetInt32 does not fall back to its default in that case.
				throw new FileFormatException( string.Format( "Value of key '{0}' has an invalid format. It should be an integer", key ) );
			}

			value = 0;
			return false;
		}

		/// <summary>
		/// Returns the value that is associated with the specified key,  interpreted as an
		/// <see cref="UInt32"/>.
		/// </summary>
		/// <param name="key">Key value to return the associated value for.</param>
		/// <param name="value">The value that is associated with <paramref name="key"/>, if it is in the
		/// section; otherwise <code>0</code>.</param>
		/// <returns><code>true</code> if the key is present in the section; otherwise <code>false</code>.</returns>
		public bool Get( string key, out uint value )
		{
			string strValue;
			if( this.contents.TryGetValue( key, out strValue ) )
			{
				var numberStyle = NumberStyles.None;
				if ( strValue.StartsWith( "0x", StringComparison.InvariantCultureIgnoreCase ) )
				{
					strValue = strValue.Substring( 2 );
					numberStyle |= NumberStyles.AllowHexSpecifier;
				}
				// Hex allows the full unsigned range, so "0xFFFFFFFF" gives 4294967295. The same
				// text passed to the int overload fails and throws.
				if( uint.TryParse( strValue, numberStyle, new NumberFormatInfo (), out value ) )
				{
					return true;
				}

				throw new FileFormatException( string.Format( "Value of key '{0}' has an invalid format. It should be an unsigned integer", key ) );
			}

			value = 0;
			return false;
		}
		#endregion Typed accessor methods

		/// <summary>
		/// Removes the specified key from this section.
		/// </summary>
		public void Remove( string key )
		{
			if( this.contents.ContainsKey( key ) )
			{
				this.contents.Remove( key );

				if( this.orderedKeys != null )
				{
					for( int index = 0; index < this.orderedKeys.Count; index++ )
					{
						// Matched with the dictionary's comparer, so the stored key is found even
						// when its case differs from the argument.
						if( this.contents.Comparer.Equals( this.orderedKeys[index], key ) )
						{
							this.orderedKeys.RemoveAt( index );
							break;
						}
					}
				}
			}
		}

		#region IEnumerable<KeyValuePair<string,string>> Members

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			if( this.orderedKeys != null )
			{
				foreach( var key in this.orderedKeys )
				{
					string value;
					// Skips any listed key that is no longer in contents.
					if( this.contents.TryGetValue( key, out value ) )
					{
						yield return new KeyValuePair<string, string>( key, value );
					}
				}
			}
			else
			{
				foreach( var kvp in this.contents )
				{
					yield return kvp;
				}
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
