// Stand-in for the host suite's Fupla editor Sfup52.exe. The update manager never starts it: it
// reads its file version as the installed Fupla version (008 SearchExeFilesTask, MainCtrl).
using System;

namespace Sfup52
{
	internal static class Program
	{
		private static int Main()
		{
			Console.Error.WriteLine("Sfup52 stand-in: there is no Fupla editor here.");
			return 1;
		}
	}
}
