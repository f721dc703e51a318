using PPJr8;
using PPUpdateProc;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using PPOnlineUpdate;
using System.Runtime.InteropServices;
using Sollano.Tools.Mlang;

namespace PPOnlineUpdate
{
    /// <summary>
    /// Interaction logic for SollaNoUpdateDlg.xaml
    /// </summary>
    public partial class SollaNoUpdateDlg : Window
    {
        // 指定視窗永遠位於最頂層的常數
        public const int HWND_TOPMOST = -1;
        // 指定視窗貼近起點跟終點的常數
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int SWP_HIDEWINDOW = 0x0080;
        public const int SWP_DRAWFRAME = 0x0020;

        #region [ Private member declaration ]

        /// <summary>
        /// Latest version number and release note.
        /// </summary>
        private string m_LatestVersion = "";
        private string m_TmpMessage = "";

        /// <summary>
        /// The file path where we download new PP setup file.
        /// </summary>
        private string m_SetupFilePath = "";

        /// <summary>
        /// Used for recording auto-update checked or not.
        /// </summary>
        private OnlineUpdateData mOnlineUpdateData = null; 

        #endregion [ Private member declaration ]

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos( IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// The handle is IntPtr.Zero until the window's native source exists, so call this only
        /// after the window has been shown.
        /// </summary>
        public static bool SetWindowPos(Window window, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
        {
            var wndHelper = new WindowInteropHelper(window);
            return SetWindowPos(wndHelper.Handle, hWndInsertAfter, X, Y, cx, cy, uFlags);
        }

        public static void SetTopMost(IntPtr hWnd)
        {
            // SWP_NOSIZE and SWP_NOMOVE make the zero position and size arguments ignored, so only
            // the z-order changes. Without SWP_NOACTIVATE the window may also be activated.
            SetWindowPos(hWnd, (IntPtr)SollaNoUpdateDlg.HWND_TOPMOST, 0, 0, 0, 0, SollaNoUpdateDlg.SWP_NOSIZE | SollaNoUpdateDlg.SWP_NOMOVE);
        }

        /// <summary>
        /// Construct dialog with release note, download installer file path and version number.
        /// </summary>
        /// <param name="releaseNote"></param>
        /// <param name="setupFilePath"></param>
        /// <param name="version"></param>
        public SollaNoUpdateDlg(string releaseNote, string setupFilePath, string version)
        {
            InitializeComponent();

            m_TmpMessage = releaseNote;             // Release note.
            m_SetupFilePath = setupFilePath;        // Download installer file path.
            TB_RELEASE_NOTE_CONTENT.Text = releaseNote;
            m_LatestVersion = version;              // New version number shown on dialog
        }

        #region [ Button "OK" and "Not Now" ]

        // 更新 button
        private void BTN_UPDATE_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to start the installer is swallowed, such as a missing file or a
            // cancelled elevation prompt. The dialog still closes. UseShellExecute lets the shell
            // open the file and show elevation.
            try
            {
                Process tmpprc = new Process();
                tmpprc.StartInfo.FileName = this.m_SetupFilePath;
                tmpprc.StartInfo.UseShellExecute = true;
                tmpprc.StartInfo.RedirectStandardOutput = false;
                tmpprc.Start();
            }
            catch (Exception)
            {
            }
            // Closing raises MainWnd_Closing, which may save isAutoUpdate.
            this.Close();
        }

        // notnow button
        private void BTN_NOT_NOW_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when no main window was found in GetUpdateInfo, so nothing is saved then.
            if (mOnlineUpdateData != null)
            {
                    mOnlineUpdateData.isNextInstall = true;          // 取消目前的更新, 但下次可以重新開啟並直接安裝
                    mOnlineUpdateData.strFilePath = this.m_SetupFilePath;
                    GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
            }
            this.Close();
        }

        #endregion [ Button "OK" and "Not Now" ]

        /// <summary>
        /// Do some inital work when dialog loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWnd_Loaded(object sender, RoutedEventArgs e)
        {
            PPI18N lang = (PPI18N)this.FindResource("Lang");
            // Must run before any handler reads mOnlineUpdateData.
            GetUpdateInfo();

            string productName = "";
            // Falls back to the product ID when the name is null or empty.
            if (!string.IsNullOrEmpty(App.ProductName))
                productName = App.ProductName;
            else
                productName = App.ProductID;

            this.Title = productName + " " + lang.Update;

            TB_UPDATE_MSG.Text = lang.TheLastVersion + " " + productName + " " + this.m_LatestVersion + " " + lang.IsReady2InstallNow;

            // Removes the text box's default context menu.
            TB_RELEASE_NOTE_CONTENT.ContextMenu = null;
            // 讓視窗永遠位於最頂層
            SetTopMost(new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// Used for getting main window pointer.
        /// </summary>
        /// <returns></returns>
        private MainWindow GetMainWin()
        {
            // Returns null when there is no main window. Throws InvalidCastException if the main
            // window is not a MainWindow.
            return ((MainWindow)Application.Current.MainWindow);
        }

        /// <summary>
        /// Get update setting from main window.
        /// </summary>
        private void GetUpdateInfo()
        {
            if (GetMainWin() != null)
            {
                mOnlineUpdateData = GetMainWin().GetApplyUpdateSetting();
            }
        }

        /// <summary>
        /// Close event on main window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWnd_Closing(object sender, CancelEventArgs e)
        {
            if (mOnlineUpdateData != null)
            {
                // Kept so the value after the checkbox is applied can be compared against it.
                bool tmpauto = mOnlineUpdateData.isAutoUpdate;
                
                // IsChecked is bool?, so an indeterminate (null) state counts as unchecked and
                // turns auto update on.
                if (CB_NEXT_CHECK.IsChecked == true)
                {
                    mOnlineUpdateData.isAutoUpdate = false;
                }
                else
                {
                    mOnlineUpdateData.isAutoUpdate = true;
                }

                // 只寫入設定一次(當不同時才寫入). 不然會寫入兩次且失敗一次(因為對話框會關兩次)
                if (tmpauto != mOnlineUpdateData.isAutoUpdate)
                {
                    GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
                }
            }
        }

        public static IntPtr  HWND_BROADCAST   = new IntPtr(0xffff);
    }
}
