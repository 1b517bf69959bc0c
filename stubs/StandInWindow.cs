// Stand-in for the maker's window base (CyleNia.EldeLioGUI): the one shared base of every window stand-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;


namespace CyleNia.EldeLioGUI
{
    // The one shared base of every window stand-in: it shows what it was given.
    public class StandInWindow : Form, ISaveLayout
    {
        public StandInWindow(string kind, string content)
        {
            Text = kind;
            Box = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = content ?? "" };
            Controls.Add(Box);
        }

        public TextBox Box { get; }
        public bool Pinned { get; set; }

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

        // Registers a layout rule that recreates a window from a WINDOW node's CONFIG attribute.
        protected static void Register(string formType, Func<string, Form> make)
        {
            LayoutManager.Instance().AddRestoreRule(formType, (node, ignorePosition, cascade, dockPanelMode, name, title, id) =>
                make((node as XmlElement)?.GetAttribute("CONFIG") ?? "").Show());
        }
    }
}
