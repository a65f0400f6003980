/*
 * Reads a PG5 sample project packaged as a zip file, whose descriptor entry has the lanverex5pj
 * extension.
 */
using System.Collections.Generic;
using Ionic.Zip;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats.Pg5Project
{
	/// <summary>
	/// Loader for LANVEREX PG5 projects in Zip format.
	/// </summary>
	public class Pg5SampleProjectPackageFileFormatReader : AbstractZipFileFormatReader
	{
		protected override string FormatDisplayName
		{
			get { return "PG5 Sample Project Zip"; }
		}

		protected override string ContentDescriptorFileExtension
		{
			get { return "lanverex5pj"; }
		}

		public override IEnumerable<string> EnumerateFileExtensions()
		{
			yield return "zip";
		}

		protected override bool ValidateZipFileContents(ZipFile zipFile, AbstractFileInfo fileInfo, ILogger logger)
		{
			bool isValid = true;

			// The archive contents are not checked. Any Pg5ProjectFileInfo is accepted, and any
			// other type of file info is rejected.
			var pg5FileInfo = fileInfo as Pg5ProjectFileInfo;
			if (pg5FileInfo != null)
			{
				return isValid;
			}

			return false;
		}
	}
}
