/*
 * Downloads sample project archives into the sample project directory and marks them Actual in the
 * server params. A clientid param places the download beside the matching client file under only
 * the server file's leaf name. Otherwise the relative path is combined under the sample project
 * directory, creating folders and removing an older file first. The archive is stored as
 * downloaded and is not unpacked.
 */
namespace UpdateManagerCtrl.ProductTypeHandlers
{
  using System;
  using System.IO;
  using System.Xml.Linq;

  using UpdateManager.DataModel;

  using SharedLibrary.IO;
  using SharedLibrary.Tool;

  public class SampleProjectProductTypeHandler : AbstractProductTypeHandler
  {
    public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      // Dependencies count as met only when a sample project directory is known.
      return DirectoryHelper.SampleProjectDirectory != null;
    }

    public override bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      bool isFileUpdated = false;
      if (xFile != null)
      {
        try
        {
          string relativeFilePath;
          relativeFilePath = serverUpdateController.GetFileFilename(xFile);
          if (relativeFilePath == null)
          {
            relativeFilePath = serverUpdateController.GetFileUrlfile(xFile);
          }

          string clientId;
          var parseKeyValueResult = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
          // In the clientid branch the client file's folder is used as is; no folder is created
          // and no old file is removed.
          if (parseKeyValueResult.TryGetValue("clientid", out clientId))
          {
            relativeFilePath = Path.GetFileName(relativeFilePath);
            var fileInfoClient = new FileInfo(Path.Combine(GetPg5DownloadPath().FullName, clientUpdateController.GetFileUrlfile(clientUpdateController.SelectFileFromId(clientId))));
            // For example, server path s/demo.zip with client file proj/old.zip gives
            // <samples>/proj/demo.zip.
            fileInfoClient = new FileInfo(Path.Combine(fileInfoClient.Directory.FullName, relativeFilePath));

            progressHandler.StartProgress("Downloading...");
            isFileUpdated = DownloadFile(mainController, serverUpdateController, xFile, fileInfoClient.FullName, true, progressHandler);
          }
          else
          {
            using (var downloadDirectory = new UriInfo(DirectoryHelper.SampleProjectDirectory))
            {
              var fileInfo = new FileInfo(CombineWithinDirectory(downloadDirectory.FullName, relativeFilePath));
              if (!Directory.Exists(fileInfo.DirectoryName))
              {
                Directory.CreateDirectory(fileInfo.DirectoryName);
              }
              else if (fileInfo.Exists)
              {
                // An existing file of the same name is removed before the download.
                fileInfo.Delete();
              }

              progressHandler.StartProgress("Downloading...");
              isFileUpdated = DownloadFile(mainController, serverUpdateController, xFile, fileInfo.FullName, true, progressHandler);
            }
          }

          if (isFileUpdated)
          {
            var parameters = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
            var updateStatusKeyName = typeof(UpdateStatus).Name;
            parameters[updateStatusKeyName] = UpdateStatus.Actual.ToString();
            // The UpdateStatus entry is set to Actual only after a successful download, and is
            // written directly into the params attribute.
            xFile.Attribute(serverUpdateController.TabFileColParams.Name).Value = KeyValueStringConverter.ConvertKeyValuesToString(parameters);
          }
        }
        catch (Exception exc)
        {
          // Failures are rethrown with the file URL, keeping the cause as the inner exception.
          throw new Exception(string.Format("Unable to download file {0}", serverUpdateController.GetFileUrlfile(xFile)), exc);
        }
      }
      // False when xFile is null or the download failed.
      return isFileUpdated;
    }

    /// <summary>
    /// Offers the .zip filter with a target inside the sample project directory, and always returns
    /// true.
    /// </summary>
    public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName, out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo)
    {
      defaultFileExtension = "zip";
      fileFilter = "PG5 Sample Project (*.zip)|*.zip";
      fileInfo = new FileInfo(Path.Combine(DirectoryHelper.SampleProjectDirectory.FullName, fileName));
      return true;
    }

    public override UriInfo GetPg5ContainerPath()
    {
      return DirectoryHelper.SampleProjectDirectory;
    }

    public override UriInfo GetPg5DownloadPath()
    {
      return DirectoryHelper.SampleProjectDirectory;
    }

    /// <summary>
    /// Combines the relative path under the sample project directory.
    /// </summary>
    public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
    {
      return Path.Combine(DirectoryHelper.SampleProjectDirectory.FullName, relativeFilePath);
    }
  }
}
