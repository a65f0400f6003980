// Tests of the update web service stand-in (stubs/UpdateService) through the program's own SOAP
// client (008 UpdateWebServiceSoapClient with a BasicHttpBinding, as MainCtrl makes it) and an
// inventory made and sent as IdleBackgroundState.UpdateRemote does (UpdateCtrl, ServiceHelpers,
// MainCtrl's keys). The stand-in runs on a free localhost port over a site made by prepare.sh.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Xml.Linq;
using KeyValueStringConverter = SharedLibrary.Tool.KeyValueStringConverter;
using UpdateManager;
using UpdateManagerCtrl;
using UpdateManagerCtrl.UpdateManagerServiceReference;
using Xunit;

namespace Tests.Stubs.UpdateService
{
	/// <summary>
	/// xUnit builds one instance for all tests of UpdateServiceTests, so the site is prepared and
	/// the service started once for the class.
	/// </summary>
	public sealed class UpdateServiceFixture : IDisposable
	{
		private readonly global::UpdateService.Service _service;
		/// <summary>
		/// A unique temp folder keeps each run's site separate.
		/// </summary>
		private readonly string _site = Path.Combine(Path.GetTempPath(), "UpdateServiceTests-" + Guid.NewGuid().ToString("N"));

		public UpdateServiceFixture()
		{
			// Runs prepare.sh through bash with the site folder and the local path of the service
			// assembly. stderr is redirected so a failure can show it.
			var prepare = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\"",
				Path.Combine(RepositoryDirectory(), "stubs", "UpdateService", "prepare.sh"), _site, new Uri(typeof(global::UpdateService.Service).Assembly.CodeBase).LocalPath)) { UseShellExecute = false, RedirectStandardError = true });
			// stderr is read to its end before WaitForExit, so a full pipe cannot block the
			// script.
			string errors = prepare.StandardError.ReadToEnd();
			prepare.WaitForExit();
			// A nonzero exit code fails the fixture with the script's error output as the message.
			Assert.True(prepare.ExitCode == 0, errors);
			// Binding port 0 picks a free port, which is released again for the service to listen
			// on.
			var freePort = new TcpListener(IPAddress.Loopback, 0);
			freePort.Start();
			int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
			freePort.Stop();
			_service = new global::UpdateService.Service(port, _site);
			Address = new EndpointAddress(string.Format("http://localhost:{0}/UpdateWebService.asmx", port));
		}

		public EndpointAddress Address { get; private set; }

		public void Dispose()
		{
			_service.Dispose();
			Directory.Delete(_site, true);
		}

		/// <summary>
		/// CallerFilePath gives this source file's path at compile time. Three levels up from its
		/// folder, stubs/UpdateService, is the repository root.
		/// </summary>
		private static string RepositoryDirectory([CallerFilePath] string thisFile = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", ".."));
		}
	}

	public class UpdateServiceTests : IClassFixture<UpdateServiceFixture>
	{
		private readonly UpdateServiceFixture _fixture;

		public UpdateServiceTests(UpdateServiceFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// The catalogue offers the library LX_BASIC_IO at 2.1.120.
		/// </summary>
		[Theory]
		[InlineData("2.1.100", true)]
		[InlineData("2.1.120", false)]
		public void GetUpdate_OffersTheCatalogueFileOnlyWhenNewerThanTheInstalledOne(string installedVersion, bool offered)
		{
			var inventory = new UpdateCtrl();
			XElement owner = inventory.InsertOwner(null, "Lanverex", null, null, null, null, null, null, null, null, null, null, null, null, 1, null);
			// The product is keyed by FBoxId with the library name, so the reply can match it to
			// the catalogue.
			XElement product = inventory.InsertProduct(inventory.InsertCategory(null, null, 0, 1), null, owner, 0, 1, KeyValueStringConverter.ConvertKeyValuesToString("FBoxId", "LX_BASIC_IO"), null);
			// The client's file id is kept, to be matched against the clientid parameter of the
			// offered file.
			string clientFileId = inventory.GetFileId(inventory.InsertFile(product, installedVersion, "V" + installedVersion, new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), "Pg5Library", 2, 7,
				0, 2, "en de", 1000, string.Empty, "BasicIo/BasicIo.saialin", null, 1, null, null, null));
			inventory.InsertConstant("userlang", "en-US");
			// Only the public part of the inventory is sent.
			XElement updateClient = inventory.ToXElement().Element("data").Element("updatemanager").Element("public");

			XElement reply;
			using (var client = new UpdateWebServiceSoapClient(new BasicHttpBinding(), _fixture.Address))
				reply = ServiceHelpers.ToXml(client.GetUpdate(ServiceHelpers.ToBytes(updateClient, "updateClient.xml", MainCtrl.PFromClientToServer)), "updateServerReply.xml", MainCtrl.PFromServerToClient);

			// Joins file tuples to their products and keeps only files whose product ref_ext has
			// an fboxid key.
			var libraryFiles = (from f in reply.Element("file").Elements("tuple")
								join p in reply.Element("product").Elements("tuple") on (string)f.Attribute("ref_prod") equals (string)p.Attribute("id")
								where KeyValueStringConverter.ConvertStringToKeyValue((string)p.Attribute("ref_ext")).ContainsKey("fboxid")
								select f).ToList();
			// With 2.1.120 installed the catalogue file is not newer, so no library file may be
			// offered.
			if (!offered)
			{
				Assert.Empty(libraryFiles);
				return;
			}
			XElement file = Assert.Single(libraryFiles);
			var parameters = KeyValueStringConverter.ConvertStringToKeyValue((string)file.Attribute("params"));
			// The offered file is marked Update and names the installed file's id as its clientid.
			Assert.Equal("Update", parameters[MainCtrl.FileParamsUpdateStatusKey]);
			Assert.Equal(clientFileId, parameters["clientid"]);
			Assert.Equal("2.1.120", (string)file.Attribute("version"));
			using (var web = new WebClient())
			using (var sha256 = SHA256.Create())
			{
				// Downloads the offered url and checks its size and its hash, written in the same
				// SHA256=hex form.
				byte[] download = web.DownloadData((string)file.Attribute("urlfile"));
				Assert.Equal((long)file.Attribute("size"), download.LongLength);
				Assert.Equal(KeyValueStringConverter.ConvertKeyValuesToString("SHA256", SharedLibrary.Tool.BitConverter.HexToString(sha256.ComputeHash(download))), (string)file.Attribute("hash"));
			}
		}
	}
}
