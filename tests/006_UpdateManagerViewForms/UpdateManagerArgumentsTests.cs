/*
 * Checks how UpdateManagerArguments reads its command-line switches.
 */
using UpdateManagerView_Forms;
using Xunit;

namespace UpdateManagerView_Forms.Tests
{
    public class UpdateManagerArgumentsTests
    {
        [Theory]
        [InlineData("/background", true)]
        [InlineData("/BackGround", true)]
        [InlineData("/BACKGROUND", true)]
        [InlineData("background", false)]
        [InlineData("/background=yes", false)]
        [InlineData("/backgrounds", false)]
        public void BackgroundIsRecognisedWhateverItsCase(string argument, bool expected)
        {
            // Only the exact switch with a leading slash counts, in any letter case. A missing
            // slash, an appended value or extra letters leave RunInBackground false.
            var arguments = new UpdateManagerArguments(new[] { argument });

            Assert.Equal(expected, arguments.RunInBackground);
        }

        [Theory]
        [InlineData("/InstallDir=/opt/PG5 Suite 2.1", "/opt/PG5 Suite 2.1")]
        [InlineData("/installdir=C:\\Program Files (x86)\\PG5 Suite", "C:\\Program Files (x86)\\PG5 Suite")]
        [InlineData("/INSTALLDIR=/srv/Mixed Case Dir", "/srv/Mixed Case Dir")]
        public void InstallDirKeepsTheFolderAsGiven(string argument, string expected)
        {
            // The key matches in any case, and the folder after '=' is kept as given, with its
            // spaces, brackets and letter case. The unknown switch is passed over and does not
            // affect /background.
            var arguments = new UpdateManagerArguments(new[] { "/background", argument, "/unknown" });

            Assert.Equal(expected, arguments.Pg5Directory);
            Assert.True(arguments.RunInBackground);
        }
    }
}
