/*
 * Wraps the Win32 private-profile API so callers can read and write string values by section and
 * key in one INI file, whose path is set at construction.
 */
namespace PPJr8
{
    using System.Runtime.InteropServices;
    using System.Text;

    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            this.path = INIPath;
        }

        [DllImport("kernel32", CharSet=CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        public string IniReadValue(string Section, string Key)
        {
            // The API copies at most 255 characters, counting the terminating null, so longer
            // values come back cut to 254; a missing key or file yields the default "".
            StringBuilder retVal = new StringBuilder(0xff);
            GetPrivateProfileString(Section, Key, "", retVal, 0xff, this.path);
            return retVal.ToString();
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The API's return value is discarded, so the method gives the caller no result either
            // way.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }
        [DllImport("kernel32", CharSet=CharSet.Ansi)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    }
}
