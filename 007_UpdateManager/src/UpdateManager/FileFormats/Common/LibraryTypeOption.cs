/*
 * Kinds of library an entry can describe, numbered 0 to 3.
 */
namespace UpdateManager.FileFormats.Common
{
    public enum LibraryTypeOption
    {
        Sf = 0,
        Fbox = 1,
        Fb = 2,
        Program = 3
    }
}
