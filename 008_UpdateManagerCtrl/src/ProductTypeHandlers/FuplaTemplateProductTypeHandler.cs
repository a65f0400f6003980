/*
 * Installs Fupla template packages. UpdateFile downloads a package into the template archive
 * directory, reusing an existing copy only when one of its listed hashes matches and its signed
 * hash passes. Install then unpacks the package into the template directory, and the server row is
 * marked Actual. Install reads the package description with FuplaTemplateFileFormatReader to learn
 * the template file name and the image file names. It extracts the template to the template root
 * and the images into a subfolder named after the template. The dialog, container, download and
 * destination paths point at the template directory, not the archive.
 */
namespace UpdateManagerCtrl.ProductTypeHandlers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Xml.Linq;

  using Ionic.Zip;

  using UpdateManager.DataModel;
  using UpdateManager.FileFormats;
  using UpdateManager.FileFormats.FuplaTemplate;

  using SharedLibrary.IO;
  using SharedLibrary.Tool;

  public class FuplaTemplateProductTypeHandler : AbstractProductTypeHandler
  {
    public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      // Only the archive directory is checked here, although Install and the path methods use the
      // template directory.
      return DirectoryHelper.FuplaTemplateArchiveDirectory != null;
    }

    public override bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      if (xFile != null)
      {
        try
        {
          string relativeFilePath = serverUpdateController.GetFileFilename(xFile);
          bool isPackageAlreadyDownloaded = false;

          if (relativeFilePath == null)
          {
            relativeFilePath = serverUpdateController.GetFileUrlfile(xFile);
          }

          using (var downloadDirectory = new UriInfo(DirectoryHelper.FuplaTemplateArchiveDirectory))
          {

            var fileName = CombineWithinDirectory(downloadDirectory.FullName, relativeFilePath);

            var fileInfo = new FileInfo(fileName);
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
              Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            else if (fileInfo.Exists)
            {
              // The hash field is a key/value string mapping algorithm name to hex digest. Names
              // that HashAlgorithm.Create does not know yield null and are skipped. The first
              // case-insensitive digest match marks the local file as already downloaded.
              foreach (var hashSummaryEntry in KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileHash(xFile)))
              {
                var hashChecksumAlgorithm = System.Security.Cryptography.HashAlgorithm.Create(hashSummaryEntry.Key);
                if (hashChecksumAlgorithm != null)
                {
                  var hashCalculation = SharedLibrary.Tool.BitConverter.HexToString(new UriInfo(fileInfo).ComputeHach(hashChecksumAlgorithm));
                  if (hashCalculation.Equals(hashSummaryEntry.Value, StringComparison.OrdinalIgnoreCase))
                  {
                    isPackageAlreadyDownloaded = true;
                    break;
                  }
                }

              }

              // With no matching hash, the old file is deleted and fetched again below.
              if (!isPackageAlreadyDownloaded)
              {
                fileInfo.Delete();
              }
              else
              {
                // Verify signature if file already downloaded
                if (progressHandler != null)
                {
                  progressHandler.StartProgress("Checking file signature...");
                }

                // A hash match alone is not enough: a failed signed-hash check deletes the file
                // and throws, and the outer catch wraps that exception.
                if (!CheckSignedHash(mainController, serverUpdateController, xFile, new UriInfo(fileInfo), true))
                {
                  fileInfo.Delete();
                  throw new Exception(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
                }
              }
            }

            progressHandler.StartProgress("Downloading...");
            // The download is skipped for a verified local copy; a failed download returns false
            // before anything is installed.
            if (!isPackageAlreadyDownloaded && !DownloadFile(mainController, serverUpdateController, xFile, fileInfo.FullName, true, progressHandler))
            {
              return false;
            }

            progressHandler.StartProgress("Installing...");
            // Install runs from the archive path whether or not a download just happened, so a
            // reused package is unpacked again.
            Install(fileName);

            var parameters = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
            var updateStatusKeyName = typeof(UpdateStatus).Name;
            parameters[updateStatusKeyName] = UpdateStatus.Actual.ToString();
            // The Actual status is stored through the server controller's UpdateFile for this
            // single row, rather than by setting the attribute directly.
            serverUpdateController.UpdateFile(new[] { xFile }, serverUpdateController.TabFileColParams, KeyValueStringConverter.ConvertKeyValuesToString(parameters));
          }

        }
        catch (Exception exc)
        {
          throw new Exception(string.Format("Unable to download file {0}", serverUpdateController.GetFileUrlfile(xFile)), exc);
        }
        // True only after install and the status update; a null xFile gives false.
        return true;
      }

      return false;
    }

    /// <summary>
    /// Unpacks a downloaded package, creating the template directory if needed. It returns without
    /// extracting anything when the reader does not yield a FuplaTemplateFileInfo.
    /// </summary>
    public void Install(string packageFilePath)
    {
      var destination = new DirectoryInfo(DirectoryHelper.FuplaTemplateDirectory.FullName);
      string templatesDirectory = destination.FullName;
      if (!destination.Exists)
      {
        destination.Create();
      }

      var fileFormatReader = new FuplaTemplateFileFormatReader();
      var logger = new FileFormatLogger();
      string templateFileName;
      var packageInfo = fileFormatReader.ReadFileInfo(packageFilePath, logger, out templateFileName) as FuplaTemplateFileInfo;

      if (packageInfo == null)
      {
        return;
      }

      var templateFileInfo = new FileInfo(templateFileName);
      // Cuts the extension off the template name, e.g. Pump.tpl becomes Pump, which names the
      // image subfolder.
      string filename = templateFileName.Substring(0, templateFileName.Length - templateFileInfo.Extension.Length);


      using (var zipFile = new ZipFile(packageFilePath))
      {
        var directoryPath = Path.Combine(templatesDirectory, filename);
        var directory = new DirectoryInfo(directoryPath);
        if (!directory.Exists)
        {
          directory.Create();
        }

        // Image names are matched case-insensitively, while the template name check below is
        // case-sensitive.
        var images = new HashSet<string>(packageInfo.FileNames, StringComparer.InvariantCultureIgnoreCase);

        // Directory entries are skipped, entries in neither set are not extracted, and existing
        // files are overwritten without asking.
        foreach (ZipEntry entry in zipFile.Entries)
        {
          if (entry.IsDirectory)
          {
            continue;
          }

          string zipEntryFilepath = entry.FileName;

          if (images.Contains(zipEntryFilepath))
          {
            entry.Extract(directoryPath, ExtractExistingFileAction.OverwriteSilently);
          }
          else if (string.Equals(zipEntryFilepath, templateFileName))
          {
            entry.Extract(templatesDirectory, ExtractExistingFileAction.OverwriteSilently);
          }
        }
      }
    }

    /// <summary>
    /// Offers the .tzip filter with a target in the template directory, and always returns true.
    /// </summary>
    public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName, out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo)
    {
      defaultFileExtension = "tzip";
      fileFilter = "Fupla Templates (*.tzip)|*.tzip";
      fileInfo = new FileInfo(Path.Combine(DirectoryHelper.FuplaTemplateDirectory.FullName, fileName));
      return true;
    }

    public override UriInfo GetPg5ContainerPath()
    {
      return DirectoryHelper.FuplaTemplateDirectory;
    }

    public override UriInfo GetPg5DownloadPath()
    {
      return DirectoryHelper.FuplaTemplateDirectory;
    }

    /// <summary>
    /// The destination is under the template directory, not the archive directory that UpdateFile
    /// downloads into.
    /// </summary>
    public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
    {
      return Path.Combine(DirectoryHelper.FuplaTemplateDirectory.FullName, relativeFilePath);
    }
  }
}
