// Stand-in for the setup of the host suite PG5 2.1.400 that the update service stand-in
// (stubs/UpdateService) offers; prepare.sh compiles and Authenticode-signs it. It installs
// nothing: it says what it stands for and ends.
internal static class Setup
{
	private static int Main(string[] args)
	{
		System.Console.WriteLine("PG5 2.1.400 setup stand-in: nothing to install. Arguments: {0}", string.Join(" ", args));
		return 0;
	}
}
