/*
 * Downloads and launches a software installer. UpdateFile may first ask listeners to close the
 * update manager, for one product's installer. It then fetches the installer into the download
 * directory, reusing a local copy only when a listed hash matches and the signed hash passes.
 * Install checks the executable's signature against the required signing subjects, starts it, and
 * tells the main controller the application is ending; otherwise it returns an error text. Only
 * after a successful Install is the Actual status written into the xFile params attribute.
 */
namespace UpdateManagerCtrl.ProductTypeHandlers
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using System.Xml.Linq;

  using UpdateManager.DataModel;

  using ZALRIVO.Common.Security.Signature;

  using SharedLibrary.IO;
  using SharedLibrary.Tool;

  public class SoftwareProductTypeHandler : AbstractProductTypeHandler
  {
    public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      // This type has no dependencies to check.
      return true;
    }

    public override bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      var product = serverUpdateController.GetProductFromFileRefProd(xFile);
      // The product's RefExt string is parsed as key/value. When its ishield entry names that
      // suite installer, close-event listeners decide through args.Close, and a refusal abandons
      // the update with false.
      if (KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetProductRefExt(product))["ishield"].Equals("Lanverex PG5 Suite"))
      {
        var args = new MainCtrl.CloseUpdateManagerEventArgs();
        mainController.EmitCloseUpdateManager(args);
        if (!args.Close)
        {
          return false;
        }
      }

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

          using (var downloadDirectory = new UriInfo(DirectoryHelper.GetDownloadDirectory(mainController)))
          {

            var fileName = CombineWithinDirectory(downloadDirectory.FullName, relativeFilePath);

            var fileInfo = new FileInfo(fileName);
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
              Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            else if (fileInfo.Exists)
            {
              // Each hash entry maps an algorithm name to a hex digest; unknown names are skipped,
              // and the first case-insensitive match reuses the local file.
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

              // A file with no matching hash is deleted and downloaded again.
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

                // A signature failure here is reported through the progress handler and returns
                // false, instead of reaching the outer catch.
                try
                {
                  if (!CheckSignedHash(mainController, serverUpdateController, xFile, new UriInfo(fileInfo), true))
                  {
                    fileInfo.Delete();
                    throw new Exception(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
                  }
                }
                catch (Exception exc)
                {
                  if (progressHandler != null)
                  {
                    progressHandler.OnError(exc.Message);
                  }

                  return false;
                }
              }
            }

            progressHandler.StartProgress("Downloading...");
            // The download is skipped for a verified local copy; a failed download returns false.
            if (!isPackageAlreadyDownloaded && !DownloadFile(mainController, serverUpdateController, xFile, fileInfo.FullName, true, progressHandler))
            {
              return false;
            }

            progressHandler.StartProgress("Installing...");
            {
              // Install returns null on success and an error text otherwise. The text goes to the
              // progress handler, and the status stays unchanged.
              string installError = Install(mainController, fileName);
              if (installError != null)
              {
                progressHandler.OnError(installError);
                return false;
              }

            }

            var parameters = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
            var updateStatusKeyName = typeof(UpdateStatus).Name;
            parameters[updateStatusKeyName] = UpdateStatus.Actual.ToString();
            xFile.Attribute(serverUpdateController.TabFileColParams.Name).Value = KeyValueStringConverter.ConvertKeyValuesToString(parameters);
          }

        }
        catch (Exception exc)
        {
          throw new Exception(string.Format("Unable to download file {0}", serverUpdateController.GetFileUrlfile(xFile)), exc);
        }
        // True after install and the status update; a null xFile gives false.
        return true;
      }

      return false;
    }

    /// <summary>
    /// Uses RequiredFileSigningSubjects for both subject arguments of the signature check. When the
    /// check passes, the installer starts as a new process, the main controller is told the
    /// application is ending, and null is returned.
    /// </summary>
    public string Install(MainCtrl mainController, string targetFile)
    {
      try
      {
        string[] serialNumber;
        if (FileSignature.CheckExecutableFileSignature(targetFile, out serialNumber, RequiredFileSigningSubjects, RequiredFileSigningSubjects))
        {
          Process.Start(new ProcessStartInfo(targetFile));
          mainController.ApplicationEnding();
          return null;
        }

        // The error message ends with any serial numbers the check reported, one per line after a
        // colon, e.g. a message followed by ":\nA1\nB2".
        var message = new StringBuilder(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
        if (serialNumber != null)
        {
          message.Append(":\n" + String.Join("\n", serialNumber));
        }

        return message.ToString();
      }
      catch (Exception exc)
      {
        // Exceptions from the check or from starting the process are wrapped in a single
        // installation error.
        throw new Exception("Problem while software installation", exc);
      }
    }

    /// <summary>
    /// Offers the .exe filter with a target in the download directory, and always returns true.
    /// </summary>
    public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName, out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo)
    {
      defaultFileExtension = "exe";
      fileFilter = "Application (*.exe)|*.exe";
      fileInfo = new FileInfo(Path.Combine(DirectoryHelper.GetDownloadDirectory(mainController).FullName, fileName));
      return true;
    }

    /// <summary>
    /// The container and download paths are the application data folder, while installers
    /// themselves are stored in the download directory.
    /// </summary>
    public override UriInfo GetPg5ContainerPath()
    {
      return DirectoryHelper.Pg5ApplicationData;
    }

    public override UriInfo GetPg5DownloadPath()
    {
      return DirectoryHelper.Pg5ApplicationData;
    }

    /// <summary>
    /// Combines the relative path under the download directory, as UpdateFile does.
    /// </summary>
    public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
    {
      return Path.Combine(DirectoryHelper.GetDownloadDirectory(model).FullName, relativeFilePath);
    }
  }
}
