/*
 * Describes one extension file of a release by its bare file name and four bytes of CRC-32, and
 * can recompute those bytes from a file in a directory or from an entry in a zip archive so stored
 * and actual values can be compared. Both setters validate their value before storing it.
 */
using System;
using System.IO;
using FileInformation;
using Ionic.Zip;
using SharedLibrary.IO;
using SharedLibrary.Tool;

namespace FileInformation
{
    /// <summary>
    /// Représente une release extention file
    /// </summary>
    public class ExtFileStruct2
    {
        private string _fileName;
        private byte[] _fileInfo;

        /// <summary>
        /// New instance see ExFileVersion v5.0
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public ExtFileStruct2(string fileName, byte[] fileInfo)
        {
            FileName = fileName;
            FileInfo = fileInfo;
        }

        /// <summary>
        /// File name getter/setter
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // Null gives ArgumentNullException, so the empty test below only catches "" and
                // turns it into a FormatException.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Besides emptiness, rejects surrounding whitespace, any character
                // Path.GetInvalidFileNameChars lists, which includes '/', so the name cannot reach
                // into a subdirectory, a trailing dot, and a name ending in .saialin in any letter
                // case.
                if ((string.IsNullOrEmpty(value))
                    || (value != value.Trim())
                    || (value.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    || (value.EndsWith("."))
                    || (value.EndsWith(".saialin", StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new FormatException("Format file name error. Must be not empty, trimed, contain only valide file name chars, ends with other char than dot, and extention can't be '.saialin'");
                }
                _fileName = value;
            }
        }

        /// <summary>
        /// 4 last bytes of the file's crc32 value
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public byte[] FileInfo
        {
            get
            {
                return _fileInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Exactly four bytes are required; the array is kept by reference, so later
                // changes made by the caller show through.
                if (value.Length != 4)
                {
                    throw new FormatException();
                }
                _fileInfo = value;
            }
        }

        /// <summary>
        /// Process crc32 hash
        /// </summary>
        public byte[] ProcessCrc(UriInfo externalDirPath)
        {
            if (externalDirPath == null)
            {
                throw new ArgumentNullException();
            }
            if (!externalDirPath.IsDirectory)
            {
                throw new ArgumentException();
            }
            // The file is looked up as the directory combined with FileName; a missing file throws
            // FileNotFoundException instead of returning a value.
            UriInfo file = externalDirPath + FileName;
            if (!file.Exists)
            {
                throw new FileNotFoundException();
            }
            return file.ComputeHach(new CRC32());
        }

        /// <summary>
        /// Process the crc32 of the file and extrat the last 4 bytes
        /// </summary>
        /// <param name="zipFile"></param>
        /// <returns>last 4 bytes of crc32 hash</returns>
        public byte[] ProcessCrc(ZipFile zipFile)
        {
            if (zipFile == null)
            {
                throw new ArgumentNullException();
            }
            if (!zipFile.ContainsEntry(FileName))
            {
                throw new ArgumentException();
            }
            // Uses the CRC the archive records for the entry, so nothing is decompressed;
            // BitConverter gives the four bytes of that 32-bit value in machine byte order, the
            // length FileInfo requires.
            byte[] fileCrc = System.BitConverter.GetBytes(zipFile[FileName].Crc);
            return fileCrc;
        }
    }
}
