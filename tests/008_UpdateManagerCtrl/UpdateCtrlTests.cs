/*
 * Checks UpdateCtrl's inventory tables: an installed executable scanned into a category, the
 * choice of product for a firmware module, reuse of a root category, and a server reply read with
 * its translations. Each test starts from a fresh UpdateCtrl that WithOwner gives one owner,
 * because product and category inserts take SelectOwner().First(). The class runs in the
 * DirectoryHelper collection because one test sets that class's static installation directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManagerCtrl;
using Xunit;

namespace UpdateManagerCtrl.Tests
{
    [Collection("DirectoryHelper")]
    public class UpdateCtrlTests : TestFolder
    {
        /// <summary>
        /// Returns the same instance it was given, so a new UpdateCtrl can be made and given an
        /// owner in one expression.
        /// </summary>
        private static UpdateCtrl WithOwner(UpdateCtrl updateCtrl)
        {
            updateCtrl.InsertOwner(null, "Lanverex", null, null, null, null, null, null, null, null, null, null, null, null, 1, null);
            return updateCtrl;
        }

        [Fact]
        public void ClientInventoryHoldsTheInstalledSuite()
        {
            var client = WithOwner(new UpdateCtrl());
            // Scans the UpdateCtrl assembly file itself, so the executable exists and its version
            // can be compared below.
            var spglib = new FileInformation.Exe(new UriInfo(new FileInfo(typeof(UpdateCtrl).Assembly.Location)));
            XElement xCategory = client.InsertCategory(null, null, 0, 1);
            DirectoryHelper.Pg5InstallationDirectoryIsDefine = true;
            // Points the installation directory at this test's folder. The finally block restores
            // it, so later tests in the collection do not see it.
            DirectoryHelper._pg5InstallationDirectory = new UriInfo(new DirectoryInfo(Folder + Path.DirectorySeparatorChar));
            try
            {
                MainCtrl.ProcessExeFileInfos(spglib, null, xCategory, client);
            }
            finally
            {
                DirectoryHelper.Pg5InstallationDirectoryIsDefine = false;
                DirectoryHelper._pg5InstallationDirectory = null;
            }

            // Single asserts that the scan added exactly one file row.
            XElement xFile = client.SelectFile().Single();
            XElement xProduct = client.GetProductFromFileRefProd(xFile);
            Assert.Same(xCategory, client.GetCategoryFromProductRefCat(xProduct));
            // The product's ref_ext must hold the software value under the ishield key.
            Assert.Equal(MainCtrl.ProductRefExtSwValue, KeyValueStringConverter.ConvertStringToKeyValue(client.GetProductRefExt(xProduct))["ishield"]);
            Assert.Equal(spglib.FileVersion.ToString('.'), client.GetFileVersion(xFile));
            // The public part of the serialized XML must list the same file tuple by id.
            XElement xPublic = client.ToXElement().Element("data").Element("updatemanager").Element("public");
            Assert.Equal(client.GetFileId(xFile), (string)xPublic.Element("file").Element("tuple").Attribute("id"));
        }

        [Fact]
        public void FirmwareGoesToTheProductSharingMostModuleIds()
        {
            var client = WithOwner(new UpdateCtrl());
            XElement xCategory = client.InsertCategory(null, null, 0, 1);
            // This product lists module ids 1 and 2, and the next one lists only id 1, under the
            // same module name.
            XElement xBoth = client.InsertProduct(xCategory, null, client.SelectOwner().First(), 1, 1, "modulename=PCD3.M5540;moduleid=0001 0002", null);
            client.InsertProduct(xCategory, null, client.SelectOwner().First(), 1, 1, "modulename=PCD3.M5540;moduleid=0001", null);

            // Asked for ids {1, 2}, the first product shares two ids and the second only one, so
            // the first is expected.
            Assert.Same(xBoth, MainCtrl.GetXProduct(client, "PCD3.M5540", new ushort[] { 1, 2 }));
        }

        [Fact]
        public void RootCategoryIsReusedWhenTheScanRunsAgain()
        {
            var client = WithOwner(new UpdateCtrl());

            // On this first call no root exists yet, so a new root category is inserted.
            XElement first = client.InsertCategory(client.SelectExistingOrNewCategoryRootFromName("Lanverex PG5").FirstOrDefault(), null, client.SelectOwner().First(), 0, 0, 0);
            // The root exists now, so the same element comes back and no second root is made.
            XElement again = client.InsertCategory(client.SelectExistingOrNewCategoryRootFromName("Lanverex PG5").FirstOrDefault(), null, client.SelectOwner().First(), 0, 0, 0);
            // The library category hangs under the root, and its ref_ext is a cleanup key with an
            // empty value.
            XElement library = client.InsertCategory(null, first, client.SelectOwner().First(), 0, 0, 0, KeyValueStringConverter.ConvertKeyValuesToString("cleanup", string.Empty), null);

            Assert.Same(first, again);
            Assert.Same(first, client.GetCategoryFromCategoryRefCat(library));
            // Two categories in all, the root and the library, prove the second scan added no
            // duplicate.
            Assert.Equal(2, client.SelectCategory().Count());
        }

        [Fact]
        public void ServerReplyIsReadIntoCategoriesProductsAndFiles()
        {
            // The server gets a TextTranslate for English whose FileLocation lives in the test
            // folder.
            var server = WithOwner(new UpdateCtrl(new TextTranslate(new CultureInfo("en"), NewFileLocation())));
            XElement xOwner = server.SelectOwner().First();
            server.InsertTranslang(CultureInfo.InvariantCulture);
            XElement xEnglish = server.InsertTranslang(new CultureInfo("en"));

            // One tuple of each table of the reply, read as the client reads it: the server's ids
            // are kept and every ref_entity becomes a translation entity.
            server.InsertConstant("UpdateBaseUrl", "http://localhost/files/");
            // Explicit ids 1, 5, 9, 10, 12 and 13 let the lookups below find rows by those ids.
            XElement xCategory = server.InsertCategory(1L, null, server.InsertTransentity(10L, "category(1)"), 1, 1, "root=FW");
            XElement xProduct = server.InsertProduct(5L, xCategory, server.InsertTransentity(12L, "product(5)"), xOwner, 1, 1, "modulename=PCD3.M5540;moduleid=0001", null);
            // The params string puts the update status and the client's file id in one key-value
            // string.
            server.InsertFile(9L, xProduct, "1.28.0", "1.28.0", new DateTime(2024, 1, 2), "FW", 2, 3, 1028, 2, "en", 20, "SHA256=00", "FW/PCD3M5540.blk", null, 1, server.InsertTransentity(13L, "file(9)"), null, "updatestatus=Update;clientid=3");
            server.InsertTranstext(server.SelectTransentityFromId("12"), xEnglish, 1, string.Empty, "PCD3.M5540", null);
            server.InsertTranstext(server.SelectTransentityFromId("13"), xEnglish, 1, string.Empty, string.Empty, "ToDownload");

            XElement xFile = server.SelectFileFromId("9");
            Assert.Same(xProduct, server.GetProductFromFileRefProd(xFile));
            Assert.Same(xCategory, server.GetCategoryFromProductRefCat(xProduct));
            Assert.Equal("root=FW", server.GetCategoryRefExt(xCategory));
            // German has no text here, yet the English product name comes back.
            Assert.Equal("PCD3.M5540", server.GetText("12", new CultureInfo("de")));
            // The comment of the file entity's English text holds the status.
            Assert.Equal("ToDownload", server.GetTranstextComment(server.GetText(server.GetTransentityFromFileRefEntity(xFile), new CultureInfo("en"))));
            Assert.Equal("http://localhost/files/", server.GetConstantValue("UpdateBaseUrl"));
        }
    }
}
