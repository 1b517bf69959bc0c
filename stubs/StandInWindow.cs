// Stand-in for the maker's window base (CyleNia.EldeLioGUI): the one shared base of every window stand-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.XML;


namespace CyleNia.EldeLioGUI
{
    // The one shared base of every window stand-in: it shows what it was given, and a window kind
    // with a FORM_TYPE saves itself as a WINDOW node and is recreated from one. The layout window
    // kinds also declare ISaveLayout, so the layout manager and the Windows menu take them.
    public class StandInWindow : Form
    {
        private static readonly Dictionary<Type, string> _formTypes = new Dictionary<Type, string>();

        public StandInWindow(string kind, string content)
        {
            Text = kind;
            Box = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = content ?? "" };
            Controls.Add(Box);
            _formTypes.TryGetValue(GetType(), out string formType);
            FormType = formType;
            // The window's pin, as on the maker's windows: Close All Pinned / Unpinned choose by it.
            ToolStripMenuItem pin = new ToolStripMenuItem("Pinned");
            pin.Click += (s, e) => Pinned = !Pinned;
            Box.ContextMenuStrip = new ContextMenuStrip();
            Box.ContextMenuStrip.Items.Add(pin);
            Box.ContextMenuStrip.Opening += (s, e) => pin.Checked = Pinned;
            // Under Mono a text box shows its own Cut/Copy/Paste menu whatever strip it is given: it gets an
            // empty menu instead, and a right click anywhere on the window opens the window's items.
            Box.ContextMenu = new ContextMenu();
            Box.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) Box.ContextMenuStrip.Show(Box, e.Location); };
            ContextMenuStrip = Box.ContextMenuStrip;
        }

        public TextBox Box { get; }
        public bool Pinned { get; set; }

        /// <summary>The WINDOW/@FORM_TYPE this window saves under; null for windows layouts don't hold.</summary>
        public string FormType { get; internal set; }

        public string Config
        {
            get { return Box.Text; }
            set { Box.Text = value ?? ""; }
        }

        // Adds OK (and Cancel) at the bottom; returns the OK button.
        public Button AddButtons(bool withCancel)
        {
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (s, e) => { if (!Modal) Close(); };
            bar.Controls.Add(ok);
            AcceptButton = ok;
            if (withCancel)
            {
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                bar.Controls.Add(cancel);
                CancelButton = cancel;
            }
            Controls.Add(bar);
            return ok;
        }

        /// <summary>
        /// Appends WINDOW with FORM_TYPE, the normal bounds (Top, Left, Height, Width), WindowState,
        /// Pinned, CONFIG and the kind's own properties; a window that is closed, hidden or has no FORM_TYPE adds nothing.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            if (IsDisposed || !Visible || FormType == null)
                return;
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            XmlNode node = XmlHelper.NewNode(parent, "WINDOW");
            XmlHelper.SetProperty(node, "FORM_TYPE", FormType);
            XmlHelper.SetProperty(node, "Top", bounds.Top);
            XmlHelper.SetProperty(node, "Left", bounds.Left);
            XmlHelper.SetProperty(node, "Height", bounds.Height);
            XmlHelper.SetProperty(node, "Width", bounds.Width);
            XmlHelper.SetProperty(node, "WindowState", WindowState);
            XmlHelper.SetProperty(node, "Pinned", Pinned);
            XmlHelper.SetProperty(node, "CONFIG", Config);
            SaveProperties(node);
        }

        // A window kind's own properties, beside the common ones, that its layout rule reads back.
        protected virtual void SaveProperties(XmlNode node)
        {
        }

        /// <summary>
        /// Applies a WINDOW node: its bounds (unless ignorePosition; pulled onto a screen), Pinned and
        /// CONFIG when given, then shows the window in its saved state.
        /// </summary>
        public void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            if (!ignorePosition)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(XmlHelper.Property(description, "Left", Left), XmlHelper.Property(description, "Top", Top),
                    XmlHelper.Property(description, "Width", Width), XmlHelper.Property(description, "Height", Height));
                LayoutManager.MakeFullyVisible(this);
            }
            Pinned = XmlHelper.Property(description, "Pinned", Pinned);
            Config = XmlHelper.Property(description, "CONFIG", Config);
            Show();
            WindowState = XmlHelper.PropertyEnum(description, "WindowState", WindowState);
        }

        // Registers the layout rule for FORM_TYPE formType: make gets the WINDOW's CONFIG, the new
        // window then takes the rest of the node.
        protected static void Register<T>(string formType, Func<string, T> make) where T : StandInWindow
        {
            Register<T>(formType, (node, ignorePosition, cascade, dockPanelMode, name, title, id) =>
                make(XmlHelper.Property(node, "CONFIG", "")).RestoreLayout(node, ignorePosition, cascade, dockPanelMode, name, title, id));
        }

        // Registers a rule of the kind's own; windows of kind T save under formType.
        protected static void Register<T>(string formType, RestoreLayout rule) where T : StandInWindow
        {
            _formTypes[typeof(T)] = formType;
            LayoutManager.Instance().AddRestoreRule(formType, rule);
        }
    }
}
