/*
 * Serves as the base for file descriptors built from a UriInfo, plus a factory that picks the
 * derived type for a file. The instance properties read straight through to the wrapped UriInfo.
 * On first use, GetFileInformation scans this assembly for direct subclasses and caches each one's
 * UriInfo constructor and supported extensions. It then tries those constructors on the file,
 * treating any exception as "not this type".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SharedLibrary.IO;

namespace FileInformation
{
    public abstract class FileInformation
    {
        private readonly UriInfo _uriFile;

        public UriInfo UriFile
        {
            get { return _uriFile; }
        }

        public DateTime? CreationTime
        {
            get { return _uriFile.CreationTime; }
        }
        public DateTime? CreationTimeUtc
        {
            get { return _uriFile.CreationTimeUtc; }
        }
        public string Extension
        {
            get { return _uriFile.Extension; }
        }
        public string FullName
        {
            get { return _uriFile.FullName; }
        }
        public DateTime? LastAccessTime
        {
            get { return _uriFile.LastAccessTime; }
        }
        public DateTime? LastAccessTimeUtc
        {
            get { return _uriFile.LastAccessTimeUtc; }
        }
        public DateTime LastWriteTime
        {
            get { return _uriFile.LastWriteTime; }
        }
        public DateTime LastWriteTimeUtc
        {
            get { return _uriFile.LastWriteTimeUtc; }
        }
        public string Name
        {
            get { return _uriFile.Name; }
        }
        public long Length
        {
            get { return _uriFile.Length; }
        }

        /// <summary>
        /// Rejecting null here lets every property read the wrapped UriInfo without a check.
        /// </summary>
        protected FileInformation(UriInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException();
            }

            _uriFile = file;
        }

        /// <summary>
        /// Both caches use the same index as key, so entry n of one belongs with entry n of the
        /// other. They are filled on the first call.
        /// </summary>
        private static Dictionary<int, ConstructorInfo> _lDerivedConstructorInfo;
        private static Dictionary<int, string[]> _lDerivedFileExtension;

        public static FileInformation GetFileInformation(UriInfo file)
        {
            if (_lDerivedConstructorInfo == null)
            {
                _lDerivedConstructorInfo = new Dictionary<int, ConstructorInfo>();
                _lDerivedFileExtension = new Dictionary<int, string[]>();

                Type lTypeFileInformation = typeof (FileInformation);
                // Only types whose direct base is FileInformation are picked up, so a class
                // deriving from Blk or Exe would be ignored.
                foreach (
                    Type lItem in
                        Assembly.GetAssembly(lTypeFileInformation).GetTypes().Where(
                            t => t.BaseType == lTypeFileInformation))
                {
                    // Each type needs a public constructor taking one UriInfo and a
                    // FileExtensionSupported property; if either is missing, the scan throws
                    // ApplicationException.
                    ConstructorInfo lItemCi = lItem.GetConstructor(new[] {typeof (UriInfo)});
                    if (lItemCi == null)
                    {
                        throw new ApplicationException();
                    }
                    _lDerivedConstructorInfo.Add(_lDerivedConstructorInfo.Count, lItemCi);

                    PropertyInfo lPropertyFileExtension = lItem.GetProperty("FileExtensionSupported");
                    if (lPropertyFileExtension == null)
                    {
                        throw new ApplicationException();
                    }
                    string[] lfileExtensionSupported =
                        (string[]) lPropertyFileExtension.GetValue(null, BindingFlags.Static, null, null, null);
                    _lDerivedFileExtension.Add(_lDerivedFileExtension.Count, lfileExtensionSupported);
                }
            }

            string fileExtension = file.Extension;

            // Types whose extensions match the file's, ignoring case, are tried first, and the
            // first constructor that does not throw wins; for example, "a.DLL" goes to Exe first.
            foreach (ConstructorInfo ci in _lDerivedFileExtension.Where(
                kvp => kvp.Value.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase)).Select(
                    kvp => _lDerivedConstructorInfo[kvp.Key]))
            {
                try
                {
                    // Invoke wraps constructor errors in TargetInvocationException; the empty
                    // catch drops them either way.
                    return (FileInformation) ci.Invoke(new object[] {file});
                }
                catch { }
            }

            // Every other type is tried next, so a file with an unlisted extension still yields a
            // result if some constructor accepts it. The method returns null only when every
            // constructor throws.
            foreach (ConstructorInfo ci in _lDerivedFileExtension.Where(
                kvp => !kvp.Value.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase)).Select(
                    kvp => _lDerivedConstructorInfo[kvp.Key]))
            {
                try
                {
                    return (FileInformation) ci.Invoke(new object[] {file});
                }
                catch { }
            }

            return null;
        }
    }
}
