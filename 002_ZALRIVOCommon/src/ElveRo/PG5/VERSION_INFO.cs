namespace ElveRo.PG5
{
	/// <summary>
	/// Version information.
	/// </summary>
	static class VERSION_INFO {
		/// <summary>
		/// true iff the $V23 and $V2.3 macros shall be replaced.
		/// </summary>
		public const bool PG5_DOLLAR_VERSION = false;
		/// <summary>
		/// Major-Minor version (as shown in the help). E.g. '24' for version 24 or 2.4
		/// </summary>
		public const string PG5_MAJOR_MINOR = "23";
		/// <summary>
		/// V-Major-Minor used for subversion tags. E.g. V23
		/// </summary>
		public const string PG5_V_MAJOR_MINOR = "V23";
		/// <summary>
		/// Major.Minor version (as shown in the help). E.g. '2.4' for version 24 or 2.4
		/// </summary>
		public const string PG5_MAJOR_DOT_MINOR = "2.3";
		/// <summary>
		/// V-Major.Minor used for subversion tags. E.g. V2.3
		/// </summary>
		public const string PG5_V_MAJOR_DOT_MINOR = "V2.3";
		/// <summary>
		/// Dotted version of version number. E.g. 2.3.97
		/// </summary>
		public const string PG5_MAJOR_DOT_MINOR_DOT_BUILD = "2.3.195";
		/// <summary>
		/// V-Dotted version of version number. E.g. V2.3.97
		/// </summary>
		public const string PG5_V_MAJOR_DOT_MINOR_DOT_BUILD = "V2.3.195";
	}
}
