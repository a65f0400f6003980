/*
 * Byte-component RGB color with named static colors, conversions to and from the 0..1 double
 * range, blending, grayscale and string parsing. Each named color is registered in a
 * case-insensitive name table as it is created, and GetDisplayString searches that table to turn a
 * color back into a name. Equality and hashing compare the three components.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui
{
	public class Color3b : Color3<byte>
	{
        private const byte MAX_COLOR_VALUE = 255;
        private const double MAX_COLOR_VALUE_DOUBLE = 255.0;

		/// <summary>
		/// Creates a color and registers it under every given name; a name that is already
		/// registered makes Dictionary.Add throw.
		/// </summary>
		private static Color3b CreateColor ( byte r, byte g, byte b, params string[] names )
		{
			var color = new Color3b ( r, g, b );
			foreach ( var name in names )
				predefinedColors.Add ( name, color );
			return color;
		}

		/// <summary>
		/// Same, but scales 0..1 components through FromDouble, so 0.5 becomes 127 and 0.9 becomes
		/// 229.
		/// </summary>
		private static Color3b CreateColor ( double r, double g, double b, params string[] names )
		{
			var color = FromDouble ( r, g, b );
			foreach ( var name in names )
				predefinedColors.Add ( name, color );
			return color;
		}

		/// <summary>
		/// Must stay declared above the named colors, since static initializers run in text order
		/// and CreateColor adds to this table.
		/// </summary>
		private static readonly Dictionary<string, Color3b> predefinedColors = new Dictionary<string, Color3b> ( System.StringComparer.InvariantCultureIgnoreCase );

		public static readonly Color3b	Black = CreateColor ( 0x00, 0x00, 0x00, "Black" );
		public static readonly Color3b	White = CreateColor ( 0xff, 0xff, 0xff, "White" );
		public static readonly Color3b	DarkDarkGray = CreateColor ( 0.5, 0.5, 0.5, "DarkDarkGray", "DarkDarkGrey" );
		public static readonly Color3b	DarkGray = CreateColor ( 0.75, 0.75, 0.75, "DarkGray", "DargGrey" );
		public static readonly Color3b	Gray = CreateColor ( 0.8, 0.8, 0.8, "Gray", "Grey" );
		public static readonly Color3b	LightGray = CreateColor ( 0.9, 0.9, 0.9, "LightGray", "LightGrey" );
		public static readonly Color3b	Red = CreateColor ( 0xff, 0x0, 0x0, "Red" );
		public static readonly Color3b	Green = CreateColor ( 0x0, 0xff, 0x0, "Green" );
		public static readonly Color3b	Blue = CreateColor ( 0x0, 0x0, 0xff, "Blue" );
		public static readonly Color3b	Cyan = CreateColor ( 0x0, 0xff, 0xff, "Cyan" );
		public static readonly Color3b	Magenta = CreateColor ( 0xff, 0x0, 0xff, "Magenta" );
		public static readonly Color3b	Yellow = CreateColor ( 0xff, 0xff, 0x0, "Yellow" );
		public static readonly Color3b	LightRed = CreateColor ( 1.0, 0.8, 0.8, "LightRed" );
		public static readonly Color3b	LightGreen = CreateColor ( 0.8, 1.0, 0.8, "LightGreen" );
		public static readonly Color3b	LightLightGreen = CreateColor ( 0.95, 1.0, 0.95, "LightLightGreen" );
		public static readonly Color3b	LightBlue = CreateColor ( 0.8, 0.8, 1.0, "LightBlue" );
		public static readonly Color3b	LightYellow = CreateColor ( 1.0, 1.0, 0.8, "LightYellow" );
        public static readonly Color3b	DarkRed = CreateColor ( 0.5, 0.0, 0.0, "DarkRed" );
		public static readonly Color3b	DarkGreen = CreateColor ( 0.0, 0.5, 0.0, "DarkGreen" );
		public static readonly Color3b	DarkBlue = CreateColor ( 0.0, 0.0, 0.5, "DarkBlue" );
		public static readonly Color3b	Orange = CreateColor ( 1.0, 0.5, 0.0, "Orange" );

		public static string GetDisplayString(Color3<byte> color)
		{
			return GetDisplayString(color, true);
		}

		/// <summary>
		/// Returns the first registered name whose components match; when a color has several
		/// names, which one comes back follows the dictionary's enumeration order. Without a match
		/// it returns a string such as "255,0,128", or null when the fallback is off or the color
		/// is null.
		/// </summary>
		public static string GetDisplayString(Color3<byte> color, bool fallbackToComponentString)
		{
			if (color != null)
			{
				foreach (var predefinedColor in predefinedColors)
				{
					var predefinedColorValue = predefinedColor.Value;
					if ((predefinedColorValue.R == color.R) && (predefinedColorValue.G == color.G) && (predefinedColorValue.B == color.B))
						return predefinedColor.Key;
				}

				if (fallbackToComponentString)
					return string.Join(",", color.R, color.G, color.B);
			}
			return null;
		}

        public Color3b ()
		{
		}

		public Color3b ( byte r, byte g, byte b )
			: base ( r, g, b )
		{
		}

        /// <summary>
        /// Weights the 0..1 components by 0.2126, 0.7152 and 0.0722; white sums to 1.0 and gives
        /// 255, and the cast truncates any fraction.
        /// </summary>
        public byte ToGrayScale ()
        {
            double red, green, blue;
            this.ToDouble ( out red, out green, out blue );
            return ( byte )( Math.Min ( ( 0.2126 * red + 0.7152 * green + 0.0722 * blue ) , 1.0 ) * MAX_COLOR_VALUE_DOUBLE );
        }

        /// <summary>
        /// Mixes each component linearly: alpha 0 keeps this color's value, 1 takes the overlay's,
        /// and black blended with white at 0.5 gives 127.
        /// </summary>
        public Color3b Blend ( Color3b overlayColor, double alpha )
        {
            return FromDouble (
                ( 1.0 - alpha ) * ( this.R / MAX_COLOR_VALUE_DOUBLE ) + alpha * ( overlayColor.R / MAX_COLOR_VALUE_DOUBLE ),
                ( 1.0 - alpha ) * ( this.G / MAX_COLOR_VALUE_DOUBLE ) + alpha * ( overlayColor.G / MAX_COLOR_VALUE_DOUBLE ),
                ( 1.0 - alpha ) * ( this.B / MAX_COLOR_VALUE_DOUBLE ) + alpha * ( overlayColor.B / MAX_COLOR_VALUE_DOUBLE )
                );
        }

		public void ToDouble ( out double r, out double g, out double b )
		{
			r = System.Math.Min ( this.R / MAX_COLOR_VALUE_DOUBLE, 1.0 );
			g = System.Math.Min ( this.G / MAX_COLOR_VALUE_DOUBLE, 1.0 );
			b = System.Math.Min ( this.B / MAX_COLOR_VALUE_DOUBLE, 1.0 );
		}

		/// <summary>
		/// Scales by 255 and floors, so 0.75 gives 191.25 and then 191.
		/// </summary>
		public static Color3b FromDouble ( double r, double g, double b )
		{
            return new Color3b ( ( byte )( Math.Floor ( r * MAX_COLOR_VALUE_DOUBLE ) ), ( byte )( Math.Floor ( g * MAX_COLOR_VALUE_DOUBLE ) ), ( byte )( Math.Floor ( b * MAX_COLOR_VALUE_DOUBLE ) ) );
		}

		public static Color3b Parse ( string colorString, string separator, Color3b defaultColor )
		{
			Color3b temp;
			return TryParse( colorString, separator, out temp) ? temp : defaultColor;
		}

		/// <summary>
		/// Splits on the exact separator and needs at least three parts, each a valid byte; extra
		/// parts are ignored, so "1;2;3;4" with ";" gives 1,2,3, while "1;2" or "1;;3" fails with a
		/// null color.
		/// </summary>
		public static bool TryParse(string colorString, string separator, out Color3b color)
		{
			if (!string.IsNullOrEmpty(colorString))
			{
				var colorComponents = colorString.Split(new[] { separator }, System.StringSplitOptions.None);
				byte r, g, b;
				if ((colorComponents.Length >= 3) && byte.TryParse(colorComponents[0], out r) && byte.TryParse(colorComponents[1], out g) && byte.TryParse(colorComponents[2], out b))
				{
					color = new Color3b ( r, g, b );
					return true;
				}
			}
			color = null;
			return false;
		}

		public string ToString ( string separator )
		{
			return string.Join ( separator, this.R, this.G, this.B );
		}

		public override int GetHashCode()
		{
			// Combines the components in the same order Equals compares them, so equal colors hash
			// alike.
			return ( ( unchecked ( Constants.HashCodeSeed * Constants.HashCodeFactor ) + this.R.GetHashCode() ) * Constants.HashCodeFactor + this.G.GetHashCode() ) * Constants.HashCodeFactor + this.B.GetHashCode();
		}

		public override bool Equals ( object obj )
		{
			if ( object.ReferenceEquals ( this, obj ) )
				return true;

			var other = obj as Color3b;		
			return other != null && ( this.R == other.R && this.G == other.G && this.B == other.B );
		}

        public static bool Equals ( Color3b color1, Color3b color2 )
        {
            // Null-aware comparison: two nulls are equal, a single null is not.
            return ( color1 != null ) ? ( ( color2 != null ) && ( color1.R == color2.R && color1.G == color2.G && color1.B == color2.B ) ) : ( color2 == null );
        }

		/// <summary>
		/// Alpha in 0..1 is scaled, clamped to 0..255 and truncated, so 0.5 gives 127 and 1.5 gives
		/// 255.
		/// </summary>
		public Color4b GetTransparent( double alpha )
		{
		    return new Color4b( this.R, this.G, this.B, ( byte )Math.Max( 0.0, Math.Min( alpha * MAX_COLOR_VALUE_DOUBLE, MAX_COLOR_VALUE_DOUBLE ) ) );
		}
	}
}
