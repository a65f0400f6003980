// Stand-in for the update web service (stubs/UpdateService): the catalogue it offers
// (<site>/catalogue.xml, its downloads in <site>/files/) and the work of its operations, computed
// from the request and the catalogue: what is new or newer than the client's inventory, the texts,
// the signed hashes, the update manager version and the client's logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using SharedLibrary.Tool;
using UpdateManager;
using UpdateManager.DataModel;
using UpdateManager.FileFormats.Common;
using UpdateManagerCtrl;

namespace UpdateService
{
	public class Catalogue
	{
		private readonly XElement _catalogue;
		private readonly string _files;
		private readonly string _logFile;
		private readonly X509Certificate2 _signer;

		/// <summary>
		/// site: catalogue.xml, files/ and signing.pfx (the publisher certificate with its key, no
		/// password), as prepare.sh makes them; the client logs go to logging.txt there.
		/// </summary>
		public Catalogue(string site)
		{
			_catalogue = XElement.Load(Path.Combine(site, "catalogue.xml"));
			_files = Path.Combine(Path.GetFullPath(site), "files") + Path.DirectorySeparatorChar;
			_logFile = Path.Combine(site, "logging.txt");
			_signer = new X509Certificate2(Path.Combine(site, "signing.pfx"), string.Empty);
		}

		/// <summary>
		/// The download of that name in files/, or null when there is none.
		/// </summary>
		public FileInfo Download(string name)
		{
			var file = new FileInfo(Path.Combine(_files, name));
			return file.FullName.StartsWith(_files, StringComparison.Ordinal) && file.Exists ? file : null;
		}

		public string GetCurrentUpdateManagerVersion(Uri site)
		{
			return KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string>
			{
				{ "UpdateManagerVersion", (string)_catalogue.Attribute("updateManagerVersion") },
				{ "UpdateManagerSetup", DownloadUri(site, (string)_catalogue.Attribute("updateManagerSetup")) },
				{ "SignatureVerificationCert", Convert.ToBase64String(_signer.RawData) },
				{ MainCtrl.UpdateWebServiceSoapNamespace, new Uri(site, "UpdateWebService.asmx").AbsoluteUri },
			});
		}

		/// <summary>
		/// A PKCS#7 message signed with the publisher certificate whose content is the file's hash,
		/// as in the hash column of GetUpdate.
		/// </summary>
		public string GetSignedHash(long fileId)
		{
			var signedHash = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(Hash(CatalogueFile(fileId)))));
			// Mono's signing is not safe to run on one certificate from several requests at once.
			lock (_signer)
				signedHash.ComputeSignature(new CmsSigner(_signer));
			return Convert.ToBase64String(signedHash.Encode());
		}

		/// <summary>
		/// The entity's text in lang, else in its neutral language, else in English, zipped as
		/// text.txt with the password the program reads it with.
		/// </summary>
		public byte[] GetText(long textEntityId, string lang)
		{
			var texts = _catalogue.Descendants().Where(e => (long?)e.Attribute("entity") == textEntityId).Elements().Where(t => t.Attribute("lang") != null).ToList();
			if (texts.Count == 0)
				throw new ArgumentException(string.Format("No text entity {0}", textEntityId));
			string neutral = lang.Split('-')[0];
			var text = new[] { lang, neutral, "en" }.Select(l => texts.FirstOrDefault(t => (string)t.Attribute("lang") == l)).FirstOrDefault(t => t != null) ?? texts[0];
			using (var zip = new ZipFile())
			using (var ms = new MemoryStream())
			{
				zip.Encryption = EncryptionAlgorithm.WinZipAes256;
				zip.Password = Password(MainCtrl.PFromServerToClient);
				zip.AddEntry("text.txt", Encoding.UTF8.GetBytes(text.Value));
				zip.Save(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Keeps the client's log entry (log.txt of a zip made with the client-to-server key) as one
		/// line of logging.txt.
		/// </summary>
		public void Logging(byte[] file)
		{
			string entry;
			using (var zip = ZipFile.Read(new MemoryStream(file)))
			using (var ms = new MemoryStream())
			{
				zip["log.txt"].ExtractWithPassword(ms, Password(MainCtrl.PFromClientToServer));
				entry = Encoding.UTF8.GetString(ms.ToArray());
			}
			lock (this)
				File.AppendAllText(_logFile, string.Format("{0:o}\t{1}\n", DateTime.UtcNow, entry));
		}

		/// <summary>
		/// Reads the client's inventory (the public element of ServiceHelpers.ToBytes with the
		/// client-to-server key) and replies, with the server-to-client key, every category and,
		/// per catalogue product, its newest files the client lacks: NewProduct when nothing of the
		/// product is installed, else Update (NewLevel when the level rises) with clientid naming the
		/// installed file it replaces. A product installed at the newest version gets nothing.
		/// </summary>
		public byte[] GetUpdate(byte[] updateClient, Uri site)
		{
			XElement inventory = ServiceHelpers.ToXml(updateClient, "updateClient.xml", MainCtrl.PFromClientToServer);
			var constants = Rows(inventory, "constant").ToDictionary(c => (string)c.Attribute("name"), c => (string)c.Attribute("value"));
			string userLang;
			constants.TryGetValue("userlang", out userLang);
			userLang = string.IsNullOrEmpty(userLang) ? "en" : userLang.Split('-')[0];
			string userIset;
			ArchitectureInstructionSet clientSystem = null;
			if (constants.TryGetValue("useriset", out userIset) && userIset != null)
				ArchitectureInstructionSet.TryParse(userIset, out clientSystem);
			var clientFiles = Rows(inventory, "file").ToLookup(f => (string)f.Attribute("ref_prod"));

			var reply = new XElement("root",
				new XElement("constant", Row("name", Constants.DirectoryId.UpdateServiceBaseUri, "value", site.AbsoluteUri)),
				new XElement("category"), new XElement("product"), new XElement("file"), new XElement("trans_text"));
			foreach (XElement category in _catalogue.Descendants("category"))
			{
				XElement parent = category.Parent.Name == "category" ? category.Parent : null;
				reply.Element("category").Add(Row("id", category.Attribute("id"), "ref_cat", parent == null ? null : parent.Attribute("id"),
					"ref_entity", category.Attribute("entity"), "ref_ext", category.Attribute("root") == null ? null : KeyValueStringConverter.ConvertKeyValuesToString("root", (string)category.Attribute("root"))));
				AddTexts(reply, category, "name", true);
			}

			foreach (XElement product in _catalogue.Descendants("product"))
			{
				var refExt = KeyValueStringConverter.ConvertStringToKeyValue((string)product.Attribute("refext"));
				// The installed files of the client's products that are this product, newest first.
				var installed = Rows(inventory, "product").Where(p => IsSameProduct(refExt, KeyValueStringConverter.ConvertStringToKeyValue((string)p.Attribute("ref_ext"))))
					.SelectMany(p => clientFiles[(string)p.Attribute("id")])
					.OrderByDescending(f => VersionEx.Parse((string)f.Attribute("version"), '.')).ToList();

				var offered = product.Elements("file").Where(f => f.Attribute("system") == null || clientSystem == null || clientSystem.IsSupportedBy(ArchitectureInstructionSet.Parse((string)f.Attribute("system")))).ToList();
				if (offered.Count == 0)
					continue;
				// Files in other languages than the client's are left out, English when the product has
				// none in the client's language; files without language are always kept.
				string lang = offered.Any(f => Langs(f).Contains(userLang)) ? userLang : "en";
				offered = offered.Where(f => Langs(f).Length == 0 || Langs(f).Contains(lang)).ToList();
				if (offered.Count == 0)
					continue;
				VersionEx newest = offered.Max(f => VersionEx.Parse((string)f.Attribute("version"), '.'));

				UpdateStatus status;
				string clientId = null;
				if (installed.Count == 0)
				{
					status = UpdateStatus.NewProduct;
				}
				else
				{
					VersionEx installedVersion = VersionEx.Parse((string)installed[0].Attribute("version"), '.');
					if (newest <= installedVersion)
						continue;
					status = Level(refExt, newest) > Level(refExt, installedVersion) ? UpdateStatus.NewLevel : UpdateStatus.Update;
					clientId = (string)installed[0].Attribute("id");
				}

				reply.Element("product").Add(Row("id", product.Attribute("id"), "ref_cat", product.Parent.Attribute("id"), "ref_entity", product.Attribute("entity"),
					"ref_ext", product.Attribute("refext")));
				AddTexts(reply, product, "name", true);
				foreach (XElement file in offered.Where(f => VersionEx.Parse((string)f.Attribute("version"), '.') == newest))
				{
					var parameters = new Dictionary<string, string> { { MainCtrl.FileParamsUpdateStatusKey, status.ToString() } };
					if (clientId != null)
						parameters.Add(Constants.FileParams.ClientId, clientId);
					if (file.Attribute("lic") != null)
						parameters.Add("Lic", (string)file.Attribute("lic"));
					FileInfo download = Download((string)file.Attribute("name"));
					if (download == null)
						throw new FileNotFoundException("Catalogue file missing from the site", (string)file.Attribute("name"));
					reply.Element("file").Add(Row("id", file.Attribute("id"), "ref_prod", product.Attribute("id"), "ref_entity", file.Attribute("entity"),
						"version", file.Attribute("version"), "versionstring", file.Attribute("versionstring"), "datetime", file.Attribute("date"),
						"mode", file.Attribute("mode"), "quality", (int)(DevelopmentStatus)Enum.Parse(typeof(DevelopmentStatus), (string)file.Attribute("quality")),
						"severity", file.Attribute("severity"), "langs", string.Join(" ", Langs(file)), "size", download.Length, "hash", Hash(file),
						"urlfile", DownloadUri(site, download.Name), "filename", file.Attribute("filename"),
						"params", KeyValueStringConverter.ConvertKeyValuesToString(parameters),
						"system", refExt.ContainsKey(Constants.ProductRefExt.SwKey) ? file.Attribute("system") : null));
					AddTexts(reply, file, "text", false);
				}
			}
			return ServiceHelpers.ToBytes(reply, "updateServerReply.xml", MainCtrl.PFromServerToClient);
		}

		/// <summary>
		/// Firmware is the same product when the module name is the same and a module id is shared;
		/// any other product when the first identifying key the catalogue product has, has the same
		/// value on the client's.
		/// </summary>
		private static bool IsSameProduct(Dictionary<string, string> catalogue, Dictionary<string, string> client)
		{
			string value, clientValue;
			if (catalogue.TryGetValue(Constants.ProductRefExt.FirmwareNameKey, out value))
			{
				return client.TryGetValue(MainCtrl.CategoryRefExtFwKey, out clientValue) && clientValue == value
					&& client.TryGetValue(Constants.ProductRefExt.FirmwareIdKey, out clientValue)
					&& ModuleIds(clientValue).Intersect(ModuleIds(catalogue[Constants.ProductRefExt.FirmwareIdKey])).Any();
			}
			foreach (string key in new[] { MainCtrl.ProductRefExtAppKey, Constants.ProductRefExt.FbKey, Constants.ProductRefExt.FuplaTemplateKey, Constants.ProductRefExt.Pg5SampleProject, Constants.ProductRefExt.MaKey })
			{
				if (catalogue.TryGetValue(key, out value))
					return client.TryGetValue(key, out clientValue) && clientValue == value;
			}
			return false;
		}

		private static IEnumerable<ushort> ModuleIds(string moduleIds)
		{
			return moduleIds.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => ushort.Parse(s, NumberStyles.HexNumber));
		}

		/// <summary>
		/// The level the program files a version under: for suite software Major*10000 + Minor*10 +
		/// Build/100, for firmware Major*1000 + Minor%1000, else 0.
		/// </summary>
		private static int Level(Dictionary<string, string> refExt, VersionEx version)
		{
			if (refExt.ContainsKey(Constants.ProductRefExt.SwKey))
				return version.Major * 10000 + version.Minor * 10 + version.Build / 100;
			if (refExt.ContainsKey(Constants.ProductRefExt.FirmwareNameKey))
				return version.Major * 1000 + version.Minor % 1000;
			return 0;
		}

		private XElement CatalogueFile(long fileId)
		{
			XElement file = _catalogue.Descendants("file").FirstOrDefault(f => (long)f.Attribute("id") == fileId);
			if (file == null)
				throw new ArgumentException(string.Format("No file {0}", fileId));
			return file;
		}

		/// <summary>
		/// The hash of the real download: algorithm name = hex digest.
		/// </summary>
		private string Hash(XElement file)
		{
			FileInfo download = Download((string)file.Attribute("name"));
			if (download == null)
				throw new FileNotFoundException("Catalogue file missing from the site", (string)file.Attribute("name"));
			using (var sha256 = SHA256.Create())
			using (Stream stream = download.OpenRead())
				return KeyValueStringConverter.ConvertKeyValuesToString("SHA256", SharedLibrary.Tool.BitConverter.HexToString(sha256.ComputeHash(stream)));
		}

		private static string DownloadUri(Uri site, string name)
		{
			return new Uri(site, "files/" + Uri.EscapeDataString(name)).AbsoluteUri;
		}

		private static string[] Langs(XElement file)
		{
			return ((string)file.Attribute("langs") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// One trans_text row per language of the entity; names go with their text, other texts
		/// without, so the program fetches them with GetText.
		/// </summary>
		private static void AddTexts(XElement reply, XElement entity, string element, bool withText)
		{
			foreach (XElement text in entity.Elements(element))
				reply.Element("trans_text").Add(Row("ref_entity", entity.Attribute("entity"), "lang", text.Attribute("lang"), "text", withText ? text.Value : null));
		}

		private static IEnumerable<XElement> Rows(XElement parent, string table)
		{
			XElement rows = parent.Element(table);
			return rows == null ? Enumerable.Empty<XElement>() : rows.Elements();
		}

		/// <summary>
		/// A row from name, value pairs; null values are left out.
		/// </summary>
		private static XElement Row(params object[] namesValues)
		{
			var tuple = new XElement(Constants.XmlFormat.ProductTupleElementName);
			for (int i = 0; i < namesValues.Length; i += 2)
			{
				object value = namesValues[i + 1] is XAttribute ? ((XAttribute)namesValues[i + 1]).Value : namesValues[i + 1];
				if (value != null)
					tuple.SetAttributeValue((string)namesValues[i], value);
			}
			return tuple;
		}

		/// <summary>
		/// The zip password of a key, two key bytes per character, as the program builds it.
		/// </summary>
		private static string Password(byte[] key)
		{
			var password = new StringBuilder(key.Length / 2);
			for (int i = 0; i < key.Length; i += 2)
				password.Append(System.BitConverter.ToChar(key, i));
			return password.ToString();
		}
	}
}
