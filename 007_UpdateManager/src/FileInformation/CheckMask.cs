/*
 * Flag set of checks; UpdateManager combines 0x2, 0x4 and 0x8, while LibraryManager has the same
 * value as WarningException.
 */
namespace FileInformation
{
    using System;
    [Flags]
    public enum CheckMask
    {
        None = 0x0,
        WarningException = 0x1,
        DefaultLibIdException = 0x2,
        NativeLangNameCheck = 0x4,
        MultipleVersionPerLibrary = 0x8,
        UpdateManager = 0xE,
        LibraryManager = 0x1
    }
}
