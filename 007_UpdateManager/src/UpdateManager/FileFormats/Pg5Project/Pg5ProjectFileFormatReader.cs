/*
 * Parses a project INI file into a Pg5ProjectFileInfo. The mandatory Project section supplies the
 * version, metadata, a single language entry, the product id and the CPU count. LibraryFiles and
 * CommonFiles are optional, and when present only their counts are checked. The numbered CPU
 * sections are then read into CPU infos. The Project section has to be read first, because its
 * lambda sets cpuCount, which bounds the CPU loop.
 */
using System;
using System.Collections.Generic;
using UpdateManager.FileFormats.Common;
using SharedLibrary.IO;
using UpdateManager.Logging;
using SharedLibrary.Tool;

namespace UpdateManager.FileFormats.Pg5Project
{
    /// <summary>
    /// Reads PG5 project files (.lanverex5pj) as INI files.
    /// </summary>
    public class Pg5ProjectFileFormatReader : AbstractIniFileFormatReader<AbstractFileInfo>
    {
        public override IEnumerable<string> EnumerateFileExtensions()
        {
            yield return "lanverex5pj";
        }


        protected override AbstractFileInfo ReadFileInfo(UriInfo fileUriInfo, IniFileEx iniFile, ILogger logger)
        {
            var fileInfo = new Pg5ProjectFileInfo(fileUriInfo);
            uint cpuCount = 0;

            // [Project] INI section
            IniFileHelper.ReadSection(iniFile, "Project", true,
                section =>
                {
                    // Version must be present and non-empty; it is then split into a version and a
                    // development status.
                    fileInfo.VersionString = IniFileHelper.GetStringValue(section, "Version", EmptyValueSeverity.Fatal, logger);
                    VersionEx version;
                    UpdateManager.FileFormats.Common.DevelopmentStatus developmentStatus;
                    Common.FileFormatHelpers.GetVersion(fileInfo.VersionString, true, out version, out developmentStatus);
                    fileInfo.Version           = version;
                    fileInfo.DevelopmentStatus = developmentStatus;

                    fileInfo.FileRevision     = IniFileHelper.GetUInt32Value(section, "FileRevision", logger);
                    fileInfo.Pg5VersionString = IniFileHelper.GetStringValue(section, "PG5Version", EmptyValueSeverity.Error, logger);
                    fileInfo.UserName         = IniFileHelper.GetStringValue(section, "UserName", EmptyValueSeverity.Warning, logger);

                    // -- Language --
                    fileInfo.Languages = new Dictionary<string, LanguageEntry>();
                    var language = new LanguageEntry
                    {
                        Name        = IniFileHelper.GetStringValue(section, "Name", EmptyValueSeverity.Fatal, logger),
                        Description = IniFileHelper.GetStringValue(section, "Description", EmptyValueSeverity.None, logger),
                    };
                    // A missing ID key throws, while an empty one logs a warning and falls back to
                    // the language Name: with an empty ID and Name=Foo, the product id is 'Foo'.
                    var productId = IniFileHelper.GetStringValue(section, "ID", EmptyValueSeverity.Warning, logger);
                    if (string.IsNullOrEmpty(productId))
                    {
                        productId = language.Name;
                    }
                    fileInfo.SetProductId(productId);
                    // Only one language is read, and it is stored under the empty-string key.
                    fileInfo.Languages.Add(string.Empty, language);
               
                    fileInfo.DownloadAllOptions = IniFileHelper.GetStringValue(section, "DownloadAllOptions", EmptyValueSeverity.None, logger);
                    // Captured for the CPU loop below; a missing, empty or non-numeric
                    // NumberOfCpus throws and aborts the whole read.
                    cpuCount = IniFileHelper.GetUInt32Value(section, "NumberOfCpus", logger);
                    fileInfo.LastActiveCpuPath  = IniFileHelper.GetStringValue(section, "LastActive", EmptyValueSeverity.Warning, logger);

                    // These three keys are optional: each is null when absent and string.Empty
                    // when blank, and nothing is logged.
                    fileInfo.BackupsDirectory = IniFileHelper.GetStringValue(section, "BackupsDir", MissingValueSeverity.None, EmptyValueSeverity.None, logger);
                    fileInfo.BackupOptions    = IniFileHelper.GetStringValue(section, "BackupOptions", MissingValueSeverity.None, EmptyValueSeverity.None, logger);
                    fileInfo.RestoreDirectory = IniFileHelper.GetStringValue(section, "RestoreDir", MissingValueSeverity.None, EmptyValueSeverity.None, logger);
                    
                    return true;
                });

            // [LibraryFiles] INI section
            IniFileHelper.ReadSection(iniFile, "LibraryFiles", false,
                section =>
                {
                    // The parsed count is discarded; reading it only makes sure that a present
                    // section has an integer NumberOfLibs, otherwise FileFormatException is
                    // thrown.
                    IniFileHelper.GetInt32Value(section, "NumberOfLibs", logger);
                    return true;
                });
             

            // [CommonFiles] INI section
            IniFileHelper.ReadSection(iniFile, "CommonFiles", false,
                section =>
                {
                    // Same check for NumberOfFiles, which must be an unsigned integer.
                    IniFileHelper.GetUInt32Value(section, "NumberOfFiles", logger);
                    return true;
                });

            // [CPU{0}] INI sections
            IniFileHelper.ReadSections(iniFile, 1, cpuCount, "CPU{0}", true,
                (section, cpuIndex) =>
                {
                    var path = IniFileHelper.GetStringValue(section, "Path", EmptyValueSeverity.Fatal, logger);

                    uint deploymentSequenceNumber = IniFileHelper.GetUInt32Value(section, "DownloadSeq", logger);
                    // Any nonzero DownloadChecked, such as 1 or 2, enables deployment; 0 disables
                    // it.
                    bool deploymentEnabled        = (IniFileHelper.GetUInt32Value(section, "DownloadChecked", logger) != 0);
                    
                    fileInfo.AddCpuInfo(new Pg5ProjectFileCpuInfo(path, deploymentSequenceNumber, deploymentEnabled));
                    return true;
                });

            return fileInfo;
        }
    }
}
