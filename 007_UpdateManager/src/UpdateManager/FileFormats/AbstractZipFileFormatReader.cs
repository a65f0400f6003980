/*
 * Reads file information from a zip container, given either a file path or a stream. Both routes
 * check that the input is a zip archive and find the first entry whose name ends with the content
 * descriptor extension. That entry's stream goes to the reader registered for the extension, which
 * builds the file info. The derived class supplies the display name, the extension and an optional
 * check of the whole archive against the parsed info. Input that is not a zip yields null, while a
 * zip without a descriptor, or whose descriptor fails to parse, raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SharedLibrary.IO;
using UpdateManager.Logging;
using Ionic.Zip;


namespace UpdateManager.FileFormats
{
    public abstract class AbstractZipFileFormatReader : AbstractFileFormatReader<AbstractFileInfo>
    {
        /// <summary>
        /// Used only in exception messages to name the container format.
        /// </summary>
        protected abstract string FormatDisplayName { get; }
        /// <summary>
        /// Identifies the descriptor entry inside the archive and selects its reader; matching is a
        /// case-insensitive suffix test on entry names.
        /// </summary>
        protected abstract string ContentDescriptorFileExtension { get; }
        
        
        //--------  Reader methods  --------

        public AbstractFileInfo ReadFileInfo(string filePath, ILogger logger, out string descriptorFileName)
        {
            // Path-based entry point that also reports the archive name of the descriptor entry;
            // when the file is not a zip it returns null and sets the descriptor name to null.
            Debug.Assert( logger != null );

            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            if (ZipFile.IsZipFile(filePath))
            {
                // Looked up before the archive is opened, so a missing reader for the extension
                // fails without reading the zip contents.
                var contentDescriptorReader = GetReader(ContentDescriptorFileExtension);
                if (contentDescriptorReader != null)
                {
                    // Open zip file and search for content descriptor file...
                    try
                    {
                        using (var zipFile = new ZipFile(filePath))
                        {
                            using (var contentDescriptorStream = OpenContentDescriptor(zipFile, out descriptorFileName))
                            {
                                if (contentDescriptorStream != null)
                                {
                                    // Read version descriptor file info...
                                    var fileInfo = contentDescriptorReader.ReadFileInfo(new UriInfo(filePath), contentDescriptorStream, logger);
                                    // Runs after parsing so an override can compare the
                                    // descriptor's info with the archive entries. Its bool result
                                    // is ignored here, so an override can only reject a file by
                                    // throwing, which the catch below wraps.
                                    ValidateZipFileContents(zipFile, fileInfo, logger);

                                    return fileInfo;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure inside the archive, including a missing descriptor entry
                        // or a parse error, is rethrown as FormatException with the original as
                        // inner exception.
                        throw new FormatException(string.Format("{0} container zip file format exception: {1}", FormatDisplayName, ex.Message), ex);
                    }
                }
                throw new Exception(string.Format("Missing file format reader for file extension '{0}'", ContentDescriptorFileExtension));
            }
            else
            {
                descriptorFileName = null;
                return null;
            }
        }

        public override AbstractFileInfo ReadFileInfo(string filePath, ILogger logger)
        {
            // Variant for callers that want no exceptions: any failure, including the wrapped
            // format errors and the missing-reader error, is logged and turned into null.
            try
            {
                string descriptorFileName;
                return ReadFileInfo(filePath, logger, out descriptorFileName);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "File information couldn't be loaded from file '{0}'", filePath);
                return null;
            }
        }

        public override AbstractFileInfo ReadFileInfo(UriInfo fileUriInfo, Stream stream, ILogger logger)
        {
            // IsZipFile reads from the stream, so the starting position is saved here and restored
            // before the archive is read; this needs a seekable stream.
            long position = stream.Position;

            // The false argument skips test extraction, so only the archive structure is checked.
            if (ZipFile.IsZipFile(stream, false))
            {
                stream.Position = position;  // reset stream position
                
                var contentDescriptorReader = GetReader(ContentDescriptorFileExtension);
                if (contentDescriptorReader != null)
                {
                    // Open zip file and search for content descriptor file...
                    try
                    {
                        using (var zipFile = ZipFile.Read(stream))    // leave stream open
                        {
                            string contentDescriptorFileName;
                            using (var contentDescriptorStream = OpenContentDescriptor(zipFile, out contentDescriptorFileName))
                            {
                                if (contentDescriptorStream != null)
                                {
                                    // Read version descriptor file info...
                                    var fileInfo = contentDescriptorReader.ReadFileInfo(fileUriInfo, contentDescriptorStream, logger);
                                    ValidateZipFileContents(zipFile, fileInfo, logger);

                                    return fileInfo;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException(string.Format("{0} container zip file format exception: {1}", FormatDisplayName, ex.Message), ex);
                    }
                }
                throw new Exception(string.Format("Missing file format reader for file extension '{0}'", ContentDescriptorFileExtension));
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Hook for derived formats, called with the open archive after the descriptor has been
        /// parsed; the default accepts everything.
        /// </summary>
        protected virtual bool ValidateZipFileContents(ZipFile zipFile, AbstractFileInfo fileInfo, ILogger logger)
        {
            return true;
        }


        //--------  Helper methods  --------

        public Stream OpenContentDescriptor(IEnumerable<ZipEntry> zipEntries, out string descriptorFileName)
        {
            // FirstOrDefault picks the first matching entry in archive order, so any further
            // descriptors are ignored; with extension 'xml' both 'info.xml' and 'INFO.XML' match.
            var contentsDescriptorEntry = zipEntries.FirstOrDefault(zipEntry => zipEntry.FileName.EndsWith(ContentDescriptorFileExtension, StringComparison.InvariantCultureIgnoreCase));
            if (contentsDescriptorEntry != null)
            {
                descriptorFileName = contentsDescriptorEntry.FileName;
                // The caller owns the returned reader stream; both callers dispose it inside the
                // using block of the archive it reads from.
                return (contentsDescriptorEntry.OpenReader());
            }
            // No match is reported by exception rather than by null; both callers wrap it as
            // FormatException.
            throw new Exception(string.Format("{0} container file doesn't contain content descriptor file", FormatDisplayName));
        }
    }
}
