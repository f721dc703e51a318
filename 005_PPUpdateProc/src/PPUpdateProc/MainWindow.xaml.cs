/*
 * Hosts the update process in a WPF window. On load it checks that the product ID, version and
 * user data folder are set and closes otherwise. It then applies the UI language, copies saved
 * update settings into the UpdateConfig resource, creates a per-product work folder and starts
 * SollaNoUpdate with it. ApplyUpdateSetting is the save path the updater calls; it also tells
 * another window, found by a caption read from PPUpdateProc.ini, whether automatic update is on.
 */
using PPOnlineUpdate;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using PPJr8;
using System.Windows.Threading;

namespace PPUpdateProc
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Win32APIs

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]

        public static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        #endregion

        #region Methods

        public EventHandler OnOnlineUpdateOptionModify;
        public EventHandler OnCloseApp;

        /// <summary>
        /// RegisterWindowMessage returns the same ID for the same string in every process, so this
        /// window and others can exchange these messages by name.
        /// </summary>
        static uint NOTIFY_EXIT = RegisterWindowMessage("NOTIFY_SOLLANO_AP_EXIT");
        static uint OPEN_AUTOUPDATE = RegisterWindowMessage("SOLLANO_OPEN_AUTOUPDATE");
        static uint CLOSE_AUTOUPDATE = RegisterWindowMessage("SOLLANO_CLOSE_AUTOUPDATE");

        public OnlineUpdateData GetApplyUpdateSetting()
        {
            return (OnlineUpdateData)this.FindResource("UpdateConfig");
        }

        /// <summary>
        /// Copies the given values into the resource object, saves them, then sends OPEN_AUTOUPDATE
        /// or CLOSE_AUTOUPDATE to the window named in the ini; SendMessage waits until that window
        /// has handled it.
        /// </summary>
        public void ApplyUpdateSetting(OnlineUpdateData data)
        {
            OnlineUpdateData setting = (OnlineUpdateData)this.FindResource("UpdateConfig");
            // Captured before the copy so OnOnlineUpdateOptionModify fires only when the flag
            // actually changes.
            bool isAutoUpdateOld = setting.isAutoUpdate;
            ObjectCopier.CopyProperties<OnlineUpdateData>(data, setting);

            UserDataUtil.Save(setting);

            IniFile ini = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "\\PPUpdateProc.ini");

            string captionStr = ini.IniReadValue("App", "WindowCaption");

            IntPtr ptr = FindWindow(null, captionStr);

            SendMessage(ptr, setting.isAutoUpdate == true ? OPEN_AUTOUPDATE : CLOSE_AUTOUPDATE, IntPtr.Zero, IntPtr.Zero);

            if (OnOnlineUpdateOptionModify != null)
            {
                if(isAutoUpdateOld != setting.isAutoUpdate)
                    OnOnlineUpdateOptionModify(null, null);
            }
        }

        #endregion

        SollaNoUpdate autoUpdater = new SollaNoUpdate();

        public MainWindow()
        {
            InitializeComponent();
        }

        #region UpdateService

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any of the three values missing closes the window before the updater or the message
            // hook is set up.
            if (string.IsNullOrEmpty(App.ProductID))
            {
                this.Close();
                return;
            }

            if (string.IsNullOrEmpty(App.AppVersion))
            {
                this.Close();
                return;
            }

            if (string.IsNullOrEmpty(App.UserDataFolder))
            {
                this.Close();
                return;
            }

            this.Title = App.ProductID + "_PPUPDATE_WND";

            PPI18N i18n = this.FindResource("Lang") as PPI18N;
            i18n.SetLang((PPUpdateProc.PPI18N.Lang)App.langID);

            PPOnlineUpdate.OnlineUpdateData setting = (PPOnlineUpdate.OnlineUpdateData)this.FindResource("UpdateConfig");
            // With no saved settings, defaults are used; either way the values are copied into the
            // existing resource object instead of replacing it.
            PPOnlineUpdate.OnlineUpdateData gotData = UserDataUtil.LoadOnlineUpdateSetting();
            if (gotData == null)
            {
                gotData = new PPOnlineUpdate.OnlineUpdateData();
            }
            ObjectCopier.CopyProperties<PPOnlineUpdate.OnlineUpdateData>(gotData, setting);

            // For product ID "ABC" this is the ApplicationData folder plus
            // \SollaNo\AutoUpdate\ABC; it is created first because it is handed over as the
            // download location.
            string workFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AutoUpdate\" + App.ProductID;
            if (Directory.Exists(workFolder) == false)
            {
                Directory.CreateDirectory(workFolder);
            }
            // AutoUpdate
            autoUpdater.RunUpdate(this, AppDomain.CurrentDomain.BaseDirectory, workFolder, UpdateHandler);

            try
            {
                // The hook lets WndProc see NOTIFY_EXIT; an ArgumentException is ignored, which
                // leaves the window without that exit path.
                WindowInteropHelper helper = new WindowInteropHelper(this);
                HwndSource source = HwndSource.FromHwnd(helper.Handle);
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch (ArgumentException)
            {
            }

        }

        /// <summary>
        /// On NOTIFY_EXIT, closes the dialog if one is held and then the window; handled is never
        /// set, so every message continues to normal processing.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NOTIFY_EXIT)
            {
                if (dlg != null)
                {
                    dlg.Close();
                }
                this.Close();
            }

            return IntPtr.Zero;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Raises OnCloseApp so the updater stops its work as the window closes.
            if (OnCloseApp != null)
            {
                OnCloseApp(null, null);
            }
        }

        #endregion

        /// <summary>
        /// Holds the dialog only while the dispatcher callback runs; it is set back to null right
        /// after Show, which does not wait for the dialog to close.
        /// </summary>
        private SollaNoUpdateDlg dlg = null;
        public void UpdateHandler(string tmpMessage, string setupFilePath, string version)
        {
            // Called through the updater's callback, possibly off the UI thread; Dispatcher.Invoke
            // runs the body on the UI thread at Background priority and waits for it to finish.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate 
            {
                dlg = new SollaNoUpdateDlg(tmpMessage, setupFilePath, version);
                dlg.Owner = this;
                dlg.Show();
                dlg = null;
            }));
        }

    }
}
