using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.IO
{
public class FileHelpers
{
    /// <summary>
    /// Win32 error numbers, matched against the code taken from the exception's HRESULT. The
    /// HRESULT for a sharing violation is 0x80070020, whose low word is 32.
    /// </summary>
    public const int ERROR_SHARING_VIOLATION = 32;
    public const int ERROR_LOCK_VIOLATION = 33;

    public enum IoResult
    {
        Success,
        FileLocked,
        Error
    }

    // Some notes about this function:
    // Rather than using the C++ API function with the undocumented 'OF_SHARE_DENY_NONE' option, we use the .NET API
    // to open the file.
    // This will give us a 'System.IO.Stream' in case of success, which is useful because we don't have to open any
    // additional streams.
    public static IoResult TryOpenRead(string filePath, out Stream stream)
    {
        try
        {
            // FileShare.Read makes the open fail while another handle has the file open for
            // writing. On success the caller owns the stream and must dispose it.
            stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return IoResult.Success;
        }
        catch (IOException ioe)
        {
            ushort facility, code;
            ErrorHelpers.CheckHResult(Marshal.GetHRForException(ioe), out facility, out code);
            if (code == ERROR_LOCK_VIOLATION || code == ERROR_SHARING_VIOLATION)
            {
                stream = null;
                return IoResult.FileLocked;
            }
            // Any other IOException, including file-not-found, is rethrown.
            throw;
        }
    }

    /// <summary>
    /// Yields only files below the subdirectories, never the files directly in the directory. A
    /// missing directory yields nothing.
    /// </summary>
    public static IEnumerable<FileInfo> EnumerateFilesInSubdirectories(DirectoryInfo directory, bool recursive)
    {
        if (directory.Exists)
        {
            foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories())
            {
                foreach (FileInfo subfile in EnumerateFiles(subDirectory, recursive))
                {
                    yield return subfile;
                }
            }
        }
    }

    /// <summary>
    /// Files in the directory come first, then each subdirectory's files depth-first.
    /// </summary>
    public static IEnumerable<FileInfo> EnumerateFiles(DirectoryInfo directory, bool recursive)
    {
        if (directory.Exists)
        {
            foreach (FileInfo file in directory.EnumerateFiles())
            {
                yield return file;
            }

            if (!recursive)
                yield break;

            foreach (FileInfo file in EnumerateFilesInSubdirectories(directory, true))
            {
                yield return file;
            }
        }
    }

    /// <summary>
    /// When you create an object with the path name "c:\\temp\\mydata.txt", Microsoft Windows
    /// does not know whether the path name refers to a file or folder, and returns the path name that was
    /// passed to the constructor in the 'FullName' field.
    /// When you pass the path name "c:\\temp\\mydata.txt", but there's actually a folder named "c:\\temp\\mydata.txt",
    /// 'FullName' will still return the path name passed into the object in its fullname.
    /// Use this function to correct a file path that may have incorrect case (e.g. the folder has 'TEMP\\mydata.TXT'
    /// for the filename specified by "c:\\temp\\mydata.txt").
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <param name="actualFilePath">The correct file path with regard to casing.</param>
    /// <returns>True if the file exists.</returns>
    public static bool GetActualFilePath(string filePath, out string actualFilePath)
    {
        if (File.Exists(filePath))
        {
            FileInfo fileInfo = new FileInfo(filePath);
            DirectoryInfo directoryInfo = fileInfo.Directory;
            // The name is used as a search pattern, which matches regardless of case on Windows,
            // and the returned entry carries the name as stored on disk.
            string actualName = directoryInfo.GetFileSystemInfos(fileInfo.Name)[0].Name;
            actualFilePath = Path.Combine(GetActualDirectoryPath(directoryInfo), actualName);
            return true;
        }
        actualFilePath = null;
        return false;
    }

    public static bool GetActualFilePath(FileInfo fileInfo, out string actualFilePath)
    {
        if (fileInfo.Exists)
        {
            DirectoryInfo directoryInfo = fileInfo.Directory;
            string actualName = directoryInfo.GetFileSystemInfos(fileInfo.Name)[0].Name;
            actualFilePath = Path.Combine(GetActualDirectoryPath(directoryInfo), actualName);
            return true;
        }
        actualFilePath = null;
        return false;
    }

    /// <summary>
    /// When you create an object with the path name "c:\\temp\\temp", Microsoft Windows
    /// does not know whether the path name refers to a file or folder, and returns the path name that was
    /// passed to the constructor in the 'FullName' field.
    /// When you pass the path name "c:\\temp\\temp", but there's actually a file named "c:\\temp\\temp",
    /// 'FullName' will still return the path name passed into the object in its fullname.
    /// Use this function to correct a file path that may have incorrect case (e.g. the folder has 'TEMP\\temp'
    /// for the folder specified by "c:\\temp\\temp").
    /// </summary>
    /// <param name="directoryPath">Directory path.</param>
    /// <param name="actualDirectoryPath">The correct directory path with regard to casing.</param>
    /// <returns>True if the directory exists.</returns>
    public static bool GetActualDirectoryPath(string directoryPath, out string actualDirectoryPath)
    {
        if (Directory.Exists(directoryPath))
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            actualDirectoryPath = GetActualDirectoryPath(directoryInfo);
            return true;
        }
        actualDirectoryPath = null;
        return false;
    }

    /// <summary>
    /// Each segment is looked up in its parent to get its stored case. The root has no parent and
    /// is uppercased, so "c:\temp" becomes "C:\Temp" when the folder is stored as "Temp".
    /// </summary>
    private static string GetActualDirectoryPath(DirectoryInfo directoryInfo)
    {
        // Get list of parent directories
        List<string> parentDirectories = new List<string>();
        DirectoryInfo parentDirectoryInfo;
        while ((parentDirectoryInfo = directoryInfo.Parent) != null)
        {
            string actualName = parentDirectoryInfo.GetFileSystemInfos(directoryInfo.Name)[0].Name;
            parentDirectories.Add(actualName);
            directoryInfo = parentDirectoryInfo;
        }

        // We still need the last part of the directory path, which does not have a parent directory
        parentDirectories.Add(directoryInfo.Name.ToUpper());

        // Combine into a new path
        return Path.Combine(parentDirectories.Reverse<string>().ToArray());
    }

    /// <summary>
    /// Returns null for a null or empty path and "" for a path with no extension.
    /// </summary>
    public static string GetExtensionWithLeadingDot(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            var ext = Path.GetExtension(path);
            return (ext.Length > 0 && !ext.StartsWith(".")) ? "." + ext.Substring(1) : ext;
        }
        return null;
    }

    /// <summary>
    /// "a.txt" gives "txt". A path with no extension gives "".
    /// </summary>
    public static string GetExtensionWithoutLeadingDot(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            var ext = Path.GetExtension(path);
            return ext.StartsWith(".") ? ext.Substring(1) : ext;
        }
        return null;
    }
}
}
