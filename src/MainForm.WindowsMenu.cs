/*
 * Rebuilds the Windows menu every time it drops down, using localized phrases under
 * WINDOWS_MENU/PHRASES, and offers actions to restore, minimize, close and clear open forms, plus
 * a submenu listing the visible windows. Show All reads _handleWindowStateList to re-maximize
 * forms that had been maximized, restores the rest to Normal, then calls SaveWindowStateList.
 * Minimize All calls SaveWindowStateList before it minimizes anything. The close items all go
 * through closeWindows, which filters Application.OpenForms by pin state, docking and ISaveLayout,
 * then closes each match. The account status handler moves onto the UI thread and then starts,
 * restarts or disconnects the market data client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using CyleNia.XML;
using WindowDocumentDock = CyleNia.EldeLioGUI.WindowDocumentDock;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        /// <summary>
        /// The drop-down is cleared and filled again on every opening, so item texts follow the
        /// current culture and the window list shows only the forms open at that moment; the Clear
        /// also keeps items from piling up across openings.
        /// </summary>
        private void windowsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            windowsToolStripMenuItem.DropDown.Items.Clear();
            // Each PropertyForCulture call below reads its TEXT from this phrase list and falls
            // back to "***" when the phrase is missing; the two development-only close items fall
            // back to English text instead.
            List<XmlNode> windowsMenuPhrases = XmlHelper.Node(XmlHelper.Node(this._appConfig, "WINDOWS_MENU"), "PHRASES");
            // The Fill Screen item exists only in development mode and its text is fixed, not
            // localized.
            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem fillScreenMenuItem = new ToolStripMenuItem();
                fillScreenMenuItem.Text = "Fill Screen";
                fillScreenMenuItem.Click += (object sender1, EventArgs e1) => ScreenFiller.FillScreens();
                windowsToolStripMenuItem.DropDown.Items.Add(fillScreenMenuItem);
            }
            ToolStripMenuItem showAllMenuItem = new ToolStripMenuItem();
            showAllMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "SHOW_ALL"), "TEXT", "***");
            showAllMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ShowAll", _sendManager);
                // The open forms are copied into a list first, so state changes during the loops
                // do not act on the live OpenForms collection.
                List<Form> formsList = this.GetFormsProcessingList(Application.OpenForms.Cast<Form>().ToList());
                foreach (Form form in formsList)
                {
                    // Forms titled "CyleNiaProIsRunning" are left alone here and in Minimize All.
                    if (form != this && !form.IsDisposed && form.WindowState == FormWindowState.Minimized && form.Text != "CyleNiaProIsRunning")
                    {
                        // For each minimized form, the saved entries are matched by window handle,
                        // and an entry recording Maximized makes the form maximized again; the
                        // loop walks a copy of the saved list.
                        foreach (WindowStateList handleState in this._handleWindowStateList.ToList())
                        {
                            if (handleState.handle == form.Handle && handleState.windowState == FormWindowState.Maximized)
                            {
                                ChangeWindowState(form, FormWindowState.Maximized);
                                form.BringToFront();
                            }
                        }
                    }
                }
                // The second pass sets Normal on every form that is not maximized, which skips the
                // forms re-maximized above. For example, a minimized form saved as Maximized ends
                // up maximized, while a minimized form with no such entry becomes Normal.
                foreach (Form form in formsList)
                {
                    if (form != this && !form.IsDisposed && form.WindowState != FormWindowState.Maximized && form.Text != "CyleNiaProIsRunning")
                    {
                        this.ChangeWindowState(form, FormWindowState.Normal);
                        form.BringToFront();
                    }
                }
                // The main form is raised last so it sits above the restored windows, and the
                // state list is saved afterwards.
                this.BringToFront();
                this.SaveWindowStateList();
            };
            windowsToolStripMenuItem.DropDown.Items.Add(showAllMenuItem);
            ToolStripMenuItem minimizeAllMenuItem = new ToolStripMenuItem();
            minimizeAllMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "MINIMIZE_ALL"), "TEXT", "***");
            minimizeAllMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.MinimizeAll", _sendManager);
                // Saving happens before any form is minimized, so the list holds the states the
                // forms had before this action.
                this.SaveWindowStateList();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    // Only top-level forms are minimized; a form with a ParentForm is hosted
                    // inside another form and is left alone.
                    if (form != this && form.Text != "CyleNiaProIsRunning" && form.ParentForm == null)
                    {
                        this.ChangeWindowState(form, FormWindowState.Minimized);
                    }
                }
            };
            windowsToolStripMenuItem.DropDown.Items.Add(minimizeAllMenuItem);
            ToolStripMenuItem minimizeMainMenuItem = new ToolStripMenuItem();
            minimizeMainMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "MINIMIZE_MAINFORM"), "TEXT", "***");
            minimizeMainMenuItem.Click += delegate
            {
                GuiEnvironment.RecordUseCase("Main.Windows.MinimizeMain", _sendManager);
                // The flag is set before the main form itself is minimized.
                _mainFormMinimized = true;
                this.ChangeWindowState(this, FormWindowState.Minimized);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(minimizeMainMenuItem);
            ToolStripSeparator separator = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(separator);
            ToolStripMenuItem closeAllMenuItem = new ToolStripMenuItem();
            closeAllMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLOSE_ALL"), "TEXT", "***");
            closeAllMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.CloseAll", _sendManager);
                this.closeWindows(CloseWindows.All);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(closeAllMenuItem);
            ToolStripMenuItem closeUnpinnedMenuItem = new ToolStripMenuItem();
            closeUnpinnedMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLOSE_ALL_UNPINNED"), "TEXT", "***");
            closeUnpinnedMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.CloseUnpinned", _sendManager);
                this.closeWindows(CloseWindows.Unpinned);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(closeUnpinnedMenuItem);
            ToolStripMenuItem closePinnedMenuItem = new ToolStripMenuItem();
            closePinnedMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLOSE_ALL_PINNED"), "TEXT", "***");
            closePinnedMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ClosePinned", _sendManager);
                this.closeWindows(CloseWindows.Pinned);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(closePinnedMenuItem);
            // Close All Undocked and Close All Docked are offered only in development mode.
            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem closeUndockedMenuItem = new ToolStripMenuItem();
                closeUndockedMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLOSE_ALL_UNDOCKED"), "TEXT", "Close All Undocked");
                closeUndockedMenuItem.Click += delegate (object sender1, EventArgs e1)
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseUndocked", _sendManager);
                    this.closeWindows(CloseWindows.UnDocked);
                };
                windowsToolStripMenuItem.DropDown.Items.Add(closeUndockedMenuItem);
                ToolStripMenuItem closeDockedMenuItem = new ToolStripMenuItem();
                closeDockedMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLOSE_ALL_DOCKED"), "TEXT", "Close All Docked");
                closeDockedMenuItem.Click += delegate (object sender1, EventArgs e1)
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseDocked", _sendManager);
                    this.closeWindows(CloseWindows.Docked);
                };
                windowsToolStripMenuItem.DropDown.Items.Add(closeDockedMenuItem);
            }
            ToolStripSeparator clearSeparator = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(clearSeparator);
            ToolStripMenuItem clearAllMenuItem = new ToolStripMenuItem();
            clearAllMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "CLEAR_ALL"), "TEXT", "***");
            clearAllMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ClearAll", _sendManager);
                this.clearAllWindows();
            };
            windowsToolStripMenuItem.DropDown.Items.Add(clearAllMenuItem);
            ToolStripMenuItem listMenuItem = new ToolStripMenuItem();
            listMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "LIST"), "TEXT", "***");
            // Every visible, undisposed form other than the main form gets an entry. A
            // MainDockForm gets a submenu of its child forms, windows belonging to either
            // WindowDocumentDock type are skipped, and every other form gets a plain entry.
            foreach (Form saveForm in Application.OpenForms.Cast<Form>().ToList())
            {
                if (saveForm != this && !saveForm.IsDisposed && saveForm.Visible)
                {
                    if (saveForm is MainDockForm)
                    {
                        ToolStripMenuItem dockFormMenuItem = new ToolStripMenuItem();
                        dockFormMenuItem.Text = saveForm.Text;
                        if (saveForm.WindowState == FormWindowState.Minimized)
                        {
                            // Parentheses around the title mark a minimized window.
                            dockFormMenuItem.Text = "(" + dockFormMenuItem.Text + ")";
                        }
                        dockFormMenuItem.Click += delegate (object sender1, EventArgs e1)
                        {
                            GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                            // The assignment inside the argument sets the form's WindowState to
                            // Normal directly and also passes Normal to ChangeWindowState.
                            this.ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                            saveForm.BringToFront();
                        };
                        if (saveForm.Icon != null)
                        {
                            // The form icon is scaled to 16 by 16 pixels for the menu image.
                            dockFormMenuItem.Image = new Icon(saveForm.Icon, 16, 16).ToBitmap();
                        }
                        // Child forms are listed whether or not they are visible; only the dock
                        // form itself was checked for Visible.
                        foreach (Form childForm in (saveForm as MainDockForm).ChildForms)
                        {
                            ToolStripMenuItem childFormMenuItem = new ToolStripMenuItem();
                            childFormMenuItem.Text = childForm.Text;
                            // An empty title is replaced by a localized name only for an exact
                            // AlertForm or TopListForm type, so subclasses and other untitled
                            // forms keep a blank entry.
                            if (childFormMenuItem.Text == "")
                            {
                                if (childForm.GetType() == typeof(AlertForm))
                                {
                                    childFormMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "ALERT_WINDOW"), "TEXT", "***");
                                }
                                else if (childForm.GetType() == typeof(TopListForm))
                                {
                                    childFormMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "TOP_LIST_WINDOW"), "TEXT", "***");
                                }
                            }
                            childFormMenuItem.Click += delegate
                            {
                                GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                                this.ChangeWindowState(childForm, childForm.WindowState = FormWindowState.Normal);
                                childForm.BringToFront();
                            };
                            if (childForm.Icon != null)
                            {
                                childFormMenuItem.Image = new Icon(childForm.Icon, 16, 16).ToBitmap();
                            }
                            dockFormMenuItem.DropDown.Items.Add(childFormMenuItem);
                        }
                        listMenuItem.DropDown.Items.Add(dockFormMenuItem);
                    }
                    else if (saveForm is WindowDocumentDock || (saveForm.ParentForm != null && saveForm.ParentForm is WindowDocumentDock) ||
                             saveForm is EldeLioAutoTradeExtension.WindowDocumentDock ||
                             saveForm.IsDisposed)
                    {
                        //exclude child dock windows.
                        continue;
                    }
                    else
                    {
                        ToolStripMenuItem formMenuItem = new ToolStripMenuItem();
                        formMenuItem.Text = saveForm.Text;
                        if (formMenuItem.Text == "")
                        {
                            if (saveForm.GetType() == typeof(AlertForm))
                            {
                                formMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "ALERT_WINDOW"), "TEXT", "***");
                            }
                            else if (saveForm.GetType() == typeof(TopListForm))
                            {
                                formMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "TOP_LIST_WINDOW"), "TEXT", "***");
                            }
                        }
                        if (saveForm.WindowState == FormWindowState.Minimized)
                        {
                            formMenuItem.Text = "(" + formMenuItem.Text + ")";
                        }
                        formMenuItem.Click += delegate
                        {
                            GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                            this.ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                            saveForm.BringToFront();
                        };
                        if (saveForm.Icon != null)
                        {
                            formMenuItem.Image = new Icon(saveForm.Icon, 16, 16).ToBitmap();
                        }
                        listMenuItem.DropDown.Items.Add(formMenuItem);
                    }
                }
            }
            windowsToolStripMenuItem.DropDown.Items.Add(listMenuItem);
            // When no window entry was added, a disabled "none" item is shown so the submenu is
            // never empty; the list item was already added to the menu, so the placeholder still
            // appears in it.
            if (listMenuItem.DropDown.Items.Count == 0)
            {
                ToolStripMenuItem noneMenuItem = new ToolStripMenuItem();
                noneMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(windowsMenuPhrases, "NONE"), "TEXT", "***");
                noneMenuItem.Enabled = false;
                listMenuItem.DropDown.Items.Add(noneMenuItem);
            }
        }

        /// <summary>
        /// Closes a subset of open forms chosen by closeWindows. Matching forms are collected first
        /// and closed afterwards, because closing removes forms from Application.OpenForms.
        /// </summary>
        private void closeWindows(CloseWindows closeWindows)
        {
            try
            {
                // In dock panel mode, Close All first asks the layout manager to close the dock
                // panel forms, passing kSetDefault as false.
                if (this._dockPanelMode && closeWindows == CloseWindows.All)
                {
                    this._layoutManager.CloseDockPanelForms(kSetDefault: false);
                }
                List<Form> list = new List<Form>();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    ISaveLayout saveLayout = form as ISaveLayout;
                    switch (closeWindows)
                    {
                        // Close All takes only forms that implement ISaveLayout; other open forms
                        // stay open.
                        case CloseWindows.All:
                            if (saveLayout != null)
                            {
                                list.Add(form);
                            }
                            break;
                        case CloseWindows.Pinned:
                            // A form is closed as pinned if it is a pinned ISaveLayout not hosted
                            // in a WindowDocumentDock, or if it is a pinned MainDockForm.
                            if ((saveLayout == null || !saveLayout.Pinned || form.ParentForm is WindowDocumentDock) && !(form is MainDockForm pinnedDockForm && pinnedDockForm.Pinned))
                            {
                                break;
                            }
                            list.Add(form);
                            break;
                        case CloseWindows.Unpinned:
                            // This mirrors the pinned case: an unpinned ISaveLayout not hosted in
                            // a WindowDocumentDock, or an unpinned MainDockForm.
                            if ((saveLayout == null || saveLayout.Pinned || form.ParentForm is WindowDocumentDock) && !(form is MainDockForm unpinnedDockForm && !unpinnedDockForm.Pinned))
                            {
                                break;
                            }
                            list.Add(form);
                            break;
                        // Every MainDockForm counts as docked, whether or not it implements
                        // ISaveLayout.
                        case CloseWindows.Docked:
                            if (this.IsDockWindow(form))
                            {
                                list.Add(form);
                            }
                            break;
                        case CloseWindows.UnDocked:
                            // Undocked means an ISaveLayout form that is neither a MainDockForm
                            // nor a WindowDocumentDock nor a child of one.
                            if (saveLayout != null && !this.IsDockWindow(form) && !this.IsDockChildWindow(form))
                            {
                                list.Add(form);
                            }
                            break;
                    }
                }
                foreach (Form item in list)
                {
                    // When the closed-layout hook is set, it takes over each form entirely and the
                    // Close and Dispose below are skipped.
                    if (GuiEnvironment.FormLayoutClosedCode != null)
                    {
                        GuiEnvironment.FormLayoutClosedCode(item);
                        continue;
                    }

                    item.Close();

                    // A form still undisposed after Close, for example because its closing was
                    // cancelled, is disposed here anyway.
                    if (item != null && !item.IsDisposed)
                    {
                        item.Dispose();
                    }
                }
                // After every close action the symbol list and external linking windows are
                // hidden, not closed.
                GuiEnvironment.symbolListForm.Hide();
                GuiEnvironment.externalLinking.Hide();
            }
            catch
            {
            }
        }

        private bool IsDockWindow(Form form)
        {
            return form is MainDockForm;
        }

        /// <summary>
        /// True for a WindowDocumentDock itself or for a form whose ParentForm is one. Through the
        /// alias this checks only the CyleNia.EldeLioGUI type, not the EldeLioAutoTradeExtension
        /// one.
        /// </summary>
        private bool IsDockChildWindow(Form form)
        {
            if (!(form is WindowDocumentDock))
            {
                if (form.ParentForm != null)
                {
                    return form.ParentForm is WindowDocumentDock;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls onClearData on each open, undisposed form that implements IClearData, and leaves
        /// all other forms untouched.
        /// </summary>
        private void clearAllWindows()
        {
            foreach (Form item in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (item is IClearData clearData)
                {
                    clearData.onClearData();
                }
            }
        }

        /// <summary>
        /// Closes the main form, which goes through its normal closing path.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The status event can arrive on another thread, so the call is posted to the UI thread
        /// with BeginInvoke and this invocation returns at once; the posted call then runs the
        /// rest.
        /// </summary>
        private void _LoginManager_AccountStatus(LoginManager source, AccountStatusArgs args)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => _LoginManager_AccountStatus(source, args)));
                return;
            }

            // The form may have been disposed between the post and its execution, so nothing is
            // done in that case.
            if (IsDisposed)
            {
                return;
            }

            SupportUploadLogger.Log($"MainForm._LoginManager_AccountStatus — account status received: {args.accountStatus}");

            // The status is applied for every value before the switch, which adds market data
            // handling only for Active and Expired.
            SetAccountStatusReal(args);

            switch (args.accountStatus)
            {
                case AccountStatus.Active:
                    {
                        // For an active account the client is created if needed. A creation
                        // failure is logged and swallowed, so the Created check below is made
                        // again and Restart runs only when a client exists but is not connected.
                        if (!TIWebApi.Clients.MarketData.MarketDataClient.Created)
                        {
                            try
                            {
                                GuiEnvironment.CreateMarketDataClient();
                            }
                            catch (Exception ex)
                            {
                                TILogger.Error(ex.Message, ex);
                            }
                        }

                        if (TIWebApi.Clients.MarketData.MarketDataClient.Created &&
                            !TIWebApi.Clients.MarketData.MarketDataClient.Instance.Connected)
                        {
                            TIWebApi.Clients.MarketData.MarketDataClient.Instance.Restart();
                        }

                        break;
                    }
                // An expired account disconnects an existing client; the other status values only
                // get SetAccountStatusReal.
                case AccountStatus.Expired:
                    {
                        if (TIWebApi.Clients.MarketData.MarketDataClient.Created)
                        {
                            TIWebApi.Clients.MarketData.MarketDataClient.Instance.Disconnect();
                        }

                        break;
                    }
            }
        }
    }
}
