using System;
using System.IO;
using UpdateManagerCtrl;
using Xunit;

namespace UpdateManagerCtrl.Tests
{
    /// <summary>
    /// The tests of this collection share DirectoryHelper's static locations, so they run one at a
    /// time; each gets a temporary folder holding its own FileLocation database.
    /// </summary>
    [CollectionDefinition("DirectoryHelper")]
    public class DirectoryHelperCollection
    {
    }

    public abstract class TestFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "UpdateManagerCtrlTests", Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        protected FileLocation NewFileLocation()
        {
            return new FileLocation(FileLocation.Location.Absolute, new Uri(Path.Combine(Folder, "Database", "FileLocation.xml")));
        }

        public void Dispose()
        {
            DirectoryHelper._fileLocation = null;
            Directory.Delete(Folder, true);
        }
    }
}
