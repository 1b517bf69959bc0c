// Stand-in for the maker's server connection library (CyleNia.ServerConnection).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CyleNia.ServerConnection
{
    /// <summary>Describes where the service is; a ConnectionBase connects through it.</summary>
    public interface IConnectionFactory
    {
        /// <summary>Opens a new connection carrying Wire frames; throws when the service can't be reached.</summary>
        Stream Connect();
    }

    public class TcpIpConnectionFactory : IConnectionFactory
    {
        public TcpIpConnectionFactory(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }

        public Stream Connect() => Open(Host, Port);

        /// <summary>Equal when they reach the same host and port.</summary>
        public override bool Equals(object obj) => obj is TcpIpConnectionFactory other && other.Host == Host && other.Port == Port;

        public override int GetHashCode() => (Host + ":" + Port).GetHashCode();

        internal static Stream Open(string host, int port)
        {
            var client = new TcpClient { NoDelay = true };
            try
            {
                if (!client.ConnectAsync(host, port).Wait(10000))
                {
                    throw new TimeoutException("Connecting to " + host + ":" + port + " timed out.");
                }
                return client.GetStream();
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }

    /// <summary>Stands in for the HTTP tunnel: the same frames over TCP to the URL's host and port.</summary>
    public class HttpConnectionFactory : IConnectionFactory
    {
        public HttpConnectionFactory(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public Stream Connect() => TcpIpConnectionFactory.Open(new Uri(Url).Host, new Uri(Url).Port);

        public override bool Equals(object obj) => obj is HttpConnectionFactory other && other.Url == Url;

        public override int GetHashCode() => (Url ?? "").GetHashCode();
    }

    /// <summary>Stands in for the WebSocket tunnel: the same frames over TCP to the URL's host and port.</summary>
    public class WebSocketConnectionFactory : IConnectionFactory
    {
        public WebSocketConnectionFactory(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public Stream Connect() => TcpIpConnectionFactory.Open(new Uri(Url).Host, new Uri(Url).Port);

        public override bool Equals(object obj) => obj is WebSocketConnectionFactory other && other.Url == Url;

        public override int GetHashCode() => (Url ?? "").GetHashCode();
    }

    public class TalkWithServer
    {
        /// <summary>A reply to one message; a null body means the request failed.</summary>
        public delegate void Response(byte[] body, object clientId);

        /// <summary>Given with a message; once Cancelled, the message's reply is not delivered.</summary>
        public class CancelToken
        {
            public bool Cancelled { get; set; }
        }

        /// <summary>Name, value, name, value ...: each value's ToString() as UTF-8 (a null value stays null).</summary>
        public static Dictionary<string, byte[]> CreateMessage(params object[] nameValuePairs)
        {
            if (nameValuePairs.Length % 2 != 0)
            {
                throw new ArgumentException("Names and values must come in pairs.", nameof(nameValuePairs));
            }
            var message = new Dictionary<string, byte[]>();
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                object value = nameValuePairs[i + 1];
                message[nameValuePairs[i].ToString()] = value == null ? null : Encoding.UTF8.GetBytes(value.ToString());
            }
            return message;
        }
    }

    /// <summary>SOCKS proxy settings, kept as given (no proxy is used by the stand-in).</summary>
    public class TcpIpConnection
    {
        public static string SocksUsername;
        public static string SocksPassword;
        public static string SocksAddress;
        public static int SocksPort;

        public static int SocksVersion { get; private set; }

        public static void SetSocksVersion(int version)
        {
            SocksVersion = version;
        }
    }

    public static class ServerFormats
    {
        public static DateTime Now => DateTime.Now;
    }

    /// <summary>
    /// The program's link to the service, made through ConnectionFactory. A background thread connects
    /// (retrying every 2 s while the service is down), reads frames, hands replies to the send manager and
    /// raises PushReceived for pushes. Events are raised on that thread. Setting ConnectionFactory drops the
    /// current connection and connects through the new one; null leaves it disconnected.
    /// </summary>
    public class ConnectionBase
    {
        private const int RetryMilliseconds = 2000;
        private readonly object _lock = new object();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private IConnectionFactory _factory;
        private volatile Stream _stream;
        private Thread _thread;

        public IConnectionFactory ConnectionFactory
        {
            get { return _factory; }
            set
            {
                lock (_lock)
                {
                    _factory = value;
                    if (_thread == null && value != null)
                    {
                        _thread = new Thread(Run) { IsBackground = true, Name = "ConnectionBase" };
                        _thread.Start();
                    }
                }
                Reconnect();
            }
        }

        public bool IsConnected => _stream != null;

        /// <summary>Server pushes: (type, xml text), e.g. ("limit_alert", "&lt;LIMIT_ALERT TYPE=...&gt;"). Raised on the connection thread.</summary>
        public event Action<string, string> PushReceived;

        internal event Action Connected;
        internal event Action Disconnected;
        internal event Action<long, byte[]> ReplyReceived;

        /// <summary>Drops the current connection (if any); the connection thread connects again at once.</summary>
        public void Reconnect()
        {
            Stream stream;
            lock (_lock)
            {
                stream = _stream;
            }
            stream?.Close();
            _wake.Set();
        }

        /// <summary>Writes one frame; false when there is no connection or the write failed.</summary>
        internal bool Send(long id, Dictionary<string, byte[]> pairs)
        {
            Stream stream = _stream;
            if (stream == null)
            {
                return false;
            }
            try
            {
                Wire.WriteFrame(stream, id, pairs);
                return true;
            }
            catch (Exception)
            {
                lock (_lock)
                {
                    if (_stream == stream)
                    {
                        _stream = null;
                    }
                }
                stream.Close();
                return false;
            }
        }

        private void Run()
        {
            while (true)
            {
                IConnectionFactory factory = _factory;
                Stream stream = null;
                try
                {
                    stream = factory?.Connect();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ConnectionBase: connect failed: " + e.Message);
                }
                if (stream == null)
                {
                    _wake.WaitOne(factory == null ? Timeout.Infinite : RetryMilliseconds);
                    continue;
                }
                lock (_lock)
                {
                    if (factory != _factory)
                    {
                        stream.Close();
                        continue;
                    }
                    _stream = stream;
                    _wake.Reset();
                }
                Guard(() => Connected?.Invoke());
                try
                {
                    long id;
                    Dictionary<string, byte[]> frame;
                    while ((frame = Wire.ReadFrame(stream, out id)) != null)
                    {
                        byte[] body;
                        frame.TryGetValue("body", out body);
                        Guard(() =>
                        {
                            if (id != 0)
                            {
                                ReplyReceived?.Invoke(id, body);
                            }
                            else
                            {
                                PushReceived?.Invoke(Wire.Text(frame, "push"), Wire.Text(frame, "xml"));
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ConnectionBase: connection lost: " + e.Message);
                }
                lock (_lock)
                {
                    _stream = null;
                }
                stream.Close();
                Guard(() => Disconnected?.Invoke());
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.WriteLine("ConnectionBase: handler failed: " + e);
            }
        }
    }
}
