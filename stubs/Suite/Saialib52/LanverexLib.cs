// Stand-in for the host suite's Saialib52.dll: 008 DirectoryHelper.LibraryDirectory loads it and
// asks its class ElveRo.PG5.LanverexLib for the folder of the installed libraries, under the
// installation folder that holds this assembly (laid out by stubs/Suite/layout.sh).
using System.IO;

namespace ElveRo.PG5
{
	public static class LanverexLib
	{
		public static string GetLanverexPG5LibraryDirectory()
		{
			string installation = Path.GetDirectoryName(typeof(LanverexLib).Assembly.Location);
			return Path.Combine(Path.Combine(installation, "Documents"), "Libs") + Path.DirectorySeparatorChar;
		}
	}
}
