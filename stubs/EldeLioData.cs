// Stand-in for the maker's data library (CyleNia.EldeLioData, .Interfaces, .Configuration).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.ServerConnection;

namespace CyleNia.EldeLioData.Interfaces
{
    public interface IConnectionMaster
    {
        LoginManager LoginManager { get; }
        PingManager PingManager { get; }
        ConnectionBase ConnectionBase { get; }
        ISendManager SendManager { get; }
    }

    public interface ISendManager
    {
        /// <summary>
        /// Sends message; handler gets the reply body (null = failed) and clientId. The flag is
        /// always false in the program.
        /// </summary>
        void SendMessage(Dictionary<string, byte[]> message, TalkWithServer.Response handler, bool flag = false,
            object clientId = null, TalkWithServer.CancelToken cancelToken = null);

        void CancelMessage(TalkWithServer.CancelToken cancelToken);
    }
}

namespace CyleNia.EldeLioData.Configuration
{
    public enum ConfigurationType
    {
        Alert,
        TopList,
        RealTimeStockRace
    }
}

namespace CyleNia.EldeLioData
{
    public class ConnectionMaster : IConnectionMaster
    {
        public ConnectionMaster()
        {
            ConnectionBase = new ConnectionBase();
            var sendManager = new SendManager(ConnectionBase);
            SendManager = sendManager;
            LoginManager = new LoginManager(ConnectionBase, sendManager);
            PingManager = new PingManager(ConnectionBase, sendManager);
            HolidayManager.Instance().SendManager = sendManager;
        }

        public LoginManager LoginManager { get; }
        public PingManager PingManager { get; }
        public ConnectionBase ConnectionBase { get; }
        public ISendManager SendManager { get; }

        /// <summary>Server pushes (type, xml), raised on the connection thread; same as ConnectionBase.PushReceived.</summary>
        public event Action<string, string> PushReceived
        {
            add { ConnectionBase.PushReceived += value; }
            remove { ConnectionBase.PushReceived -= value; }
        }
    }

    /// <summary>
    /// Numbers each message, sends it (or queues it until the connection is up) and calls its Response on
    /// the connection thread with the reply body; with null when the reply has none or the connection
    /// drops first. A cancelled message's Response is never called.
    /// </summary>
    public class SendManager : ISendManager
    {
        private class Pending
        {
            public long Id;
            public Dictionary<string, byte[]> Message;
            public TalkWithServer.Response Handler;
            public object ClientId;
            public TalkWithServer.CancelToken Token;
            public bool Sent;
        }

        private readonly object _lock = new object();
        private readonly SortedDictionary<long, Pending> _pending = new SortedDictionary<long, Pending>();
        private readonly ConnectionBase _connection;
        private long _lastId;

        public SendManager(ConnectionBase connectionBase)
        {
            _connection = connectionBase;
            _connection.Connected += SendQueued;
            _connection.Disconnected += FailSent;
            _connection.ReplyReceived += Reply;
        }

        public void SendMessage(Dictionary<string, byte[]> message, TalkWithServer.Response handler, bool flag = false,
            object clientId = null, TalkWithServer.CancelToken cancelToken = null)
        {
            if (cancelToken != null && cancelToken.Cancelled)
            {
                return;
            }
            var pending = new Pending { Message = message, Handler = handler, ClientId = clientId, Token = cancelToken };
            lock (_lock)
            {
                pending.Id = ++_lastId;
                _pending.Add(pending.Id, pending);
            }
            Transmit(pending);
        }

        public void CancelMessage(TalkWithServer.CancelToken cancelToken)
        {
            if (cancelToken == null)
            {
                return;
            }
            cancelToken.Cancelled = true;
            lock (_lock)
            {
                foreach (var pending in _pending.Values.Where(p => p.Token == cancelToken).ToList())
                {
                    _pending.Remove(pending.Id);
                }
            }
        }

        private void Transmit(Pending pending)
        {
            while (true)
            {
                lock (_lock)
                {
                    if (pending.Sent || !_pending.ContainsKey(pending.Id))
                    {
                        return;
                    }
                    pending.Sent = true;
                }
                if (_connection.Send(pending.Id, pending.Message))
                {
                    return;
                }
                lock (_lock)
                {
                    pending.Sent = false;
                }
                if (!_connection.IsConnected)
                {
                    return;
                }
            }
        }

        private void SendQueued()
        {
            List<Pending> queued;
            lock (_lock)
            {
                queued = _pending.Values.Where(p => !p.Sent).ToList();
            }
            queued.ForEach(Transmit);
        }

        private void FailSent()
        {
            List<Pending> failed;
            lock (_lock)
            {
                failed = _pending.Values.Where(p => p.Sent).ToList();
                failed.ForEach(p => _pending.Remove(p.Id));
            }
            failed.ForEach(p => Deliver(p, null));
        }

        private void Reply(long id, byte[] body)
        {
            Pending pending;
            lock (_lock)
            {
                if (_pending.TryGetValue(id, out pending))
                {
                    _pending.Remove(id);
                }
            }
            if (pending != null)
            {
                Deliver(pending, body);
            }
        }

        private static void Deliver(Pending pending, byte[] body)
        {
            if (pending.Handler == null || (pending.Token != null && pending.Token.Cancelled))
            {
                return;
            }
            try
            {
                pending.Handler(body, pending.ClientId);
            }
            catch (Exception e)
            {
                Trace.WriteLine("SendManager: response handler failed: " + e);
            }
        }
    }

    public delegate void AccountStatusUpdateHandler(LoginManager source, AccountStatusArgs args);

    public delegate void UserNotificationsUpdateHandler(LoginManager source, UserNotificationsArgs args);

    public delegate void PingUpdateHandler(TimeSpan pingTime);

    public enum AccountStatus
    {
        Please_Wait,
        Good,
        Bad_Username,
        Bad_Password,
        Expired,
        Already_Connected_As_Another_User,
        Future_Test_Drive,
        Active,
        /// <summary>The same value as Good: a login the service accepted in full.</summary>
        LoggedIn = Good
    }

    public enum TopListSortType
    {
        None,
        Gainers,
        Losers,
        Volume
    }

    public class AccountStatusArgs
    {
        public AccountStatus accountStatus;
        public DateTime? nextPayment;
        public int oddsmakerAvailable;
        public DateTime? testDriveStartDate;
        public int userId;
    }

    public class UserNotificationsArgs
    {
        public string userName;
        public int readCount;
        public int unreadCount;
        public int requiresAcknowledgementCount;
    }

    /// <summary>
    /// Logs in on every (re)connect once Username is set, even to "" (changing the credentials logs in again),
    /// and reports the account status and user notifications the service sends. The answer to new credentials
    /// is always reported; a re-login after a reconnect, and a push, only when the status changed. A dropped
    /// or reset link reports Please_Wait. Events come on the connection thread.
    /// </summary>
    public class LoginManager
    {
        private readonly ConnectionBase _connection;
        private readonly ISendManager _sendManager;
        private readonly Timer _loginTimer;
        private string _username;
        private string _password;
        private int _loginNumber;
        private bool _reportNext;
        private AccountStatus? _reported;

        internal LoginManager(ConnectionBase connection, ISendManager sendManager)
        {
            _connection = connection;
            _sendManager = sendManager;
            _loginTimer = new Timer(state => SendLogin());
            connection.Connected += SendLogin;
            connection.Disconnected += ReportPleaseWait;
            connection.PushReceived += OnPush;
        }

        public event AccountStatusUpdateHandler AccountStatusUpdate;
        public event UserNotificationsUpdateHandler UserNotificationsUpdate;

        public string VendorId { internal get; set; }

        public string Username
        {
            get { return _username; }
            set { _username = value; IsDemo = DemoLogin.Equals(value, StringComparison.OrdinalIgnoreCase); LoginSoon(); }
        }

        /// <summary>The service's free demo login; IsDemo follows it until the service answers.</summary>
        private const string DemoLogin = "DEMO";

        public string Password
        {
            internal get { return _password; }
            set { _password = value; LoginSoon(); }
        }

        public bool IsDemo { get; private set; }
        public AccountStatus AccountStatus { get; private set; } = AccountStatus.Please_Wait;

        /// <summary>Drops and reopens the connection; Please_Wait until the new login is answered.</summary>
        public void HardReset()
        {
            Interlocked.Increment(ref _loginNumber);
            ReportPleaseWait();
            _connection.Reconnect();
        }

        // Username and Password are set one after the other: one login for both, and no answer to an
        // older login counts.
        private void LoginSoon()
        {
            Interlocked.Increment(ref _loginNumber);
            _reportNext = true;
            if (_connection.IsConnected)
            {
                _loginTimer.Change(50, Timeout.Infinite);
            }
        }

        private void SendLogin()
        {
            if (_username == null)
            {
                return;
            }
            int number = Interlocked.Increment(ref _loginNumber);
            var message = TalkWithServer.CreateMessage("command", "login", "vendor_id", VendorId ?? "",
                "username", _username, "password", _password ?? "");
            _sendManager.SendMessage(message, (body, clientId) =>
            {
                // Only the answer to the latest login counts.
                if (body != null && number == Volatile.Read(ref _loginNumber))
                {
                    ReportAccountStatus(Encoding.UTF8.GetString(body), true);
                }
            });
        }

        // The link is down or being reset: the program hears Please_Wait once, and the next login's answer again.
        private void ReportPleaseWait()
        {
            AccountStatus = AccountStatus.Please_Wait;
            if (_reported.HasValue && _reported != AccountStatus.Please_Wait)
            {
                _reported = AccountStatus.Please_Wait;
                AccountStatusUpdate?.Invoke(this, new AccountStatusArgs { accountStatus = AccountStatus.Please_Wait });
            }
        }

        private void OnPush(string type, string xml)
        {
            if (type == "account_status")
            {
                ReportAccountStatus(xml, false);
            }
            else if (type == "user_notifications")
            {
                XmlElement root = Parse(xml);
                UserNotificationsUpdate?.Invoke(this, new UserNotificationsArgs
                {
                    userName = root.GetAttribute("USER_NAME"),
                    readCount = Int(root, "READ"),
                    unreadCount = Int(root, "UNREAD"),
                    requiresAcknowledgementCount = Int(root, "REQUIRES_ACK")
                });
            }
        }

        private void ReportAccountStatus(string xml, bool loginAnswer)
        {
            XmlElement root = Parse(xml);
            AccountStatus status;
            if (!Enum.TryParse(root.GetAttribute("STATUS"), out status))
            {
                status = AccountStatus.Please_Wait;
            }
            var args = new AccountStatusArgs
            {
                accountStatus = status,
                userId = Int(root, "USER_ID"),
                nextPayment = Date(root, "NEXT_PAYMENT"),
                oddsmakerAvailable = Int(root, "ODDSMAKER"),
                testDriveStartDate = Date(root, "TEST_DRIVE_START")
            };
            IsDemo = root.GetAttribute("IS_DEMO") == "1";
            AccountStatus = status;
            if ((loginAnswer && _reportNext) || status != _reported)
            {
                _reportNext &= !loginAnswer;
                _reported = status;
                AccountStatusUpdate?.Invoke(this, args);
            }
        }

        private static XmlElement Parse(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        private static int Int(XmlElement element, string name)
        {
            int value;
            return int.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static DateTime? Date(XmlElement element, string name)
        {
            DateTime value;
            return DateTime.TryParse(element.GetAttribute(name), CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : (DateTime?)null;
        }
    }

    /// <summary>Pings the service every 5 s while connected (and on each connect) and reports the round trip.</summary>
    public class PingManager
    {
        private readonly ConnectionBase _connection;
        private readonly ISendManager _sendManager;
        private readonly Timer _timer;

        internal PingManager(ConnectionBase connection, ISendManager sendManager)
        {
            _connection = connection;
            _sendManager = sendManager;
            connection.Connected += Ping;
            _timer = new Timer(state => Ping(), null, 5000, 5000);
        }

        public event PingUpdateHandler PingUpdate;

        private void Ping()
        {
            if (!_connection.IsConnected)
            {
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "ping"), (body, clientId) =>
            {
                if (body != null)
                {
                    PingUpdate?.Invoke(watch.Elapsed);
                }
            });
        }
    }

    public class GlobalDataSettings
    {
        public static string DockPanelInstructionsURL;
        public static string DockPanelInstructionsTitle;

        /// <summary>Reads DOCK_PANEL_INSTRUCTIONS/@URL and @TITLE from a global settings block; later blocks win.</summary>
        public static void LoadGlobalSettings(XmlNode globalSettings)
        {
            if (!(globalSettings?.SelectSingleNode("DOCK_PANEL_INSTRUCTIONS") is XmlElement instructions))
            {
                return;
            }
            if (instructions.HasAttribute("URL"))
            {
                DockPanelInstructionsURL = instructions.GetAttribute("URL");
            }
            if (instructions.HasAttribute("TITLE"))
            {
                DockPanelInstructionsTitle = instructions.GetAttribute("TITLE");
            }
        }
    }

    public class HolidayManager
    {
        private static readonly HolidayManager _instance = new HolidayManager();
        private byte[] _holidays;

        public static HolidayManager Instance()
        {
            return _instance;
        }

        internal ISendManager SendManager { get; set; }

        public void RequestHolidays()
        {
            SendManager?.SendMessage(TalkWithServer.CreateMessage("command", "holidays"), (body, clientId) =>
            {
                if (body != null)
                {
                    _holidays = body;
                }
            });
        }
    }

    public class MarketHoursSettingsModel
    {
        public static void Initialize()
        {
        }
    }

    public class TIUserSession
    {
        public static string UserName { get; set; }
    }

    public class GeneralInfo
    {
        private DateTime? _lastGoodResponse;

        /// <summary>Time since the last non-null reply; TimeSpan.MaxValue before any.</summary>
        public TimeSpan LastGoodResponseAge => _lastGoodResponse.HasValue ? DateTime.Now - _lastGoodResponse.Value : TimeSpan.MaxValue;

        public void RequestNow(ISendManager sendManager)
        {
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "general_info"), (body, clientId) =>
            {
                if (body != null)
                {
                    _lastGoodResponse = DateTime.Now;
                }
            });
        }
    }
}
