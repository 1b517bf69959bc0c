// Stand-in for the maker's user-settings class (CyleNia.EldeLioGUI.ConfigSettings) and ConfigArgs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace CyleNia.EldeLioGUI
{
    /// <summary>
    /// User settings, one section per settings key in the per-user user.config (the file that
    /// ConfigurationManager.OpenExeConfiguration(PerUserRoamingAndLocal) opens), in the
    /// userSettings/ClientSettingsSection format the framework's settings provider uses.
    /// </summary>
    public class ConfigSettings
    {
        public enum LayoutBehavior
        {
            AutoSaveDefault,
            AskToSave,
            DoNotSave
        }

        private readonly string _sectionName;
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ConfigSettings(string settingsKey)
        {
            _sectionName = typeof(ConfigSettings).FullName
                + (string.IsNullOrEmpty(settingsKey) ? "" : "." + XmlConvert.EncodeLocalName(settingsKey));
            try
            {
                ClientSettingsSection section = GetSection(Open(), false);
                if (section != null)
                {
                    foreach (SettingElement element in section.Settings)
                        // Mono writes an empty value as a line break and indentation.
                        _stored[element.Name] = string.IsNullOrWhiteSpace(element.Value?.ValueXml?.InnerText) ? "" : element.Value.ValueXml.InnerText;
                }
            }
            catch (Exception e)
            {
                // A missing or unreadable file means defaults.
                Trace.WriteLine("ConfigSettings: " + e.Message);
            }
        }

        public void Save()
        {
            try
            {
                Configuration config = Open();
                ClientSettingsSection section = GetSection(config, true);
                XmlDocument doc = new XmlDocument();
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    string text = ToText(pair.Value);
                    if (text == null)
                        _stored.Remove(pair.Key);
                    else
                        _stored[pair.Key] = text;
                }
                section.Settings.Clear();
                foreach (KeyValuePair<string, string> pair in _stored)
                {
                    SettingElement element = new SettingElement(pair.Key, SettingsSerializeAs.String);
                    XmlElement value = doc.CreateElement("value");
                    value.InnerText = pair.Value ?? "";
                    element.Value.ValueXml = value;
                    section.Settings.Add(element);
                }
                section.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception e)
            {
                Trace.WriteLine("ConfigSettings.Save: " + e);
            }
        }

        public LayoutBehavior Layouts { get { return Get(LayoutBehavior.AskToSave); } set { Set(value); } }
        public string ConnectionName { get { return Get(""); } set { Set(value); } }
        public string Username { get { return Get(""); } set { Set(value); } }
        /// <summary>The saved login password (LoginWindow's auto-login); not named by src/.</summary>
        public string Password { get { return Get(""); } set { Set(value); } }
        public string SavedLanguage { get { return Get("en-US"); } set { Set(value); } }
        public string ExchangeAgreements { get { return Get(""); } set { Set(value); } }
        public string LightspeedUserName { get { return Get(""); } set { Set(value); } }
        public string LightspeedPassword { get { return Get(""); } set { Set(value); } }
        public string LightspeedAccessToken { get { return Get(""); } set { Set(value); } }
        public string LightspeedAccessTokenSecret { get { return Get(""); } set { Set(value); } }
        public string SocksHost { get { return Get(""); } set { Set(value); } }
        public string SocksUserName { get { return Get(""); } set { Set(value); } }
        public string SocksPassword { get { return Get(""); } set { Set(value); } }
        public int SocksPort { get { return Get(1080); } set { Set(value); } }
        public int SocksVersion { get { return Get(5); } set { Set(value); } }
        public string ExternalLinks { get { return Get(""); } set { Set(value); } }
        public decimal OEPDefaultOrderQuantity { get { return Get(100m); } set { Set(value); } }
        public string OEPDefaultOrderQuantityUnits { get { return Get(""); } set { Set(value); } }
        public int AiAssistantLaunchCount { get { return Get(0); } set { Set(value); } }
        public bool ShowBetaUpgrades { get { return Get(false); } set { Set(value); } }
        public bool UseSmallConfigWindow { get { return Get(false); } set { Set(value); } }
        public bool CSVLogger { get { return Get(false); } set { Set(value); } }
        public bool MuteSounds { get { return Get(false); } set { Set(value); } }
        public bool SnapToGrid { get { return Get(false); } set { Set(value); } }
        public bool SurfingEnabled { get { return Get(false); } set { Set(value); } }
        public bool ShowMilitaryTime { get { return Get(false); } set { Set(value); } }
        public bool LimitAlertAfterHours { get { return Get(false); } set { Set(value); } }
        public bool WarnOnPrivateList { get { return Get(true); } set { Set(value); } }
        public bool LaunchAiAssistantOnStart { get { return Get(false); } set { Set(value); } }
        public bool DisplayEldeLioOnboarding { get { return Get(true); } set { Set(value); } }
        public Size Size { get { return Get(new Size(1000, 80)); } set { Set(value); } }
        /// <summary>Null until a font is chosen.</summary>
        public Font Fonts { get { return Get<Font>(null); } set { Set(value); } }

        /// <summary>Stored as one space-separated string; never null.</summary>
        public IEnumerable<string> UserHashTags
        {
            get { return Get("").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
            set { Set(value == null ? "" : string.Join(" ", value.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()))); }
        }

        public double Commission { get { return Get(0.0); } set { Set(value); } }
        public double Slippage { get { return Get(0.0); } set { Set(value); } }
        public double StartingEquity { get { return Get(100000.0); } set { Set(value); } }
        public int ShareSize { get { return Get(100); } set { Set(value); } }
        public string PositionSizing { get { return Get(""); } set { Set(value); } }
        public string AiPositionSizing { get { return Get(""); } set { Set(value); } }
        public int AiSharesPerTrade { get { return Get(100); } set { Set(value); } }
        public double AiDollarsPerTrade { get { return Get(1000.0); } set { Set(value); } }
        public double AiRiskDollars { get { return Get(100.0); } set { Set(value); } }
        public double MMPositionSize { get { return Get(100.0); } set { Set(value); } }
        public string MMPositionSizingMode { get { return Get(""); } set { Set(value); } }
        public string CommonSymbolListCodes { get { return Get(""); } set { Set(value); } }
        public string OddsMakerColumnConfigType { get { return Get(""); } set { Set(value); } }
        public string RecentSymbolLists { get { return Get(""); } set { Set(value); } }
        public string WebLinkSettings { get { return Get(""); } set { Set(value); } }

        private T Get<T>(T def, [CallerMemberName] string name = null)
        {
            object value;
            if (_values.TryGetValue(name, out value))
                return value == null ? def : (T)value;
            string text;
            if (_stored.TryGetValue(name, out text) && text != null)
            {
                try
                {
                    value = TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                    _values[name] = value;
                    return value == null ? def : (T)value;
                }
                catch
                {
                    // An unreadable value falls back to the default.
                }
            }
            return def;
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            _values[name] = value;
        }

        private static string ToText(object value)
        {
            return value == null ? null : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        private static Configuration Open()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
        }

        private ClientSettingsSection GetSection(Configuration config, bool create)
        {
            ConfigurationSectionGroup group = config.GetSectionGroup("userSettings");
            if (group == null)
            {
                if (!create)
                    return null;
                group = new UserSettingsGroup();
                config.SectionGroups.Add("userSettings", group);
            }
            ClientSettingsSection section = group.Sections[_sectionName] as ClientSettingsSection;
            if (section == null && create)
            {
                section = new ClientSettingsSection();
                section.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                section.SectionInformation.RequirePermission = false;
                group.Sections.Add(_sectionName, section);
            }
            return section;
        }
    }

    public class ConfigArgs : EventArgs
    {
        public ConfigArgs(bool isChecked)
        {
            IsChecked = isChecked;
        }

        public bool IsChecked { get; }
    }
}
