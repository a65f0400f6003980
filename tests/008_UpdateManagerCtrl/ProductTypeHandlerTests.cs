/*
 * Checks that a product-type handler is chosen from the key-value string on a file's product, and
 * that handlers refuse a download or an install that fails its hash or signature check. Each test
 * builds a one-file catalogue in a fresh UpdateCtrl through InsertFile, asks
 * AbstractProductTypeHandler for that file's handler, and checks the result and the target folder.
 * The signed-hash test answers the SOAP call from a local HttpListener. That listener's address is
 * entered in DirectoryHelper's static FileLocation, which TestFolder clears on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using UpdateManagerCtrl;
using UpdateManagerCtrl.ProductTypeHandlers;
using Xunit;

namespace UpdateManagerCtrl.Tests
{
    /// <summary>
    /// Joins the collection that runs one test at a time, because the signed-hash test assigns
    /// DirectoryHelper._fileLocation, which is static.
    /// </summary>
    [Collection("DirectoryHelper")]
    public class ProductTypeHandlerTests : TestFolder
    {
        /// <summary>
        /// These bytes are written as the file to download. Their length is the size given to
        /// InsertFile, and their SHA-256 is the hash the signed-hash test expects.
        /// </summary>
        private static readonly byte[] Firmware = Encoding.ASCII.GetBytes("PCD3 firmware 1.28.0");

        /// <summary>
        /// PKCS#7 message holding "SHA256=&lt;digest of Firmware&gt;", signed by a self-signed
        /// certificate named "ElveRo Controls AG" that no store trusts.
        /// </summary>
        private const string UntrustedSignedHash =
            "MIIF6wYJKoZIhvcNAQcCoIIF3DCCBdgCAQExDTALBglghkgBZQMEAgEwVgYJKoZIhvcNAQcBoEkER1NIQTI1Nj05MzI2M2I3YzRk" +
            "MjFmYThhZjU2MjU3OGYwNWI4NTlmNjU1YzdlY2VhZmJjYzg1ZTcxZmJhZjFlYjdhMjQ1Y2FloIIDITCCAx0wggIFoAMCAQICFEJa" +
            "GNdJ45GHk0QeU1ISL23TJbjgMA0GCSqGSIb3DQEBCwUAMB0xGzAZBgNVBAMMEkVsdmVSbyBDb250cm9scyBBRzAgFw0yNjEyMTQw" +
            "MTUyNTdaGA8yMTI2MTEyMDAxNTI1N1owHTEbMBkGA1UEAwwSRWx2ZVJvIENvbnRyb2xzIEFHMIIBIjANBgkqhkiG9w0BAQEFAAOC" +
            "AQ8AMIIBCgKCAQEApSystUZW/RZCeesagS8UhvTWxNEuoBIoGlZ/mrNgZeE5CKARDjpSbVBy8fXe7JwaK0BFLzX0E5eWI0FZsFya" +
            "Kt/UQXs+TONRjcMH3eko7YTXQ1wsDWAqhjLZZhHJZXdTY4CzHATeenc79239hZIdGlNLiq1wxknZvjuRP1DiSq/Km6Y+IOLGw9Tv" +
            "UCp/B0xjUBIbEYlIM0pJgyhmiDBB7lKsqGuWzaXUsIkjr7X4guhIb+cK0n3J3rFQlqSmgaiRmtgKoqlXwuWME2ooedFGBiyRjY+v" +
            "uj6+Fbpf4nLdvDYxEsDxNdiVIOKurz66tCaLTDnubzI40mbGZgawII+FlQIDAQABo1MwUTAdBgNVHQ4EFgQUwmP9cmZP2kIfZgXE" +
            "IfLh/a+ssOswHwYDVR0jBBgwFoAUwmP9cmZP2kIfZgXEIfLh/a+ssOswDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOC" +
            "AQEAKu582c7+ujxDrKTZIl7CmsXU4vm21F02pftq8kUPIW15RVdJf65vh/pm3KlIdor0xKoKVNB68kWoHPAF96QmDtCEG2vIca8m" +
            "c42Io5n2D60xwWCghK/JkOKbxUPfAqy3u/mplYjBgdcWiP3dmpEk9ysPwOCiiZ1lrZWw7nvGacIuuBNgqWwOTEozoKNNNUfjHR1j" +
            "hPxuLb/wvXFAsm1PMMu3Sz/nXckJimsJhsODEuYZ42qFUzYeeQ1yloKb5BF2TlFRC6tfmpJxUrM+eHBLM+a+l+QFi8NzakPcrn5l" +
            "yPCk2Hw4S2OfYze4wCF1SZ9+9TcZkiE169kcIsAsq/rDUTGCAkUwggJBAgEBMDUwHTEbMBkGA1UEAwwSRWx2ZVJvIENvbnRyb2xz" +
            "IEFHAhRCWhjXSeORh5NEHlNSEi9t0yW44DALBglghkgBZQMEAgGggeQwGAYJKoZIhvcNAQkDMQsGCSqGSIb3DQEHATAcBgkqhkiG" +
            "9w0BCQUxDxcNMjYxMjE0MDE1MzAyWjAvBgkqhkiG9w0BCQQxIgQgBGGwCIfcq5x85ZtK2y89mqBhdGk77ECV5KXlauNdXo4weQYJ" +
            "KoZIhvcNAQkPMWwwajALBglghkgBZQMEASowCwYJYIZIAWUDBAEWMAsGCWCGSAFlAwQBAjAKBggqhkiG9w0DBzAOBggqhkiG9w0D" +
            "AgICAIAwDQYIKoZIhvcNAwICAUAwBwYFKw4DAgcwDQYIKoZIhvcNAwICASgwDQYJKoZIhvcNAQEBBQAEggEAQ1FbfEsvPsTraF8F" +
            "Fr6qCt6wQ6FNKkas75OTHms7k4DnvOxoOcI3jyz5/p9DMfi4J0evAQmsoT0f/JXDUIJ9MiG4vq3NztNqOn70NofHnrwrab8LPQkA" +
            "F8v1rnuJHLIpM8kMr057iX8vaTx8GaWCE1acXZ6dtl3iOhAIw96FBH4ULlSdAA/yuZkccz9rt+Zj3UgJ9PzFBiecmwUJ3XcFOAEZ" +
            "daIDHA5GAjSHpRNA5nhZKx70Rz8b8+N6HjLuzTI8D9Ud7mZDQz7ORaiHgiirO2s6QzWQV05KZkaMVaCLT1vYZChhtd3H/8jHh+M1" +
            "5ZLwFmLirw8pbVxQEzJyDnmI4g==";

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test starts from its own empty
        /// catalogue.
        /// </summary>
        private readonly UpdateCtrl server = new UpdateCtrl();

        /// <summary>
        /// Inserts owner, category 1, product 5 and file 9 under it, and returns the file element
        /// the handler lookup takes. The file id 9 is what the signed-hash request is later checked
        /// to carry.
        /// </summary>
        private XElement InsertFile(string productRefExt, string urlfile, string hash)
        {
            // The owner must exist first, because the product below takes SelectOwner().First().
            server.InsertOwner(null, "Lanverex", null, null, null, null, null, null, null, null, null, null, null, null, 1, null);
            XElement xCategory = server.InsertCategory(1L, null, null, 1, 1, null);
            XElement xProduct = server.InsertProduct(5L, xCategory, null, server.SelectOwner().First(), 1, 1, productRefExt, null);
            // The size matches Firmware, so the download tests differ only in the hash and url the
            // caller passes.
            return server.InsertFile(9L, xProduct, "1.28.0", "1.28.0", new DateTime(2024, 1, 2), "FW", 2, 3, 1028, 2, "en", Firmware.Length, hash, urlfile, null, 1, null, null, null);
        }

        /// <summary>
        /// The first and last rows both carry appid, so the ishield key selects the software
        /// handler, and appid on its own gets the default handler.
        /// </summary>
        [Theory]
        [InlineData("ishield=Lanverex PG5 Suite;appid=PG5", typeof(SoftwareProductTypeHandler))]
        [InlineData("FBoxId=0x1234", typeof(FBoxFileProductTypeHandler))]
        [InlineData("modulename=PCD3.M5540;moduleid=0001", typeof(FirmwareFileProductTypeHandler))]
        [InlineData("fuplaTemplateId=T1", typeof(FuplaTemplateProductTypeHandler))]
        [InlineData("pg5SampleProjectId=P1", typeof(SampleProjectProductTypeHandler))]
        [InlineData("docid=D1", typeof(DocumentProductTypeHandler))]
        [InlineData("appid=S-FUP", typeof(DefaultProductTypeHandler))]
        public void HandlerFollowsTheProductKind(string productRefExt, Type handlerType)
        {
            // Only the handler type is checked here, so the url and hash given do not matter.
            XElement xFile = InsertFile(productRefExt, "file.bin", "SHA256=00");

            Assert.IsType(handlerType, AbstractProductTypeHandler.GetProductTypeHandler(server, xFile));
        }

        [Fact]
        public void DownloadWhoseHashDoesNotMatchIsRefused()
        {
            string source = Path.Combine(Folder, "server.blk");
            File.WriteAllBytes(source, Firmware);
            // Sixty-four zeros have the length of a hex SHA-256 digest, so the hash is well formed
            // but does not match the firmware bytes served from the file URI.
            XElement xFile = InsertFile("modulename=PCD3.M5540", new Uri(source).AbsoluteUri, "SHA256=" + new string('0', 64));
            string target = Path.Combine(Folder, "FW", "PCD3M5540.blk");
            // The target folder is created empty so the check below can prove that nothing, not
            // even a partial file, was left in it.
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            // No MainCtrl: the service is not to be asked for the signed hash of a file refused already.
            bool downloaded = AbstractProductTypeHandler.GetProductTypeHandler(server, xFile).DownloadFile(null, server, xFile, target, true, null);

            Assert.False(downloaded);
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target)));
        }

        [Fact]
        public void DownloadIsRefusedWhenItsSignedHashIsNotFromATrustedPublisher()
        {
            string source = Path.Combine(Folder, "server.blk");
            File.WriteAllBytes(source, Firmware);
            // Gives the true digest of the served bytes, so the hash check passes and the handler
            // goes on to ask the service for the signed hash.
            XElement xFile = InsertFile("modulename=PCD3.M5540", new Uri(source).AbsoluteUri, "SHA256=" + SharedLibrary.Tool.BitConverter.HexToString(System.Security.Cryptography.SHA256.Create().ComputeHash(Firmware)));
            string target = Path.Combine(Folder, "FW", "PCD3M5540.blk");
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            // The service answers every request with the signed message above, whose certificate
            // no store trusts.
            using (var service = new SoapService("GetSignedHashResponse", "GetSignedHashResult", UntrustedSignedHash))
            {
                DirectoryHelper._fileLocation = NewFileLocation();
                // Points the update web service's SOAP name at the local listener, in a
                // FileLocation kept in this test's folder.
                DirectoryHelper._fileLocation.InsertLocation(MainCtrl.UpdateWebServiceSoapNamespace, MainCtrl.UpdateWebServiceSoapLocalName, FileLocation.Location.Absolute, service.Address);

                bool downloaded = AbstractProductTypeHandler.GetProductTypeHandler(server, xFile).DownloadFile(new MainCtrl(new[] { "/Background" }), server, xFile, target, true, null);

                Assert.False(downloaded);
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target)));
                // The SOAPAction header arrives in quotes, as SOAP 1.1 sends it.
                Assert.Equal("\"https://update.vendor.example/GetSignedHash\"", service.Requests.Single().Item1);
                // The request body must carry the file id 9 given in InsertFile, in the service's
                // namespace.
                Assert.Equal("9", XElement.Parse(service.Requests.Single().Item2).Descendants(XName.Get("fileId", "https://update.vendor.example/")).Single().Value);
            }
        }

        [Fact]
        public void SetupWithoutValidSignatureIsNotStarted()
        {
            string setup = Path.Combine(Folder, "setup.exe");
            // Plain text bytes under an .exe name carry no signature, so Install is expected to
            // return an error and not run the file.
            File.WriteAllBytes(setup, Firmware);

            string error = new SoftwareProductTypeHandler().Install(null, setup);

            // Install reports failure as a returned string that starts with the signature message.
            // It does not throw.
            Assert.StartsWith(AbstractProductTypeHandler.INVALID_FILE_SIGNATURE_ERROR_MESSAGE, error);
        }

        /// <summary>
        /// Answers every SOAP request on a local port with one response element holding one
        /// result, and keeps the SOAPAction and body of each request.
        /// </summary>
        private sealed class SoapService : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Each pair holds the SOAPAction header and the full body of one request, in the order
            /// they arrived. The listener thread adds to it, and the test reads it once the call
            /// has returned.
            /// </summary>
            public readonly List<Tuple<string, string>> Requests = new List<Tuple<string, string>>();
            public readonly Uri Address;

            /// <summary>
            /// The result is put into the reply unescaped, so it must already be valid XML text;
            /// base64 is.
            /// </summary>
            public SoapService(string responseElement, string resultElement, string result)
            {
                // Binding port 0 makes the system pick a free port. Stopping that listener frees
                // the port for HttpListener.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Address = new Uri(string.Format("http://localhost:{0}/UpdateWebService.asmx", ((IPEndPoint)port.LocalEndpoint).Port));
                port.Stop();
                // The prefix holds only the scheme, host and port, so the .asmx path and any other
                // path on that port are answered.
                listener.Prefixes.Add(Address.GetLeftPart(UriPartial.Authority) + "/");
                listener.Start();
                // The reply is built once and is the same for every request.
                string reply = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><{0} xmlns=\"https://update.vendor.example/\"><{1}>{2}</{1}></{0}></soap:Body></soap:Envelope>", responseElement, resultElement, result);
                // A background thread does not keep the test process alive if the listener is
                // never closed.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // GetContext blocks until a request comes in. Once the listener is
                            // closed it throws, and the catches below end the thread quietly.
                            HttpListenerContext context = listener.GetContext();
                            using (var reader = new StreamReader(context.Request.InputStream))
                            {
                                // The body is read in full before the reply is written, so the
                                // stored request is complete.
                                Requests.Add(Tuple.Create(context.Request.Headers["SOAPAction"], reader.ReadToEnd()));
                            }
                            byte[] body = Encoding.UTF8.GetBytes(reply);
                            context.Response.ContentType = "text/xml; charset=utf-8";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            // Closing the response sends it and frees the connection for the next
                            // request.
                            context.Response.Close();
                        }
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Closing the listener makes the blocked GetContext throw, which stops the serving
                // loop.
                listener.Close();
            }
        }
    }
}
