/*
 * Writes a library description in INI form and checks that LanverexLin reads its sections. The
 * checksum goes in the Info entry of [Main] and the author in [Library]. It also checks that Check
 * finds a changed text or a language listed twice. Each test gets its own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using FileInformation;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats.Common;
using Xunit;

namespace UpdateManager.Tests
{
    public class LanverexLinTests : System.IDisposable
    {
        /// <summary>
        /// {0} receives the checksum as hex text and {1} the author; the other values are fixed so
        /// the read-back test can check them.
        /// </summary>
        private const string Text =
            "[Main]\r\nFileVersion=1\r\nInfo={0}\r\n" +
            "[Library]\r\nID=MyLib\r\nType=Fbox\r\nVersion=V1.2.3\r\nInstallDir=MyLib\r\nAuthor={1}\r\nCopyright=Me\r\nProtection=2\r\n" +
            "[Distributor]\r\nName=D\r\nAddress=A\r\nEmail=d@example.org\r\nWebsite=example.org\r\nPhone=1\r\n" +
            "[Dependencies]\r\nCount=0\r\n" +
            "[AppVersions]\r\nCount=1\r\nApp0=PG5;2.0.100;PG5 2.0\r\n" +
            "[Languages]\r\nCount=1\r\nLang0=en\r\n" +
            "[en]\r\nLang=English\r\nName=My library\r\nDescription=Test\r\nLicense=Free\r\nHelpFile=MyLib.chm\r\n" +
            "[Files]\r\nCount=0\r\n";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "LanverexLinTests_" + Guid.NewGuid().ToString("N"));

        public LanverexLinTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes the library info with the CRC of the text by "Me"; the author written may differ.
        /// </summary>
        private string WriteSaialin(string author, out byte[] crc)
        {
#pragma warning disable 618
            // The CRC is computed over the text with eight zeros in Info and "Me" as the author,
            // so the file matches it only when "Me" is written again. Warning 618 is the
            // compiler's notice for a member marked obsolete.
            crc = LanverexLin.ProcessLanverexLinCrc(LanverexLin.Parse(string.Format(Text, "00000000", "Me")));
#pragma warning restore 618
            string path = Path.Combine(_root, "MyLib.saialin");
            // The checksum is written as hex, low byte first, in the file's own encoding.
            File.WriteAllText(path, string.Format(Text, crc.HexToString(true, ByteEndianess.LittleEndian), author), LanverexLin.Encoding);
            return path;
        }

        [Fact]
        public void LibraryInfoIsRead()
        {
            byte[] crc;
            var lin = new LanverexLin(new UriInfo(WriteSaialin("Me", out crc)));

            Assert.Equal(crc, lin.CheckSum);
            Assert.Equal("MyLib", lin.Library.Id);
            Assert.Equal(LibraryTypeOption.Fbox, lin.Library.Type);
            // Version V1.2.3 gives a Release status, and Protection=2 maps to LicenseRequiered.
            // The first semicolon-separated part of the application entry is its name.
            Assert.Equal(DevelopmentStatus.Release, lin.Library.DevStatus);
            Assert.Equal(LibraryProtectionOption.LicenseRequiered, lin.Library.Protection);
            Assert.Equal("PG5", Assert.Single(lin.RequiredApplications).AppName);
            Assert.Equal("My library", Assert.Single(lin.Languages).LibName);
        }

        [Theory]
        [InlineData("Me", false)]
        [InlineData("Someone else", true)]
        public void CheckReportsAChangedText(string author, bool crcError)
        {
            byte[] crc;
            var errors = LanverexLin.Check(new UriInfo(WriteSaialin(author, out crc)), CheckMask.None);

            // Any other author changes the text after the CRC was taken, so Check must report a
            // CRC32 error; with "Me" it must report none.
            Assert.Equal(crcError, errors.Any(e => e is System.Data.ConstraintException && e.Message.StartsWith("CRC32 error")));
        }

        [Fact]
        public void CheckReportsALanguageListedTwiceBeforeEnglish()
        {
            // Three languages are listed, German twice and then English, but only one [de] section
            // is added.
            string text = string.Format(Text, "00000000", "Me").Replace("[Languages]\r\nCount=1\r\nLang0=en\r\n",
                "[Languages]\r\nCount=3\r\nLang0=de\r\nLang1=de\r\nLang2=en\r\n" +
                "[de]\r\nLang=Deutsch\r\nName=Meine Bibliothek\r\nDescription=Test\r\nLicense=Frei\r\nHelpFile=\r\n");

            var errors = LanverexLin.Check(text, CheckMask.None);

            Assert.Contains(errors, e => e is System.Data.DuplicateNameException);
        }
    }
}
