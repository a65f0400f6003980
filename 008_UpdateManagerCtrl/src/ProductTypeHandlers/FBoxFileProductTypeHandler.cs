/*
 * Installs .saiazip archives into the library directory. UpdateFile takes the archive's name from
 * the server entry and keeps a copy already in the library archive directory if one of its listed
 * hashes matches and its signature checks out. Otherwise it downloads the archive. It then runs
 * Install and writes UpdateStatus Actual back into the entry's parameters. Install finds
 * SInstall52.exe and runs it while holding the static InstallerLock, so installs from different
 * handler instances never overlap. The remaining members supply the archive and library
 * directories for dialogs and downloads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Linq;
using SharedLibrary;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.DataModel;

namespace UpdateManagerCtrl.ProductTypeHandlers
{
    public class FBoxFileProductTypeHandler: AbstractProductTypeHandler
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance; Install holds it for the whole
        /// life of the external installer process.
        /// </summary>
        public static object InstallerLock = new object();

        public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController,
                                               UpdateCtrl clientUpdateController, XElement xFile,
                                               ProgressHandler progressHandler)
        {
            // Dependencies count as met only when the library archive directory is known, since
            // UpdateFile stores archives there.
            return DirectoryHelper.LibraryArchiveDirectory != null;
        }

        public override bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController,
                                        UpdateCtrl clientUpdateController, XElement xFile,
                                        ProgressHandler progressHandler)
        {
            // A null entry does nothing and returns false. Any exception after this point is
            // rethrown, wrapped in a message naming the entry's URL file.
            if(xFile != null)
            {
                try
                {
                    // The explicit filename wins; the URL file name is used only when the entry
                    // has no filename.
                    string filename = serverUpdateController.GetFileFilename(xFile);
                    //try this way if no filename is given
                    if(filename == null)
                        filename = serverUpdateController.GetFileUrlfile(xFile);

                    var alreadyDownloaded = false;
                    using(UriInfo location = new UriInfo(DirectoryHelper.LibraryArchiveDirectory))
                    {
                        string targetfile = CombineWithinDirectory(location.FullName, filename);
                        // If the target directory is missing, it is created; no file can be there
                        // yet, so the hash check is skipped and the archive is downloaded.
                        var targetFileInfo = new FileInfo(targetfile);
                        // is the target directory ok?
                        if(!Directory.Exists(targetFileInfo.DirectoryName))
                            Directory.CreateDirectory(targetFileInfo.DirectoryName);
                        else if(targetFileInfo.Exists)
                        {
                            // is the file already present?
                            var khv = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileHash(xFile));
                            // Each key of the entry's hash string names an algorithm and its value
                            // is the expected hex digest. Names that HashAlgorithm.Create does not
                            // recognise yield null and are skipped. The first match ends the loop.
                            foreach(var pair in khv)
                            {
                                HashAlgorithm ha = HashAlgorithm.Create(pair.Key);
                                if(ha != null)
                                {
                                    // The computed digest is rendered as big-endian hex and
                                    // compared ignoring case, so a computed AB12 matches a listed
                                    // ab12.
                                    String newHashstr =
                                        SharedLibrary.Tool.BitConverter.HexToString(
                                            new UriInfo(targetFileInfo).ComputeHach(ha), true,
                                            SharedLibrary.IO.ByteEndianess.BigEndian);

                                    // check
                                    if(newHashstr.Equals(pair.Value, StringComparison.OrdinalIgnoreCase))
                                    {
                                        alreadyDownloaded = true;
                                        break; // no download required
                                    }
                                }
                            }

                            // A present file with no matching hash is deleted so that a fresh copy
                            // is downloaded below. A matching copy must still pass the signature
                            // check, or it is deleted and the update fails.
                            if(!alreadyDownloaded)
                                targetFileInfo.Delete();
                            else
                            {
                                if(progressHandler != null)
                                    progressHandler.StartProgress("Checking file signature...");

                                // check file signature
                                if(!CheckSignedHash(mainController, serverUpdateController, xFile,
                                                    new UriInfo(targetFileInfo), true))
                                {
                                    targetFileInfo.Delete();
                                    throw new Exception(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
                                }
                            }
                        }

                        if(progressHandler != null)
                            progressHandler.StartProgress("Downloading...");

                        // The download runs only when no existing copy was kept. If it reports
                        // failure, the method returns false before anything is installed or the
                        // status changes.
                        if(!alreadyDownloaded && !DownloadFile(mainController, serverUpdateController, xFile,
                                                               targetFileInfo.FullName, true, progressHandler))
                            // download the file
                            return false;

                        if(progressHandler != null)
                            progressHandler.StartProgress("Installing...");

                        // Install runs whether the copy was kept or freshly downloaded, so a kept
                        // archive is still installed.
                        Install(targetfile); // install this fbox

                        // update to nesxt version
                        var versionInfo = KeyValueStringConverter.ConvertStringToKeyValue(
                            serverUpdateController.GetFileParams(xFile));
                        // The key is the enum's type name, so the parameters gain or overwrite the
                        // key UpdateStatus with value Actual while keeping their other pairs. The
                        // whole string is then written back to the entry's params column.
                        string fileUpdateStatusKey = typeof(UpdateStatus).Name;
                        versionInfo[fileUpdateStatusKey] = UpdateStatus.Actual.ToString();
                        serverUpdateController.UpdateFile(
                            new[] {xFile}, serverUpdateController.TabFileColParams,
                            KeyValueStringConverter.ConvertKeyValuesToString(versionInfo));
                    }
                }
                catch(Exception e)
                {
                    // The original exception stays as the inner exception, so the cause survives
                    // the wrapping.
                    throw new Exception(string.Format("Unable to download file {0}",
                                                      serverUpdateController.GetFileUrlfile(xFile)), e);
                }

                return true;
            }

            return false;
        }

        public void Install(string targetFile)
        {
            // try to use installer 5.2 from the PG5 installation directory, else from the update manager application directory
            string installTool = Path.Combine(DirectoryHelper.Pg5InstallationDirectory.FullName, "SInstall52.exe");
            // The tool is looked for first in the Pg5 installation directory and then in the
            // application's startup directory. If neither has it, the install fails before any
            // process starts.
            if(!File.Exists(installTool))
            {
                installTool = FileLocation.GetAbsoluteUri(FileLocation.Location.StartupPath).FullName;
                installTool = Path.Combine(installTool, "SInstall52.exe");

                if(!File.Exists(installTool))
                    throw new Exception(string.Format("FBox installer not found: {0}", installTool));
            }

            string arguments;
            // The archive's own metadata, read through LanverexLin, supplies the install
            // subdirectory, which is combined with the library directory.
            var lanverexLin = new FileInformation.LanverexLin(new UriInfo(targetFile));
            UriInfo installDirectory = DirectoryHelper.LibraryDirectory + lanverexLin.Library.InstallDirectory;
            // Both paths are quoted so that paths with spaces stay single arguments, and /QUIET is
            // passed as the last argument.
            arguments = (string.Format("\"{0}\" \"{1}\" /QUIET", targetFile, installDirectory.FullName));

            // wait for other ongoing installations
            lock(InstallerLock)
            {
                // Start, wait and exit-code check all happen inside the lock, so a second caller
                // waits until the first installer process has ended. A non-zero exit code throws
                // ExternalException carrying the tool path, the arguments and the code.
                Process process = Process.Start(installTool, arguments);
                process.WaitForExit(); // wait until its ready
                if(process.ExitCode != 0)
                    throw new ExternalException
                        (string.Format("FBox installer {0} with args {1} returned with error code {2}", installTool,
                                       arguments, process.ExitCode));
            }
        }

        public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName,
                                                   out string defaultFileExtension, out string fileFilter,
                                                   out FileInfo fileInfo)
        {
            // The default extension has no leading dot, unlike the patterns in the filter.
            defaultFileExtension = "saiazip";
            fileFilter = "Fbox (*.saiazip)|*.saiazip";

            // A null or empty name gives a null file and false. Otherwise the name goes under the
            // library archive directory. If that directory is unknown, only the name's last
            // segment goes on the desktop, so libs\a.saiazip becomes Desktop\a.saiazip.
            if(!String.IsNullOrEmpty(fileName))
            {
                if(DirectoryHelper.LibraryArchiveDirectory != null)
                    fileInfo = new FileInfo(Path.Combine(DirectoryHelper.LibraryArchiveDirectory.FullName, fileName));
                else
                    fileInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                                         Path.GetFileName(fileName)));
                return true;
            }
            fileInfo = null;
            return false;
        }

        public override UriInfo GetPg5ContainerPath()
        {
            // The container is the library directory that Install installs into, while downloads
            // go to the archive directory below.
            return DirectoryHelper.LibraryDirectory;
        }

        public override UriInfo GetPg5DownloadPath()
        {
            return DirectoryHelper.LibraryArchiveDirectory;
        }

        public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
        {
            // Returns null when no library archive directory is known, the same condition under
            // which CheckDependencies reports false.
            UriInfo downloadDirectory = DirectoryHelper.LibraryArchiveDirectory;
            if(downloadDirectory != null)
            {
                return Path.Combine(downloadDirectory.FullName, relativeFilePath);
            }
            return null;
        }
    }
}
