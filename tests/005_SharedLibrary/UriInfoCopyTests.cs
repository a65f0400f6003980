/*
 * Exercises UriInfo against real folders under a unique temp root and a local HttpListener. The
 * tests cover folder copy, file names with URI-special characters, enumeration of a missing
 * folder, and HTTP download and load. Each HTTP test serves exactly one request on a background
 * task, then awaits it after the client call so that server-side exceptions surface. Dispose
 * deletes the temp root.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SharedLibrary.IO;
using Xunit;

namespace SharedLibrary.Tests
{
    public class UriInfoCopyTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps parallel or repeated runs apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "UriInfoCopyTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void FolderCopyCreatesTargetWithFilesAndSubfolders()
        {
            string source = Path.Combine(_root, "FW");
            Directory.CreateDirectory(Path.Combine(source, "PCD3"));
            File.WriteAllText(Path.Combine(source, "a.blk"), "firmware a");
            File.WriteAllText(Path.Combine(source, "PCD3", "b.blk"), "firmware b");
            // The target does not exist beforehand, so CopyTo must create it with its subfolder.
            // The test also expects the source file to remain afterwards.
            string target = Path.Combine(_root, "Firmware");

            UriInfo.ProcessResult result;
            using (var sourceInfo = new UriInfo(new DirectoryInfo(source)))
            using (var targetInfo = new UriInfo(new DirectoryInfo(target)))
            {
                result = sourceInfo.CopyTo(targetInfo);
            }

            Assert.Equal(UriInfo.ProcessResult.Ended, result);
            Assert.Equal("firmware a", File.ReadAllText(Path.Combine(target, "a.blk")));
            Assert.Equal("firmware b", File.ReadAllText(Path.Combine(target, "PCD3", "b.blk")));
            Assert.True(File.Exists(Path.Combine(source, "a.blk")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FolderCopyKeepsNamesWithHashOrPercent(bool targetFromFileUri)
        {
            string source = Path.Combine(_root, "FW");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "PCD#3.blk"), "firmware a");
            File.WriteAllText(Path.Combine(source, "100%.blk"), "firmware b");
            string target = Path.Combine(_root, "Firmware");

            using (var sourceInfo = new UriInfo(new DirectoryInfo(source)))
            using (var targetInfo = targetFromFileUri ? new UriInfo(new Uri(target + "/").AbsoluteUri) : new UriInfo(new DirectoryInfo(target)))
            {
                Assert.Equal(UriInfo.ProcessResult.Ended, sourceInfo.CopyTo(targetInfo));
            }

            Assert.Equal("firmware a", File.ReadAllText(Path.Combine(target, "PCD#3.blk")));
            Assert.Equal("firmware b", File.ReadAllText(Path.Combine(target, "100%.blk")));
        }
    
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnumeratingAMissingFolderThrows(bool recursive)
        {
            using (var folder = new UriInfo(new DirectoryInfo(Path.Combine(_root, "missing"))))
            {
                // ToList forces the enumeration inside the lambda, so an exception raised while
                // enumerating is thrown within Assert.Throws.
                Assert.Throws<SearchPatternException>(() => folder.EnumerateUriInfos(recursive, false).ToList());
            }
        }

        [Fact]
        public async Task HttpDownloadWritesFileWithServerDate()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped again so
            // HttpListener can take that port.
            var listenerPort = new TcpListener(IPAddress.Loopback, 0);
            listenerPort.Start();
            int port = ((IPEndPoint)listenerPort.LocalEndpoint).Port;
            listenerPort.Stop();
            var lastModified = new DateTime(2020, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            byte[] content = Encoding.ASCII.GetBytes("setup content");

            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end with '/'.
                listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    // The "R" format writes an RFC 1123 date. The value has whole seconds, so the
                    // file time can match it exactly.
                    context.Response.Headers[HttpResponseHeader.LastModified] = lastModified.ToString("R");
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    context.Response.Close();
                });

                Directory.CreateDirectory(_root);
                string target = Path.Combine(_root, "setup.exe");
                using (var sourceInfo = new UriInfo(new Uri(string.Format("http://localhost:{0}/files/setup.exe", port))))
                using (var targetInfo = new UriInfo(new FileInfo(target)))
                {
                    Assert.Equal(UriInfo.ProcessResult.Ended, sourceInfo.CopyTo(targetInfo));
                }
                // Awaiting after the copy surfaces any exception thrown while serving.
                await serve;

                Assert.Equal(content, File.ReadAllBytes(target));
                // The test expects the download to take its file time from Last-Modified.
                Assert.Equal(lastModified, File.GetLastWriteTimeUtc(target));
            }
        }

        [Fact]
        public async Task HttpLoadReadsAChunkedResponse()
        {
            var listenerPort = new TcpListener(IPAddress.Loopback, 0);
            listenerPort.Start();
            int port = ((IPEndPoint)listenerPort.LocalEndpoint).Port;
            listenerPort.Stop();
            byte[] content = Encoding.ASCII.GetBytes("first part, second part");

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    // The body is sent chunked with no length: first bytes 0 to 11, "first part,
                    // ", then the remaining 11 bytes, "second part". Flush pushes the first chunk
                    // out before the second is written.
                    context.Response.SendChunked = true;
                    context.Response.OutputStream.Write(content, 0, 12);
                    context.Response.OutputStream.Flush();
                    context.Response.OutputStream.Write(content, 12, content.Length - 12);
                    context.Response.Close();
                });

                string text;
                using (var sourceInfo = new UriInfo(new Uri(string.Format("http://localhost:{0}/files/list.txt", port))))
                {
                    // Load must join both chunks into the full 23-character text.
                    text = sourceInfo.Load(Encoding.ASCII);
                }
                await serve;

                Assert.Equal("first part, second part", text);
            }
        }
    }
}
