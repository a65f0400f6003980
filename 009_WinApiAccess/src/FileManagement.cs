/*
 * Exposes kernel32 MoveFileExW for moving or renaming files; on false, Marshal.GetLastWin32Error
 * gives the error code.
 */
using System;
using System.Runtime.InteropServices;

namespace WinApiAccess
{
    public static class FileManagement
    {
        // ReSharper disable InconsistentNaming
        [Flags]
        public enum MoveFileFlags : uint
        {
            /// <summary>
            /// Without this flag, MoveFileExW fails when the new file name already exists instead
            /// of replacing that file.
            /// </summary>
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
        }
        // ReSharper restore InconsistentNaming

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MoveFileExW(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);
    }
}
