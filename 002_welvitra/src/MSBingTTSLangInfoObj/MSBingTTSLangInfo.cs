/*
 * Groups a locale, a Gender value from CognitiveServicesTTS and a voice name into one record that
 * describes a speech voice.
 */
using System;
using CognitiveServicesTTS;

namespace MSBingTTSLangInfoObj
{
    class MSBingTTSLangInfo
    {
        public string Locale
        {
            set;
            get;
        }
        public Gender VoiceType
        {
            set;
            get;
        }
        public String VoiceName
        {
            set;
            get;
        }
        /// <summary>
        /// Stores the arguments unchanged, with no checks, so null or empty strings pass through as
        /// given.
        /// </summary>
        public MSBingTTSLangInfo(string locale, Gender voicetype, String voicename)
        {
            Locale = locale;
            VoiceType = voicetype;
            VoiceName = voicename;
        }

    }
}
