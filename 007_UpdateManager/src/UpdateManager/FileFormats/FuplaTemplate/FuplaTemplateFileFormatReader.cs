/*
 * Reads a Fupla template package, a zip with the tzip extension, whose descriptor entry has the
 * stplib extension. The two properties give the zip base class a display name and the descriptor
 * extension. ValidateZipFileContents then checks the archive against the file list in that
 * descriptor.
 */
using System.Collections.Generic;
using Ionic.Zip;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats.FuplaTemplate
{
	/// <summary>
	/// Represent a ".stplib" Fupla template library file.
	/// </summary>
	public class FuplaTemplateFileFormatReader : AbstractZipFileFormatReader
	{
		// ------------------------------------------------------------------------

		public const string ContentDescriptorFileExtensionWithDot = ".stplib";

		// ------------------------------------------------------------------------

		protected override string FormatDisplayName
		{
			get { return "Fupla Template Zip"; }
		}

		protected override string ContentDescriptorFileExtension
		{
			get { return "stplib"; }
		}

		// ------------------------------------------------------------------------

		public override IEnumerable<string> EnumerateFileExtensions()
		{
			yield return "tzip";
		}

		protected override bool ValidateZipFileContents(ZipFile zipFile, AbstractFileInfo fileInfo, ILogger logger)
		{
			var isValid = true;

			var templateFileInfo = fileInfo as FuplaTemplateFileInfo;
			if (templateFileInfo != null)
			{
				var contentFileNames = templateFileInfo.FileNames;
				if (contentFileNames != null)
				{
					foreach (var fileName in contentFileNames)
					{
						// Each missing entry is logged before the method returns, so one run
						// reports every absent file. A null FileNames list passes, and file info
						// of any other type fails.
						if (!zipFile.ContainsEntry(fileName))
						{
							logger.Error("Package is missing file '{0}'", fileName);
							isValid = false;
						}
					}
				}
				return isValid;
			}

			return false;
		}
	}
}
