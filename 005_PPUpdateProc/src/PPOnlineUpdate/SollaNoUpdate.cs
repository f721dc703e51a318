/*
 * Runs one automatic update check for the window passed to RunUpdate. It reads the update settings
 * from that window and decides whether a saved installer should be launched or a new check is due;
 * if a check is due, it starts a Class_PPLiveUpdate run keyed by product ID and version. The
 * updater reports back through m_Update_ProcessReturnEvent. That handler either schedules the next
 * check one or two days ahead, retries after a random delay when it cannot connect, or hands a
 * downloaded setup file and its localized note to the caller's delegate. Every settings change is
 * written back through the window's ApplyUpdateSetting.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using Sollano.Update;
using System.Diagnostics;
using System.IO;

namespace PPOnlineUpdate
{
    public class SollaNoUpdate
    {
        #region Fields

        private const int m_RetryInterval = 3000; // 3 seconds
        /// <summary>
        /// Retry arms the timer only while m_RetryCount is below this, so counting from 0 there are
        /// five delayed retries before the check is pushed to another day.
        /// </summary>
        private const int m_MaxRetryCount = 5;
        /// <summary>
        /// Receives the note chosen for the UI language, the full path of the downloaded setup file
        /// and the version string built by GetVersion.
        /// </summary>
        public delegate void UpdateReturnDelegate(string tmpMessage, string setupFilePath, string version);
        private UpdateReturnDelegate m_UpdateReturn;
        private Class_PPLiveUpdate m_Update;
        private string m_mutexKey;
        /// <summary>
        /// Created on the first Retry and reused afterwards; its Elapsed handler turns it off, so
        /// each Retry leads to one new check.
        /// </summary>
        private System.Timers.Timer m_RetryTimer;
        /// <summary>
        /// Static, so the count is shared by every instance and is only reset when the auto-update
        /// option is switched on.
        /// </summary>
        private static Int32 m_RetryCount = 0;

        #endregion

        #region Variables

        /// <summary>
        /// Source of the settings object and the place settings are saved through; replaced on each
        /// RunUpdate call.
        /// </summary>
        private PPUpdateProc.MainWindow mainWnd = null;
        private string m_ExecutablePath;
        private string m_UpdateFilePath;
        private OnlineUpdateData mOnlineUpdateData = null;
        private bool m_IsSetOnOptionModify = false;
        /// <summary>
        /// Written by RunUpdateSetup just before the worker thread starts, and read by ThreadProc
        /// on that thread.
        /// </summary>
        private string m_SetupFilePath;

        #endregion

        private PPUpdateProc.MainWindow GetMainWin()
        {
            return mainWnd;
        }

        #region UpdateClient

        /// <summary>
        /// RunUpdate.
        /// </summary>
        /// <param name="executablePath">Set program exe path.</param>
        /// <param name="updateFilePath">Where should save setup.exe.</param>
        public void RunUpdate(PPUpdateProc.MainWindow window, string executablePath, string updateFilePath, UpdateReturnDelegate updateReturn)
        {
            // Stored first because GetMainWin, GetUpdateInfo and every save depend on it.
            mainWnd = window;
            // RunUpdate is called again from OnRetryTimedEvent, and the flag keeps those calls
            // from attaching the same handlers a second time.
            if (m_IsSetOnOptionModify == false && GetMainWin() != null)
            {
                if (GetMainWin() != null)
                {
                    m_IsSetOnOptionModify = true;
                    GetMainWin().OnOnlineUpdateOptionModify += new EventHandler(OnOnlineUpdateOptionModify);
                    GetMainWin().OnCloseApp += new EventHandler(OnCloseApp);
                }
            }

            // Settings are reloaded on every call, so a timer-driven check sees changes made
            // meanwhile; the paths and callback are stored only when settings exist.
            GetUpdateInfo();
            if (mOnlineUpdateData != null)
            {
                m_ExecutablePath = executablePath;
                m_UpdateFilePath = updateFilePath;
                m_UpdateReturn = updateReturn;
                Update();
            }
        }

        /// <summary>
        /// Runs when the window closes; stops a running updater and only logs a failure.
        /// </summary>
        private void OnCloseApp(object sender, EventArgs e)
        {
            try
            {
                if (m_Update != null)
                {
                    m_Update.Stop();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Runs when ApplyUpdateSetting sees isAutoUpdate change. Setting m_RetryCount to -1 resets
        /// the retry budget, and Retry then raises it to 0 while scheduling a check after the
        /// delay.
        /// </summary>
        private void OnOnlineUpdateOptionModify(object sender, EventArgs e)
        {
            GetUpdateInfo();
            if (mOnlineUpdateData != null)
            {
                if (mOnlineUpdateData.isAutoUpdate == true)
                {
                    m_RetryCount = -1;
                    Retry();
                }
                else
                {
                    try
                    {
                        // Puts the next check time one day in the past so the time test in Update
                        // passes as soon as checks run again; the pending install is dropped, and
                        // the timer and updater are stopped.
                        mOnlineUpdateData.NextUpdateTime = DateTime.Now.AddDays(-1);
                        mOnlineUpdateData.isNextInstall = false;
                        if (GetMainWin() != null)
                        {
                            GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
                        }
                        if (m_RetryTimer != null)
                        {
                            if (m_RetryTimer.Enabled == true)
                            {
                                m_RetryTimer.Enabled = false;
                                m_RetryTimer.Stop();
                            }
                        }
                        if (m_Update != null)
                        {
                            m_Update.Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                    }
                }
            }
        }

        #region UpdateUpdater

        /// <summary>
        /// Order matters: a setup file saved earlier is launched first and ends the call; only then
        /// is NextUpdateTime compared, and a new updater starts only if that time is now or already
        /// past.
        /// </summary>
        private void Update()
        {
            WriteLog("Update");
            if (RunNextUpdate() == true)
                return;

            // DateTime.Compare is negative while Now is earlier than NextUpdateTime, for example
            // Now at 10:00 and the next time at 12:00 on the same day, so the check waits.
            int iNextUpdateCompare = DateTime.Compare(DateTime.Now, mOnlineUpdateData.NextUpdateTime);

            if (iNextUpdateCompare < 0)
                return;

            WriteLog("Update ... Compare Done!");
            m_Update = new Class_PPLiveUpdate();
            if (m_Update != null)
            {
                // Adds a trailing backslash when it is missing, so C:\App and C:\App\ both give
                // C:\App\ConsolePPUpdate.exe.
                string executablePath = (m_ExecutablePath.EndsWith("\\") == true) ? m_ExecutablePath : (m_ExecutablePath + "\\");
                string consolePPUpdateExe = executablePath + "ConsolePPUpdate" + ".exe";

                m_Update.m_ID = PPUpdateProc.App.ProductID;
                m_Update.m_Version = PPUpdateProc.App.AppVersion;
                WriteLog("m_ID=" + m_Update.m_ID + " ,m_Version=" + m_Update.m_Version);

                m_Update.m_ConsolePPUpdateExe = consolePPUpdateExe;
                WriteLog("m_ConsolePPUpdateExe=" + m_Update.m_ConsolePPUpdateExe);

                m_Update.m_FilePath = m_UpdateFilePath;
                WriteLog("m_FilePath=" + m_UpdateFilePath);

                // Attached before Start so that results raised during or after Start reach the
                // handler.
                m_Update.ProcessReturnEvent += new Class_PPLiveUpdate.PPliveUpdateDelegate(m_Update_ProcessReturnEvent);
                // For ID "ABC" and version "1025" the key is "ABC_1025".
                m_mutexKey = m_Update.m_ID + "_" + m_Update.m_Version;
                // A return other than 1 is only logged; nothing is retried from here.
                int iRetCode = m_Update.Start(m_mutexKey);
                if (iRetCode != 1)
                {
                    WriteLog(" m_Update.Start(m_mutexKey) != 1");
                }
            }
        }

        /// <summary>
        /// Returns true only when a pending install is flagged and its file still exists. In that
        /// case the flag and path are cleared and saved before the setup starts, so the same file
        /// is not launched again on the next run. In every other case, including a missing file or
        /// an exception, they are still cleared and saved, and false lets Update go on to a normal
        /// check; with no settings loaded, nothing is saved.
        /// </summary>
        private bool RunNextUpdate()
        {
            if (mOnlineUpdateData != null)
            {
                if (mOnlineUpdateData.isNextInstall == true)
                {
                    try
                    {
                        string strFilePath = mOnlineUpdateData.strFilePath;
                        if (File.Exists(strFilePath) == true)
                        {
                            mOnlineUpdateData.isNextInstall = false;
                            mOnlineUpdateData.strFilePath = "";
                            if (GetMainWin() != null)
                            {
                                GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
                            }
                            RunUpdateSetup(strFilePath);

                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                    }
                }
                mOnlineUpdateData.isNextInstall = false;
                mOnlineUpdateData.strFilePath = "";
                if (GetMainWin() != null)
                {
                    GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
                }
            }
            return false;
        }

        private void WriteLog(string msg)
        {
        }

        #endregion

        /// <summary>
        /// Arms the timer while fewer than m_MaxRetryCount retries have run; otherwise stops
        /// retrying and moves the next check one or two days ahead.
        /// </summary>
        private void Retry()
        {
            if (m_RetryCount < m_MaxRetryCount)
            {
                if (m_RetryTimer == null)
                {
                    m_RetryTimer = new System.Timers.Timer();
                    m_RetryTimer.Elapsed += new ElapsedEventHandler(OnRetryTimedEvent);
                }

                // A positive RandMillisecond from the settings is used as it is; otherwise
                // rand.Next(1, 11) yields 1 to 10, so a 4 gives 240000 ms, four minutes.
                if (mOnlineUpdateData != null && mOnlineUpdateData.RandMillisecond > 0)
                {
                    m_RetryTimer.Interval = mOnlineUpdateData.RandMillisecond;
                }
                else
                {
                    Random rand = new Random();
                    int rRet = rand.Next(1, 11);
                    m_RetryTimer.Interval = 60000 * rRet;
                }

                m_RetryTimer.Enabled = true;
                m_RetryTimer.Start();
                m_RetryCount++;
            }
            else
            {
                SetNextUpdateDay();
            }
        }

        private void SetNextUpdateDay()
        {
            Random rand = new Random();
            // rand.Next(1, 3) yields 1 or 2, so the next check lands one or two days from now; the
            // new time is saved through the window.
            int rInt = rand.Next(1, 3);
            DateTime dt= DateTime.Now.AddDays(rInt);
            if (mOnlineUpdateData != null)
            {
                mOnlineUpdateData.NextUpdateTime = dt;

                if (GetMainWin() != null)
                {
                    GetMainWin().ApplyUpdateSetting(mOnlineUpdateData);
                }
            }
        }

        /// <summary>
        /// Raised on a timer thread. The timer is turned off first so it does not fire again during
        /// the check, then the whole RunUpdate path repeats with the stored paths and callback.
        /// </summary>
        private void OnRetryTimedEvent(Object source, ElapsedEventArgs e)
        {
            m_RetryTimer.Enabled = false;
            m_RetryTimer.Stop();

            GetUpdateInfo();

            RunUpdate(mainWnd, m_ExecutablePath, m_UpdateFilePath, m_UpdateReturn);
        }

        /// <summary>
        /// Takes the settings from the window, then sets isAutoUpdate to true on that object, so
        /// code running after any call sees automatic update as on.
        /// </summary>
        private void GetUpdateInfo()
        {
            if (GetMainWin() != null)
            {
                mOnlineUpdateData = GetMainWin().GetApplyUpdateSetting();
            }
            mOnlineUpdateData.isAutoUpdate = true;
        }

        /// <summary>
        /// Settings are reloaded first so the scheduling below starts from current values. Only
        /// no-update and server-busy push the next check out, only a connection failure retries,
        /// and the error, mutex, app-about and downloading codes are just logged.
        /// </summary>
        private void m_Update_ProcessReturnEvent(object sender, int iRetCode)
        {
            GetUpdateInfo();

                if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW)
                {
                    WriteLog("DEFINE_RETCODE_ERR_UNKNOW");
                    return;
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX)
                {
                    WriteLog("DEFINE_RETCODE_ERR_MUTEX");
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT)
                {
                    WriteLog("DEFINE_RETCODE_ERR_APP_ABOUT");
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_NOUPDATE)
                {
                    WriteLog("DEFINE_RETCODE_OK_NOUPDATE");
                    // No update: schedule the next day and remove the download folder with
                    // everything in it.
                    SetNextUpdateDay();
                    DelFile();
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_SVRBUSY)
                {
                    WriteLog("DEFINE_RETCODE_OK_SVRBUSY");
                    SetNextUpdateDay();
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING)
                {
                    WriteLog("DEFINE_RETCODE_OK_DOWNLOADING");
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK)
                {
                    // A download is reported only when a callback was given, the ini can be read,
                    // the setup file exists and at least one message entry is present; otherwise
                    // control falls through to the failure log.
                    if (m_UpdateReturn != null)
                    {
                        Class_PPLiveUpdate updater = (Class_PPLiveUpdate)sender;
                        string localFileName = updater.GetIniFileName();
                        Class_Update_Ini iniInfo = updater.GetIniInfo(localFileName);
                        if (iniInfo != null)
                        {
                            string updateFileName = updater.GetUpdateFileName();

                            string tmpMessage = "";
                            if (File.Exists(updateFileName))
                            {
                                //Get the Messages in the data object.
                                if (iniInfo.m_MessageLst != null && iniInfo.m_MessageLst.datas != null)
                                {
                                    int count = iniInfo.m_MessageLst.datas.Count;
                                    if (count > 0)
                                    {
                                        // The first entry's memo is the starting value, so it
                                        // stays the result if neither language search matches.
                                        tmpMessage = iniInfo.m_MessageLst.datas[0].memo;

                                        int configlangID = PPUpdateProc.PPI18N.LangEnumToLangID((PPUpdateProc.PPI18N.Lang)PPUpdateProc.App.langID);
                                        int memoLangID;
                                        bool FindLang = false;
                                        //First, look for the language that is the same as the configured language ID
                                        for (int i = 0; i < count; i++)
                                        {
                                            // language_code is parsed as a decimal number and
                                            // compared with the numeric ID of the configured UI
                                            // language; the loop does not stop at a match, so the
                                            // last matching entry wins.
                                            memoLangID = (int)new Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);
                                            if (configlangID == memoLangID)
                                            {
                                                tmpMessage = iniInfo.m_MessageLst.datas[i].memo;
                                                FindLang = true;
                                            }
                                        }
                                        if (FindLang == false)
                                        {
                                            //Second, if couldn't find the same language, use the English source.
                                            for (int i = 0; i < count; i++)
                                            {
                                                memoLangID = (int)new Int32Converter().ConvertFromString(iniInfo.m_MessageLst.datas[i].language_code);
                                                if (1033 == memoLangID)
                                                {
                                                    tmpMessage = iniInfo.m_MessageLst.datas[i].memo;
                                                }
                                            }

                                            //Third, if the language is still not exist, use the First language.
                                            if (tmpMessage.Length == 0)
                                            {
                                                tmpMessage = iniInfo.m_MessageLst.datas[0].memo;
                                            }
                                        }

                                        string version = GetVersion(iniInfo.m_Version);

                                        m_UpdateReturn(tmpMessage, updateFileName, version);
                                        return;
                                    }
                                }
                            }
                        }
                        WriteLog("DEFINE_RETCODE_OK_DOWNLOAD_OK is Fail");
                    }
                }
                else if (iRetCode == Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR)
                {
                    WriteLog("DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR");
                    // Only a connection failure uses up one of the limited retries.
                    Retry();
                }
                else
                {
                    WriteLog("DEFINE_RETCODE_ERR_UNKNOW1");
                }
        }

        /// <summary>
        /// Transform raw version string to modifiable string.
        /// </summary>
        /// <param name="rawVersion">RawVersionString ex:"1025".</param>
        /// <returns>ModifiableString ex:"v1.0.2.5".</returns>
        private string GetVersion(string rawVersion)
        {
            // Each character becomes one component, so a multi-digit part cannot be expressed:
            // "12" gives "v1.2" and an empty string gives "v".
            string tmp = "v";
            for (int i = 0; i < rawVersion.Length; i++)
            {
                tmp += rawVersion[i];
                if (i < rawVersion.Length - 1)
                {
                    tmp += '.';
                }
            }

            return tmp;
        }

        /// <summary>
        /// Deletes the whole download folder given to RunUpdate, subfolders included; a missing
        /// folder is skipped and errors are only logged.
        /// </summary>
        private void DelFile()
        {
            try
            {
                if (Directory.Exists(m_UpdateFilePath) == true)
                {
                    Directory.Delete(m_UpdateFilePath, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }
        
        #endregion

        #region UpdateService

        /// <summary>
        /// Starts the setup file through the shell without waiting for it to exit; any failure to
        /// start is swallowed.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                Process proc = new Process()
                {
                    StartInfo = { FileName = m_SetupFilePath, UseShellExecute = true, RedirectStandardOutput = false }
                };
                proc.Start();
            }
            catch (System.Exception)
            {
                //Note: This exception is not a bug, because of the UserCancel of UAC authority.
            }
        }

        /// <summary>
        /// The path reaches the worker through m_SetupFilePath, so it is set before the thread
        /// starts; the caller returns without waiting for the launch.
        /// </summary>
        private void RunUpdateSetup(string setupFilePath)
        {
            m_SetupFilePath = setupFilePath;
            Thread workerThread = new Thread(ThreadProc);
            workerThread.Start();
        }

        #endregion
    }
}
