/*
 * Keeps a registry of readers keyed by file extension without its leading dot, one registry per
 * TResult because static fields belong to each closed generic type. Readers are added through
 * RegisterFileFormatReader, the GetReader overloads strip the dot and look the extension up, and
 * the reader found turns a file into a TResult. When TResult is AbstractFileInfo, the static
 * constructor registers four readers before the registry is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharedLibrary.IO;
using UpdateManager.FileFormats.FuplaTemplate;
using UpdateManager.FileFormats.Pg5Project;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats
{
    public abstract class AbstractFileFormatReader<TResult>
    {
        private static readonly Dictionary<string, AbstractFileFormatReader<TResult>> FileFormatReaders =
            new Dictionary<string, AbstractFileFormatReader<TResult>>();

        public abstract IEnumerable<string> EnumerateFileExtensions();

        public abstract TResult ReadFileInfo(UriInfo fileUriInfo, Stream stream, ILogger logger);

        public static void RegisterFileFormatReader(AbstractFileFormatReader<TResult> fileFormatReader)
        {
            if (fileFormatReader != null)
            {
                foreach (var fileExtension in fileFormatReader.EnumerateFileExtensions())
                {
                    AbstractFileFormatReader<TResult> rregisteredFileFormatReader;
                    // The first reader registered for an extension keeps it; later ones are
                    // skipped without error. The dictionary compares keys case-sensitively, so
                    // "ini" and "INI" are separate keys.
                    if (!FileFormatReaders.TryGetValue(fileExtension, out rregisteredFileFormatReader))
                    {
                        FileFormatReaders.Add(fileExtension, fileFormatReader);
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("fileFormatReader");
            }
        }

        public static AbstractFileFormatReader<TResult> GetReader(UriInfo fileUriInfo)
        {
            var fileExtension = fileUriInfo.Extension;
            // Example: ".ini" becomes "ini" before the lookup.
            if (fileExtension.StartsWith("."))
            {
                fileExtension = fileExtension.Substring(1);
            }
            return GetReader(fileExtension);
        }

        public static AbstractFileFormatReader<TResult> GetReader(FileInfo fileInfo)
        {
            var fileExtension = fileInfo.Extension;
            if (fileExtension.StartsWith("."))
            {
                fileExtension = fileExtension.Substring(1);
            }
            return GetReader(fileExtension);
        }

        public static AbstractFileFormatReader<TResult> GetReader(string fileExtension)
        {
            AbstractFileFormatReader<TResult> reader;
            if (FileFormatReaders.TryGetValue(fileExtension, out reader))
            {
                return reader;
            }
            return null;
        }

        static AbstractFileFormatReader()
        {
            // The field initializer has already created the dictionary when this body runs, and
            // for this TResult the calls below target this same type, so they fill its own
            // registry during its initialization.
            if (typeof(TResult) == typeof(AbstractFileInfo))
            {
                AbstractFileFormatReader<AbstractFileInfo>.RegisterFileFormatReader(
                    new FuplaTemplateFileFormatReader());
                AbstractFileFormatReader<AbstractFileInfo>.RegisterFileFormatReader(
                    new FuplaTemplateDescriptorFileFormatReader());
                AbstractFileFormatReader<AbstractFileInfo>.RegisterFileFormatReader(
                    new Pg5SampleProjectPackageFileFormatReader());
                AbstractFileFormatReader<AbstractFileInfo>.RegisterFileFormatReader(
                    new Pg5ProjectFileFormatReader());
            }
        }
        
        public virtual TResult ReadFileInfo(string filePath, ILogger logger)
        {
            // Opening the file is outside the try, so a missing or locked file throws to the
            // caller; only failures while reading are logged and turned into default(TResult),
            // which is null for reference types.
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                try
                {
                    return ReadFileInfo(new UriInfo(filePath), fileStream, logger);
                }
                catch (Exception ex)
                {
                    logger.Exception(ex, "File information couldn't be loaded from file '{0}'", filePath);
                    return default(TResult);
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }
    }
}
