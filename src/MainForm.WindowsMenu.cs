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
        private void windowsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The menu is rebuilt from scratch each time it opens, so it reflects the forms open
            // at that moment and the current culture's text.
            windowsToolStripMenuItem.DropDown.Items.Clear();
            // Every label is read from the WINDOWS_MENU/PHRASES config node; "***" is shown when a
            // phrase is absent.
            List<XmlNode> lOOK = XmlHelper.Node(XmlHelper.Node(this._appConfig, "WINDOWS_MENU"), "PHRASES");
            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem fillScreenMenuItem = new ToolStripMenuItem();
                fillScreenMenuItem.Text = "Fill Screen";
                fillScreenMenuItem.Click += (object sender1, EventArgs e1) => ScreenFiller.FillScreens();
                windowsToolStripMenuItem.DropDown.Items.Add(fillScreenMenuItem);
            }
            ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "SHOW_ALL"), "TEXT", "***");
            toolStripMenuItem.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ShowAll", _sendManager);
                // Two passes over one snapshot: first restore minimized forms that were recorded
                // as maximized, then bring every non-maximized form to Normal; the second pass
                // skips those already restored to maximized.
                List<Form> formsList = this.GetFormsProcessingList(Application.OpenForms.Cast<Form>().ToList());
                foreach (Form item in formsList)
                {
                    Form x1 = item;
                    // Forms titled "CyleNiaProIsRunning" are left alone here and in Minimize All.
                    if (x1 != this && !x1.IsDisposed && x1.WindowState == FormWindowState.Minimized && x1.Text != "CyleNiaProIsRunning")
                    {
                        // ToList copies the recorded state list so that ChangeWindowState may
                        // change it while this loop runs.
                        foreach (WindowStateList application in this._handleWindowStateList.ToList())
                        {
                            if (application.handle == x1.Handle && application.windowState == FormWindowState.Maximized)
                            {
                                ChangeWindowState(x1, FormWindowState.Maximized);
                                x1.BringToFront();
                            }
                        }
                    }
                }
                foreach (Form item2 in formsList)
                {
                    Form x = item2;
                    if (x != this && !x.IsDisposed && x.WindowState != FormWindowState.Maximized && x.Text != "CyleNiaProIsRunning")
                    {
                        this.ChangeWindowState(x, FormWindowState.Normal);
                        x.BringToFront();
                    }
                }
                this.BringToFront();
                this.SaveWindowStateList();
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem);
            ToolStripMenuItem toolStripMenuItem2 = new ToolStripMenuItem();
            toolStripMenuItem2.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "MINIMIZE_ALL"), "TEXT", "***");
            toolStripMenuItem2.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.MinimizeAll", _sendManager);
                // The window states are saved before minimizing, so a later Show All can restore
                // forms that were maximized.
                this.SaveWindowStateList();
                foreach (Form item in Application.OpenForms.Cast<Form>().Where(delegate (Form x)
                {
                    return !x.IsDisposed;
                }).ToList())
                {
                    Form x2 = item;
                    // Only top-level forms are minimized; forms with a parent form follow their
                    // parent.
                    if (x2 != this && x2.Text != "CyleNiaProIsRunning" && x2.ParentForm == null)
                    {
                        this.ChangeWindowState(x2, FormWindowState.Minimized);
                    }
                }
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem2);
            ToolStripMenuItem toolStripMenuItem3 = new ToolStripMenuItem();
            toolStripMenuItem3.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "MINIMIZE_MAINFORM"), "TEXT", "***");
            toolStripMenuItem3.Click += delegate
            {
                GuiEnvironment.RecordUseCase("Main.Windows.MinimizeMain", _sendManager);
                _mainFormMinimized = true;
                this.ChangeWindowState(this, FormWindowState.Minimized);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem3);
            ToolStripSeparator value = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(value);
            ToolStripMenuItem toolStripMenuItem4 = new ToolStripMenuItem();
            toolStripMenuItem4.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLOSE_ALL"), "TEXT", "***");
            toolStripMenuItem4.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.CloseAll", _sendManager);
                this.closeWindows(CloseWindows.All);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem4);
            ToolStripMenuItem toolStripMenuItem5 = new ToolStripMenuItem();
            toolStripMenuItem5.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLOSE_ALL_UNPINNED"), "TEXT", "***");
            toolStripMenuItem5.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.CloseUnpinned", _sendManager);
                this.closeWindows(CloseWindows.Unpinned);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem5);
            ToolStripMenuItem toolStripMenuItem6 = new ToolStripMenuItem();
            toolStripMenuItem6.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLOSE_ALL_PINNED"), "TEXT", "***");
            toolStripMenuItem6.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ClosePinned", _sendManager);
                this.closeWindows(CloseWindows.Pinned);
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem6);
            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem toolStripMenuItem7 = new ToolStripMenuItem();
                toolStripMenuItem7.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLOSE_ALL_UNDOCKED"), "TEXT", "Close All Undocked");
                toolStripMenuItem7.Click += delegate (object sender1, EventArgs e1)
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseUndocked", _sendManager);
                    this.closeWindows(CloseWindows.UnDocked);
                };
                windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem7);
                ToolStripMenuItem toolStripMenuItem8 = new ToolStripMenuItem();
                toolStripMenuItem8.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLOSE_ALL_DOCKED"), "TEXT", "Close All Docked");
                toolStripMenuItem8.Click += delegate (object sender1, EventArgs e1)
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseDocked", _sendManager);
                    this.closeWindows(CloseWindows.Docked);
                };
                windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem8);
            }
            ToolStripSeparator value2 = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(value2);
            ToolStripMenuItem toolStripMenuItem9 = new ToolStripMenuItem();
            toolStripMenuItem9.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "CLEAR_ALL"), "TEXT", "***");
            toolStripMenuItem9.Click += delegate (object sender1, EventArgs e1)
            {
                GuiEnvironment.RecordUseCase("Main.Windows.ClearAll", _sendManager);
                this.clearAllWindows();
            };
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem9);
            ToolStripMenuItem toolStripMenuItem10 = new ToolStripMenuItem();
            toolStripMenuItem10.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "LIST"), "TEXT", "***");
            // A snapshot of OpenForms is iterated because menu building must not be affected by
            // forms opening or closing meanwhile.
            foreach (Form saveForm in Application.OpenForms.Cast<Form>().ToList())
            {
                if (saveForm != this && !saveForm.IsDisposed && saveForm.Visible)
                {
                    // A dock form gets its own submenu listing its child forms; child dock windows
                    // and document docks are skipped so they are not listed twice.
                    if (saveForm is MainDockForm)
                    {
                        ToolStripMenuItem toolStripMenuItem11 = new ToolStripMenuItem();
                        toolStripMenuItem11.Text = saveForm.Text;
                        if (saveForm.WindowState == FormWindowState.Minimized)
                        {
                            toolStripMenuItem11.Text = "(" + toolStripMenuItem11.Text + ")";
                        }
                        toolStripMenuItem11.Click += delegate (object sender1, EventArgs e1)
                        {
                            GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                            // The assignment inside the argument sets WindowState to Normal first,
                            // then passes Normal to ChangeWindowState.
                            this.ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                            saveForm.BringToFront();
                        };
                        if (saveForm.Icon != null)
                        {
                            // The icon is scaled to 16x16 to fit the menu item image.
                            toolStripMenuItem11.Image = new Icon(saveForm.Icon, 16, 16).ToBitmap();
                        }
                        foreach (Form childForm in (saveForm as MainDockForm).ChildForms)
                        {
                            ToolStripMenuItem toolStripMenuItem12 = new ToolStripMenuItem();
                            toolStripMenuItem12.Text = childForm.Text;
                            // A form with an empty title is labelled by its type; forms of other
                            // types keep the empty label.
                            if (toolStripMenuItem12.Text == "")
                            {
                                if (childForm.GetType() == typeof(AlertForm))
                                {
                                    toolStripMenuItem12.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "ALERT_WINDOW"), "TEXT", "***");
                                }
                                else if (childForm.GetType() == typeof(TopListForm))
                                {
                                    toolStripMenuItem12.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "TOP_LIST_WINDOW"), "TEXT", "***");
                                }
                            }
                            toolStripMenuItem12.Click += delegate
                            {
                                GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                                this.ChangeWindowState(childForm, childForm.WindowState = FormWindowState.Normal);
                                childForm.BringToFront();
                            };
                            if (childForm.Icon != null)
                            {
                                toolStripMenuItem12.Image = new Icon(childForm.Icon, 16, 16).ToBitmap();
                            }
                            toolStripMenuItem11.DropDown.Items.Add(toolStripMenuItem12);
                        }
                        toolStripMenuItem10.DropDown.Items.Add(toolStripMenuItem11);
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
                        ToolStripMenuItem toolStripMenuItem14 = new ToolStripMenuItem();
                        toolStripMenuItem14.Text = saveForm.Text;
                        if (toolStripMenuItem14.Text == "")
                        {
                            if (saveForm.GetType() == typeof(AlertForm))
                            {
                                toolStripMenuItem14.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "ALERT_WINDOW"), "TEXT", "***");
                            }
                            else if (saveForm.GetType() == typeof(TopListForm))
                            {
                                toolStripMenuItem14.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "TOP_LIST_WINDOW"), "TEXT", "***");
                            }
                        }
                        if (saveForm.WindowState == FormWindowState.Minimized)
                        {
                            toolStripMenuItem14.Text = "(" + toolStripMenuItem14.Text + ")";
                        }
                        toolStripMenuItem14.Click += delegate
                        {
                            GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                            this.ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                            saveForm.BringToFront();
                        };
                        if (saveForm.Icon != null)
                        {
                            toolStripMenuItem14.Image = new Icon(saveForm.Icon, 16, 16).ToBitmap();
                        }
                        toolStripMenuItem10.DropDown.Items.Add(toolStripMenuItem14);
                    }
                }
            }
            windowsToolStripMenuItem.DropDown.Items.Add(toolStripMenuItem10);
            // With no listed forms, a disabled placeholder keeps the List submenu from being
            // empty.
            if (toolStripMenuItem10.DropDown.Items.Count == 0)
            {
                ToolStripMenuItem toolStripMenuItem16 = new ToolStripMenuItem();
                toolStripMenuItem16.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(lOOK, "NONE"), "TEXT", "***");
                toolStripMenuItem16.Enabled = false;
                toolStripMenuItem10.DropDown.Items.Add(toolStripMenuItem16);
            }
        }

        /// <summary>
        /// Collects matching forms first and closes them afterwards, since closing forms while
        /// enumerating OpenForms would change the collection. Any exception is swallowed so that a
        /// failing close does not break the menu action.
        /// </summary>
        private void closeWindows(CloseWindows closeWindows)
        {
            try
            {
                // In dock panel mode Close All also closes the dock panel forms through the layout
                // manager, without resetting to the default layout.
                if (this._dockPanelMode && closeWindows == CloseWindows.All)
                {
                    this._layoutManager.CloseDockPanelForms(kSetDefault: false);
                }
                List<Form> list = new List<Form>();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(delegate (Form x)
                {
                    return !x.IsDisposed;
                }).ToList())
                {
                    ISaveLayout saveLayout = form as ISaveLayout;
                    switch (closeWindows)
                    {
                        case CloseWindows.All:
                            // Close All only takes forms that implement ISaveLayout, so forms
                            // without saved layout stay open.
                            if (saveLayout != null)
                            {
                                list.Add(form);
                            }
                            break;
                        case CloseWindows.Pinned:
                            // A form is taken if it is a pinned layout form not hosted in a
                            // WindowDocumentDock, or a pinned dock form.
                            if ((saveLayout == null || !saveLayout.Pinned || form.ParentForm is WindowDocumentDock) && !(form is MainDockForm pinnedDockForm && pinnedDockForm.Pinned))
                            {
                                break;
                            }
                            list.Add(form);
                            break;
                        case CloseWindows.Unpinned:
                            // Mirror of the Pinned rule: an unpinned layout form not hosted in a
                            // WindowDocumentDock, or an unpinned dock form.
                            if ((saveLayout == null || saveLayout.Pinned || form.ParentForm is WindowDocumentDock) && !(form is MainDockForm unpinnedDockForm && !unpinnedDockForm.Pinned))
                            {
                                break;
                            }
                            list.Add(form);
                            break;
                        case CloseWindows.Docked:
                            if (this.IsDockWindow(form))
                            {
                                list.Add(form);
                            }
                            break;
                        case CloseWindows.UnDocked:
                            // Undocked means a layout form that is neither a dock form nor a
                            // document dock or its child.
                            if (saveLayout != null && !this.IsDockWindow(form) && !this.IsDockChildWindow(form))
                            {
                                list.Add(form);
                            }
                            break;
                    }
                }
                foreach (Form item in list)
                {
                    // When a layout-closed handler is set it takes over closing entirely and the
                    // form is not closed or disposed here.
                    if (GuiEnvironment.FormLayoutClosedCode != null)
                    {
                        GuiEnvironment.FormLayoutClosedCode(item);
                        continue;
                    }

                    item.Close();

                    // Close may leave a form undisposed, for example one shown non-modally that
                    // cancels closing, so it is disposed explicitly.
                    if (item != null && !item.IsDisposed)
                    {
                        item.Dispose();
                    }
                }
                // These shared helper windows are hidden rather than closed, after any close
                // action.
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
        /// True for a WindowDocumentDock itself or for a form whose parent is one.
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
        /// Only forms that implement IClearData are asked to clear their data; other forms are
        /// untouched.
        /// </summary>
        private void clearAllWindows()
        {
            foreach (Form item in Application.OpenForms.Cast<Form>().Where(delegate (Form x)
            {
                return !x.IsDisposed;
            }).ToList())
            {
                if (item is IClearData clearData)
                {
                    clearData.onClearData();
                }
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _LoginManager_AccountStatus(LoginManager source, AccountStatusArgs args)
        {
            // The event may arrive on a non-UI thread; it is re-posted to the UI thread with
            // BeginInvoke so the caller is not blocked.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => _LoginManager_AccountStatus(source, args)));
                return;
            }

            // The form may have been disposed before the posted call runs.
            if (IsDisposed)
            {
                return;
            }

            SupportUploadLogger.Log($"MainForm._LoginManager_AccountStatus — account status received: {args.accountStatus}");

            SetAccountStatusReal(args);

            switch (args.accountStatus)
            {
                case AccountStatus.Active:
                    {
                        // Client creation is attempted once; a failure is logged and the connect
                        // step below is then skipped because Created stays false.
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

                        // Restart is used only when the client exists but is disconnected, so a
                        // repeated Active status does not restart a live connection.
                        if (TIWebApi.Clients.MarketData.MarketDataClient.Created &&
                            !TIWebApi.Clients.MarketData.MarketDataClient.Instance.Connected)
                        {
                            TIWebApi.Clients.MarketData.MarketDataClient.Instance.Restart();
                        }

                        break;
                    }
                // Expired disconnects an existing client but keeps it, so a later Active status
                // can restart it. Other statuses leave the market data connection as it is.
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
