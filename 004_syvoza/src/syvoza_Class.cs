/*
 * Renders text to a WAV file with the Microsoft Speech Platform synthesizer, picking the voice
 * from a numeric language id. Initialize fills a static table that maps each LANGID value to a
 * voice name, a culture and a prompt id. TTSToAudioFile finds the row through GetLangInfoIndex,
 * speaks the text into the file and turns exceptions into negative result codes. The table is
 * static, so every instance shares it, and it is read without a null check, so Initialize must run
 * before the lookup methods. Uninitialize empties the table and sets it back to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Speech.Synthesis;

namespace syvoza
{
    /// <summary>
    /// These values are the ids callers pass as LangId. They are not contiguous (there is nothing
    /// for 7, 8 or 15 to 19), and any id not listed here has no table row, so it yields
    /// Err_OutOfRange_LangId.
    /// </summary>
    internal enum LANGID
    {
        ca_ES = 4,
        zh_CN = 5,
        zh_TW = 6,
        da_DK = 9,
        nl_NL = 10,
        en_US = 11,
        fi_FI = 12,
        fr_FR = 13,
        de_DE = 14,
        it_IT = 20,
        ja_JP = 21,
        ko_KR = 22,
        nb_NO = 26,
        pl_PL = 27,
        pt_PT = 28,
        ru_RU = 30,
        es_ES = 33,
        sv_SE = 35,
        zh_HK = 39
    };

    /// <summary>
    /// One row of the voice table. LangId is matched by GetLangInfoIndex, VoiceName goes to
    /// SelectVoice, Culture is parsed into a CultureInfo for the prompt, and Id becomes the
    /// prompt's Id.
    /// </summary>
    class mssprtLangInfo
    {
        public int LangId { set; get; }

        public string VoiceName { set; get; }

        public string Culture { set; get; }

        public string Id { set; get; }

        public mssprtLangInfo(int langid, string voicename, string culture, string id)
        {
            LangId = langid;
            VoiceName = voicename;
            Culture = culture;
            Id = id;
        }
    }

    public class syvoza_Class
    {
        /// <summary>
        /// Null until Initialize runs and again after Uninitialize. Both GetLangInfoIndex and
        /// TTSToAudioFile index it directly.
        /// </summary>
        static List<mssprtLangInfo> g_msspRTLanglist;

        /// <summary>
        /// Result codes of TTSToAudioFile: zero means the file was written, and each failure has
        /// its own negative value.
        /// </summary>
        public const int Err_Succeed = 0;
        public const int Err_OutOfRange_LangId = -1;
        public const int Err_MSSpeechPlatformRuntimeNotInstalled = -2;
        public const int Err_MSSpeechPlatformRuntimLanguageNotInstalled = -3;
        public const int Err_NullOrEmptyParameter = -4;
        public const int Err_SomeAppUsingCannotAccessTheWaveFile = -5;
        public const int Err_Unknown = -6;

        public syvoza_Class()
        {
        }

        public bool Initialize()
        {
            // A fresh list replaces any earlier one, so calling Initialize twice leaves 19 rows,
            // not duplicates. The rows follow ascending LangId, one per LANGID member.
            g_msspRTLanglist = new List<mssprtLangInfo>();

            // LangId 4
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.ca_ES,
                "Microsoft Server Speech Text to Speech Voice (ca-ES, Herena)",
                "ca-ES",
                "TTS_MS_ca-ES_Herena_11.0")
                );

            // LangId 5
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.zh_CN,
                "Microsoft Server Speech Text to Speech Voice (zh-CN, HuiHui)",
                "zh-CN",
                "TTS_MS_zh-CN_HuiHui_11.0")
                );

            // LangId 6
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.zh_TW,
                "Microsoft Server Speech Text to Speech Voice (zh-TW, HanHan)",
                "zh-TW",
                "TTS_MS_zh-TW_HanHan_11.0")
                );

            // LangId 9
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.da_DK,
                "Microsoft Server Speech Text to Speech Voice (da-DK, Helle)",
                "da-DK",
                "TTS_MS_da-DK_Helle_11.0")
                );

            // LangId 10
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.nl_NL,
                "Microsoft Server Speech Text to Speech Voice (nl-NL, Hanna)",
                "nl-NL",
                "TTS_MS_nl-NL_Hanna_11.0")
                );

            // LangId 11
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.en_US,
                "Microsoft Server Speech Text to Speech Voice (en-US, Helen)",
                "en-US",
                "TTS_MS_en-US_Helen_11.0")
                );

            // LangId 12
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.fi_FI,
                "Microsoft Server Speech Text to Speech Voice (fi-FI, Heidi)",
                "fi-FI",
                "TTS_MS_fi-FI_Heidi_11.0")
                );

            // LangId 13
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.fr_FR,
                "Microsoft Server Speech Text to Speech Voice (fr-FR, Hortense)",
                "fr-FR",
                "TTS_MS_fr-FR_Hortense_11.0")
                );

            // LangId 14
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.de_DE,
                "Microsoft Server Speech Text to Speech Voice (de-DE, Hedda)",
                "de-DE",
                "TTS_MS_de-DE_Hedda_11.0")
                );

            // LangId 20
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.it_IT,
                "Microsoft Server Speech Text to Speech Voice (it-IT, Lucia)",
                "it-IT",
                "TTS_MS_it-IT_Lucia_11.0")
                );

            // LangId 21
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.ja_JP,
                "Microsoft Server Speech Text to Speech Voice (ja-JP, Haruka)",
                "ja-JP",
                "TTS_MS_ja-JP_Haruka_11.0")
                );

            // LangId 22
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.ko_KR,
                "Microsoft Server Speech Text to Speech Voice (ko-KR, Heami)",
                "ko-KR",
                "TTS_MS_ko-KR_Heami_11.0")
                );

            // LangId 26
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.nb_NO,
                "Microsoft Server Speech Text to Speech Voice (nb-NO, Hulda)",
                "nb-NO",
                "TTS_MS_nb-NO_Hulda_11.0")
                );

            // LangId 27
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.pl_PL,
                "Microsoft Server Speech Text to Speech Voice (pl-PL, Paulina)",
                "pl-PL",
                "TTS_MS_pl-PL_Paulina_11.0")
                );

            // LangId 28
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.pt_PT,
                "Microsoft Server Speech Text to Speech Voice (pt-PT, Helia)",
                "pt-PT",
                "TTS_MS_pt-PT_Helia_11.0")
                );

            // LangId 30
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.ru_RU,
                "Microsoft Server Speech Text to Speech Voice (ru-RU, Elena)",
                "ru-RU",
                "TTS_MS_ru-RU_Elena_11.0")
                );

            // LangId 33
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.es_ES,
                "Microsoft Server Speech Text to Speech Voice (es-ES, Helena)",
                "es-ES",
                "TTS_MS_es-ES_Helena_11.0")
                );

            // LangId 35
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.sv_SE,
                "Microsoft Server Speech Text to Speech Voice (sv-SE, Hedvig)",
                "sv-SE",
                "TTS_MS_sv-SE_Hedvig_11.0")
                );

            // LangId 39
            g_msspRTLanglist.Add(
                new mssprtLangInfo(
                (int)LANGID.zh_HK,
                "Microsoft Server Speech Text to Speech Voice (zh-HK, HunYee)",
                "zh-HK",
                "TTS_MS_zh-HK_HunYee_11.0")
                );

            // The method has no failure path and always returns true once the rows are added.
            LogOut("enter Initialize(), count = " + g_msspRTLanglist.Count);
            return true;
        }

        public int TTSToAudioFile(int LangId, String textToSpeak, String audioFilePath)
        {
            LogOut("enter TTSToAudioFile(), LangId(" + LangId + "), textToSpeak(" + textToSpeak + "), audioFilePath(" + audioFilePath + ")");

            int nResult = Err_Succeed;
            SpeechSynthesizer synth = null;

            LogOut("b4 String.IsNullOrEmpty()");
            // A null or empty text or path returns before the lookup, so no synthesizer is created
            // and nothing is written.
            if (string.IsNullOrEmpty(textToSpeak) || string.IsNullOrEmpty(audioFilePath))
            {
                return Err_NullOrEmptyParameter;
            }
            
            LogOut("after String.IsNullOrEmpty()");

            int idx = GetLangInfoIndex(LangId);
            LogOut("GetLangInfoIndex() = " + idx);

            // An id with no row, such as 7, makes GetLangInfoIndex return -1. The synthesizer is
            // then never created.
            if (idx < 0)
            {
                nResult = Err_OutOfRange_LangId;
            }
            else 
            { 
                try
                {
                    mssprtLangInfo info = g_msspRTLanglist[idx];
                    LogOut("VoiceName = " + info.VoiceName + ", Culture = " + info.Culture + ", Id = " + info.Id);

                    // The output file is set before the voice is chosen. If SelectVoice throws,
                    // the finally block still disposes the synthesizer that already holds the
                    // file.
                    synth = new SpeechSynthesizer();
                    synth.SetOutputToWaveFile(audioFilePath);
                    synth.SelectVoice(info.VoiceName);

                    PromptBuilder prompt = new PromptBuilder();
                    prompt.AppendText(textToSpeak);
                    // The culture string from the row, e.g. "en-US" for LangId 11, is parsed into
                    // a CultureInfo so the prompt carries the same culture as the selected voice.
                    prompt.Culture = new CultureInfo(info.Culture);
                    prompt.Id = info.Id;

                    // Speak is the synchronous call, so it returns only after the whole prompt has
                    // been rendered into the wave file.
                    synth.Speak(prompt);
                }
                catch (System.ArgumentException e)
                {
                    // The error is classified by matching literal message text. A message worded
                    // differently, for instance in another UI language, falls through to
                    // Err_Unknown.
                    if (e.Message.Contains("No matching voice is installed or the voice was disabled"))
                    {
                        nResult = Err_MSSpeechPlatformRuntimLanguageNotInstalled;
                    }
                    else
                    {
                        nResult = Err_Unknown;
                    }
                    LogOut("ArgumentException, msg = " + e.Message);
                }
                catch (Exception e)
                {
                    // REGDB_E_CLASSNOTREG in the message is taken to mean the speech runtime is
                    // not installed. Failing that, a message that quotes the output path is
                    // reported as the file being held by another program.
                    if (e.Message.Contains("REGDB_E_CLASSNOTREG"))
                    {
                        nResult = Err_MSSpeechPlatformRuntimeNotInstalled;
                    }
                    else if (e.Message.Contains(audioFilePath))
                    {
                        nResult = Err_SomeAppUsingCannotAccessTheWaveFile;
                    }
                    else
                    {
                        nResult = Err_Unknown;
                    }
                    LogOut("Exception, msg = " + e.Message);
                }
                finally
                {
                    // synth stays null when the constructor itself threw, so it is disposed only
                    // if it was created.
                    if (synth != null)
                    {
                        synth.Dispose();
                    }
                }
            }

            LogOut("leave TTSToAudioFile(), nResult = " + nResult);
            return nResult;
        }

        /// <summary>
        /// Linear scan that returns the first row whose LangId matches, or -1 if none does. For
        /// example, after Initialize, LangId 11 returns index 5, because en-US is the sixth row
        /// added. The list must already exist.
        /// </summary>
        public int GetLangInfoIndex(int LangId)
        {
            int nIdx = -1;

            LogOut("GetLangInfoIndex(), LangId = " + LangId);
            int count = g_msspRTLanglist.Count;

            LogOut("count = " + count);

            for (int i = 0; i < count; i++)
            {
                if (g_msspRTLanglist[i].LangId == LangId)
                {
                    nIdx = i;
                    break;
                }
            }

            return nIdx;
        }

        /// <summary>
        /// Removes index 0 once per original element, then clears and nulls the list. After this,
        /// Initialize must run again before any lookup. A second call, or a call before Initialize,
        /// only reaches the log line.
        /// </summary>
        public void Uninitialize()
        {
            if (g_msspRTLanglist != null)
            {
                for (int i = 0, iMax = g_msspRTLanglist.Count; i < iMax; i++)
                {
                    g_msspRTLanglist.RemoveAt(0);
                }

                g_msspRTLanglist.Clear();
                g_msspRTLanglist = null;
            }

            LogOut("enter Uninitialize()...");
        }

        /// <summary>
        /// The body is empty, so every log string built by the callers is discarded and logging has
        /// no effect on behaviour.
        /// </summary>
        public static void LogOut(string logString)
        {
        }
    }
}
