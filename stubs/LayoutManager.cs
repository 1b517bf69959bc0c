// Stand-in for the maker's layout manager (CyleNia.EldeLioGUI): saves and restores window layouts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.EldeLioData.Configuration;
using CyleNia.EldeLioData.Interfaces;


namespace CyleNia.EldeLioGUI
{
    public enum ApplicationClosingState
    {
        UserRequested,
        UserRequested_SavedLayout,
        ClosingCanceled,
        Exception,
        WindowsShutdown
    }

    /// <summary>
    /// A layout is a LAYOUT element with one WINDOW element per window (FORM_TYPE, bounds, state, the
    /// window's own settings). SaveAll asks every open ISaveLayout window, then each SpecialSaveLayout
    /// saver (the main window, the symbol list form, external linking); Restore recreates each WINDOW
    /// through the rule registered for its FORM_TYPE. Dock panels are not kept (the program runs
    /// without dock panel mode); the id offset is not used, and every restored window is pulled onto
    /// a screen, fillScreen or not.
    /// </summary>
    public class LayoutManager
    {
        private static readonly LayoutManager _instance = new LayoutManager();
        private readonly Dictionary<string, RestoreLayout> _rules = new Dictionary<string, RestoreLayout>();

        public static int OddsMakerTrials;
        public static bool OddsMakerAvailable;

        public static LayoutManager Instance()
        {
            return _instance;
        }

        /// <summary>Moves (and if need be shrinks) a normal window so it lies inside the working area of the screen it is on.</summary>
        public static void MakeFullyVisible(Form form)
        {
            if (form == null || form.IsDisposed || form.WindowState != FormWindowState.Normal)
                return;
            Rectangle area = Screen.GetWorkingArea(form.Bounds);
            Size size = new Size(Math.Min(form.Width, area.Width), Math.Min(form.Height, area.Height));
            Point location = new Point(Math.Max(area.Left, Math.Min(form.Left, area.Right - size.Width)),
                Math.Max(area.Top, Math.Min(form.Top, area.Bottom - size.Height)));
            if (form.Bounds != new Rectangle(location, size))
                form.Bounds = new Rectangle(location, size);
        }

        public static void AddFormToDockPanelForm(Form form, string text, string dockPanelName, string dockPanelTitle, string id)
        {
            form.Show();
        }

        /// <summary>The layout folder the file dialogs start in.</summary>
        public string Directory { get; set; }

        /// <summary>The number of window ids handed out: each restored window gets the next one.</summary>
        public int IDCount { get; private set; }

        public MainDockForm DockPanelFormFocused { get; set; }

        public event Action<XmlNode> SpecialSaveLayout;

        /// <summary>Raised after each restore; true when the previous layout's windows were closed first.</summary>
        public event Action<bool> LayoutRestoreComplete;

        /// <summary>A rule bound to a window (the symbol list form, external linking) also names that window's FORM_TYPE.</summary>
        public void AddRestoreRule(string formType, RestoreLayout rule)
        {
            _rules[formType] = rule;
            if (rule?.Target is StandInWindow window)
                window.FormType = formType;
        }

        /// <summary>The document element of an XML file; null when the file is missing or not XML.</summary>
        public XmlNode GetXmlFromFile(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                using (FileStream stream = File.OpenRead(file))
                    doc.Load(stream);
                return doc.DocumentElement;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Restores the layout file; returns its layout node, or null (and restores nothing) when it can't be read.</summary>
        public XmlNode Restore(string file, bool clearPrevious, bool dockPanelMode, string name, string title, int offset, bool fillScreen)
        {
            XmlNode layout = GetXmlFromFile(file);
            if (layout != null)
                Restore(layout, clearPrevious, fillScreen, dockPanelMode, name, title, offset);
            return layout;
        }

        /// <summary>
        /// Closes the open ISaveLayout windows first when clearPrevious, then recreates each WINDOW of
        /// the layout (or the layout itself when it is a WINDOW) by the rule of its FORM_TYPE; a
        /// window without a rule, or whose rule fails, is skipped.
        /// </summary>
        public void Restore(XmlNode layout, bool clearPrevious, bool fillScreen, bool dockPanelMode, string name, string title, int offset = -100)
        {
            XmlElement root = (layout as XmlDocument)?.DocumentElement ?? layout as XmlElement;
            if (root == null)
                return;
            if (clearPrevious)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is ISaveLayout && !f.IsDisposed).ToList())
                {
                    form.Close();
                    form.Dispose();
                }
            }
            List<XmlElement> windows = root.Name == "WINDOW" ? new List<XmlElement> { root } : root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "WINDOW").ToList();
            foreach (XmlElement window in windows)
            {
                if (!_rules.TryGetValue(window.GetAttribute("FORM_TYPE"), out RestoreLayout rule))
                    continue;
                try
                {
                    rule(window, false, false, dockPanelMode, name, title, (++IDCount).ToString());
                }
                catch (Exception e)
                {
                    Logging.TILogger.Error("LayoutManager.Restore: " + window.GetAttribute("FORM_TYPE") + ": " + e.Message, e);
                }
            }
            LayoutRestoreComplete?.Invoke(clearPrevious);
        }

        /// <summary>The current layout as an XmlDocument whose root is LAYOUT.</summary>
        public XmlNode SaveAll()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("LAYOUT");
            doc.AppendChild(root);
            foreach (StandInWindow window in Application.OpenForms.OfType<StandInWindow>().Where(f => f is ISaveLayout).ToList())
                window.SaveLayout(root);
            // A saver whose window is gone (a main window disposed without closing) is passed over.
            foreach (Action<XmlNode> saver in SpecialSaveLayout?.GetInvocationList() ?? new Delegate[0])
            {
                if (!(saver.Target is Control control && control.IsDisposed))
                    saver(root);
            }
            return doc;
        }

        public void SaveAll(string file)
        {
            XmlDocument doc = (XmlDocument)SaveAll();
            using (FileStream stream = File.Create(file))
                doc.Save(stream);
        }

        /// <summary>Restores a whole layout file in place of the open windows.</summary>
        public void LoadAll(string file)
        {
            Restore(file, true, false, "", "", -100, false);
        }

        /// <summary>Told, as the program closes, where the default layout is and how the program closed; the files are already written then.</summary>
        public void UpdateDefaulLayout(string file, ApplicationClosingState state)
        {
            SupportUploadLogger.Log("LayoutManager.UpdateDefaulLayout — " + file + ": " + state);
        }

        public void CloseDockPanelForms(bool kSetDefault)
        {
        }

        public void CreateDockPanelForm(string name, string title)
        {
        }

        public bool ContainsDockPanelForm(XmlNode layout)
        {
            return false;
        }
    }
}
