/*
 * ILogger that sends each log entry as a single UDP datagram to a syslog server. AddEntry turns
 * the entry into text and maps its type to a syslog severity, then Send builds either a BSD-style
 * or an RFC 5424 packet. The UDP client is created lazily on the first send, cached, and dropped
 * when the address changes or the object is disposed. A failed creation is remembered until the
 * address is set again. One lock object guards the client, the address and the failure flag, and
 * it is held for the whole of each send.
 */
namespace ZALRIVO.Common.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using ZALRIVO.Common;

    public class SysLogLogger : AbstractDisposable, ILogger
    {
        /// <summary>
        /// The numeric values are the syslog facility codes and feed directly into the priority
        /// computed in Send.
        /// </summary>
        public enum Facility
        {
            Kernel = 0,
            User = 1,
            Mail = 2,
            Daemon = 3,
            Auth = 4,
            Syslog = 5,
            LinePrinter = 6,
            News = 7,
            Uucp = 8,
            ClockDaemon = 9,
            AuthPriv = 10,
            Ftp = 11,
            Ntp = 12,
            LogAudit = 13,
            LogAlert = 14,
            Cron = 15,
            Local0 = 16,
            Local1 = 17,
            Local2 = 18,
            Local3 = 19,
            Local4 = 20,
            Local5 = 21,
            Local6 = 22,
            Local7 = 23
        }

        /// <summary>
        /// Syslog severity codes, where lower means more urgent; Send combines them with the
        /// facility into the priority.
        /// </summary>
        public enum Severity
        {
            Emergency = 0,
            Alert = 1,
            Critical = 2,
            Error = 3,
            Warning = 4,
            Notice = 5,
            Informational = 6,
            Debug = 7
        }

        /// <summary>
        /// Bsd and Legacy share the value of Rfc3164, and Ietf shares that of Rfc5424, so comparing
        /// against Rfc5424 also matches Ietf.
        /// </summary>
        public enum ProtocolVersion
        {
            Rfc3164, //!!! obsolete, use Bsd instead.
            Bsd = Rfc3164,
            Legacy = Rfc3164,
            Rfc5424,
            Ietf = Rfc5424
        }

        public const int DEFAULT_SYSLOG_PORT = 514;

        private readonly Encoding encoding;
        private readonly Facility facility;
        private IPAddress ipAddress;
        private UdpClient udpClient;
        /// <summary>
        /// Set when no client could be made; it makes CreateUdpClient return null at once until
        /// SetServerAddress clears it.
        /// </summary>
        private bool udpClientCreationFailed;

        private string serverHost;
        private readonly object lockObject = new object();
        private int serverPort = DEFAULT_SYSLOG_PORT;

        public ProtocolVersion Version { get; set; } // default to Legacy, to not break compatibility with code/servers using obsolete Rfc3164 value.

        public SysLogLogger(Facility facility)
            : this(facility, null)
        {
        }

        public SysLogLogger(Facility facility, Encoding encoding)
        {
            Version = ProtocolVersion.Rfc3164; //! keep backw.compat, send messages using legacy syslog protocol over UDP
            this.facility = facility;
            // This encoding applies only to BSD-style packets; RFC 5424 packets always use ASCII
            // headers and a UTF-8 message.
            this.encoding = encoding ?? Encoding.UTF8;
        }

        public void SetServerAddress(string host)
        {
            SetServerAddress(host, DEFAULT_SYSLOG_PORT);
        }

        public void SetServerAddress(string host, int port)
        {
            lock (this.lockObject)
            {
                // A change in the host text (compared ordinally) or in the port closes the current
                // client, so the next send connects to the new endpoint; an unchanged address
                // keeps the connection.
                if (!String.Equals(host, this.serverHost, StringComparison.Ordinal) || port != this.serverPort)
                {
                    if (this.udpClient != null)
                    {
                        this.udpClient.Close();
                        this.udpClient = null;
                    }

                    this.serverHost = host;
                    this.serverPort = port;
                }
                // Cleared even when the address is unchanged, so calling this again is how a
                // client is retried after a creation failure.
                this.udpClientCreationFailed = false;
            }
        }

        private static IPAddress GetFirstIpV4Address(IEnumerable<IPAddress> ipAddresses)
        {
            if (ipAddresses != null)
            {
                foreach (IPAddress address in ipAddresses)
                {
                    // InterNetwork means IPv4; IPv6 entries are skipped, and null is returned when
                    // none is found.
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address;
                }
            }
            return null;
        }

        protected UdpClient CreateUdpClient()
        {
            lock (this.lockObject)
            {
                // After one failure, no further DNS lookups or sockets are attempted until
                // SetServerAddress resets the flag.
                if (this.udpClientCreationFailed)
                    return null;

                try
                {
                    // A client is created only if the local host resolves to at least one address.
                    if (Dns.GetHostEntry(Dns.GetHostName()).AddressList.Length > 0)
                    {
                        this.ipAddress = IPAddress.Any;
                        var localEndPoint = new IPEndPoint(this.ipAddress, 0);
                        // Binding to any local address with port 0 lets the system pick an
                        // ephemeral source port.
                        this.udpClient = new UdpClient(localEndPoint);
                        // If no address was ever set, resolving the null serverHost throws, which
                        // lands in the catch below and marks creation as failed.
                        IPAddress ipv4 = GetFirstIpV4Address(Dns.GetHostAddresses(this.serverHost));
                        if (ipv4 != null)
                        {
                            // Connect fixes the default remote endpoint that the two-argument Send
                            // call in Send depends on.
                            this.udpClient.Connect(ipv4, this.serverPort);
                            return this.udpClient;
                        }
                    }
                }
                catch (Exception)
                {
                    //@ Failed to create socket (maybe no network is connected).
                    if (this.udpClient != null)
                    {
                        this.udpClient.Close();
                        this.udpClient = null;
                    }
                }
                // Reached on every path that returns no client, including a host with no IPv4
                // address.
                this.udpClientCreationFailed = true;
                return null;
            }
        }

        protected UdpClient GetOrCreateUdpClient()
        {
            lock (this.lockObject)
            {
                // The lock is reentrant, so Send can call this while it already holds the lock.
                if (this.udpClient != null)
                    return this.udpClient;
                else
                    return this.CreateUdpClient();
            }
        }

        private static Severity GetSeverity(LoggerEntryType type)
        {
            switch (type)
            {
                case LoggerEntryType.Tsnbp:
                    return Severity.Critical;
                case LoggerEntryType.Error:
                    return Severity.Error;
                case LoggerEntryType.Warning:
                    return Severity.Warning;
                case LoggerEntryType.Info:
                    return Severity.Informational;
                case LoggerEntryType.Debug:
                    return Severity.Debug;
                default:
                    // An unmapped type throws here, before anything is sent.
                    throw new System.ArgumentException("Invalid logger entry type", "type");
            }
        }

        private void Send(Severity severity, string message)
        {
            lock (this.lockObject)
            {
                UdpClient snd = this.GetOrCreateUdpClient();
                if (snd != null)
                {
                    // Priority is the facility times 8 plus the severity: Local0 (16) with Error
                    // (3) gives 16*8+3 = 131, written as <131>.
                    int priority = ((byte)this.facility * 8) + (byte)severity;
                    string myHostName = Environment.MachineName;
                    string myAppName = "MyApplication";
                    byte[] payloadbytes;

                    ProtocolVersion ver = this.Version;
                    if (ver == ProtocolVersion.Rfc5424)
                    {
                        // syslog 'new' protocol implements a structured messages, with headers are encoded as us-ascii (plaintext), 
                        // but payload msg can be encoded as utf-8. checkout more info about rfc5424 protocol under 
                        // https://datatracker.ietf.org/doc/draft-ietf-syslog-protocol/

                        // NOTE: some implementation issues within kiwi-syslog-server versions (at least v8.8 and v9.0.1, on windows), may arise
                        //       as they unnecessarily expects a tab char "\t" after isodatetime char. so if some message(s) are rejected, 
                        //       check out if caused by kiwi limitations.

                        int rfcVersion = 1;
                        // UTC timestamp with whole seconds and a literal Z suffix.
                        string isodatetime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        int processId = Process.GetCurrentProcess().Id;
                        string structData = "-"; //! we don't provide structure payload, so use nil-value ("-")
                        string spacesep = "- "; //? required to concat the "-" structData and utf8-payload

                        //@ precompute payload headers as ascii bytes.
                        string msgheaders = $"<{priority}>{rfcVersion} {isodatetime} {myHostName} {myAppName} {processId} {structData} ";
                        // The header holds PRI, version 1, timestamp, host, app name and process
                        // id, then two '-' nil values (one here, one from spacesep) that fill the
                        // MSGID and STRUCTURED-DATA fields.
                        byte[] msgheaderbytes = Encoding.ASCII.GetBytes(msgheaders);

                        //@ now write headers+payload to stream buffer and finally put the BOM+utf8 encoded message payload.
                        using (var stream = new MemoryStream())
                        {
                            stream.Write(msgheaderbytes, 0, msgheaderbytes.Length);

                            byte[] spacesepbytes = Encoding.UTF8.GetBytes(spacesep);
                            stream.Write(spacesepbytes, 0, spacesepbytes.Length);

                            // The UTF-8 byte order mark tells the receiver that the message bytes
                            // that follow are UTF-8.
                            byte[] utf8bom = Encoding.UTF8.GetPreamble();
                            stream.Write(utf8bom, 0, utf8bom.Length);

                            byte[] msgparambytes = Encoding.UTF8.GetBytes(message);
                            stream.Write(msgparambytes, 0, msgparambytes.Length);

                            payloadbytes = stream.ToArray();
                        }
                    }
                    else
                    {
                        // The BSD-style header uses local time with an abbreviated month name and
                        // no year, then the host and the app name with a colon before the message.
                        string datetime = DateTime.Now.ToString("MMM dd HH:mm:ss");
                        string rawMessage = $"<{priority}>{datetime} {myHostName} {myAppName}: {message}";
                        payloadbytes = this.encoding.GetBytes(rawMessage);
                    }

                    // Each entry becomes one datagram; UDP gives no delivery confirmation, so a
                    // lost packet goes undetected here.
                    snd.Send(payloadbytes, payloadbytes.Length);
                }
                else
                {
                    // Throws when no client is available; Logger ignores exceptions raised by its
                    // loggers.
                    throw new Exception("Syslog client Socket is not connected. Please set the SysLogServerIp property");
                }
            }
        }

        #region ILogger

        public void AddEntry(LogEntry logEntry)
        {
            if (logEntry != null)
            {
                string message;
                // The invariant culture makes numbers and dates in the message look the same
                // whatever the machine's culture is.
                try
                {
                    // For example, the format 'Opened {0}' with 'a.txt' and an IOException whose
                    // message is 'Denied' yields 'Opened a.txt (IOException: Denied)'.
                    if (logEntry.Exception != null)
                    {
                        //! add exception type+message to payload message
                        message = string.Format(CultureInfo.InvariantCulture, "{0} ({1}: {2})"
                                                , string.Format(CultureInfo.InvariantCulture, logEntry.MessageFormat, logEntry.Parameters)
                                                , logEntry.Exception.GetType().Name 
                                                , logEntry.Exception.Message);
                    }
                    else
                    {
                        message = string.Format(CultureInfo.InvariantCulture, logEntry.MessageFormat, logEntry.Parameters);
                    }
                }
                
                catch (Exception ex)
                {
                    // This runs when the format and parameters don't match, such as '{1}' with
                    // only one parameter; the raw format and parameters are sent instead, prefixed
                    // by the exception type, such as FormatException.
                    if (logEntry.Parameters != null)
                    {
                        message = string.Format("{0} during log-entry formatting. Message='{1}', parameters=['{2}']"
                                                    , ex.GetType().Name, logEntry.MessageFormat, String.Join("', '", logEntry.Parameters));
                    }
                    else
                    {
                        message = string.Format("{0} during log-entry formatting. Message='{1}'"
                                                    , ex.GetType().Name, logEntry.MessageFormat);
                    }
                }

                // Exceptions from GetSeverity and Send are not caught here, so they reach the
                // caller of AddEntry.
                this.Send(GetSeverity(logEntry.Type), message);
            }
        }

        #endregion ILogger

        #region Disposable implementation

        /// <summary>
        /// Only the managed UdpClient is released, and only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.lockObject)
                {
                    if (this.udpClient != null)
                    {
                        this.udpClient.Close();
                        this.udpClient = null;
                    }
                }
            }
        }

        #endregion Disposable implementation
    }
}
