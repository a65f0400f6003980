/*
 * Writes INI-style descriptors and zip packages into a fresh temporary folder, reads each one back
 * through the generic reader and checks both the parsed info object and what the shared logger
 * collected. xUnit builds a new instance for every test, so each test gets its own folder and an
 * empty logger. Dispose deletes the folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using SharedLibrary.IO;
using UpdateManager.FileFormats;
using UpdateManager.FileFormats.Common;
using UpdateManager.FileFormats.FuplaTemplate;
using UpdateManager.FileFormats.Pg5Project;
using Xunit;

namespace UpdateManager.Tests
{
    public class FileFormatReaderTests : IDisposable
    {
        /// <summary>
        /// Kept apart from Descriptor so one test can leave it out and trigger the "mandatory
        /// section missing" failure.
        /// </summary>
        private const string TemplatesSection = "[Templates]\r\nCount=1\r\n[Pages0]\r\nName=Boiler\r\nGroup=Heating\r\nFile=page.fup\r\nDialog=dlg\r\nType=t\r\nVersion=1.1\r\n";

        /// <summary>
        /// Lists page.fup under Files and declares App0 as an application dependency. Later tests
        /// rely on both: the first for the missing-file error in a package, the second, rewritten
        /// with Replace, for validation.
        /// </summary>
        private const string Descriptor =
            "[Library]\r\nID=MyTemplates\r\nType=UserLibrary\r\nVersion=V1.0.2\r\nAuthor=Me\r\nCopyright=Me\r\n" +
            "[AppVersions]\r\nCount=1\r\nApp0=Fupla;2.0;Fupla\r\n" +
            "[Languages]\r\nCount=1\r\nLang0=en\r\n[en]\r\nName=My templates\r\nDescription=Test\r\nHelp=\r\nLicense=\r\n" +
            "[Files]\r\nCount=1\r\nFile0=page.fup\r\n" +
            "[Groups]\r\nCount=1\r\nGroup0=Heating\r\n";

        /// <summary>
        /// Version is written as V2.1.3 but read back as "2.1.3", so the dotted version must not
        /// carry the leading V.
        /// </summary>
        private const string Project =
            "[Project]\r\nVersion=V2.1.3\r\nFileRevision=3\r\nPG5Version=2.1.300\r\nUserName=me\r\nName=Demo project\r\nDescription=\r\n" +
            "ID=DemoProject\r\nDownloadAllOptions=\r\nNumberOfCpus=1\r\nLastActive=Cpu1\r\n" +
            "[CPU1]\r\nPath=Cpu1\r\nDownloadSeq=1\r\nDownloadChecked=1\r\n";

        /// <summary>
        /// The "N" format is 32 hex digits with no dashes, so each test instance gets a unique
        /// folder name and concurrent tests never share files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "FileFormatReaderTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects exceptions, errors and warnings from every read and validate call in one test.
        /// Assertions such as Assert.Single rely on it starting empty.
        /// </summary>
        private readonly FileFormatLogger _logger = new FileFormatLogger();

        public FileFormatReaderTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Recursive, so zips written into subfolders such as Demos are removed too.
            Directory.Delete(_root, true);
        }

        private string WriteText(string name, string text)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Arguments alternate entry name and entry text, so the array must have even length. For
        /// example ("a", "x", "b", "y") gives two entries.
        /// </summary>
        private string WriteZip(string name, params string[] entryNamesAndTexts)
        {
            string path = Path.Combine(_root, name);
            // Needed when the name contains a subfolder, e.g. Demos\demo.zip, because Save does
            // not create the folder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = new ZipFile())
            {
                for (int i = 0; i < entryNamesAndTexts.Length; i += 2)
                    zip.AddEntry(entryNamesAndTexts[i], entryNamesAndTexts[i + 1]);
                zip.Save(path);
            }
            return path;
        }

        private AbstractFileInfo Read(string path)
        {
            // The reader is chosen from the FileInfo. The result is null when the descriptor is
            // rejected, as the missing-section test shows.
            return AbstractFileFormatReader<AbstractFileInfo>.GetReader(new FileInfo(path)).ReadFileInfo(path, _logger);
        }

        [Fact]
        public void FuplaTemplateDescriptorIsRead()
        {
            var info = Assert.IsType<FuplaTemplateFileInfo>(Read(WriteText("templates.stplib", Descriptor + TemplatesSection)));

            Assert.Equal("MyTemplates", info.ProductId);
            Assert.Equal(FuplaTemplateLibraryTypeId.UserLibrary, info.Type);
            Assert.Equal("1.0.2", info.Version.ToString('.'));
            Assert.Equal(DevelopmentStatus.Release, info.DevelopmentStatus);
            Assert.Equal("My templates", info.DefaultLanguageEntry.Name);
            Assert.Equal("Boiler", info.Groups["Heating"].EnumeratePages().Single().Name);
            Assert.Equal(0u, _logger.Count);
        }

        [Fact]
        public void DescriptorWithoutMandatorySectionGivesNothingAndLogsWhy()
        {
            Assert.Null(Read(WriteText("templates.stplib", Descriptor)));

            Assert.Equal("Mandatory section 'Templates' is missing", Assert.Single(_logger.EnumerateExceptions()).Item1.Message);
        }

        [Fact]
        public void TemplatePackageReportsAMissingListedFile()
        {
            // The package holds only the descriptor and not page.fup. The info is still returned,
            // and the absence is logged as an error rather than failing the read.
            var info = Read(WriteZip("templates.tzip", "templates.stplib", Descriptor + TemplatesSection));

            Assert.Equal("MyTemplates", info.ProductId);
            Assert.Equal("Package is missing file 'page.fup'", Assert.Single(_logger.EnumerateErrors()));
        }

        [Fact]
        public void TemplateIsValidIffItDeclaresAnApplicationDependencyToFupla()
        {
            var declared = (FuplaTemplateFileInfo)Read(WriteText("declared.stplib", Descriptor.Replace("App0=Fupla;", "App0=Sfup52;") + TemplatesSection));
            // Keeps App0 and adds a Dependencies entry. Only this variant fails validation and
            // produces the single warning.
            var libraryOnly = (FuplaTemplateFileInfo)Read(WriteText("library.stplib", Descriptor + "[Dependencies]\r\nCount=1\r\nDep0=Sfup52;SFUP52;2.0;Fupla\r\n" + TemplatesSection));

            Assert.True(declared.Validate(_logger));
            Assert.False(libraryOnly.Validate(_logger));
            Assert.Equal("All Fupla templates should declare an application dependency to Fupla", Assert.Single(_logger.EnumerateWarnings()));
        }

        [Fact]
        public void SampleProjectPackageIsRead()
        {
            var info = Assert.IsType<Pg5ProjectFileInfo>(Read(WriteZip("demo.zip", "Demo/Demo.lanverex5pj", Project)));

            Assert.Equal("DemoProject", info.ProductId);
            Assert.Equal("2.1.3", info.Version.ToString('.'));
            Assert.Equal(3u, info.FileRevision);
            Assert.Equal("Demo project", info.DefaultLanguageEntry.Name);
        }

        [Fact]
        public void SampleProjectScanSkipsOtherZips()
        {
            // Placed in a subfolder to show the scan descends into directories. other.zip has no
            // project file and must be skipped.
            WriteZip(Path.Combine("Demos", "demo.zip"), "Demo/Demo.lanverex5pj", Project);
            WriteZip("other.zip", "readme.txt", "not a project");

            var found = Pg5ProjectFileInfo.ParseDirectory(new UriInfo(new DirectoryInfo(_root)));

            Assert.Equal("DemoProject", Assert.Single(found).ProductId);
        }
    }
}
