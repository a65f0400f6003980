using System;
using ZALRIVO.Common.Ui;

namespace ZALRIVO.Common.Helpers {
	public static class ColorHelpers {

		/// <summary>
		/// Tries up to 100 candidates and returns the first one checkColor accepts. Hue walks
		/// 0,1,..,6 in sextant units; after each pass the start alternates between 0 and step/2 and
		/// value drops by 15%.
		/// </summary>
		static public Color4b GenerateColor(Func<Color4b, bool> checkColor) {
			bool u = false;
			double step = 1;
			double hue = 0;
			double val = 1;

			for (int p = 0; p < 100; p++) {
				double r, g, b;
				HSV2RGB(hue, val, 1, out r, out g, out b);
												
				var result = Color4b.FromDouble(r, g, b);
				if (checkColor(result)) {
					return result;
				}

				hue += step;
				if (hue > 6) {
					u = !u;
					// With step 1, passes start at hue 0, 0.5, 0, 0.5... so alternate passes fill
					// the gaps left by the previous one.
					hue = u ? (step / 2) : 0;
					// Value after n passes is 0.85^n, e.g. 0.85, 0.7225, 0.614 after three passes.
					val *= 0.85;
				}
			}

			// give a valid result (black) even if color filter, doesn't find a matching color
			return new Color4b(Color3b.Black);
		}

		/// <summary>
		/// Inputs are expected in 0..1; h comes out in degrees 0..360, s and v in 0..1.
		/// </summary>
		public static void RGB2HSV(double r, double g, double b, out double h, out double s, out double v) {
			double min = r < g ? r : g;
			min = min < b ? min : b;

			double max = r > g ? r : g;
			max = max > b ? max : b;

			v = max;								// v

			double delta = max - min;
			// Near-grey colours report hue 0 and saturation 0.
			if (delta < 0.00001) {
				s = 0;
				h = 0;							// undefined, maybe nan?
				return;
			}
			if (max > 0.0) {						// NOTE: if Max is == 0, this divide would cause a crash
				s = delta / max;						// s
			} else {
				// if max is 0, then r = g = b = 0                
				// s = 0, h is undefined
				s = 0.0;
				h = 0.0;
				return;
			}
			// Red is checked before green, so ties between red and green resolve to the red
			// sextant.
			if (r >= max)							// > is bogus, just keeps compilor happy
				h = (g - b) / delta;        // between yellow & magenta
			else
				if (g >= max) {
					h = 2.0 + (b - r) / delta;  // between cyan & yellow
				} else {
					h = 4.0 + (r - g) / delta;  // between magenta & cyan
				}


			// Sextant value -1..5 scaled to degrees, e.g. -1 becomes -60 and then 300.
			h *= 60.0;                              // degrees

			if (h < 0.0) {
				h += 360.0;
			}


		}

		/// <summary>
		/// Takes h in degrees (0..360), unlike HSV2RGB which takes sextant units 0..6.
		/// </summary>
		public static void HSV2RGB2(double h, double s, double v, out double r, out double g, out double b) {

			if (s <= 0.0) {       // < is bogus, just shuts up warnings
				r = v;
				g = v;
				b = v;
				return;
			}
			double hh = h;
			// 360 degrees wraps to 0 so the sextant index stays within 0..5.
			if (hh >= 360.0) hh = 0.0;
			hh /= 60.0;
			long i = (long)hh;
			double ff = hh - i;
			double p = v * (1.0 - s);
			double q = v * (1.0 - (s * ff));
			double t = v * (1.0 - (s * (1.0 - ff)));

			switch (i) {
				case 0:
					r = v;
					g = t;
					b = p;
					break;
				case 1:
					r = q;
					g = v;
					b = p;
					break;
				case 2:
					r = p;
					g = v;
					b = t;
					break;

				case 3:
					r = p;
					g = q;
					b = v;
					break;

				case 4:
					r = t;
					g = p;
					b = v;
					break;
				case 5:
				default:
					r = v;
					g = p;
					b = q;
					break;
			}
		}

		/// <summary>
		/// h is in sextant units 0..6, not degrees; 6 is treated like 0, anything else logs and
		/// returns grey at v.
		/// </summary>
		public static void HSV2RGB(double h, double s, double v, out double r, out double g, out double b) {
			int hi = (int)Math.Floor(h);
			double f = h - hi;
			// Even sextants run the ramp downward, so f is mirrored to keep the colour continuous
			// across sextant edges.
			if ((hi & 1) == 0) {
				f = 1 - f; // if i is even
			}

			double m = v * (1 - s);
			double n = v * (1 - (s * f));

			switch (hi) {
				case 6:
				case 0:
					r = v;
					g = n;
					b = m;
					break;
				case 1:
					r = n;
					g = v;
					b = m;
					break;
				case 2:
					r = m;
					g = v;
					b = n;
					break;
				case 3:
					r = m;
					g = n;
					b = v;
					break;
				case 4:
					r = n;
					g = m;
					b = v;
					break;
				case 5:
					r = v;
					g = m;
					b = n;
					break;
				default:
					r = v;
					g = v;
					b = v;
					Logging.Logger.ProgrammingError("Invalid value for parameter 'h'. Must be between 0 and 6");
					break;

			}
		}
	}
}
