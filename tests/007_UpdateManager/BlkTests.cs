/*
 * Writes small firmware block files into a temporary folder. It checks that Blk reads their header
 * fields and refuses a bad magic pattern or a firmware length past the end of the file. It also
 * checks that a directory scan keeps only readable .blk files. Each test gets its own folder,
 * which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using FileInformation;
using SharedLibrary.IO;
using UpdateManager.FileFormats.Common;
using Xunit;

namespace UpdateManager.Tests
{
    public class BlkTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "BlkTests_" + Guid.NewGuid().ToString("N"));

        public BlkTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each field is a type and a byte length, both written by BinaryWriter as little-endian
        /// Int32, followed by the data itself.
        /// </summary>
        private static void Field(BinaryWriter w, int type, byte[] data)
        {
            w.Write(type);
            w.Write(data.Length);
            w.Write(data);
        }

        private static byte[] Text(string s)
        {
            return Encoding.ASCII.GetBytes(s + "\0");
        }

        /// <summary>
        /// Magic pattern, big-endian block size, then little-endian fields and the firmware code.
        /// </summary>
        private string WriteBlk(string name, byte[] magic = null, uint fwSize = 16)
        {
            var fields = new MemoryStream();
            using (var w = new BinaryWriter(fields))
            {
                Field(w, 1, Text("PCD3.M5540"));
                // Field 2 holds the firmware size and then its CRC, each as four bytes in host
                // order; the header test expects both values back.
                Field(w, 2, BitConverter.GetBytes(fwSize).Concat(BitConverter.GetBytes(0xDEADBEEFu)).ToArray());
                Field(w, 4, Text("1.22.10"));
                Field(w, 5, Text("01.11.2010/11:56:44"));
                // These six bytes read as the little-endian ushorts 2, 0x1A and 0x03; the header
                // test expects the last two as ModuleTargetId.
                Field(w, 9, new byte[] { 2, 0, 0x1A, 0, 0x03, 0 });
            }
            byte[] header = fields.ToArray();
            // Reversing BitConverter's bytes gives big-endian order on a little-endian host.
            byte[] blockSize = Enumerable.Reverse(BitConverter.GetBytes((uint)header.Length)).ToArray();
            string path = Path.Combine(_root, name);
            // The 16 zero bytes after the header are the firmware code and match the default
            // fwSize, so a size of 17 points past the end of the file.
            File.WriteAllBytes(path, (magic ?? new byte[] { 0x88, 0x88, 0x88, 0x00 }).Concat(blockSize).Concat(header).Concat(new byte[16]).ToArray());
            return path;
        }

        [Fact]
        public void HeaderFieldsAreRead()
        {
            var blk = new Blk(new UriInfo(WriteBlk("fw.blk")));

            Assert.Equal("PCD3.M5540", blk.ModuleName);
            Assert.Equal(16u, blk.FwSize);
            Assert.Equal(0xDEADBEEFu, blk.FwCrc);
            Assert.Equal("1.22.10", blk.FwVersionString);
            Assert.Equal(1, blk.FwVersion.Major);
            Assert.Equal(22, blk.FwVersion.Minor);
            Assert.Equal(DevelopmentStatus.Release, blk.FwVersionDevelopmentStatus);
            // The date field is written with the day first, then the month and year, and the time
            // after a slash.
            Assert.Equal(new DateTime(2010, 11, 1, 11, 56, 44), blk.FwDate);
            Assert.Equal(new ushort[] { 0x1A, 0x03 }, blk.ModuleTargetId);
        }

        [Theory]
        [InlineData(0x88, 16u, "Magic Pattern not match")]
        [InlineData(0x00, 17u, "Firmware size out of file size range")]
        public void MalformedHeaderIsRefused(byte magicEnd, uint fwSize, string error)
        {
            string path = WriteBlk("bad.blk", new byte[] { 0x88, 0x88, 0x88, magicEnd }, fwSize);

            // Throws passes only for exactly System.Exception, not for a subclass of it.
            var ex = Assert.Throws<Exception>(() => new Blk(new UriInfo(path)));
            Assert.EndsWith(error, ex.Message);
        }

        [Fact]
        public void DirectoryScanKeepsReadableBlkFilesOnly()
        {
            Directory.CreateDirectory(Path.Combine(_root, "PCD3"));
            WriteBlk(Path.Combine("PCD3", "fw.blk"));
            WriteBlk("broken.blk", new byte[] { 1, 2, 3, 4 });
            WriteBlk("fw.bin");

            // fw.bin has a valid header but is not found, so the scan goes by the .blk name.
            // broken.blk is dropped for its magic, and the file in PCD3 shows that subfolders are
            // searched.
            Blk[] found = Blk.ParseDirectory(new UriInfo(new DirectoryInfo(_root)));

            Assert.Equal(Path.Combine(_root, "PCD3", "fw.blk"), Assert.Single(found).FullName);
        }
    }
}
