/*
 * Checks that ServiceHelpers turns an XML message into bytes under a name and a key and back
 * again, and that a different key is refused.
 */
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using UpdateManager;
using Xunit;

namespace UpdateManager.Tests
{
    public class ServiceHelpersTests
    {
        private static readonly byte[] Key = Encoding.Unicode.GetBytes("client-to-server key");
        /// <summary>
        /// The non-ASCII character and the attribute make the round trip check the text encoding as
        /// well as the structure.
        /// </summary>
        private static readonly XElement Message = XElement.Parse("<update><file id=\"7\" params=\"updatestatus=Update\">é</file></update>");

        [Fact]
        public void MessageComesBackWithTheSameKey()
        {
            byte[] bytes = ServiceHelpers.ToBytes(Message, "updateClient.xml", Key);

            XElement back = ServiceHelpers.ToXml(bytes, "updateClient.xml", Key);

            Assert.True(XNode.DeepEquals(Message, back));
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            byte[] bytes = ServiceHelpers.ToBytes(Message, "updateClient.xml", Key);

            // The wrong key surfaces as Ionic.Zip's BadPasswordException.
            Assert.Throws<BadPasswordException>(() => ServiceHelpers.ToXml(bytes, "updateClient.xml", Encoding.Unicode.GetBytes("server-to-client key")));
        }
    }
}
