// Stand-in for the host suite's library installer SInstall52.exe, as 008
// FBoxFileProductTypeHandler.Install starts it:
//   SInstall52.exe "<package>" "<directory>" /QUIET
// It unpacks a library package (.saiazip: a zip holding the library's .saialin and the files it
// lists) into <directory>, replacing files already there. Exit code 0 on success; the handler
// treats any other code as a failed installation. /QUIET is accepted; there is no dialog anyway.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SInstall52
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string[] paths = args.Where(a => !a.Equals("/QUIET", StringComparison.OrdinalIgnoreCase)).ToArray();
			if (paths.Length != 2)
			{
				Console.Error.WriteLine("usage: SInstall52.exe \"<package>\" \"<directory>\" [/QUIET]");
				return 1;
			}
			try
			{
				string directory = Path.GetFullPath(paths[1]).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				using (ZipArchive package = ZipFile.OpenRead(paths[0]))
				{
					if (!package.Entries.Any(e => e.FullName.EndsWith(".saialin", StringComparison.OrdinalIgnoreCase)))
					{
						Console.Error.WriteLine("{0}: not a library package (no .saialin)", paths[0]);
						return 2;
					}
					foreach (ZipArchiveEntry entry in package.Entries.Where(e => e.Name.Length > 0))
					{
						string target = Path.GetFullPath(Path.Combine(directory, entry.FullName.Replace('\\', '/')));
						if (!target.StartsWith(directory, StringComparison.Ordinal))
						{
							Console.Error.WriteLine("{0}: entry outside the directory: {1}", paths[0], entry.FullName);
							return 2;
						}
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						entry.ExtractToFile(target, true);
					}
				}
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("{0}: {1}", paths[0], ex.Message);
				return 3;
			}
		}
	}
}
