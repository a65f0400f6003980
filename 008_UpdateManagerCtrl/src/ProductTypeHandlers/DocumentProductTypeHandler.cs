/*
 * Handles document files. The dialog filter limits choices to .doc, .pdf and .chm, and downloads
 * land under the download directory. Dependencies count as met only once a Pg5 installation
 * directory is known.
 */
using System.IO;
using System.Xml.Linq;
using SharedLibrary.IO;

namespace UpdateManagerCtrl.ProductTypeHandlers
{
    public class DocumentProductTypeHandler: AbstractProductTypeHandler
    {
		public override bool GetOpenFileDialogInfo(MainCtrl mainController, XElement xFile, string fileName,
            out string defaultFileExtension, out string fileFilter, out FileInfo fileInfo)
        {
            defaultFileExtension = "";
			// Display text comes before the bar and the semicolon-separated patterns after it, so
			// all three extensions appear as one filter entry.
			fileFilter = "Documents (*.doc;*.pdf;*.chm)|*.doc;*.pdf;*.chm";
            fileInfo = new FileInfo(Path.Combine(DirectoryHelper.GetDownloadDirectory(mainController).FullName, fileName));
            return true;
        }

        public override UriInfo GetPg5ContainerPath()
        {
            return null;
        }

        public override UriInfo GetPg5DownloadPath()
        {
            return null;
        }

        public override string GetDownloadDestinationPath(MainCtrl model, XElement xFile, string relativeFilePath)
        {
            // relativeFilePath is resolved against the download directory through
            // CombineWithinDirectory, so documents share the dialog's download folder.
            return CombineWithinDirectory(DirectoryHelper.GetDownloadDirectory(model).FullName, relativeFilePath);
        }

        public override bool CheckDependencies(MainCtrl mainController, UpdateCtrl serverUpdateController,
                                               UpdateCtrl clientUpdateController, XElement xFile,
                                               ProgressHandler progressHandler)
        {
        	return DirectoryHelper.Pg5InstallationDirectory != null;
        }
    }
}
