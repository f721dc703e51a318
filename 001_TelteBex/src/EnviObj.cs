/*
 * Holds paths and the log threshold for one environment; WSLog reads LogPath and SystemLogLevel,
 * and the other paths are plain settings.
 */
namespace TelteBex
{
    public class EnviObj
    {
        private string m_strLogPath;
        private string m_strPicPath;
        private string m_strProjectPath;
        private string m_strTempPath;
        /// <summary>
        /// Left unset it is 0, below every LOG_LEVEL, so WSLog writes nothing.
        /// </summary>
        private LOG_LEVEL m_LogLevel;
        public LOG_LEVEL SystemLogLevel
        {
            get { return m_LogLevel; }
            set { m_LogLevel = value; }
        }

        /// <summary>
        /// Joined to the log file name by plain concatenation, so it needs a trailing separator.
        /// </summary>
        public string LogPath
        {
            get { return m_strLogPath; }
            set { m_strLogPath = value; }
        }

        public string PicPath
        {
            get { return m_strPicPath; }
            set { m_strPicPath = value; }
        }

        public string ProjectPath
        {
            get { return m_strProjectPath; }
            set { m_strProjectPath = value; }
        }

        public string TempPath
        {
            get { return m_strTempPath; }
            set { m_strTempPath = value; }
        }

        public string ProgramPath
        {
            get;
            set;
        }
    }
}
