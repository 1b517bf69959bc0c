// Stand-in for the maker's market-data managers: index panel feed (CyleNia.EldeLioGUI) and limit alerts (CyleNia.EldeLioGUI.LimitAlerts).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;

using System.Linq;

namespace CyleNia.EldeLioGUI
{
    public class IndexManager
    {
        public static IndexManager Instance { get; } = new IndexManager();
        public static bool IsSubscribed { get; private set; }

        private IConnectionMaster _connectionMaster;

        public event Action<List<GuiEnvironment.IndicesData>> receiveIndexEvent;

        public void setConnectionMaster(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public void SubscribeToUpdates()
        {
            IsSubscribed = true;
        }

        public void UnsubscribeToUpdates()
        {
            IsSubscribed = false;
        }
    }
}

namespace CyleNia.EldeLioGUI.LimitAlerts
{
    public class LimitAlertsForm : StandInWindow
    {
        public static bool inDemoMode;
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public LimitAlertsForm(IConnectionMaster connectionMaster) : base("Limit Alerts", "")
        {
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
            manager.MessageReceived -= OnMessage;
            manager.MessageReceived += OnMessage;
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

    public class LimitAlertsManager
    {
        private readonly IConnectionMaster _connectionMaster;

        public LimitAlertsManager(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public event Action<string, XmlNode> MessageReceived;

        public bool IsListening { get; private set; }

        public void StartListening()
        {
            IsListening = true;
        }

        public void HandleMessage(string type, XmlNode message)
        {
            MessageReceived?.Invoke(type, message);
        }
    }
}
