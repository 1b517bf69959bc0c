// Stand-in for the vendor's service: the TCP message server and the HTTP endpoints the program reaches by URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using CyleNia.ServerConnection;

namespace StandInServer
{
    public class HttpReply
    {
        public int Status;
        public string ContentType;
        public byte[] Body;

        public HttpReply(int status, string contentType, byte[] body)
        {
            Status = status;
            ContentType = contentType;
            Body = body ?? new byte[0];
        }

        public HttpReply(int status, string contentType, string text) : this(status, contentType, Encoding.UTF8.GetBytes(text ?? ""))
        {
        }
    }

    public class Server : IDisposable
    {
        private class Session
        {
            public TcpClient Client;
            public Stream Stream;
            public volatile string User;        // set while logged in (Good, Expired or Future_Test_Drive)
            public string Status;
            public bool Listening;
            public bool StoredAlertsSent;
            public readonly List<KeyValuePair<long, Dictionary<string, byte[]>>> Held = new List<KeyValuePair<long, Dictionary<string, byte[]>>>();
        }

        private readonly string _data;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Dictionary<string, DateTime> _paid = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Func<HttpListenerRequest, byte[], HttpReply>> _routes = new Dictionary<string, Func<HttpListenerRequest, byte[], HttpReply>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _fileLock = new object();
        private TcpListener _tcp;
        private HttpListener _http;

        public int TcpPort { get; private set; }
        public int HttpPort { get; private set; }

        /// <summary>TCP connections accepted so far.</summary>
        public int Connections { get; private set; }

        /// <summary>Raised with each request's command and subcommand (null when none) as it arrives.</summary>
        public event Action<string, string> Received;

        /// <summary>
        /// A port of 0 takes the one in settings.xml; a negative port (or 0 / none in settings.xml) takes a free port.
        /// </summary>
        public Server(string dataDirectory, int tcpPort = 0, int httpPort = 0)
        {
            _data = Path.GetFullPath(dataDirectory);
            var settings = LoadXml("settings.xml");
            TcpPort = ChoosePort(tcpPort, settings, "TCP_PORT");
            HttpPort = ChoosePort(httpPort, settings, "HTTP_PORT");
            RegisterRoute("GET", "/", (request, body) => new HttpReply(200, "text/html; charset=utf-8", "<html><body><h1>EldeLio stand-in server</h1></body></html>"));
            RegisterRoute("GET", "/cloud", (request, body) =>
            {
                var layout = ReadData("cloud", request.QueryString["code"] + ".xml");
                return layout == null ? new HttpReply(404, "text/plain", "not found") : new HttpReply(200, "text/xml; charset=utf-8", layout);
            });
            HttpRoutes.Register(this, _data);
        }

        private static int ChoosePort(int port, XmlElement settings, string name)
        {
            int configured;
            if (port == 0 && settings != null && int.TryParse(settings.GetAttribute(name), out configured))
            {
                port = configured;
            }
            if (port > 0)
            {
                return port;
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            _tcp = new TcpListener(IPAddress.Loopback, TcpPort);
            _tcp.Start();
            _http = new HttpListener();
            _http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            _http.Start();
            StartThread(AcceptLoop);
            StartThread(HttpLoop);
        }

        private static void StartThread(ThreadStart body)
        {
            new Thread(body) { IsBackground = true }.Start();
        }

        public void RegisterRoute(string method, string path, Func<HttpListenerRequest, byte[], HttpReply> handler)
        {
            lock (_routes)
            {
                _routes[method + " " + path] = handler;
            }
        }

        public void MarkPaid(string user, DateTime nextPayment)
        {
            lock (_paid)
            {
                _paid[user] = nextPayment;
            }
        }

        public void MarkUnpaid(string user)
        {
            lock (_paid)
            {
                _paid.Remove(user);
            }
        }

        public void SendLimitAlert(string user, string type, string innerXml)
        {
            var alert = Element("LIMIT_ALERT", "TYPE", type);
            alert.InnerXml = innerXml;
            foreach (var session in SessionsOf(user).Where(s => s.Listening))
            {
                Push(session, "limit_alert", alert.OuterXml);
            }
        }

        public void Dispose()
        {
            try { _tcp?.Stop(); } catch (Exception) { }
            try { _http?.Close(); } catch (Exception) { }
            lock (_sessions)
            {
                foreach (var session in _sessions)
                {
                    session.Client.Close();
                }
                _sessions.Clear();
            }
        }

        // ---- TCP side ----

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _tcp.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var session = new Session { Client = client, Stream = client.GetStream() };
                lock (_sessions)
                {
                    _sessions.Add(session);
                    Connections++;
                }
                StartThread(() => Serve(session));
            }
        }

        private void Serve(Session session)
        {
            try
            {
                long id;
                Dictionary<string, byte[]> pairs;
                while ((pairs = Wire.ReadFrame(session.Stream, out id)) != null)
                {
                    Handle(session, id, pairs);
                }
            }
            catch (Exception)
            {
                // The connection was closed or sent a broken frame; drop it.
            }
            finally
            {
                lock (_sessions)
                {
                    _sessions.Remove(session);
                }
                session.Client.Close();
            }
        }

        private void Handle(Session session, long id, Dictionary<string, byte[]> pairs)
        {
            var command = Wire.Text(pairs, "command");
            Received?.Invoke(command, Wire.Text(pairs, "subcommand"));
            if (command == "ping")
            {
                Reply(session, id, Utf("pong"));
            }
            else if (command == "login")
            {
                Login(session, id, pairs);
                if (session.User != null)
                {
                    var held = session.Held.ToList();
                    session.Held.Clear();
                    foreach (var request in held)
                    {
                        Run(session, request.Key, request.Value);
                    }
                }
            }
            else if (session.User == null)
            {
                session.Held.Add(new KeyValuePair<long, Dictionary<string, byte[]>>(id, pairs));
            }
            else
            {
                Run(session, id, pairs);
            }
        }

        private void Run(Session session, long id, Dictionary<string, byte[]> pairs)
        {
            var command = Wire.Text(pairs, "command");
            byte[] body;
            try
            {
                body = Answer(session, command, pairs);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("request " + command + " failed: " + e.Message);
                body = null;
            }
            session.Listening |= command == "limit_alerts_listen" && body != null;
            Reply(session, id, body);
            if (command == "limit_alerts_listen")
            {
                if (!session.StoredAlertsSent)
                {
                    session.StoredAlertsSent = true;
                    var stored = LoadXml("users/" + session.User + "/limit_alerts.xml");
                    foreach (var alert in stored == null ? new XmlElement[0] : stored.SelectNodes("LIMIT_ALERT").Cast<XmlElement>())
                    {
                        Push(session, "limit_alert", alert.OuterXml);
                    }
                }
            }
        }

        private void Login(Session session, long id, Dictionary<string, byte[]> pairs)
        {
            var name = Wire.Text(pairs, "username");
            var user = FindUser(name);
            DateTime testDrive;
            var hasTestDrive = user != null && DateTime.TryParse(user.GetAttribute("TEST_DRIVE_START"), CultureInfo.InvariantCulture, DateTimeStyles.None, out testDrive) && testDrive > DateTime.Now;
            string status;
            if (user == null)
            {
                status = "Bad_Username";
            }
            else if (user.GetAttribute("PASSWORD") != Wire.Text(pairs, "password"))
            {
                status = "Bad_Password";
            }
            else if (user.GetAttribute("DEMO") == "true")
            {
                status = "Good";
            }
            else if (hasTestDrive)
            {
                status = "Future_Test_Drive";
            }
            else
            {
                lock (_paid)
                {
                    status = _paid.ContainsKey(name) ? "Good" : "Expired";
                }
            }
            var loggedIn = !status.StartsWith("Bad_");
            if (loggedIn)
            {
                foreach (var older in SessionsOf(name).Where(s => s != session))
                {
                    older.User = null;
                    Push(older, "account_status", AccountStatus("Already_Connected_As_Another_User", user, name));
                }
            }
            session.User = loggedIn ? name : null;
            session.Status = status;
            session.Listening = false;
            session.StoredAlertsSent = false;
            Reply(session, id, Utf(AccountStatus(status, user, name)));
            if (loggedIn)
            {
                // A user without a notifications file has none: every count is zero.
                var notifications = LoadXml("users/" + name + "/notifications.xml") ?? Element("USER_NOTIFICATIONS", "READ", "0", "UNREAD", "0", "REQUIRES_ACK", "0");
                Push(session, "user_notifications", Element("USER_NOTIFICATIONS", "USER_NAME", name,
                    "READ", notifications.GetAttribute("READ"), "UNREAD", notifications.GetAttribute("UNREAD"), "REQUIRES_ACK", notifications.GetAttribute("REQUIRES_ACK")).OuterXml);
            }
        }

        private string AccountStatus(string status, XmlElement user, string name)
        {
            var known = user != null && !status.StartsWith("Bad_");
            var e = Element("ACCOUNT_STATUS", "STATUS", status);
            if (known)
            {
                e.SetAttribute("USER_ID", user.GetAttribute("USER_ID"));
                DateTime next;
                lock (_paid)
                {
                    if (status == "Good" && _paid.TryGetValue(name, out next))
                    {
                        e.SetAttribute("NEXT_PAYMENT", next.ToString("s", CultureInfo.InvariantCulture));
                    }
                }
                var oddsMaker = LoadXml("authorizations.xml")?.SelectNodes("SERVICE").Cast<XmlElement>().FirstOrDefault(s => s.GetAttribute("NAME") == "ODDSMAKER");
                e.SetAttribute("ODDSMAKER", oddsMaker != null && Authorized(oddsMaker, name, status) ? "1" : "0");
                if (status == "Future_Test_Drive")
                {
                    e.SetAttribute("TEST_DRIVE_START", DateTime.Parse(user.GetAttribute("TEST_DRIVE_START"), CultureInfo.InvariantCulture).ToString("s", CultureInfo.InvariantCulture));
                }
            }
            e.SetAttribute("IS_DEMO", known && user.GetAttribute("DEMO") == "true" ? "1" : "0");
            return e.OuterXml;
        }

        private static bool Authorized(XmlElement service, string user, string status)
        {
            var users = service.GetAttribute("USERS");
            return status == "Good" && (users == "*" || users.Split(',').Any(u => u.Trim() == user));
        }

        private byte[] Answer(Session session, string command, Dictionary<string, byte[]> pairs)
        {
            var sub = Wire.Text(pairs, "subcommand");
            switch (command)
            {
                case "download":
                    return Wire.Text(pairs, "location") == "/Misc/" ? ReadData("Misc", Wire.Text(pairs, "file")) : null;
                case "perms_command" when sub == "get_eldelio_settings":
                    var settings = ReadData("", "global_settings.xml");
                    return settings == null ? null : Utf(Element("RESULT", "content", Encoding.UTF8.GetString(settings)).OuterXml);
                case "perms_command" when sub == "perms_is_authorized":
                    var root = LoadXml("authorizations.xml");
                    if (root == null)
                    {
                        return null;
                    }
                    var services = root.SelectNodes("SERVICE").Cast<XmlElement>().ToList();
                    var result = Element("RESULT", "count", services.Count.ToString(CultureInfo.InvariantCulture));
                    for (var i = 0; i < services.Count; i++)
                    {
                        result.SetAttribute("service" + i, services[i].GetAttribute("NAME"));
                        result.SetAttribute("authorized" + i, Authorized(services[i], session.User, session.Status) ? "1" : "0");
                    }
                    result.SetAttribute("white_label", root.GetAttribute("WHITE_LABEL"));
                    return Utf(result.OuterXml);
                case "misc_command" when sub == "get_default_layout":
                    var code = ReadData("users/" + session.User, "default_layout_code.txt");
                    var share = Element("API", "share_code", code == null ? "" : Encoding.UTF8.GetString(code).Trim());
                    return Utf("<RESULT>" + share.OuterXml + "</RESULT>");
                case "user_file_load":
                    return ReadData("users/" + session.User, Wire.Text(pairs, "name")) ?? new byte[0];
                case "cloud_save":
                    var layout = Wire.Text(pairs, "layout");
                    if (layout == null)
                    {
                        return null;
                    }
                    var newCode = Guid.NewGuid().ToString("N").Substring(0, 12);
                    lock (_fileLock)
                    {
                        Directory.CreateDirectory(Path.Combine(_data, "cloud"));
                        File.WriteAllText(Path.Combine(_data, "cloud", newCode + ".xml"), layout, new UTF8Encoding(false));
                    }
                    return Utf(Element("RESULT", "CODE", newCode, "LINK", "http://127.0.0.1:" + HttpPort + "/cloud?code=" + newCode).OuterXml);
                case "cloud_import":
                    var text = ReadData("cloud", Wire.Text(pairs, "code") + ".xml");
                    if (text == null)
                    {
                        return Utf(Element("RESULT", "ERROR", "not found").OuterXml);
                    }
                    var holder = Element("LAYOUT", "CLEAR_PREVIOUS", "true", "FILL_SCREEN", "false");
                    holder.InnerText = Encoding.UTF8.GetString(text);
                    return Utf("<RESULT>" + holder.OuterXml + "</RESULT>");
                case "use_case":
                    lock (_fileLock)
                    {
                        File.AppendAllText(Path.Combine(_data, "use_case.log"),
                            DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + "\t" + session.User + "\t" + Wire.Text(pairs, "name") + Environment.NewLine);
                    }
                    return Utf("OK");
                case "general_info":
                    return ReadData("", "general_info.xml");
                case "holidays":
                    return ReadData("", "holidays.xml");
                case "indices_subscribe":
                    return ReadData("", "indices.xml");
                case "indices_unsubscribe":
                case "limit_alerts_listen":
                    return Utf("OK");
                default:
                    return null;
            }
        }

        private List<Session> SessionsOf(string user)
        {
            lock (_sessions)
            {
                return _sessions.Where(s => s.User != null && s.User == user).ToList();
            }
        }

        private static void Reply(Session session, long id, byte[] body)
        {
            var pairs = new Dictionary<string, byte[]>();
            if (body != null)
            {
                pairs["body"] = body;
            }
            Send(session, id, pairs);
        }

        private static void Push(Session session, string type, string xml)
        {
            Send(session, 0, new Dictionary<string, byte[]> { { "push", Utf(type) }, { "xml", Utf(xml) } });
        }

        private static void Send(Session session, long id, Dictionary<string, byte[]> pairs)
        {
            try
            {
                Wire.WriteFrame(session.Stream, id, pairs);
            }
            catch (Exception)
            {
                session.Client.Close();
            }
        }

        // ---- HTTP side ----

        private void HttpLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => ServeHttp(context));
            }
        }

        private void ServeHttp(HttpListenerContext context)
        {
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                Func<HttpListenerRequest, byte[], HttpReply> handler;
                lock (_routes)
                {
                    _routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out handler);
                }
                var reply = handler == null ? new HttpReply(404, "text/plain", "not found") : handler(context.Request, body.ToArray());
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                // An HTTP/1.0 reply ends with the connection (Mono's client frees a connection only then).
                if (context.Request.ProtocolVersion == HttpVersion.Version10) context.Response.KeepAlive = false; else context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("http " + context.Request.Url + " failed: " + e.Message);
                try { context.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        // ---- data files ----

        private byte[] ReadData(string folder, string file)
        {
            if (string.IsNullOrEmpty(file) || file != Path.GetFileName(file))
            {
                return null;
            }
            var path = Path.Combine(_data, folder, file);
            lock (_fileLock)
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
        }

        internal XmlElement FindUser(string name)
        {
            return LoadXml("users.xml")?.SelectNodes("USER").Cast<XmlElement>().FirstOrDefault(u => u.GetAttribute("NAME") == name);
        }

        internal XmlElement LoadXml(string relativePath)
        {
            var path = Path.Combine(_data, relativePath);
            var document = new XmlDocument();
            lock (_fileLock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                document.Load(path);
            }
            return document.DocumentElement;
        }

        private static XmlElement Element(string name, params string[] attributes)
        {
            var e = new XmlDocument().CreateElement(name);
            for (var i = 0; i + 1 < attributes.Length; i += 2)
            {
                e.SetAttribute(attributes[i], attributes[i + 1]);
            }
            return e;
        }

        private static byte[] Utf(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Arguments: [data folder] [tcp port] [http port]; the folder defaults to Data beside the exe, the ports to settings.xml
        /// (a negative port picks a free one). Runs until killed or until standard input reaches its end.
        /// </summary>
        public static int Main(string[] args)
        {
            var data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            var tcp = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
            var http = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 0;
            using (var server = new Server(data, tcp, http))
            {
                server.Start();
                Console.WriteLine("listening tcp=" + server.TcpPort + " http=" + server.HttpPort);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    try
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
                Console.WriteLine("stopping");
            }
            return 0;
        }
    }
}
