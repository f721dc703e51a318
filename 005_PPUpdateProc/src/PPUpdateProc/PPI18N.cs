using Sollano.Tools.Mlang;

namespace PPUpdateProc
{
    /// <summary>
    /// The program's strings in the language chosen on the command line, taken from
    /// MLG_PPUPDATEPROCLANG. Served as the application resource "Lang".
    /// </summary>
    public class PPI18N
    {
        public enum Lang
        {
            CHS, CHT, ENGLISH, KOREAN, JAPANESE, FRENCH, GERMAN, ITALIAN, SPANISH
        }

        private MLG_PPUPDATEPROCLANG m_LangStrings = new MLG_PPUPDATEPROCLANG(Lang.ENGLISH.ToString());

        public void SetLang(Lang lang)
        {
            m_LangStrings = new MLG_PPUPDATEPROCLANG(lang.ToString());
        }

        public string Update { get { return m_LangStrings.GetStringByID("PP_UPDATE"); } }
        public string NotNow { get { return m_LangStrings.GetStringByID("PP_NOT_NOW"); } }
        public string NeverShow { get { return m_LangStrings.GetStringByID("PP_NEVER_SHOW"); } }
        public string ReleaseNote { get { return m_LangStrings.GetStringByID("PP_RELEASE_NOTE"); } }
        public string TheLastVersion { get { return m_LangStrings.GetStringByID("PP_THE_LATEST_VERSION"); } }
        public string IsReady2InstallNow { get { return m_LangStrings.GetStringByID("PP_IS_READY_TO_INSTALL_NOW"); } }

        /// <summary>
        /// The Windows language ID of a language, as an update's language_code gives it; English
        /// for a value outside the enum.
        /// </summary>
        public static int LangEnumToLangID(Lang lang)
        {
            switch (lang)
            {
                case Lang.CHS: return 2052;
                case Lang.CHT: return 1028;
                case Lang.KOREAN: return 1042;
                case Lang.JAPANESE: return 1041;
                case Lang.FRENCH: return 1036;
                case Lang.GERMAN: return 1031;
                case Lang.ITALIAN: return 1040;
                case Lang.SPANISH: return 3082;
                default: return 1033;
            }
        }
    }
}
