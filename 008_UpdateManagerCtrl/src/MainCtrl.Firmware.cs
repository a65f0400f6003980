using System;
using System.IO;
using System.Linq;
using FileInformation;
using SharedLibrary.IO;

namespace UpdateManagerCtrl
{
	public partial class MainCtrl
	{
		/// <summary>
		/// Moves the documents of the firmware folder (every file that is not a firmware file) to
		/// the firmware archive folder, under the same relative path, so that the firmware folder
		/// holds firmware only. A document already in the archive stays where it is. Errors are
		/// only logged, as for the other preparation of the folder.
		/// </summary>
		private void MoveFwDocument()
		{
			UriInfo firmwareDirectory = DirectoryHelper.FirmwareDirectory;
			UriInfo archiveDirectory = DirectoryHelper.FirmwareArchiveDirectory;
			if (firmwareDirectory == null || archiveDirectory == null || !Directory.Exists(firmwareDirectory.FullName))
			{
				return;
			}
			foreach (string document in Directory.GetFiles(firmwareDirectory.FullName, "*", SearchOption.AllDirectories).Where(f => !Blk.FileExtensionSupported.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)))
			{
				try
				{
					string target = Path.Combine(archiveDirectory.FullName, document.Substring(firmwareDirectory.FullName.Length));
					if (!File.Exists(target))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						File.Move(document, target);
					}
				}
				catch (Exception ex)
				{
					Logger.Warn(string.Format("Firmware document '{0}' not moved to the archive", document), ex);
				}
			}
		}
	}
}
