// Stand-in for the update web service (stubs/UpdateService): an HTTP server on localhost that
// answers the five SOAP 1.1 operations of UpdateWebService.asmx (document/literal wrapped,
// namespace https://update.vendor.example/, action in the SOAPAction header) and serves the
// catalogue's downloads by GET under /files/ with Content-Length and Last-Modified.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UpdateService
{
	public sealed class Service : IDisposable
	{
		public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		public static readonly XNamespace Ns = "https://update.vendor.example/";

		private readonly HttpListener _listener = new HttpListener();
		private readonly Catalogue _catalogue;

		public Service(int port, string site)
		{
			_catalogue = new Catalogue(site);
			_listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			_listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "UpdateService" }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				Console.WriteLine("{0:o} {1} {2} {3}", DateTime.UtcNow, request.HttpMethod, request.Url.AbsolutePath, request.Headers["SOAPAction"]);
				string path = request.Url.AbsolutePath;
				if (request.HttpMethod == "POST" && path.Equals("/UpdateWebService.asmx", StringComparison.OrdinalIgnoreCase))
				{
					AnswerSoap(request, response);
				}
				else if ((request.HttpMethod == "GET" || request.HttpMethod == "HEAD") && path.StartsWith("/files/", StringComparison.Ordinal))
				{
					FileInfo file = _catalogue.Download(Uri.UnescapeDataString(path.Substring("/files/".Length)));
					if (file == null)
					{
						response.StatusCode = 404;
					}
					else
					{
						response.ContentType = "application/octet-stream";
						response.ContentLength64 = file.Length;
						response.Headers[HttpResponseHeader.LastModified] = file.LastWriteTimeUtc.ToString("r");
						if (request.HttpMethod == "GET")
						{
							using (Stream stream = file.OpenRead())
								stream.CopyTo(response.OutputStream);
						}
					}
				}
				else
				{
					response.StatusCode = 404;
				}
				response.Close();
			}
			catch (Exception ex)
			{
				// The client closed the connection, or the reply could not be written.
				Console.WriteLine("{0:o} {1}", DateTime.UtcNow, ex.Message);
				response.Abort();
			}
		}

		/// <summary>
		/// Runs the operation the SOAPAction names (its body element must be the same one) and writes
		/// its response element, or a SOAP fault when the request or the operation fails.
		/// </summary>
		private void AnswerSoap(HttpListenerRequest request, HttpListenerResponse response)
		{
			XElement result;
			try
			{
				XElement operation = XDocument.Load(request.InputStream).Root.Element(Soap + "Body").Elements().First();
				string action = (request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
				if (operation.Name.Namespace != Ns || action != Ns.NamespaceName + operation.Name.LocalName)
					throw new ArgumentException(string.Format("Unknown operation {0} (SOAPAction \"{1}\")", operation.Name, action));
				Uri site = new Uri(request.Url.GetLeftPart(UriPartial.Authority) + "/");
				object value;
				switch (operation.Name.LocalName)
				{
					case "GetCurrentUpdateManagerVersion":
						value = _catalogue.GetCurrentUpdateManagerVersion(site);
						break;
					case "GetSignedHash":
						value = _catalogue.GetSignedHash((long)operation.Element(Ns + "fileId"));
						break;
					case "GetUpdate":
						value = Convert.ToBase64String(_catalogue.GetUpdate(Convert.FromBase64String((string)operation.Element(Ns + "baUpdateClient")), site));
						break;
					case "GetText":
						value = Convert.ToBase64String(_catalogue.GetText((long)operation.Element(Ns + "textEntityId"), (string)operation.Element(Ns + "lang") ?? string.Empty));
						break;
					case "Logging":
						_catalogue.Logging(Convert.FromBase64String((string)operation.Element(Ns + "baFile")));
						value = null;
						break;
					default:
						throw new ArgumentException(string.Format("Unknown operation {0}", operation.Name.LocalName));
				}
				result = new XElement(Ns + (operation.Name.LocalName + "Response"),
					value == null ? null : new XElement(Ns + (operation.Name.LocalName + "Result"), value));
			}
			catch (Exception ex)
			{
				Console.WriteLine("{0:o} fault: {1}", DateTime.UtcNow, ex);
				response.StatusCode = 500;
				result = new XElement(Soap + "Fault",
					new XElement("faultcode", "soap:Server"),
					new XElement("faultstring", ex.Message));
			}
			byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", result))).ToString(SaveOptions.DisableFormatting));
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
