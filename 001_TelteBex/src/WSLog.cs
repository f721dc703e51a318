/*
 * Appends timestamped lines to one log file per name per day under EnviObj.LogPath, dropping
 * messages less severe than the environment's threshold. A static lock serializes appends within
 * the process, and write failures inside the lock are swallowed.
 */
using System;
using System.IO;

namespace TelteBex
{
    /// <summary>
    /// Lower numbers are more severe; a message is written when its level is at or below
    /// SystemLogLevel.
    /// </summary>
    public enum LOG_LEVEL
    {
        LL_SERIUS_ERROR = 1,     //系統發生嚴重錯誤，系統無法正常關閉
        LL_SUB_FUNC = 2,         //程式執行程序中跳過了某個步驟
        LL_NORMAL_LOG = 3,       //當一般系統
        LL_TRACE_LOG = 4         //為使除錯或是分析，用來提供程式運作參考訊息
    }

    public class WSLog
    {
        private static object m_sLockFlag = new object();

        /// <summary>
        /// Example: with SystemLogLevel at LL_NORMAL_LOG (3), levels 1 to 3 are written and
        /// LL_TRACE_LOG (4) is dropped.
        /// </summary>
        private static bool IsNeedWritelog(EnviObj envobj, LOG_LEVEL iLevel)
        {
            if (iLevel > envobj.SystemLogLevel)
                return false;

            return true;
        }

        public static void WriteLog(EnviObj envirObj, string FileName, LOG_LEVEL llLogLevel, string stLogMsg, params object[] args)
        {
            if (IsNeedWritelog(envirObj, llLogLevel))
            {
                // Formatting runs only after the level check, so filtered messages cost no
                // string.Format. Braces in stLogMsg are always treated as format items.
                string strMsg = string.Format(stLogMsg, args);
                WriteLog(envirObj, FileName, llLogLevel, strMsg);
            }
        }

        public static void WriteLog(EnviObj envirObj, string FileName, LOG_LEVEL llLogLevel, string LogStr)
        {
            string fileExtName = System.IO.Path.GetExtension(FileName);    //find file ext name
            if (fileExtName == null || fileExtName.Length == 0)
            {
                fileExtName = ".log";                   //default
            }

            if (null == envirObj)
            {
                return;
            }

            string name = System.IO.Path.GetFileNameWithoutExtension(FileName);
            string sLogPath = envirObj.LogPath;
            // The file name is LogPath, then the name without extension, then the date as
            // yyyyMMdd, then the extension (.log by default), so a new file starts each day.
            string sLogFileName = sLogPath + name + DateTime.Now.ToString("yyyyMMdd") + fileExtName;
            if (IsNeedWritelog(envirObj, llLogLevel))
            {
                // Created outside the try, so a failure here reaches the caller.
                if (!Directory.Exists(sLogPath))
                {
                    Directory.CreateDirectory(sLogPath);
                }
                lock (m_sLockFlag)
                {
                    try
                    {
                        StreamWriter sw = File.AppendText(sLogFileName);
                        string prefix = "(" + llLogLevel.ToString() + ")";
                        sw.WriteLine("{0} {1} {2}", DateTime.Now.ToString("[yyyy/MM/dd HH:mm:ss:fff]"), prefix, LogStr);
                        sw.Flush();
                        if (sw != null) { sw.Close(); }
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                }
            }
        }

    }
}
