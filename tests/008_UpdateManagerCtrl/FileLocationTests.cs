/*
 * Checks how MainCtrl picks the update service address from the location database, and how a
 * relative location resolves against the row it is based on. The tests set DirectoryHelper's
 * static location, so they share the DirectoryHelper collection, and xUnit does not run that
 * collection's tests in parallel.
 */
using System;
using System.IO;
using System.Xml.Linq;
using UpdateManagerCtrl;
using Xunit;

namespace UpdateManagerCtrl.Tests
{
    [Collection("DirectoryHelper")]
    public class FileLocationTests : TestFolder
    {
        [Fact]
        public void ServiceAddressIsTheDefaultWhenTheDatabaseHasNone()
        {
            DirectoryHelper._fileLocation = NewFileLocation();

            Uri address = new MainCtrl(new[] { "/Background" }).UpdateWebServiceSoapClient.Endpoint.Address.Uri;

            Assert.Equal(MainCtrl.UpdateWebServiceSoapDefaultUri, address.AbsoluteUri);
            // With no stored address the default is used, and a row for it is added to the
            // database.
            Assert.NotNull(DirectoryHelper._fileLocation.SelectLocationFromNamespaceLocalname(MainCtrl.UpdateWebServiceSoapNamespace, MainCtrl.UpdateWebServiceSoapLocalName));
        }

        [Fact]
        public void ServiceAddressIsTheOneStoredInTheDatabase()
        {
            FileLocation stored = NewFileLocation();
            stored.InsertLocation(MainCtrl.UpdateWebServiceSoapNamespace, MainCtrl.UpdateWebServiceSoapLocalName, FileLocation.Location.Absolute, new Uri("http://localhost:8080/UpdateWebService.asmx"));
            stored.Save();
            // A second FileLocation from the same folder sees the saved row, so MainCtrl reads the
            // stored address instead of the default.
            DirectoryHelper._fileLocation = NewFileLocation();

            Uri address = new MainCtrl(new[] { "/Background" }).UpdateWebServiceSoapClient.Endpoint.Address.Uri;

            Assert.Equal("http://localhost:8080/UpdateWebService.asmx", address.AbsoluteUri);
        }

        [Fact]
        public void RowOnARowWithABaseRowIsInserted()
        {
            FileLocation fileLocation = NewFileLocation();
            XElement xDownloads = fileLocation.InsertLocation("UpdateManager", "Downloads", fileLocation.DatabaseDirectory, new Uri("Downloads/", UriKind.Relative));

            XElement xFirmware = fileLocation.InsertLocation("Tests", "Firmware", xDownloads, new Uri("FW/", UriKind.Relative));

            // Downloads/ resolves against the database folder and FW/ against Downloads, giving
            // Database/Downloads/FW/ under the test folder.
            Assert.Equal(new Uri(new Uri(Path.Combine(Folder, "Database") + Path.DirectorySeparatorChar), "Downloads/FW/").LocalPath, fileLocation.GetAbsoluteUri(xFirmware).FullName);
        }
    }
}
