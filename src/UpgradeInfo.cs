/*
 * Compares this build's version number, from the UPGRADE_INFO config, with the production and beta
 * versions in a file downloaded from the server. Each comparison yields a State.
 * RequestVersionInfo sends the download request, and the byte-reply callback extracts the
 * UPGRADE_INFO node. That callback hands the update to the control through BeginInvokeIfRequired,
 * which stores both states and the upgrade URL and then raises NewInfoAvailable. Until a reply is
 * applied, both states hold Unknown, the enum's zero value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using CyleNia.ServerConnection;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.XML;

namespace EldeLio
{
    public class UpgradeInfo
    {
        public enum State
        {
            Unknown,
            NeedUpgrade,
            UpToDate,
            Ahead,
        }

        /// <summary>
        /// Any value without its own case, including Unknown, yields "Unknown".
        /// </summary>
        public static string ToString(State state)
        {
            switch (state)
            {
                case State.NeedUpgrade:
                    return "An upgrade is available.";
                case State.UpToDate:
                    return "This software is up to date.";
                case State.Ahead:
                    return "This software is ahead of the recommended version.";
                default:
                    return "Unknown";
            }
        }

        private readonly long _currentVersion;
        private readonly string _remoteInfo;
        private readonly Control _control;
        private readonly ISendManager _sendManager;

        public State ProductionState { get; private set; }
        public State BetaState { get; private set; }
        public string UpgradeUrl { get; private set; }

        public event Action NewInfoAvailable;

        public UpgradeInfo(Control control, ISendManager sendManager, List<XmlNode> appConfigNode)
        {
            _control = control;
            _sendManager = sendManager;
            var node = appConfigNode.Node("UPGRADE_INFO").Select();
            _currentVersion = node.Property("IVERSION", 0L);
            _remoteInfo = node.Property("REMOTE_INFO", null);
        }

        /// <summary>
        /// A missing REMOTE_INFO or an IVERSION that is absent or not positive leaves nothing to
        /// compare, so no request is sent.
        /// </summary>
        public bool MissingBasicInfo => _remoteInfo == null || _currentVersion <= 0;

        public void RequestVersionInfo()
        {
            if (MissingBasicInfo)
                return;
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "download", "location", "/Misc/", "file", _remoteInfo), VersionResponse);
        }

        private void VersionResponse(byte[] body, object clientId)
        {
            // Reads UPGRADE_INFO under the reply's first node. If that is null, no state changes
            // and no event fires.
            XmlNode node = XmlHelper.Get(body).Node(0).Node("UPGRADE_INFO");
            if (node != null)
                _control.BeginInvokeIfRequired(() => VersionResponse(node));
        }

        private State GetState(XmlNode node, string name)
        {
            // Example with current version 500: remote 600 gives NeedUpgrade, 500 gives UpToDate,
            // 400 gives Ahead, and a missing or zero value gives Unknown.
            long remoteVersion = node.Property(name, 0L);
            if (remoteVersion <= 0)
                return State.Unknown;
            if (remoteVersion > _currentVersion)
                return State.NeedUpgrade;
            if (remoteVersion == _currentVersion)
                return State.UpToDate;
            return State.Ahead;
        }

        private void VersionResponse(XmlNode node)
        {
            if (node == null)
                return;
            // Both states and the URL are replaced before the event, so handlers read a matching
            // set.
            BetaState = GetState(node, "BETA_VERSION");
            ProductionState = GetState(node, "PRODUCTION_VERSION");
            UpgradeUrl = node.Property("ACTION", null);
            NewInfoAvailable?.Invoke();
        }
    }
}
