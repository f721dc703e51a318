using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using PPUpdateProc;

namespace Sollano.Update
{
    [DataContract]
    public class Class_Update_Message
    {
        [DataMember]
        public string language_code;

        [DataMember]
        public string memo;
    }

    [DataContract]
    public class Class_Update_MessageList
    {
        [DataMember]
        public List<Class_Update_Message> datas;
    }

    /// <summary>
    /// The update description (JSON) that a check leaves in its download folder: the new version as
    /// raw digits such as "1025", and a release note for each Windows language code.
    /// </summary>
    [DataContract]
    public class Class_Update_Ini
    {
        [DataMember]
        public string m_Version;

        [DataMember]
        public Class_Update_MessageList m_MessageLst;
    }

    /// <summary>
    /// One update check: runs m_ConsolePPUpdateExe for m_ID and m_Version with m_FilePath as its
    /// download folder, and raises ProcessReturnEvent with the code that program ends with.
    /// </summary>
    public class Class_PPLiveUpdate
    {
        public const int DEFINE_RETCODE_OK_NOUPDATE = 0;
        public const int DEFINE_RETCODE_OK_DOWNLOAD_OK = 1;
        public const int DEFINE_RETCODE_OK_DOWNLOADING = 2;
        public const int DEFINE_RETCODE_OK_SVRBUSY = 3;
        public const int DEFINE_RETCODE_ERR_UNKNOW = 100;
        public const int DEFINE_RETCODE_ERR_MUTEX = 101;
        public const int DEFINE_RETCODE_ERR_APP_ABOUT = 102;
        public const int DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR = 103;

        public const string INI_FILE_NAME = "Update.ini";
        public const string UPDATE_FILE_NAME = "Setup.exe";

        public delegate void PPliveUpdateDelegate(object sender, int iRetCode);
        public event PPliveUpdateDelegate ProcessReturnEvent;

        public string m_ID;
        public string m_Version;
        public string m_ConsolePPUpdateExe;
        public string m_FilePath;

        private Process m_Process;
        private bool m_Stopped;
        private int m_StartCode;

        /// <summary>
        /// Returns 1 when the check has started; DEFINE_RETCODE_ERR_MUTEX while another check of the
        /// same key runs, DEFINE_RETCODE_ERR_UNKNOW when the program cannot be started.
        /// </summary>
        public int Start(string mutexKey)
        {
            m_StartCode = DEFINE_RETCODE_ERR_UNKNOW;
            m_Stopped = false;
            using (ManualResetEvent started = new ManualResetEvent(false))
            {
                // A mutex belongs to the thread that takes it, so one thread takes it, waits for
                // the program and frees it.
                Thread worker = new Thread(() => Run(mutexKey, started));
                worker.IsBackground = true;
                worker.Start();
                started.WaitOne();
                // A check that did not start has freed the key once its thread has ended.
                if (m_StartCode != 1)
                    worker.Join();
            }
            return m_StartCode;
        }

        private void Run(string mutexKey, ManualResetEvent started)
        {
            int iRetCode;
            using (Mutex mutex = new Mutex(false, mutexKey))
            {
                try
                {
                    if (!mutex.WaitOne(0))
                    {
                        m_StartCode = DEFINE_RETCODE_ERR_MUTEX;
                        started.Set();
                        return;
                    }
                }
                catch (AbandonedMutexException)
                {
                }

                try
                {
                    try
                    {
                        m_Process = Process.Start(new ProcessStartInfo(m_ConsolePPUpdateExe, "\"" + m_ID + "\" \"" + m_Version + "\" \"" + m_FilePath + "\"")
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true
                        });
                    }
                    catch (Exception)
                    {
                        started.Set();
                        return;
                    }
                    m_StartCode = 1;
                    started.Set();
                    m_Process.WaitForExit();
                    iRetCode = m_Stopped ? DEFINE_RETCODE_ERR_APP_ABOUT : m_Process.ExitCode;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            ProcessReturnEvent?.Invoke(this, iRetCode);
        }

        /// <summary>
        /// Ends a running check; it then reports DEFINE_RETCODE_ERR_APP_ABOUT and frees the mutex.
        /// </summary>
        public void Stop()
        {
            m_Stopped = true;
            try
            {
                if (m_Process != null && !m_Process.HasExited)
                {
                    m_Process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        public string GetIniFileName()
        {
            return Path.Combine(m_FilePath, INI_FILE_NAME);
        }

        public string GetUpdateFileName()
        {
            return Path.Combine(m_FilePath, UPDATE_FILE_NAME);
        }

        /// <summary>
        /// Reads an update description; null when it is missing or not readable.
        /// </summary>
        public Class_Update_Ini GetIniInfo(string path)
        {
            try
            {
                return JSONHelper.DeserializeFromJson<Class_Update_Ini>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
