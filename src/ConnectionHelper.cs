/*
 * Builds a table of named connection factories from the CONNECTION entries in the application
 * settings. Each entry becomes a WebSocket, HTTP or TCP/IP factory. FindSavedConnection picks the
 * entry whose name matches the user's saved connection name. SaveConnection only records that
 * name, and UpdateConnection only swaps the factory under a name already in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CyleNia.XML;
using CyleNia.EldeLioGUI;
using CyleNia.ServerConnection;

namespace EldeLio
{
    public class ConnectionHelper
    {
        Dictionary<string, IConnectionFactory> _connections = new Dictionary<string, IConnectionFactory>();
        ConfigSettings _userSettings;

        public ConnectionHelper(ConfigSettings userSettings, List<XmlNode> applicationSettings)
        {
            _userSettings = userSettings;
            foreach (XmlNode con in applicationSettings.Node("CONNECTION").Enum())
            {
                IConnectionFactory factory;

                // WEBSOCKET_TUNNEL is tested first, so an entry that sets both tunnel flags gets a
                // WebSocket factory.
                if (con.Property("WEBSOCKET_TUNNEL", false))
                {
                    string url = con.Property("URL", null);
                    factory = new WebSocketConnectionFactory(url);
                }
                else if (con.Property("HTTP_TUNNEL", false))
                {
                    string url = con.Property("URL", null);
                    factory = new HttpConnectionFactory(url);
                }
                else
                {
                    // Plain TCP/IP entries fall back to the GUI environment's default host and
                    // port when HOST_NAME or PORT is absent.
                    string hostName = con.Property("HOST_NAME", GuiEnvironment.DEFAULT_CONECCTION_HOST);
                    int port = con.Property("PORT", GuiEnvironment.DEFAULT_CONECCTION_PORT);
                    factory = new TcpIpConnectionFactory(hostName, port);
                }
                // Entries without TEXT are all stored as "Primary", and a repeated name overwrites
                // the earlier entry, so the last one read wins.
                string name = con.Property("TEXT", "Primary");
                _connections[name] = factory;
            }
        }

        public IConnectionFactory FindSavedConnection()
        {
            string savedName = _userSettings.ConnectionName;
            if (_connections.ContainsKey(savedName))
                return _connections[savedName];
            // When the saved name is not in the table, this returns the first pair the enumeration
            // yields. The loop runs at most once.
            foreach (var kvp in _connections.ToList())
                return kvp.Value;
            return new TcpIpConnectionFactory(GuiEnvironment.DEFAULT_CONECCTION_HOST, GuiEnvironment.DEFAULT_CONECCTION_PORT); //Last ditch, just make something up!
        }

        /// <summary>
        /// Returns the live dictionary, so a caller's changes alter what FindSavedConnection and
        /// UpdateConnection see.
        /// </summary>
        public Dictionary<string, IConnectionFactory> Connections => _connections;

        public void SaveConnection(string name)
        {
            _userSettings.ConnectionName = name;
        }

        public void UpdateConnection(string connectionName, IConnectionFactory connectionFactory)
        {
            // Unknown names are ignored, so this never adds a connection.
            if (_connections.ContainsKey(connectionName))
                _connections[connectionName] = connectionFactory;
        }
    }
}
