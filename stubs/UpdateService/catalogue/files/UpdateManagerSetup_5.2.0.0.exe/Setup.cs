// Stand-in for the setup of the update manager itself that the update service stand-in
// (stubs/UpdateService) offers through GetCurrentUpdateManagerVersion; prepare.sh compiles and
// Authenticode-signs it. It installs nothing: it says what it stands for and ends.
internal static class Setup
{
	private static int Main(string[] args)
	{
		System.Console.WriteLine("Update Manager 5.2.0.0 setup stand-in: nothing to install. Arguments: {0}", string.Join(" ", args));
		return 0;
	}
}
