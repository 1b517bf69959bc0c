// Stand-in for the maker's layout manager (CyleNia.EldeLioGUI): saves and restores window layouts.
using System;
using System.Collections.Generic;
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

    // Skeleton: saving and restoring the windows themselves comes with the layouts work.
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

        public static void MakeFullyVisible(Form form)
        {
        }

        public static void AddFormToDockPanelForm(Form form, string text, string dockPanelName, string dockPanelTitle, string id)
        {
            form.Show();
        }

        public string Directory { get; set; }
        public int IDCount { get; private set; }
        public MainDockForm DockPanelFormFocused { get; set; }

        public event Action<XmlNode> SpecialSaveLayout;
        public event Action<bool> LayoutRestoreComplete;

        public void AddRestoreRule(string formType, RestoreLayout rule)
        {
            _rules[formType] = rule;
        }

        public XmlNode GetXmlFromFile(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                return doc.DocumentElement;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public XmlNode Restore(string file, bool clearPrevious, bool dockPanelMode, string name, string title, int offset, bool fillScreen)
        {
            XmlNode layout = GetXmlFromFile(file);
            if (layout != null)
                Restore(layout, clearPrevious, fillScreen, dockPanelMode, name, title, offset);
            return layout;
        }

        public void Restore(XmlNode layout, bool clearPrevious, bool fillScreen, bool dockPanelMode, string name, string title, int offset = -100)
        {
            foreach (XmlElement window in layout?.SelectNodes("WINDOW")?.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            {
                if (_rules.TryGetValue(window.GetAttribute("FORM_TYPE"), out RestoreLayout rule))
                    rule(window, false, false, dockPanelMode, name, title, "");
            }
            LayoutRestoreComplete?.Invoke(clearPrevious);
        }

        public XmlNode SaveAll()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("LAYOUT");
            doc.AppendChild(root);
            SpecialSaveLayout?.Invoke(root);
            return doc;
        }

        public void SaveAll(string file)
        {
            ((XmlDocument)SaveAll()).Save(file);
        }

        public void LoadAll(string file)
        {
            Restore(file, true, false, "", "", -100, false);
        }

        public void UpdateDefaulLayout(string file, ApplicationClosingState state)
        {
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
