/*
 * Forms part of MainForm and holds small callbacks. Some forward to the form-opening methods.
 * Others read and write user config flags, and each setter saves the settings at once. The rest
 * run the steps after settings arrive or login succeeds. Both GetGlobalSettingsResponse and
 * LoginOK load the default layout first. They then post the AI assistant launch gate through
 * BeginInvoke, so the launch runs from the form's message queue after the layout load has
 * returned. The file also declares small nested types.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using System.IO.Compression;
using System.Xml.Schema;

using CyleNia.ServerConnection;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.LimitAlerts;
using CyleNia.XML;
using CyleNia.Extensions;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI.AIAssistant;

namespace EldeLio
{
    public partial class MainForm
    {
        /// <summary>
        /// Age of the last good general-info reply after which a ping asks for it again: 8 hours.
        /// </summary>
        private static readonly TimeSpan MAX_GENERAL_INFO_AGE = new TimeSpan(8, 0, 0);

        /// <summary>
        /// Passes every argument through unchanged, in the same order, to
        /// ShowRealTimeStockRaceForm.
        /// </summary>
        private void OpenRaceForm(
            bool ignoreClipboard, bool showConfigWindow, bool showRaceSetup,
            string config, TopListSortType initialSortType,
            string initialSortOnColumnWireName, string initialBasedOnColumnWireName,
            Form parentForm)
        {
            ShowRealTimeStockRaceForm(ignoreClipboard, showConfigWindow, showRaceSetup,
                config, initialSortType, initialSortOnColumnWireName,
                initialBasedOnColumnWireName, parentForm);
        }

        private void OpenOptionsForm(Form parentForm, string tabName, string subTabName)
        {
            ShowOptionsForm(parentForm, tabName, subTabName);
        }

        private bool GetLaunchAiAssistantAtStart()
        {
            return _userConfigSettings.LaunchAiAssistantOnStart;
        }

        private void SetLaunchAiAssistantAtStart(bool value)
        {
            _userConfigSettings.LaunchAiAssistantOnStart = value;
            // Save runs on every change, so the flag persists even if the program exits before any
            // later save.
            _userConfigSettings.Save();
        }

        private bool GetDisplayOnboardingAtStart()
        {
            return _userConfigSettings.DisplayEldeLioOnboarding;
        }

        private void SetDisplayOnboardingAtStart(bool value)
        {
            _userConfigSettings.DisplayEldeLioOnboarding = value;
            _userConfigSettings.Save();
        }

        private int GetAiAssistantLaunchCount()
        {
            return _userConfigSettings.AiAssistantLaunchCount;
        }

        private void SetAiAssistantLaunchCount()
        {
            // The next count comes from AiAssistantOnboardingPolicy.NextLaunchCount applied to the
            // stored value, not from a fixed increment here. The result is saved immediately.
            _userConfigSettings.AiAssistantLaunchCount = AiAssistantOnboardingPolicy.NextLaunchCount(_userConfigSettings.AiAssistantLaunchCount);
            _userConfigSettings.Save();
        }

        /// <summary>
        /// Trigger the GUI initialization
        /// </summary>
        private void GetGlobalSettingsResponse()
        {
            SupportUploadLogger.Log("MainForm.GetGlobalSettingsResponse — loading default layout...");
            LoadDefaultLayout();
            // BeginInvoke queues Launch instead of calling it, so it runs after this method
            // returns rather than inside the layout load.
            this.BeginInvoke((MethodInvoker)_aiAssistantLaunchGate.Launch);
        }

        private void LoginOK()
        {
            // Repeats the global-settings steps without the log line.
            LoadDefaultLayout();
            this.BeginInvoke((MethodInvoker)_aiAssistantLaunchGate.Launch);
        }

        /// <summary>
        /// Describes one file to upload: a form field name, a file name, a content type and the
        /// data stream.
        /// </summary>
        public class UploadFile
        {
            public UploadFile()
            {
                // The content type starts as generic binary data unless a caller sets another.
                ContentType = "application/octet-stream";
            }

            public string Name { get; set; }
            public string Filename { get; set; }
            public string ContentType { get; set; }
            public Stream Stream { get; set; }
        }

        private enum CloseWindows
        {
            All,
            Pinned,
            Unpinned,
            UnDocked,
            Docked,
        }

        /// <summary>
        /// Pairs a native window handle with the state that window was in.
        /// </summary>
        public struct WindowStateList
        {
            public IntPtr handle;
            public FormWindowState windowState;
        }

        /// <summary>
        /// The values 0, 1 and 2 match the Windows process DPI awareness levels: unaware,
        /// system-aware and per-monitor-aware.
        /// </summary>
        private enum _Process_DPI_Awareness
        {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2,
        }
    }
}
