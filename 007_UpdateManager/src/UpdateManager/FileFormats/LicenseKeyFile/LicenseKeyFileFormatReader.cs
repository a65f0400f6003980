/*
 * Reads a license key file, an INI file with the key extension, into a LicenseKey. The User and
 * Security sections give the identity and issue data. The Applications and Libraries sections list
 * IDs, each with a license value that GetLicenseValue converts. Both lists treat bad entries the
 * same way: invalid values are logged and skipped, and repeated IDs keep the larger value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SharedLibrary.IO;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats.LicenseKeyFile
{
    public class LicenseKeyFileFormatReader : AbstractIniFileFormatReader<LicenseKey>
    {
        protected override char CommentSeparatorChar
        {
            get { return ';'; }
        }

	    public override IEnumerable<string> EnumerateFileExtensions()
		{
			yield return "key";
		}

		protected override LicenseKey ReadFileInfo(UriInfo fileUriInfo, IniFileEx iniFile, ILogger logger)
		{
            var licenseKey = new LicenseKey();

			// User
			IniFileHelper.ReadSection(iniFile, "User", true, section =>
			{
				licenseKey.UserName = IniFileHelper.GetStringValue(section, "UserName", EmptyValueSeverity.Fatal, logger);
				licenseKey.ResellerName = IniFileHelper.GetStringValue(section, "ResellerName", EmptyValueSeverity.Fatal, logger);
				return true;
			});

            // Applications
			IniFileHelper.ReadSection(iniFile, "Applications", false, section =>
			{
				// We always have at least an empty dictionary, even if section doesn't exist.
				licenseKey.Applications = new Dictionary<string, int>();

				// Each key is an application ID and each value its license text. An unparsable
				// value is logged and leaves any earlier value for that ID unchanged.
				foreach (var keyValuePair in IniFileHelper.EnumerateAllKeyValuePairs(section))
				{
					var applicationId = keyValuePair.Key;
					var licenseValueString = keyValuePair.Value;

					int applicationLicenseValue;
					if (!this.GetLicenseValue(licenseValueString, out applicationLicenseValue))
					{
						if (licenseKey.Applications.ContainsKey(applicationId))
						{
							logger.Error("Duplicate application licensing entry for '{0}'", applicationId);
						}

						logger.Error("Invalid application licensing value ('{0}={1}')", applicationId, licenseValueString);
					}
					else
					{
						int currentApplicationLicenseValue;
						// For a repeated ID the larger value wins. For example, 3 then 5 keeps 5.
						// Because yes maps to -1, yes then 2 keeps 2, and 0 then yes keeps 0.
						if (licenseKey.Applications.TryGetValue(applicationId, out currentApplicationLicenseValue))
						{
							logger.Error("Duplicate application licensing entry for '{0}' - highest value will be used.", applicationId);

							// Don't override the current higher licensed value in case of a duplicate entry in the file.
							licenseKey.Applications[applicationId] = Math.Max(currentApplicationLicenseValue, applicationLicenseValue);
						}
						else
						{
							licenseKey.Applications.Add(applicationId, applicationLicenseValue);
						}
					}
				}
				return true;
			});

			// Libraries
			IniFileHelper.ReadSection(iniFile, "Libraries", false, section =>
			{
				// We always have at least an empty dictionary, even if section doesn't exist.
				licenseKey.Libraries = new Dictionary<string, int>();

				// Follows the same rules as the application entries, with library IDs as keys.
				foreach (var keyValuePair in IniFileHelper.EnumerateAllKeyValuePairs(section))
				{
					// In case of libraries, ID used in license key can actually be a product family ID.

					var libraryId = keyValuePair.Key;
					var licenseValueString = keyValuePair.Value;

					int libraryLicenseValue;
					if (!this.GetLicenseValue(licenseValueString, out libraryLicenseValue))
					{
						if (licenseKey.Libraries.ContainsKey(libraryId))
						{
							logger.Error("Duplicate library licensing entry for '{0}'", libraryId);
						}

						logger.Error("Invalid library licensing value ('{0}={1}')", libraryId, licenseValueString);
					}
					else
					{
						int currentLibraryLicenseValue;
						if (licenseKey.Libraries.TryGetValue(libraryId, out currentLibraryLicenseValue))
						{
							logger.Error("Duplicate library licensing entry for '{0}' - highest value will be used.", libraryId);

							// Don't override the current higher licensed value in case of a duplicate entry in the file.
							licenseKey.Libraries[libraryId] = Math.Max(currentLibraryLicenseValue, libraryLicenseValue);
						}
						else
						{
							licenseKey.Libraries.Add(libraryId, libraryLicenseValue);
						}
					}
				}
				return true;
			});

            // Security
			IniFileHelper.ReadSection(iniFile, "Security", true, section =>
			{
				DateTime dateTimeValue;
				// The Date value must be exactly eight digits (year, month and day) and is parsed
				// with the invariant culture. On failure an error is logged, and DateTime.MinValue
				// is still stored below.
				if (!DateTime.TryParseExact(
                    IniFileHelper.GetStringValue(section, "Date", EmptyValueSeverity.Fatal, logger),
                    "yyyyMMdd",
					CultureInfo.InvariantCulture,
					DateTimeStyles.None,
					out dateTimeValue))
				{
                    logger.Error("License issuing date is missing");
				}

                licenseKey.DateTime = dateTimeValue;

                licenseKey.EditionName = IniFileHelper.GetStringValue(section, "Edition", EmptyValueSeverity.Fatal, logger);
                licenseKey.VersionString = IniFileHelper.GetStringValue(section, "Version", EmptyValueSeverity.Fatal, logger);
                // The checksum is taken from the ID key.
                licenseKey.Checksum = IniFileHelper.GetStringValue(section, "ID", EmptyValueSeverity.Fatal, logger);
                licenseKey.WriteAccessLevel = IniFileHelper.GetStringValue(section, "WriteAccessLevel", EmptyValueSeverity.Error, logger);
                licenseKey.PreventPrinting = IniFileHelper.GetStringValue(section, "PreventPrinting", EmptyValueSeverity.Error, logger);
                licenseKey.Key = IniFileHelper.GetStringValue(section, "Key", EmptyValueSeverity.Error, logger);

                return true;
			});

		    return licenseKey;
		}

		/// <summary>
		/// Maps license text to a number. Yes gives -1 and no gives 0, in any letter case; any
		/// other text must parse as an integer. For example, YES gives -1 and 3 gives 3, while abc
		/// gives 0 and returns false so the caller logs it.
		/// </summary>
		private bool GetLicenseValue(string licenseValueString, out int licenseValue)
		{
			if (string.Equals(licenseValueString, "yes", StringComparison.InvariantCultureIgnoreCase))
			{
				licenseValue = -1;
				return true;
			}

			if (string.Equals(licenseValueString, "no", StringComparison.InvariantCultureIgnoreCase))
			{
				licenseValue = 0;
				return true;
			}

			var result = int.TryParse(licenseValueString, out licenseValue);
			if (result)
			{
				return true;
			}

			licenseValue = 0;
			return false;
		}
    }
}
