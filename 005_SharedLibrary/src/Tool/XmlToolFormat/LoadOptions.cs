/*
 * Bit-flag settings for XML loading, currently None or PreserveWhitespace.
 */
using System;

namespace SharedLibrary.Tool.XmlToolFormat
{
    /// <summary>
    /// Implicit values make None 0 and PreserveWhitespace 1, so a mask test against None always
    /// matches; test PreserveWhitespace to see whether it is set.
    /// </summary>
    [Flags]
    public enum LoadOptions
    {
        None,
        PreserveWhitespace
    }
}
