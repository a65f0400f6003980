/*
 * Lays out a suite installation with the stub script and points MainCtrl at it with /InstallDir.
 * It then checks that the firmware check fills the firmware directory with the files from the
 * suite's FW folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace UpdateManagerCtrl.Tests
{
    [Collection("DirectoryHelper")]
    public class FirmwareDirectoryTests : TestFolder
    {
        [Fact]
        public void FirmwareFolderOfTheSuiteIsCopiedOnCheck()
        {
            string suite = Path.Combine(Folder, "Suite");
            string layout = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Suite/layout.sh"));
            using (Process p = Process.Start(new ProcessStartInfo("bash", "\"" + layout + "\" \"" + suite + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reading stderr to the end before waiting keeps a full pipe from blocking the
                // script, and its text becomes the failure message.
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, error);
            }
            DirectoryHelper._fileLocation = NewFileLocation();

            new MainCtrl(new[] { "/Background", "/InstallDir=" + suite }).CheckAndInitFirmwareDirectory();

            string firmware = DirectoryHelper.FirmwareDirectory.FullName;
            Assert.StartsWith(suite, firmware);
            // suite.Length + 4 drops the suite path plus the separator, "FW" and the separator
            // after it. The copied side trims a trailing '/', so either form of FullName loses the
            // same prefix. Only relative names are compared, not file contents.
            string[] installed = Directory.GetFiles(Path.Combine(suite, "FW"), "*", SearchOption.AllDirectories).Select(f => f.Substring(suite.Length + 4)).OrderBy(f => f).ToArray();
            string[] copied = Directory.GetFiles(firmware, "*", SearchOption.AllDirectories).Select(f => f.Substring(firmware.TrimEnd('/').Length + 1)).OrderBy(f => f).ToArray();
            Assert.NotEmpty(installed);
            Assert.Equal(installed, copied);
        }
    }
}
