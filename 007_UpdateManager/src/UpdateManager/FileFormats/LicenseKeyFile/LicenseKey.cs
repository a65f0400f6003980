/*
 * Holds the values read from a license key file. Applications and Libraries map each ID to a
 * license value: -1 for yes, 0 for no, and otherwise the number given.
 */
using System;
using System.Collections.Generic;

namespace UpdateManager.FileFormats.LicenseKeyFile
{
	public class LicenseKey
	{
		public string UserName { get; set; }
		public string ResellerName { get; set; }

		public Dictionary<string, int> Applications { get; set; }
		public Dictionary<string, int> Libraries { get; set; }

		public DateTime DateTime { get; set; }
		public string EditionName { get; set; }
		public string VersionString { get; set; }
		public string Checksum { get; set; }
		public string WriteAccessLevel { get; set; }
		public string PreventPrinting { get; set; }
		public string Key { get; set; }

	}
}
