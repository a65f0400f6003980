// Stand-in for the host suite's LanverexLib52.dll: the class ElveRo.PG5.LanverexLib whose static
// methods the update manager calls by reflection (008 DirectoryHelper.cs, MainCtrl.UserKeyValide)
// to find the suite's folders and licence edition. The folders lie under the installation folder
// that holds this assembly (laid out by stubs/Suite/layout.sh).
using System.IO;

namespace ElveRo.PG5
{
	public static class LanverexLib
	{
		/// <summary>
		/// Edition of an installation without key files, as GetPG5KeyFileEdition reports it
		/// (the caller adds 2: 0 registered, 1 demo, 2 development, -1 invalid).
		/// </summary>
		private const int EditionDemo = 1;
		private const int EditionInvalid = -1;

		/// <summary>
		/// A folder under the installation folder, with a trailing separator.
		/// </summary>
		private static string Folder(params string[] names)
		{
			string path = Path.GetDirectoryName(typeof(LanverexLib).Assembly.Location);
			foreach (string name in names)
			{
				path = Path.Combine(path, name);
			}
			return path + Path.DirectorySeparatorChar;
		}

		public static string GetCommonDocumentsDir()
		{
			return Folder("Documents");
		}

		/// <summary>
		/// Where the user key file (USER.KEY) would be.
		/// </summary>
		public static string GetLanverexPG5LocalDirectory()
		{
			return Folder("Documents", "LocalDir");
		}

		/// <summary>
		/// Where the registration key file (REGISTRATION.KEY) would be.
		/// </summary>
		public static string GetUserLocalAppDataDir()
		{
			return Folder("AppData");
		}

		/// <summary>
		/// The archive root; callers add "Firmware" and "Libs" below it.
		/// </summary>
		public static string GetCommonArchiveDirectory()
		{
			return Folder("Documents", "Archive");
		}

		/// <summary>
		/// Not made by the layout: the update manager fills it from the installation's FW folder.
		/// </summary>
		public static string GetLanverexPG5FirmwareDirectory()
		{
			return Folder("Documents", "Firmware");
		}

		public static string GetLanverexPG5FuplaTemplatesDirectory()
		{
			return Folder("Documents", "Templates");
		}

		public static string GetLanverexPG5ProjectsDirectory()
		{
			return Folder("Documents", "Projects");
		}

		/// <summary>
		/// Without a user key file the suite runs as a demo. This stand-in checks no key, so a key
		/// file that is present is reported invalid. The folder is read on every call, whatever
		/// <paramref name="refresh"/> says.
		/// </summary>
		public static int GetPG5KeyFileEdition(bool refresh)
		{
			return File.Exists(Path.Combine(GetLanverexPG5LocalDirectory(), "USER.KEY")) ? EditionInvalid : EditionDemo;
		}
	}
}
