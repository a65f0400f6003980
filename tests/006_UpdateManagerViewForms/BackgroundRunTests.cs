using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UpdateManagerCtrl;
using Xunit;

namespace UpdateManagerView_Forms.Tests
{
    /// <summary>
    /// Runs the program (under Mono, as the tests run) with /background in a home folder of its
    /// own: under Mono the user's documents folder is $HOME, where the program keeps its databases
    /// (ZALRIVO/PG5 Update Manager/Database). Needs a display (the tests run under xvfb-run).
    /// </summary>
    public class BackgroundRunTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "um006-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Where the user32 stand-in (stubs/WinApi) writes the messages posted to the suite's window.
        /// </summary>
        private string SuiteWindowMessages { get { return Path.Combine(home, "spm-window-messages.txt"); } }

        public void Dispose()
        {
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        /// <summary>
        /// Writes the settings the program reads at start through its own database classes.
        /// </summary>
        private void WriteSettings(TimeSpan checkInterval, DateTimeOffset lastCheck, string serviceUri)
        {
            var database = Path.Combine(home, "ZALRIVO", "PG5 Update Manager", "Database", "FileLocation.xml");
            var fileLocation = new FileLocation(FileLocation.Location.Absolute, new Uri(database));
            fileLocation.InsertLocation(MainCtrl.UpdateWebServiceSoapNamespace, "Main", FileLocation.Location.Absolute, new Uri(serviceUri));
            var appProperties = new AppProperties(fileLocation);
            appProperties.CheckIntervalInDays = checkInterval;
            appProperties.LastCheckDatetime = lastCheck;
            appProperties.Save();
            fileLocation.Save();
        }

        private int RunProgram(params string[] args)
        {
            // CodeBase, not Location: the test runner may shadow-copy the assembly alone.
            var exe = new Uri(typeof(UpdateManagerArguments).Assembly.CodeBase).LocalPath;
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["HOME"] = home;
            startInfo.EnvironmentVariables["SPM_WINDOW_MESSAGES"] = SuiteWindowMessages;
            using (var process = Process.Start(startInfo))
            {
                process.OutputDataReceived += (sender, e) => { };
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    Assert.Fail("The background run did not end");
                }
                return process.ExitCode;
            }
        }

        [Theory]
        [InlineData(-1L, 0)]            // "manual" in the options dialog: no background check
        [InlineData(7 * TimeSpan.TicksPerDay, -1)] // weekly, last check a day ago
        public void BackgroundRunWithNothingToDoReturnsZeroWithoutCallingTheService(long intervalTicks, int lastCheckDaysFromNow)
        {
            var service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            try
            {
                var port = ((IPEndPoint)service.LocalEndpoint).Port;
                WriteSettings(new TimeSpan(intervalTicks), DateTimeOffset.UtcNow.AddDays(lastCheckDaysFromNow), "http://127.0.0.1:" + port + "/UpdateWebService.asmx");

                Assert.Equal(ReturnCode.Ok, RunProgram("/background"));
                Assert.False(service.Pending());
            }
            finally
            {
                service.Stop();
            }
        }

        /// <summary>
        /// A due check of the suite stand-in against the update service stand-in posts its status to
        /// the suite's window: the worst severity among the files offered (3, firmware LX3.M5540)
        /// plus 1.
        /// </summary>
        [Fact]
        public void BackgroundRunWithACheckDuePostsTheStatusToTheSuite()
        {
            var suite = Path.Combine(home, "suite");
            var layout = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Suite/layout.sh"));
            using (var process = Process.Start(new ProcessStartInfo("bash", "\"" + layout + "\" \"" + suite + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            using (var service = new global::Tests.Stubs.UpdateService.UpdateServiceFixture())
            {
                WriteSettings(TimeSpan.Zero, DateTimeOffset.MinValue, service.Address.Uri.AbsoluteUri);
                RunProgram("/background", "\"/InstallDir=" + suite + "\"");
                Assert.Equal(new[] { "Lanverex52.MsgFromUpdateManager 4 0" }, File.ReadAllLines(SuiteWindowMessages));
            }
        }
    }
}
