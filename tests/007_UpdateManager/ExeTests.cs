/*
 * Checks that Exe accepts a file that is not a Windows executable: a few bytes of an ELF header
 * give no version string and a Release status.
 */
using System;
using System.IO;
using FileInformation;
using SharedLibrary.IO;
using UpdateManager.FileFormats.Common;
using Xunit;

namespace UpdateManager.Tests
{
    public class ExeTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ExeTests_" + Guid.NewGuid().ToString("N"));

        public ExeTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void NativeFileWithoutVersionResourceIsARelease()
        {
            string path = Path.Combine(_root, "Spglib52.dll");
            // The bytes begin with the ELF magic number, so the file holds no version resource for
            // Exe to read.
            File.WriteAllBytes(path, new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', 2, 1, 1, 0 });

            var exe = new Exe(new UriInfo(new FileInfo(path)));

            Assert.Null(exe.FileVersionString);
            Assert.Equal(DevelopmentStatus.Release, exe.FileVersionDevelopmentStatus);
        }
    }
}
