/*
 * Byte-component RGBA color with conversions from 16-bit and 0..1 double components, string
 * parsing and formatting, packing into a 32-bit ARGB value, and component-wise equality.
 * Constructors without an alpha make the color opaque with 255. Its own name table holds only
 * four-component names, and GetDisplayString falls back to Color3b's table and then to a component
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZALRIVO.Common.Ui
{
	/// <summary>
	/// Shows the four components in the debugger instead of the type name.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay ( "Color4b: R{R},G{G},B{B},A{A}" )]
	public class Color4b : Color4<byte>
	{
		private static Color4b CreateColor ( byte r, byte g, byte b, byte a, params string[] names )
		{
			var color = new Color4b ( r, g, b, a );
			foreach ( var name in names )
				predefinedColors.Add ( name, color );
			return color;
		}

		/// <summary>
		/// These three are built from Color3b values with alpha 255 and are not added to the name
		/// table here; the table below must be declared before any CreateColor call.
		/// </summary>
		public static readonly Color4b White = new Color4b ( Color3b.White );
		public static readonly Color4b Black = new Color4b ( Color3b.Black );
		public static readonly Color4b Gray = new Color4b ( Color3b.Gray );

		private static readonly Dictionary<string, Color4b> predefinedColors = new Dictionary<string, Color4b> ( System.StringComparer.InvariantCultureIgnoreCase );

		public static readonly Color4b Invisible = CreateColor ( 0, 0, 0, 0, "Invisible" );

		public static string GetDisplayString(Color4b color)
		{
			return GetDisplayString(color, true);
		}

		/// <summary>
		/// Searches first for an exact four-component name such as Invisible, then Color3b names,
		/// which compare only R, G and B, and finally returns ToString(","), which lists alpha only
		/// when it is not 255.
		/// </summary>
		public static string GetDisplayString(Color4b color, bool fallbackToComponentString)
		{
			if (color != null)
			{
				foreach (var predefinedColor in predefinedColors)
				{
					var predefinedColorValue = predefinedColor.Value;
					if ((predefinedColorValue.R == color.R) && (predefinedColorValue.G == color.G) && (predefinedColorValue.B == color.B) && (predefinedColorValue.A == color.A))
						return predefinedColor.Key;
				}

				var color3DisplayString = Color3b.GetDisplayString(color, false);
				if (color3DisplayString != null)
					return color3DisplayString;

				if (fallbackToComponentString)
					return color.ToString(",");
			}
			return null;
		}

        /// <summary>
        /// Mixes R, G and B like Color3b.Blend but through the three-argument FromDouble, so the
        /// result has alpha 255 whatever this color's alpha is.
        /// </summary>
        public Color4b Blend ( Color3b overlayColor, double alpha )
        {
            return FromDouble (
                ( 1.0 - alpha ) * ( this.R / 255.0 ) + alpha * ( overlayColor.R / 255.0 ),
                ( 1.0 - alpha ) * ( this.G / 255.0 ) + alpha * ( overlayColor.G / 255.0 ),
                ( 1.0 - alpha ) * ( this.B / 255.0 ) + alpha * ( overlayColor.B / 255.0 )
                );
        }

        /// <summary>
        /// Scales 0..65535 to 0..255 with integer division, so 65535 gives 255 and 32768 gives 127;
        /// alpha is 255.
        /// </summary>
        public static Color4b FromUInt16 ( ushort r, ushort g, ushort b )
		{
			return new Color4b ( ( byte )System.Math.Min ( 255, ( r * 255 ) / 65535 ), ( byte )System.Math.Min ( 255, ( g * 255 ) / 65535 ), ( byte )System.Math.Min ( 255, ( b * 255 ) / 65535 ), ( byte )255 );
		}

		public static Color4b FromUInt16 ( ushort r, ushort g, ushort b, ushort a )
		{
			return new Color4b ( ( byte )System.Math.Min ( 255, ( r * 255 ) / 65535 ), ( byte )System.Math.Min ( 255, ( g * 255 ) / 65535 ), ( byte )System.Math.Min ( 255, ( b * 255 ) / 65535 ), ( byte )System.Math.Min ( 255, ( a * 255 ) / 65535 ) );
		}

		/// <summary>
		/// Scales 0..1 by 255 and truncates, so 0.5 gives 127; without an alpha argument the color
		/// is opaque.
		/// </summary>
		public static Color4b FromDouble ( double r, double g, double b )
		{
			return new Color4b ( System.Math.Min ( ( byte )255, ( byte )( r * 255.0 ) ), System.Math.Min ( ( byte )255, ( byte )( g * 255.0 ) ), System.Math.Min ( ( byte )255, ( byte )( b * 255.0 ) ), ( byte )255 );
		}

		public static Color4b FromDouble ( double r, double g, double b, double a )
		{
			return new Color4b ( System.Math.Min ( ( byte )255, ( byte )( r * 255.0 ) ), System.Math.Min ( ( byte )255, ( byte )( g * 255.0 ) ), System.Math.Min ( ( byte )255, ( byte )( b * 255.0 ) ), System.Math.Min ( ( byte )255, ( byte )( a * 255.0 ) ) );
		}

		public static bool Equals ( Color4b color1, Color4b color2 )
		{
            return ( color1 != null ) ? ( ( color2 != null ) && ( color1.R == color2.R && color1.G == color2.G && color1.B == color2.B && color1.A == color2.A ) ) : ( color2 == null );
		}

		/// <summary>
		/// Compares against loose components; a null color never matches.
		/// </summary>
		public static bool Equals ( Color4b color1, byte r, byte g, byte b, byte a )
		{
			return ( color1 != null ) && ( color1.R == r && color1.G == g && color1.B == b && color1.A == a );
		}

        /// <summary>
        /// Opaque black: the components default to 0 and alpha is 255.
        /// </summary>
        public Color4b ()
            : base ( 0xff )
		{
		}

        public Color4b ( Color3<byte> color )
            : base ( color, 0xff )
		{
		}

        public Color4b ( byte r, byte g, byte b )
            : base ( r, g, b, 0xff )
		{
		}

		public Color4b ( byte r, byte g, byte b, byte a )
			: base ( r, g, b, a )
		{
		}

		/// <summary>
		/// Omits alpha when it is 255, so opaque red prints "255,0,0" and half-transparent red
		/// "255,0,0,128"; TryParse reads both forms back.
		/// </summary>
		public string ToString ( string separator )
		{
			return ( A != 0xff ) ? string.Join ( separator, this.R, this.G, this.B, this.A ) : string.Join ( separator, this.R, this.G, this.B );
		}

		public string ToString3( string separator )
		{
			return string.Join ( separator, this.R, this.G, this.B );
		}

		public static Color4b Parse( string colorString, string separator, Color4b defaultColor )
		{
			Color4b temp;
			return TryParse( colorString, separator, out temp ) ? temp : defaultColor;
		}

		/// <summary>
		/// Needs three valid byte parts; a fourth valid byte becomes alpha, and a missing or
		/// unparsable fourth part leaves the color opaque while still succeeding.
		/// </summary>
		public static bool TryParse( string colorString, string separator, out Color4b color )
		{
			if ( !string.IsNullOrEmpty(colorString))
			{
				var colorComponents = colorString.Split(new[] { separator }, StringSplitOptions.None);
				byte r, g, b;
				if (( colorComponents.Length >= 3 ) && byte.TryParse(colorComponents[0], out r) && byte.TryParse(colorComponents[1], out g) && byte.TryParse(colorComponents[2], out b))
				{
					byte a;
					if ((colorComponents.Length >= 4) && byte.TryParse(colorComponents[3], out a))
						color = new Color4b(r, g, b, a);
					else
						color = new Color4b(r, g, b);
					return true;
				}
			}
			color = null;
			return false;
		}

        public static Color4b ParseDouble ( string colorString, string separator, Color4b defaultColor )
        {
            Color4b temp;
            return TryParseDouble ( colorString, separator, out temp ) ? temp : defaultColor;
        }

        /// <summary>
        /// Parses components with the invariant culture, so decimals always use a dot, and maps
        /// them through FromDouble: "1;0.5;0" with separator ";" yields 255,127,0.
        /// </summary>
        public static bool TryParseDouble ( string colorString, string separator, out Color4b color )
        {
            if ( !string.IsNullOrEmpty ( colorString ) )
            {
                var colorComponents = colorString.Split ( new[] { separator }, StringSplitOptions.None );
                double r, g, b;
                if ( ( colorComponents.Length >= 3 ) && double.TryParse ( colorComponents[0], NumberStyles.Any, CultureInfo.InvariantCulture, out r ) && double.TryParse ( colorComponents[1], NumberStyles.Any, CultureInfo.InvariantCulture, out g ) && double.TryParse ( colorComponents[2], NumberStyles.Any, CultureInfo.InvariantCulture, out b ) )
                {
                    double a;
                    if ( ( colorComponents.Length >= 4 ) && double.TryParse ( colorComponents[3], NumberStyles.Any, CultureInfo.InvariantCulture, out a ) )
                        color = FromDouble ( r, g, b, a );
                    else
                        color = FromDouble ( r, g, b );
                    return true;
                }
            }
            color = null;
            return false;
        }

		public void ToDouble ( out double r, out double g, out double b, out double a )
		{
			r = System.Math.Min ( this.R / 255.0, 1.0 );
			g = System.Math.Min ( this.G / 255.0, 1.0 );
			b = System.Math.Min ( this.B / 255.0, 1.0 );
			a = System.Math.Min ( this.A / 255.0, 1.0 );
		}

		/// <summary>
		/// Packs A, R, G, B into one int from high byte to low, so A 255, R 1, G 2, B 3 gives
		/// 0xFF010203, a negative int whenever alpha is 128 or more.
		/// </summary>
		public int ToArgb()
		{
			return (((( this.A << 8 ) + this.R) << 8) + this.G) << 8 | this.B;
		}

		/// <summary>
		/// Matches a Color3b only when this color is fully opaque and the RGB components are equal.
		/// </summary>
		public bool Equals ( Color3b color )
		{
			return ( this.A == 0xff && ( this.R == color.R && this.G == color.G && this.B == color.B ) );
		}

		public override bool Equals(object obj)
		{
			var color = obj as Color4b;
			return (color != null) && Equals(color, this);
		}

		/// <summary>
		/// Hashes all four components in the order Equals compares them.
		/// </summary>
		public override int GetHashCode()
		{
			return ( ( ( ( unchecked ( Constants.HashCodeSeed * Constants.HashCodeFactor ) + this.R.GetHashCode() ) * Constants.HashCodeFactor + this.G.GetHashCode() ) * Constants.HashCodeFactor + this.B.GetHashCode() ) * Constants.HashCodeFactor + this.A.GetHashCode() );
		}
	}
}
