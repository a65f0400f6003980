/*
 * Checks that CRC32 returns the standard CRC-32 check value for the ASCII digits one to nine as
 * four bytes, low byte first.
 */
using System.Text;
using SharedLibrary.Tool;
using Xunit;

namespace SharedLibrary.Tests
{
    public class Crc32Tests
    {
        [Fact]
        public void CheckValueInLittleEndianBytes()
        {
            var hash = new CRC32().ComputeHash(Encoding.ASCII.GetBytes("123456789"));

            Assert.Equal(new byte[] { 0x26, 0x39, 0xF4, 0xCB }, hash);
        }
    }
}
