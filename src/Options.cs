/*
 * Builds a dialog whose five tab pages are made in code, and moves values between their controls
 * and three stores: a ConfigSettings instance, the static GuiEnvironment state and the connection
 * objects passed in. The constructor fills the connection list and stores the upgrade info before
 * its first LoadSettings call, because LoadSettings looks up the current connection factory in
 * that list. Apply compares each control with the stored value and tells open forms or the
 * delegates on ConfigWindow and GuiEnvironment only of values that differ. The Social page is
 * added like the others and is later removed or put back by
 * UpdateSocialNetworkConnectionsVisibility.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;

namespace EldeLio
{
    /// <summary>
    /// Tools > Options. The controls are loaded from the settings each time the dialog is shown;
    /// OK writes them back (and saves the settings), Cancel or closing the window changes nothing.
    /// One instance is kept by MainForm and shown again and again.
    /// </summary>
    public class Options : Form
    {
        /// <summary>
        /// Not readonly: UpdateConnection replaces this pair, and LoadSettings and Apply compare
        /// list entries with this object's current ConnectionBase.ConnectionFactory.
        /// </summary>
        private IConnectionMaster _connectionMaster;
        private ConnectionHelper _connectionHelper;
        private readonly ConfigSettings _settings;
        /// <summary>
        /// Null until UpdateUpgradeInfo gets one; ShowUpgradeState then shows the Unknown state.
        /// </summary>
        private UpgradeInfo _upgradeInfo;

        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill, Name = "tabs" };
        /// <summary>
        /// Kept so the page can be removed from _tabs and added again; TabPages.Add appends, so a
        /// page that is added again always goes last.
        /// </summary>
        private readonly TabPage _socialPage;
        private readonly ListBox _connections = new ListBox { Name = "connections", Width = 300, Height = 120 };
        /// <summary>
        /// DropDownList lets the user pick only list items, so SelectedItem is a FontCbo or null.
        /// </summary>
        private readonly ComboBox _fonts = new ComboBox { Name = "fonts", Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox _surfing = Box("surfing", "Enable Idea Surfing");
        private readonly CheckBox _betaUpgrades = Box("betaUpgrades", "Show beta upgrades");
        private readonly CheckBox _csvLogger = Box("csvLogger", "CSV logger");
        private readonly CheckBox _smallConfigWindow = Box("smallConfigWindow", "Use the small config window");
        private readonly CheckBox _snapToGrid = Box("snapToGrid", "Snap windows to grid");
        private readonly CheckBox _launchAiAssistant = Box("launchAiAssistant", "Launch the AI Assistant at start");
        private readonly ComboBox _layoutBehavior = new ComboBox { Name = "layoutBehavior", Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label _quantityLabel = new Label { AutoSize = true };
        private readonly NumericUpDown _quantity = new NumericUpDown { Name = "quantity", Maximum = 100000000, DecimalPlaces = 2, Width = 120 };
        private readonly Label _upgradeState = new Label { Name = "upgradeState", AutoSize = true };
        private readonly Label _hashtags = new Label { Name = "hashtags", AutoSize = true };

        public Options(IConnectionMaster connectionMaster, ConnectionHelper connectionHelper, ConfigSettings settings, UpgradeInfo upgradeInfo)
        {
            _settings = settings;
            Text = "Options";
            Name = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 330);

            // Each page's Name equals its title (see AddPage), so ShowTabByName can find it by
            // either.
            AddPage("Connection", new Label { Text = "Connect to:", AutoSize = true }, _connections);
            AddPage("Font", new Label { Text = "Font:", AutoSize = true }, _fonts);
            AddPage("General", _surfing, _betaUpgrades, _upgradeState, _csvLogger, _smallConfigWindow, _snapToGrid,
                new Label { Text = "Layout on exit:", AutoSize = true }, _layoutBehavior, _quantityLabel, _quantity);
            AddPage("AI Assistant", _launchAiAssistant);
            _socialPage = AddPage("Social", new Label { Text = "Twitter hashtags:", AutoSize = true }, _hashtags);

            // The items are the boxed enum values, so assigning _settings.Layouts to SelectedItem
            // finds its entry by value, and Apply can unbox the selection.
            foreach (ConfigSettings.LayoutBehavior behavior in Enum.GetValues(typeof(ConfigSettings.LayoutBehavior)))
                _layoutBehavior.Items.Add(behavior);
            // The label follows the box as it is ticked now, before OK, not the saved setting.
            _betaUpgrades.CheckedChanged += (s, e) => ShowUpgradeState();

            Button ok = new Button { Text = "OK", Name = "ok" };
            Button cancel = new Button { Text = "Cancel", Name = "cancel", DialogResult = DialogResult.Cancel };
            // Apply runs before DialogResult is set, so OK closes the dialog only after every
            // setting has been written and saved.
            ok.Click += (s, e) => { Apply(); DialogResult = DialogResult.OK; };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            // The flow runs right to left, so Cancel, added first, sits at the right edge with OK
            // to its left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // _tabs is added before the button panel, so the panel is docked first and the Fill
            // tab control takes only the space above it.
            Controls.Add(_tabs);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // These calls must come before LoadSettings, which reads _connectionMaster (null until
            // UpdateConnection runs) and selects within the list that UpdateConnection fills.
            UpdateConnection(connectionMaster, connectionHelper);
            UpdateUpgradeInfo(upgradeInfo);
            LoadSettings();
        }

        private static CheckBox Box(string name, string text)
        {
            return new CheckBox { Name = name, Text = text, AutoSize = true };
        }

        private TabPage AddPage(string text, params Control[] controls)
        {
            TabPage page = new TabPage(text) { Name = text };
            // Top-down with no wrapping keeps each page in one column; AutoScroll adds a scroll
            // bar when a column, such as the ten controls of General, is taller than the page.
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            panel.Controls.AddRange(controls);
            page.Controls.Add(panel);
            _tabs.TabPages.Add(page);
            return page;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Fonts are listed only once the dialog first becomes visible, and on each later
                // showing the current font is selected again.
                LoadFonts();
                LoadSettings();
            }
            base.OnVisibleChanged(e);
        }

        private void LoadSettings()
        {
            // The connection in use, saved or not (a first run has none saved).
            _connections.SelectedItem = _connections.Items.Cast<ConnectionFactoryWrapper>().FirstOrDefault(c => c.Factory == _connectionMaster.ConnectionBase.ConnectionFactory);
            _surfing.Checked = _settings.SurfingEnabled;
            _betaUpgrades.Checked = _settings.ShowBetaUpgrades;
            _csvLogger.Checked = _settings.CSVLogger;
            _smallConfigWindow.Checked = _settings.UseSmallConfigWindow;
            _layoutBehavior.SelectedItem = _settings.Layouts;
            // These loaders are public, so a caller can refresh one group of controls without
            // reloading the rest.
            setGridLines();
            LoadDefaultQuantitySize();
            LoadAiAssistantOptions();
            ShowUpgradeState();
        }

        /// <summary>
        /// The installed font families, each at the program's font size, with the current font
        /// selected. The list is built on the first call only.
        /// </summary>
        private void LoadFonts()
        {
            // Enumerating every installed family is done once; later calls only move the
            // selection.
            if (_fonts.Items.Count == 0)
            {
                // Only families with a Regular style are listed, because the Font constructor
                // throws an ArgumentException for a style the family does not have.
                foreach (FontFamily family in FontFamily.Families.Where(f => f.IsStyleAvailable(FontStyle.Regular)))
                    _fonts.Items.Add(new FontCbo(new Font(family, GuiEnvironment.DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point)));
            }
            string current = GuiEnvironment.FontSettings?.Name ?? GuiEnvironment.DEFAULT_FONT;
            // If no family has the current name, for example when the default font is not
            // installed, the selection is cleared and Apply keeps the font.
            _fonts.SelectedItem = _fonts.Items.Cast<FontCbo>().FirstOrDefault(f => f.ComboFont.Name == current);
        }

        public void setGridLines()
        {
            _snapToGrid.Checked = _settings.SnapToGrid;
        }

        public void LoadDefaultQuantitySize()
        {
            // Setting a Value outside Minimum..Maximum throws, so the saved quantity is clamped:
            // 250000000 shows as 100000000, and -5 as 0, the default Minimum. Apply then sees a
            // changed value and saves it.
            _quantity.Value = Math.Max(_quantity.Minimum, Math.Min(_quantity.Maximum, _settings.OEPDefaultOrderQuantity));
            // Units "lots" give "Default order quantity (lots):"; empty or null units give
            // "Default order quantity:".
            _quantityLabel.Text = "Default order quantity" + (string.IsNullOrEmpty(_settings.OEPDefaultOrderQuantityUnits) ? ":" : " (" + _settings.OEPDefaultOrderQuantityUnits + "):");
        }

        public void LoadAiAssistantOptions()
        {
            _launchAiAssistant.Checked = _settings.LaunchAiAssistantOnStart;
        }

        /// <summary>
        /// The Social tab shows only when the service has sent Twitter hashtags.
        /// </summary>
        public void UpdateSocialNetworkConnectionsVisibility()
        {
            // A null list counts as empty; ["a", "b"] shows as "a b".
            List<string> hashtags = GuiEnvironment.TwitterHashtags ?? new List<string>();
            _hashtags.Text = string.Join(" ", hashtags);
            // The page is added only when it is missing and removed only when it is present, so
            // repeated calls never add it twice.
            bool shown = _tabs.TabPages.Contains(_socialPage);
            if (hashtags.Count > 0 && !shown)
                _tabs.TabPages.Add(_socialPage);
            else if (hashtags.Count == 0 && shown)
                _tabs.TabPages.Remove(_socialPage);
        }

        public void UpdateConnection(IConnectionMaster connectionMaster, ConnectionHelper connectionHelper)
        {
            _connectionMaster = connectionMaster;
            _connectionHelper = connectionHelper;
            // Cleared first so repeated calls do not duplicate entries. The selection stays empty
            // until LoadSettings runs again on the next showing, and with no selection Apply keeps
            // the current connection.
            _connections.Items.Clear();
            // Entries appear in the order in which connectionHelper.Connections enumerates them.
            foreach (KeyValuePair<string, CyleNia.ServerConnection.IConnectionFactory> connection in connectionHelper.Connections)
                _connections.Items.Add(new ConnectionFactoryWrapper(connection.Key, connection.Value));
        }

        /// <summary>
        /// Selects the tab whose name or title is tab. No tab here has sub-tabs, so subTab is
        /// only matched against a TabControl inside the chosen page, if one is ever added.
        /// </summary>
        public void ShowTabByName(string tab, string subTab)
        {
            TabPage page = Named(_tabs, tab);
            // An unknown tab name leaves the current selection as it is.
            if (page == null)
                return;
            _tabs.SelectedTab = page;
            // Only TabControls inside the page's direct children are searched, here the
            // FlowLayoutPanel that AddPage put on the page.
            TabControl inner = page.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<TabControl>()).FirstOrDefault();
            TabPage subPage = inner == null ? null : Named(inner, subTab);
            if (subPage != null)
                inner.SelectedTab = subPage;
        }

        private static TabPage Named(TabControl tabs, string name)
        {
            // Matches Name or title ignoring case, so "general" finds the General page; the first
            // match wins.
            return tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Text, name, StringComparison.OrdinalIgnoreCase));
        }

        public void UpdateUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            _upgradeInfo = upgradeInfo;
            ShowUpgradeState();
        }

        // The state shown is the one MainForm acts on: beta when beta upgrades are chosen.
        private void ShowUpgradeState()
        {
            UpgradeInfo.State state = _upgradeInfo == null ? UpgradeInfo.State.Unknown : _betaUpgrades.Checked ? _upgradeInfo.BetaState : _upgradeInfo.ProductionState;
            // The label text comes from UpgradeInfo's static ToString(state), not from the state's
            // own ToString.
            _upgradeState.Text = UpgradeInfo.ToString(state);
        }

        private void Apply()
        {
            // A null selection fails the type test and skips the block, as does choosing the
            // factory already in use.
            if (_connections.SelectedItem is ConnectionFactoryWrapper connection && connection.Factory != _connectionMaster.ConnectionBase.ConnectionFactory)
            {
                // Saved for the next start, and made the factory of the next connection made now.
                _connectionHelper.SaveConnection(connection.ToString());
                _connectionMaster.ConnectionBase.ConnectionFactory = connection.Factory;
            }
            // Compared by family name only; every list item has the same size and style, so the
            // name is all that can differ. With no font set yet, any selection counts as a change.
            if (_fonts.SelectedItem is FontCbo font && font.ComboFont.Name != GuiEnvironment.FontSettings?.Name)
            {
                GuiEnvironment.FontSettings = font.ComboFont;
                _settings.Fonts = font.ComboFont;
                // ToList takes a snapshot of the open forms, so forms that open or close while
                // fonts are being applied do not disturb the loop. Disposed forms are skipped.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form is IFont fontUser && !form.IsDisposed)
                        fontUser.selectTheFont();
            }
            _settings.SurfingEnabled = _surfing.Checked;
            _settings.ShowBetaUpgrades = _betaUpgrades.Checked;
            // One chained assignment writes the setting and the global flag together.
            _settings.CSVLogger = GuiEnvironment.CSVLogger = _csvLogger.Checked;
            _settings.LaunchAiAssistantOnStart = _launchAiAssistant.Checked;
            // With nothing selected, the saved layout behavior is kept.
            if (_layoutBehavior.SelectedItem is ConfigSettings.LayoutBehavior behavior)
                _settings.Layouts = behavior;
            // Compared with both the saved and the global value, so a mismatch in either is
            // corrected. Example: saved true, global false and the box ticked writes true to both
            // and pushes it to every open ISnapToGrid form.
            if (_snapToGrid.Checked != _settings.SnapToGrid || _snapToGrid.Checked != GuiEnvironment.SnapToGrid)
            {
                _settings.SnapToGrid = GuiEnvironment.SnapToGrid = _snapToGrid.Checked;
                foreach (ISnapToGrid snapper in Application.OpenForms.OfType<ISnapToGrid>().ToList())
                    snapper.SetSnapToGrid(_snapToGrid.Checked);
            }
            // MainForm's handler stores the choice and picks the config window factory.
            if (_smallConfigWindow.Checked != _settings.UseSmallConfigWindow)
                ConfigWindow.OnAdvancedConfigWinChanged?.Invoke(this, new ConfigArgs(_smallConfigWindow.Checked));
            bool quantityChanged = _quantity.Value != _settings.OEPDefaultOrderQuantity;
            _settings.OEPDefaultOrderQuantity = _quantity.Value;
            // Saved once, after every setting above has been written.
            _settings.Save();
            // Saved first: the open charts read the saved quantity when MainForm syncs them.
            if (quantityChanged)
                GuiEnvironment.OnDefaultTradeSizeUpdated?.Invoke(_quantity.Value, _settings.OEPDefaultOrderQuantityUnits, "Options");
        }
    }
}
