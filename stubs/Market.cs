// Stand-in for the maker's market-data managers: index panel feed (CyleNia.EldeLioGUI) and limit alerts (CyleNia.EldeLioGUI.LimitAlerts).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.ServerConnection;
using System.Linq;
using System.Text;

namespace CyleNia.EldeLioGUI
{
    /// <summary>
    /// Asks the service for the index symbols shown on the menu strip (indices_subscribe) and raises
    /// receiveIndexEvent with them, on the connection thread; a failed request is asked again while subscribed.
    /// </summary>
    public class IndexManager
    {
        public static IndexManager Instance { get; } = new IndexManager();
        public static bool IsSubscribed { get; private set; }

        private IConnectionMaster _connectionMaster;
        private TalkWithServer.CancelToken _subscription;

        public event Action<List<GuiEnvironment.IndicesData>> receiveIndexEvent;

        public void setConnectionMaster(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public void SubscribeToUpdates()
        {
            IsSubscribed = true;
            _connectionMaster?.SendManager.CancelMessage(_subscription);
            _subscription = new TalkWithServer.CancelToken();
            _connectionMaster?.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "indices_subscribe"), IndicesResponse, false, null, _subscription);
        }

        public void UnsubscribeToUpdates()
        {
            IsSubscribed = false;
            _connectionMaster?.SendManager.CancelMessage(_subscription);
            _connectionMaster?.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "indices_unsubscribe"), null);
        }

        private void IndicesResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                if (IsSubscribed)
                    SubscribeToUpdates();
                return;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(body));
            List<GuiEnvironment.IndicesData> indices = document.DocumentElement.SelectNodes("INDEX").Cast<XmlElement>()
                .Select(index => new GuiEnvironment.IndicesData
                {
                    Symbol = index.GetAttribute("SYMBOL"),
                    Order = int.TryParse(index.GetAttribute("ORDER"), out int order) ? order : 0,
                    Hidden = index.GetAttribute("HIDDEN").Equals("true", StringComparison.OrdinalIgnoreCase)
                }).ToList();
            // Each listener on its own: one window's failure does not keep the others from the indices.
            foreach (Action<List<GuiEnvironment.IndicesData>> listener in receiveIndexEvent?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    listener(indices);
                }
                catch (Exception e)
                {
                    Logging.TILogger.Error("receiveIndexEvent", e);
                }
            }
        }
    }
}

namespace CyleNia.EldeLioGUI.LimitAlerts
{
    public class LimitAlertsForm : StandInWindow, ISaveLayout
    {
        public static bool inDemoMode;
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public LimitAlertsForm(IConnectionMaster connectionMaster) : base("Limit Alerts", "")
        {
            AttachLimitAlertsManagerListening();
        }

        public static void RegisterLayout()
        {
            Register("LIMIT_ALERTS", config => new LimitAlertsForm(MainDockForm.ConnectionMaster));
        }

        public void AttachLimitAlertsManagerListening()
        {
            LimitAlertsManager manager = GuiEnvironment.LimitAlertsMessageManager;
            if (manager == null)
                return;
            manager.MessageHandled -= OnMessage;
            manager.MessageHandled += OnMessage;
        }

        private void OnMessage(string type, XmlNode message)
        {
            if (!IsDisposed && IsHandleCreated)
                BeginInvoke((Action)(() => Box.AppendText(type + ": " + message?.OuterXml + Environment.NewLine)));
        }
    }

    public class LimitAlertsGrid
    {
        // The grid is part of its LimitAlertsForm, which registers the rule.
        public static void RegisterLayout()
        {
        }
    }

    /// <summary>
    /// Listens for the service's limit alert messages (limit_alerts_listen, then limit_alert pushes): each
    /// push raises MessageReceived (type, message node) on the connection thread; HandleMessage shows a
    /// message in the open Limit Alerts windows.
    /// </summary>
    public class LimitAlertsManager
    {
        private readonly IConnectionMaster _connectionMaster;

        public LimitAlertsManager(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            connectionMaster.ConnectionBase.PushReceived += OnPush;
        }

        public event Action<string, XmlNode> MessageReceived;

        /// <summary>The windows' side: raised by HandleMessage.</summary>
        internal event Action<string, XmlNode> MessageHandled;

        public bool IsListening { get; private set; }

        public void StartListening()
        {
            _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "limit_alerts_listen"),
                (body, clientId) => IsListening = body != null);
        }

        public void HandleMessage(string type, XmlNode message)
        {
            MessageHandled?.Invoke(type, message);
        }

        private void OnPush(string type, string xml)
        {
            if (type != "limit_alert")
                return;
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            MessageReceived?.Invoke(document.DocumentElement.GetAttribute("TYPE"), document.DocumentElement);
        }
    }
}
