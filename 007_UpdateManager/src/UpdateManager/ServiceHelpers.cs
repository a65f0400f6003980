/*
 * Converts an XML element into the bytes of a zip archive holding it as one deflate-compressed,
 * AES-256 encrypted entry, and back. Both directions build the password from the key the same way,
 * and ToXml needs the same file name and key that ToBytes was given.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;

namespace UpdateManager
{
    /// <summary>
    /// Helpers to convert xml to zip stream and vise-versa
    /// </summary>
    public static class ServiceHelpers
    {        
        //zipping/unzipping       
        /// <summary>
        /// Generate the xml "config file persistence" bytes 
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static byte[] ToBytes(XElement xml, string fileName, byte[] key)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                zip.CompressionMethod = CompressionMethod.Deflate;
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                // Each pair of key bytes becomes one UTF-16 character through BitConverter.ToChar
                // in machine byte order, so a 2n-byte key gives an n-character password; a key of
                // odd length makes the last call throw.
                var sb = new StringBuilder(key.Length / 2);
                for (int i = 0; i < key.Length; i += 2)
                    sb.Append(BitConverter.ToChar(key, i));
                zip.Password = sb.ToString();
                zip.Strategy = Ionic.Zlib.CompressionStrategy.Default;                
                zip.ZipErrorAction = ZipErrorAction.Throw;                
                // The XML is written without indentation and stored as UTF-8 text.
                zip.AddEntry(fileName, xml.ToString(SaveOptions.DisableFormatting), Encoding.UTF8);
                using (MemoryStream memoryStrem = new MemoryStream())
                {
                    zip.Save(memoryStrem);
                    // The bytes exist only after Save has written the archive into the memory
                    // stream.
                    return memoryStrem.ToArray();
                }
            }
        }
        /// <summary>
        /// Read the xml "config file persistence" from bytes 
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static XElement ToXml(byte[] bytes, string fileName, byte[] key)
        {
            using (MemoryStream inputStream = new MemoryStream(bytes))
            {
                using (ZipFile zip = ZipFile.Read(inputStream, new ReadOptions { Encoding = Encoding.UTF8, }))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        var sb = new StringBuilder(key.Length / 2);
                        for (int i = 0; i < key.Length; i += 2)
                            sb.Append(BitConverter.ToChar(key, i));
                        zip[fileName].ExtractWithPassword(ms, sb.ToString());
                        ms.Position = 0;
                        // A document with a DTD throws instead of being processed, and with no
                        // resolver no external resource is fetched; whitespace is kept as read.
                        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        using (XmlReader reader = XmlReader.Create(ms, settings))
                        {
                            return XDocument.Load(reader, LoadOptions.PreserveWhitespace).Root;
                        }
                    }
                }
            }
        }
    }
}
