// Stand-in for the maker's GUI library interfaces and delegates (CyleNia.EldeLioGUI, CyleNia.EldeLioGUI.Interfaces).
using System;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData.Interfaces;

namespace CyleNia.EldeLioGUI
{
    public interface ICultureListener
    {
        void CultureChanged();
    }

    public interface IFont
    {
        void selectTheFont();
    }

    public interface ISnapToGrid
    {
        void SetSnapToGrid(bool enabled);
    }

    public interface IDemoMode
    {
        void OnDemoModeChanged();
    }

    public interface IMainProgram
    {
        ToolStripMenuItem AddToToolsMenu(string name, Action callback);
        ToolStripMenuItem AddToRealToolsMenu(string name, Action callback);
        ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback);
        IConnectionMaster ConnectionMaster { get; }
        void AddMonitorControl(Control control);
        string AppNameInternal { get; }
        bool DockPanelMode { get; }
        string MainDockPanelName { get; }
        string MainDockPanelTitle { get; }
        LayoutManager LayoutManager { get; }
    }

    public interface ILoadedGlobalSettingsReceiver
    {
        void GlobalSettingsLoaded();
    }

    public interface ISaveLayout
    {
        bool Pinned { get; }
    }

    public interface IClearData
    {
        void onClearData();
    }

    // Extension entry point: ExtensionHelper finds the classes that implement it.
    public interface IMainInit
    {
        void MainInit();
    }

    // Extension marker: instances are kept in GuiEnvironment.RowDataExtensions.
    public interface IRowDataExtension
    {
    }

    public delegate void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode,
        string mainDockPanelName, string mainDockPanelTitle, string dockPanelID);

    public delegate void SymbolListFormCloseMinimizedHandler();
}

namespace CyleNia.EldeLioGUI.Interfaces
{
    public interface IAccountStatusChanged
    {
        void onAccountStatusChanged();
    }
}
