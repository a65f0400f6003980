/*
 * Exposes the kernel32 CreateDirectoryW call, which returns false on failure; SetLastError lets
 * callers read the code through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace WinApiAccess
{
    public static class DirectoryManagement
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CreateDirectoryW(string lpPathName, IntPtr lpSecurityAttributes);
    }
}
