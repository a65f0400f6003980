/*
 * Holds compile-time PG5 version strings, built from shared pieces by constant concatenation.
 */
namespace ElveRo.PG5
{
	internal static class VERSION_INFO
	{
		public const bool PG5_DOLLAR_VERSION = false;
		public const string PG5_MAJOR_MINOR = "23";
		public const string PG5_V_MAJOR_MINOR = "V" + PG5_MAJOR_MINOR;
		public const string PG5_MAJOR_DOT_MINOR = "2.3";
		public const string PG5_V_MAJOR_DOT_MINOR = "V" + PG5_MAJOR_DOT_MINOR;
		/// <summary>
		/// Concatenates to "2.3.195", and the V-prefixed form below to "V2.3.195".
		/// </summary>
		public const string PG5_MAJOR_DOT_MINOR_DOT_BUILD = PG5_MAJOR_DOT_MINOR + ".195";
		public const string PG5_V_MAJOR_DOT_MINOR_DOT_BUILD = "V" + PG5_MAJOR_DOT_MINOR_DOT_BUILD;
	}
}
