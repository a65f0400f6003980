namespace UpdateManagerCtrl.ProductTypeHandlers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Security.Cryptography;
  using System.Security.Cryptography.Pkcs;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using System.Xml.Linq;

  using UpdateManager;
  using UpdateManager.DataModel;

  using ZALRIVO.Common.Security.Signature;

  using SharedLibrary.IO;
  using SharedLibrary.Tool;

  /// <summary>
  /// Base of the handlers that download, check and install the files of one kind of product. The
  /// handler is chosen from the keys of the product's ref_ext.
  /// </summary>
  public abstract class AbstractProductTypeHandler
  {
    public const string INVALID_FILE_SIGNATURE_ERROR_MESSAGE = "Invalid file signature. For security reasons, the downloaded file was deleted";

    /// <summary>
    /// Names (certificate common names) of the publishers whose signatures are accepted on
    /// downloaded setups and on the signed hashes of the service.
    /// </summary>
    public static readonly string[] RequiredFileSigningSubjects = { UpdateManager.Constants.ZALRIVOCompanyName, "ElveRo Controls AG" };

    /// <summary>
    /// Picks the handler from the product's ref_ext keys; a product with none of the known keys
    /// gets the default handler.
    /// </summary>
    public static AbstractProductTypeHandler GetProductTypeHandler(string productRefExt)
    {
      Dictionary<string, string> refExt = KeyValueStringConverter.ConvertStringToKeyValue(productRefExt);
      if (refExt.ContainsKey(Constants.ProductRefExt.SwKey))
        return new SoftwareProductTypeHandler();
      if (refExt.ContainsKey(Constants.ProductRefExt.FbKey))
        return new FBoxFileProductTypeHandler();
      if (refExt.ContainsKey(Constants.ProductRefExt.FirmwareNameKey) || refExt.ContainsKey(Constants.ProductRefExt.FirmwareIdKey))
        return new FirmwareFileProductTypeHandler();
      if (refExt.ContainsKey(Constants.ProductRefExt.FuplaTemplateKey))
        return new FuplaTemplateProductTypeHandler();
      if (refExt.ContainsKey(Constants.ProductRefExt.Pg5SampleProject))
        return new SampleProjectProductTypeHandler();
      if (refExt.ContainsKey(Constants.ProductRefExt.MaKey))
        return new DocumentProductTypeHandler();
      return new DefaultProductTypeHandler();
    }

    /// <summary>
    /// Handler of the product the file belongs to; null when the file or its product is unknown.
    /// </summary>
    public static AbstractProductTypeHandler GetProductTypeHandler(UpdateCtrl updateController, XElement xFile)
    {
      XElement xProduct = xFile == null ? null : updateController.GetProductFromFileRefProd(xFile);
      return xProduct == null ? null : GetProductTypeHandler(updateController.GetProductRefExt(xProduct));
    }

    /// <summary>
    /// Downloads the file to the place GetDownloadDestinationPath gives for it.
    /// </summary>
    public virtual bool UpdateFile(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler)
    {
      if (xFile == null)
        return false;
      string targetPath = GetDownloadDestinationPath(mainController, xFile, serverUpdateController.GetFileFilename(xFile) ?? serverUpdateController.GetFileUrlfile(xFile));
      if (targetPath == null)
        return false;
      Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
      if (progressHandler != null)
        progressHandler.StartProgress("Downloading...");
      if (!DownloadFile(mainController, serverUpdateController, xFile, targetPath, true, progressHandler))
        return false;
      var parameters = KeyValueStringConverter.ConvertStringToKeyValue(serverUpdateController.GetFileParams(xFile));
      parameters[typeof(UpdateStatus).Name] = UpdateStatus.Actual.ToString();
      serverUpdateController.UpdateFile(new[] { xFile }, serverUpdateController.TabFileColParams, KeyValueStringConverter.ConvertKeyValuesToString(parameters));
      return true;
    }

    public abstract bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController, UpdateCtrl clientUpdateController, XElement xFile, ProgressHandler progressHandler);

    public abstract bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName, out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo);

    public abstract UriInfo GetPg5ContainerPath();

    public abstract UriInfo GetPg5DownloadPath();

    public abstract string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath);

    protected static string CombineWithinDirectory(string baseDirectory, string relativePath)
    {
      string basePath = Path.GetFullPath(baseDirectory)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
      if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        throw new Exception(string.Format("Invalid file name: {0}", relativePath));
      return fullPath;
    }

    /// <summary>
    /// Downloads the file from its urlfile (a relative one is taken from the server's
    /// UpdateBaseUrl constant) next to targetPath, and gives it the target's name only when its
    /// hash and its signed hash verify; otherwise the download is deleted and false returned.
    /// An existing target is replaced only when overwrite is true.
    /// </summary>
    public bool DownloadFile(MainCtrl mainController, UpdateCtrl updateController, XElement xFile, string targetPath, bool overwrite, ProgressHandler progressHandler)
    {
      if (!overwrite && File.Exists(targetPath))
        return false;
      var sourceUri = new Uri(updateController.GetFileUrlfile(xFile), UriKind.RelativeOrAbsolute);
      if (!sourceUri.IsAbsoluteUri)
        sourceUri = new Uri(new Uri(updateController.GetConstantValue(Constants.DirectoryId.UpdateServiceBaseUri)), sourceUri);

      var download = new FileInfo(targetPath + ".download");
      using (var source = new UriInfo(sourceUri))
      using (var target = new UriInfo(download))
      {
        if (progressHandler != null)
          progressHandler.Connect(source);
        try
        {
          if (source.CopyTo(target, UriInfo.ProcessOption.OverwriteAll, UriInfo.ProcessOption.OverwriteAll) != UriInfo.ProcessResult.Ended)
          {
            download.Delete();
            return false;
          }
        }
        finally
        {
          if (progressHandler != null)
            progressHandler.Disconnect();
        }

        bool verified = false;
        try
        {
          verified = HashMatches(updateController.GetFileHash(xFile), target) && CheckSignedHash(mainController, updateController, xFile, target, true);
        }
        finally
        {
          if (!verified)
            download.Delete();
        }
        if (!verified)
        {
          if (progressHandler != null)
            progressHandler.OnError(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
          return false;
        }
      }
      if (File.Exists(targetPath))
        File.Delete(targetPath);
      download.MoveTo(targetPath);
      return true;
    }

    /// <summary>
    /// Downloads source to target (the Update Manager's own setup) and keeps it only when it is
    /// signed with the publisher certificate given; otherwise the download is deleted and a
    /// CryptographicException thrown.
    /// </summary>
    public static UriInfo.ProcessResult DownloadFile(UriInfo source, UriInfo target, UriInfo.ProcessOption option, byte[] certificate, EventHandler<UriInfo.ProcessEventArgs> onProgressEvent, EventHandler<UriInfo.ProcessExceptionEventArgs> onProgressExceptionEvent)
    {
      UriInfo.ProcessResult result;
      source.OnProcessEvent += onProgressEvent;
      source.OnProcessExceptionEvent += onProgressExceptionEvent;
      try
      {
        result = source.CopyTo(target, option, option);
      }
      finally
      {
        source.OnProcessEvent -= onProgressEvent;
        source.OnProcessExceptionEvent -= onProgressExceptionEvent;
      }
      if (result == UriInfo.ProcessResult.Ended)
      {
        X509Certificate signer;
        try
        {
          signer = X509Certificate.CreateFromSignedFile(target.FullName);
        }
        catch (Exception)
        {
          signer = null;
        }
        if (signer == null || !signer.Equals(new X509Certificate(certificate)))
        {
          File.Delete(target.FullName);
          throw new CryptographicException(INVALID_FILE_SIGNATURE_ERROR_MESSAGE);
        }
      }
      return result;
    }

    /// <summary>
    /// Asks the service for the signed hash of the file: a PKCS#7 message holding the file's hash
    /// (algorithm name = hex digest, as in the hash column). True when the file has that hash and,
    /// with checkSignature, when the message is signed by an accepted publisher.
    /// </summary>
    protected bool CheckSignedHash(MainCtrl mainController, UpdateCtrl updateController, XElement xFile, UriInfo file, bool checkSignature)
    {
      var signedHash = new SignedCms();
      signedHash.Decode(Convert.FromBase64String(mainController.GetHashCodeForFile(long.Parse(updateController.GetFileId(xFile)))));
      if (checkSignature && !FileSignature.CheckSigner(signedHash, RequiredFileSigningSubjects, new List<string>()))
        return false;
      return HashMatches(Encoding.UTF8.GetString(signedHash.ContentInfo.Content), file);
    }

    /// <summary>
    /// True when the file has every hash of the list whose algorithm is known, and at least one.
    /// </summary>
    private static bool HashMatches(string hashes, UriInfo file)
    {
      bool matched = false;
      foreach (var hash in KeyValueStringConverter.ConvertStringToKeyValue(hashes))
      {
        HashAlgorithm hashAlgorithm = HashAlgorithm.Create(hash.Key);
        if (hashAlgorithm == null)
          continue;
        if (!SharedLibrary.Tool.BitConverter.HexToString(file.ComputeHach(hashAlgorithm)).Equals(hash.Value, StringComparison.OrdinalIgnoreCase))
          return false;
        matched = true;
      }
      return matched;
    }
  }
}
