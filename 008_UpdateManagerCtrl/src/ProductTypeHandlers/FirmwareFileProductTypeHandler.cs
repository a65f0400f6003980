/*
 * Downloads firmware files into the firmware directory and marks them current in the server file
 * list. UpdateFile picks the target in one of two ways. When the file's params string holds a
 * clientid key, the file lands in the folder of the client-side file with that id, keeping only
 * the server file's leaf name. Otherwise it goes under the firmware directory at the server's
 * relative path. GetOpenFileDialogInfo and GetDownloadDestinationPath apply the same clientid
 * test, and the container and download paths both resolve to the firmware directory.
 */
namespace UpdateManagerCtrl.ProductTypeHandlers
{
  using System;
  using System.IO;
  using System.Xml.Linq;

  using UpdateManager.DataModel;

  using SharedLibrary.IO;
  using SharedLibrary.Tool;

  public class FirmwareFileProductTypeHandler : AbstractProductTypeHandler
  {
    /// <summary>
    /// Dependencies count as met only when a firmware directory is known, since the paths below are
    /// built on it.
    /// </summary>
    public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      return DirectoryHelper.FirmwareDirectory != null;
    }

    public override bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      bool isFileUpdated = false;
      if (xFile != null)
      {
        try
        {
          string relativeFilePath;
          // The stored file name is used first; the URL field is the fallback when no file name is
          // stored.
          relativeFilePath = serverUpdateController.GetFileFilename(xFile);
          if (relativeFilePath == null)
          {
            relativeFilePath = serverUpdateController.GetFileUrlfile(xFile);
          }

          string clientId;
          // Params are a key/value string; a clientid entry ties this server file to a file entry
          // held by the client controller.
          var parseKeyValueResult = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
          if (parseKeyValueResult.TryGetValue("clientid", out clientId))
          {
            // Only the leaf name is kept, so the download sits beside the client's file. For
            // example, server path fw/v2/a.blk with client file pcd/old.blk gives
            // <firmware>/pcd/a.blk.
            relativeFilePath = Path.GetFileName(relativeFilePath);
            // Resolves the client file under the download path, then swaps its name for the server
            // leaf name while keeping its folder.
            var fileInfoClient = new FileInfo(Path.Combine(GetPg5DownloadPath().FullName, clientUpdateController.GetFileUrlfile(clientUpdateController.SelectFileFromId(clientId))));
            fileInfoClient = new FileInfo(Path.Combine(fileInfoClient.Directory.FullName, relativeFilePath));

            progressHandler.StartProgress("Downloading...");
            isFileUpdated = DownloadFile(mainController, serverUpdateController, xFile, fileInfoClient.FullName, true, progressHandler);
          }
          else
          {
            using (var downloadDirectory = new UriInfo(DirectoryHelper.FirmwareDirectory))
            {
              var fileInfo = new FileInfo(CombineWithinDirectory(downloadDirectory.FullName, relativeFilePath));
              // A missing folder is created; if the folder exists, an older file of the same name
              // is removed before downloading.
              if (!Directory.Exists(fileInfo.DirectoryName))
              {
                Directory.CreateDirectory(fileInfo.DirectoryName);
              }
              else if (fileInfo.Exists)
              {
                fileInfo.Delete();
              }

              progressHandler.StartProgress("Downloading...");
              isFileUpdated = DownloadFile(mainController, serverUpdateController, xFile, fileInfo.FullName, true, progressHandler);
            }
          }

          // On success, the UpdateStatus entry (keyed by the enum's type name) is set to Actual
          // and written straight back into the xFile params attribute.
          if (isFileUpdated)
          {
            var parameters = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
            var updateStatusKeyName = typeof(UpdateStatus).Name;
            parameters[updateStatusKeyName] = UpdateStatus.Actual.ToString();
            xFile.Attribute(serverUpdateController.TabFileColParams.Name).Value = KeyValueStringConverter.ConvertKeyValuesToString(parameters);
          }
        }
        catch (Exception exc)
        {
          // Any failure is rethrown with the file's URL in the message and the original exception
          // as the inner exception.
          throw new Exception(string.Format("Unable to download file {0}", serverUpdateController.GetFileUrlfile(xFile)), exc);
        }
      }
      // The result is false when xFile is null or the download reported failure.
      return isFileUpdated;
    }

    /// <summary>
    /// Offers the .blk filter and a suggested target and always returns true. With a firmware
    /// directory, the clientid rule matches UpdateFile; without one, only the leaf file name is
    /// placed on the user's desktop.
    /// </summary>
    public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName, out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo)
    {
      defaultFileExtension = "blk";
      fileFilter = "Firmware (*.blk)|*.blk";

      var parameters = KeyValueStringConverter.ConvertStringToKeyValue(mainController.UpdateCtrlFromServer.GetFileParams(xFile));
      if (DirectoryHelper.FirmwareDirectory != null)
      {
        string clientId;
        if (parameters.TryGetValue("clientid", out clientId))
        {
          fileName = Path.GetFileName(fileName);
          fileInfo = new FileInfo(Path.Combine(DirectoryHelper.FirmwareDirectory.FullName, mainController.UpdateCtrlFromClient.GetFileUrlfile(mainController.UpdateCtrlFromClient.SelectFileFromId(clientId))));
          fileInfo = new FileInfo(Path.Combine(fileInfo.Directory.FullName, fileName));
        }
        else
        {
          fileInfo = new FileInfo(Path.Combine(DirectoryHelper.FirmwareDirectory.FullName, fileName));
        }
      }
      else
      {
        fileInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileName(fileName)));
      }
      return true;
    }

    public override UriInfo GetPg5ContainerPath()
    {
      return DirectoryHelper.FirmwareDirectory;
    }

    public override UriInfo GetPg5DownloadPath()
    {
      return DirectoryHelper.FirmwareDirectory;
    }

    /// <summary>
    /// With a clientid, the result is the client file's own path under the firmware directory.
    /// Without a clientid, the relative path is combined under that directory. With no firmware
    /// directory, the result is null.
    /// </summary>
    public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
    {
      var parameters = KeyValueStringConverter.ConvertStringToKeyValue(model.UpdateCtrlFromServer.GetFileParams(xFile));
      if (DirectoryHelper.FirmwareDirectory != null)
      {
        string clientId;
        if (parameters.TryGetValue("clientid", out clientId))
        {
          var fileInfoClient = new FileInfo(Path.Combine(DirectoryHelper.FirmwareDirectory.FullName, model.UpdateCtrlFromClient.GetFileUrlfile(model.UpdateCtrlFromClient.SelectFileFromId(clientId))));
          return fileInfoClient.FullName;
        }
        return Path.Combine(DirectoryHelper.FirmwareDirectory.FullName, relativeFilePath);
      }
      return null;
    }
  }
}
