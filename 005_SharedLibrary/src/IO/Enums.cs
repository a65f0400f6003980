/*
 * Two enums choose the byte order and whether the most or least significant bit comes first.
 */
namespace SharedLibrary.IO
{
    public enum ByteEndianess
    {
        BigEndian,
        LittleEndian
    }

    public enum BitHead
    {
        Msb,
        Lsb
    }
}
