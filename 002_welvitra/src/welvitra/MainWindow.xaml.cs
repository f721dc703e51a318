/*
 * Runs as a hidden helper process that speaks a text file through a cloud speech service and
 * reports the outcome to a caller's window by posted message. The command line picks the action:
 * four arguments start speech, and the single argument AbortTTSPlaying asks a speaking instance to
 * stop. Control passes from the constructor to Loaded, then to a one-shot timer that builds the
 * voice table and posts START_TTS_CMD, then to WndProc, which arms a second timer that fetches a
 * key, gets an access token, synthesizes to a WAV file and plays it. On each error check, on
 * playback end and on an abort, a speaking instance posts one result or error code to the caller
 * and then calls Environment.Exit.
 */
using CognitiveServicesTTS;
using MSBingTTSLangInfoObj;
using TelteBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO;

namespace welvitra
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// RegisterWindowMessage returns the same message ID for the same string across processes,
        /// so a separate abort instance and the speaking instance agree on these values without
        /// sharing any other state.
        /// </summary>
        public static uint START_TTS_CMD = RegisterWindowMessage("WELVITRA_START_TTS_CMD_V1.0");
        public static uint ABORT_TTS_CMD = RegisterWindowMessage("WELVITRA_ABORT_TTS_CMD_V1.0");
        /// <summary>
        /// Positive codes report an outcome and negative codes report an error; each is posted to
        /// the caller as wParam with lParam set to 0.
        /// </summary>
        public const int WELVITRA_RESULT_COMPLETED = 1;
        public const int WELVITRA_RESULT_ABORTED = 2;
        public const int WELVITRA_ERR_FAILED_AUTHENTICATION = -9999;
        public const int WELVITRA_ERR_FAILED_REQUEST = -9998;
        public const int WELVITRA_ERR_AUDIO_FILE_NOT_FOUND = -9997;
        public const int WELVITRA_ERR_FAILED_ABORTED = -9996;
        public const int WELVITRA_ERR_LANGUAGE_ID_OUTOFRANGE = -9995;
        public const int WELVITRA_ERR_SOURCE_TEXT_FILE_NOT_FOUND = -9994;
        public const int WELVITRA_ERR_FAILED_ACCESS_TOKEN_AND_OVER_RETRY_MAX_COUNT = -9993;
        public const int WELVITRA_ERR_API_KEY_NOT_FOUND = -9992;
        public const int WELVITRA_ERR_FAILED_REQUEST_DUE_TO_TOO_LARGE_CONTENT = -9991;
        /// <summary>
        /// HWND_BROADCAST posts the message to every top-level window, which is how an abort request
        /// reaches the speaking instance. A start request goes to this process's own window only.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// g_nActionType holds one of these values; it stays ACTIONTYPE_NONE when the command line
        /// matches neither accepted form, and the first timer tick then just exits.
        /// </summary>
        public const int ACTIONTYPE_NONE = 0;
        public const int ACTIONTYPE_START_PLAYING_TTS = 1;
        public const int ACTIONTYPE_ABORT_PLAYING_TTS = 2;
        /// <summary>
        /// The token request runs once plus up to this many retries, so there are at most six
        /// attempts before WELVITRA_ERR_FAILED_ACCESS_TOKEN_AND_OVER_RETRY_MAX_COUNT is posted.
        /// </summary>
        public const int RETRY_TTS_MAX_COUNT = 5;
        /// <summary>
        /// g_delayTTSTimer fires once to dispatch the startup action; g_StartPlayingTTSTimer is
        /// replaced by a fresh timer for each synthesis attempt, including every token retry.
        /// </summary>
        DispatcherTimer g_delayTTSTimer, g_StartPlayingTTSTimer;
        /// <summary>
        /// g_nCallbackHWnd is the caller's window handle as parsed from the command line; WndProc
        /// turns it into g_intptrCallbackHWnd, the target of every result PostMessage.
        /// </summary>
        int g_nActionType, g_nCallbackHWnd;
        /// <summary>
        /// An ID that stays at -9999 fails the range check later and is reported as
        /// WELVITRA_ERR_LANGUAGE_ID_OUTOFRANGE.
        /// </summary>
        int g_nTTSLanguageID = -9999;
        string g_strSourceTextFilePath = string.Empty;
        uint g_uiCallbackMsg;
        /// <summary>
        /// Set only when START_TTS_CMD arrives; an instance where it is still false ignores
        /// ABORT_TTS_CMD, so a broadcast abort is acted on only by an instance that has started
        /// speaking.
        /// </summary>
        Boolean g_bNowPlayingTTS;
        IntPtr g_intptrCallbackHWnd;
        int g_nRetryTTSCount;
        List<MSBingTTSLangInfo> g_MSBingTTSLangInfoList;
        String g_strMSBingTTSError = string.Empty;
        /// <summary>
        /// g_player is non-null only from the start of playback until its end or an abort; both
        /// Player_MediaEnded and the abort branch test it before cleanup.
        /// </summary>
        System.Windows.Media.MediaPlayer g_player;
        /// <summary>
        /// The same fixed file name is used on every run, so each synthesis overwrites the previous
        /// file and each cleanup deletes it.
        /// </summary>
        String g_strTargetAudioFilePath;

        /// <summary>
        /// When true, each step shows a message box and Loaded replaces the command-line values
        /// with fixed test values.
        /// </summary>
        Boolean g_DumpLog = false;

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// The 1 by 1 borderless window at the top-left corner exists to own a window handle that
        /// can receive the registered messages; Loaded hides it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            this.WindowStyle = System.Windows.WindowStyle.None;
            this.Top = 0;
            this.Left = 0;
            this.Width = 1;
            this.Height = 1;

            // GetCommandLineArgs puts the executable path at index 0, so a length of 5 means four
            // user arguments in the order handle, message, language ID, file path. The handle and
            // message are parsed as decimal text: for example, arguments 1234 5678 0 text.txt give
            // handle 1234, message 5678 and the first voice in the table.
            if (System.Environment.GetCommandLineArgs().Length == 5)
            {//hwnd msg langid srctxtfile
                String[] args = System.Environment.GetCommandLineArgs();
                g_nCallbackHWnd = int.Parse(args[1]);
                g_uiCallbackMsg = UInt32.Parse(args[2]);
                g_nTTSLanguageID = int.Parse(args[3]);
                g_strSourceTextFilePath = args[4];

                if (g_DumpLog)
                {
                    MessageBox.Show("Callback Wnd : " + g_nCallbackHWnd.ToString("X") + "\r\nCallback Msg : " + g_uiCallbackMsg.ToString("X") + "\r\nTTS Language ID : " + g_nTTSLanguageID.ToString() + "\r\nSource Text File Path : " + g_strSourceTextFilePath);
                }
                g_nActionType = ACTIONTYPE_START_PLAYING_TTS;
            }
            else if (System.Environment.GetCommandLineArgs().Length == 2)
            {
                String[] args = System.Environment.GetCommandLineArgs();
                // The abort word is compared without regard to case; any other single argument
                // leaves the action at ACTIONTYPE_NONE.
                if (args[1].Equals("AbortTTSPlaying", StringComparison.OrdinalIgnoreCase))
                {
                    if (g_DumpLog)
                    {
                        MessageBox.Show("Parameter : " + args[1]);
                    }
                    g_nActionType = ACTIONTYPE_ABORT_PLAYING_TTS;
                }
            }
            // The hook and the timer need the window's handle, so setup waits for Loaded rather
            // than running in the constructor.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HwndSource hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                // Hooking WndProc lets the registered start and abort messages, which WPF does not
                // route to any event, reach this class.
                hwndSource.AddHook(new HwndSourceHook(WndProc));

                g_delayTTSTimer = new DispatcherTimer();
                g_delayTTSTimer.Tick += new EventHandler(g_delayTTSTimer_Tick);
                // The 10 ms timer moves the real work out of Loaded. Loaded can then return, and
                // the window is hidden before any request goes out.
                g_delayTTSTimer.Interval = TimeSpan.FromMilliseconds(10);
                g_delayTTSTimer.IsEnabled = true;

                this.Hide();
                // These fixed values override the command line and still take effect, because the
                // first timer tick cannot run until this handler returns.
                if (g_DumpLog)
                {
                    g_nCallbackHWnd = 1234;
                    g_uiCallbackMsg = 5678;
                    g_nTTSLanguageID = 38;
                    g_strSourceTextFilePath = @"d:\welvitra.txt";
                    g_nActionType = ACTIONTYPE_START_PLAYING_TTS;
                }
            }
            catch (System.ArgumentException)
            {
            }
        }

        /// <summary>
        /// The hook never sets handled, so WPF still processes every message after it. A start
        /// request only arms state and a timer, so the long synchronous request runs in a timer
        /// tick rather than inside the hook.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == (int)START_TTS_CMD)
            {
                if (g_DumpLog)
                {
                    MessageBox.Show("Rx START_TTS_CMD in WndProc()");
                }
                g_intptrCallbackHWnd = new IntPtr(g_nCallbackHWnd);
                g_bNowPlayingTTS = true;
                // Resetting the count here gives each start request the full RETRY_TTS_MAX_COUNT
                // retries.
                g_nRetryTTSCount = 0;
                g_StartPlayingTTSTimer = new DispatcherTimer();
                g_StartPlayingTTSTimer.Tick += new EventHandler(g_StartPlayingTTSTimer_Tick);
                g_StartPlayingTTSTimer.Interval = TimeSpan.FromMilliseconds(10);
                g_StartPlayingTTSTimer.IsEnabled = true;
            }
            else if (msg == (int)ABORT_TTS_CMD)
            {
                if (g_bNowPlayingTTS == true)
                {
                    // A non-null player means audio is already playing: it is stopped, closed and
                    // its file deleted before WELVITRA_RESULT_ABORTED is posted. With no player
                    // yet, for example while a token retry timer is pending, the caller gets
                    // WELVITRA_ERR_FAILED_ABORTED instead.
                    if (g_player != null)
                    {
                        g_player.Stop();
                        g_player.Close();
                        g_player = null;
                        System.IO.File.Delete(g_strTargetAudioFilePath);
                        PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_RESULT_ABORTED, 0);
                    }
                    else
                    {
                        PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_FAILED_ABORTED, 0);
                    }
                    // Either way the process ends here with exit code 0.
                    this.Close();
                    System.Environment.Exit(0);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// This runs once after startup. It builds the voice table and then posts the request to its
        /// own window, where WndProc takes it.
        /// </summary>
        private void g_delayTTSTimer_Tick(object sender, EventArgs e)
        {
            g_delayTTSTimer.IsEnabled = false;
            switch (g_nActionType)
            {
                case ACTIONTYPE_START_PLAYING_TTS:
                // Each entry's position is the language ID the caller passes: ID 0 selects the
                // first entry and the 69 entries accept IDs 0 through 68, so inserting, removing
                // or reordering entries changes what every existing ID means. Several locales
                // appear more than once with different voices.
                g_MSBingTTSLangInfoList = new List<MSBingTTSLangInfo>();
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ar-EG", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (ar-EG, Hoda)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ar-SA", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (ar-SA, Naayf)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ca-ES", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (ca-ES, HerenaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("cs-CZ", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (cs-CZ, Vit)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("da-DK", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (da-DK, HelleRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("de-AT", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (de-AT, Michael)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("de-CH", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (de-CH, Karsten)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("de-DE", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (de-DE, Hedda)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("de-DE", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (de-DE, HeddaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("de-DE", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (de-DE, Stefan, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("el-GR", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (el-GR, Stefanos)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-AU", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-AU, Catherine)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-AU", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-AU, HayleyRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-CA", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-CA, Linda)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-CA", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-CA, HeatherRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-GB", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-GB, Susan, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-GB", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-GB, HazelRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-GB", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (en-GB, George, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-IE", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (en-IE, Shaun)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-IN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-IN, Heera, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-IN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-IN, PriyaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-IN", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (en-IN, Ravi, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-US", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-US, ZiraRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-US", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (en-US, JessaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("en-US", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (en-US, BenjaminRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("es-ES", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (es-ES, Laura, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("es-ES", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (es-ES, HelenaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("es-ES", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (es-ES, Pablo, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("es-MX", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (es-MX, HildaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("es-MX", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (es-MX, Raul, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fi-FI", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (fi-FI, HeidiRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-CA", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (fr-CA, Caroline)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-CA", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (fr-CA, HarmonieRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-CH", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (fr-CH, Guillaume)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-FR", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (fr-FR, Julie, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-FR", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (fr-FR, HortenseRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("fr-FR", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (fr-FR, Paul, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("he-IL", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (he-IL, Asaf)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("hi-IN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (hi-IN, Kalpana, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("hi-IN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (hi-IN, Kalpana)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("hi-IN", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (hi-IN, Hemant)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("hu-HU", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (hu-HU, Szabolcs)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("id-ID", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (id-ID, Andika)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("it-IT", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (it-IT, Cosimo, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ja-JP", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (ja-JP, Ayumi, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ja-JP", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (ja-JP, Ichiro, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ko-KR", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (ko-KR, HeamiRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("nb-NO", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (nb-NO, HuldaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("nl-NL", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (nl-NL, HannaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("pl-PL", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (pl-PL, PaulinaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("pt-BR", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (pt-BR, HeloisaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("pt-BR", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (pt-BR, Daniel, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("pt-PT", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (pt-PT, HeliaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ro-RO", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (ro-RO, Andrei)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ru-RU", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (ru-RU, Irina, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("ru-RU", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (ru-RU, Pavel, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("sk-SK", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (sk-SK, Filip)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("sv-SE", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (sv-SE, HedvigRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("th-TH", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (th-TH, Pattara)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("tr-TR", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (tr-TR, SedaRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-CN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-CN, HuihuiRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-CN", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-CN, Yaoyao, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-CN", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (zh-CN, Kangkang, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-HK", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-HK, Tracy, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-HK", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-HK, TracyRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-HK", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (zh-HK, Danny, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-TW", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-TW, Yating, Apollo)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-TW", Gender.Female, @"Microsoft Server Speech Text to Speech Voice (zh-TW, HanHanRUS)"));
                g_MSBingTTSLangInfoList.Add(new MSBingTTSLangInfo("zh-TW", Gender.Male, @"Microsoft Server Speech Text to Speech Voice (zh-TW, Zhiwei, Apollo)"));

                // Environment.SpecialFolder.Personal is the user's Documents folder, so the audio
                // file lands there.
                g_strTargetAudioFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                g_strTargetAudioFilePath += @"\welvitra.wav";
                // Going through WndProc means g_bNowPlayingTTS is set and the retry count reset
                // before any work begins, which makes a later abort message take effect.
                PostMessage(new WindowInteropHelper(this).Handle, START_TTS_CMD, 0, 0);
                break;

                case ACTIONTYPE_ABORT_PLAYING_TTS:
                // The broadcast reaches every top-level window; this instance then exits at once
                // and posts nothing to any callback, because the speaking instance does the
                // reporting.
                PostMessage((IntPtr)HWND_BROADCAST, ABORT_TTS_CMD, 0, 0);
                this.Close();
                System.Environment.Exit(0);
                break;

                // No recognised command line: exit without posting anything.
                default:
                this.Close();
                System.Environment.Exit(0);
                break;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, each posting its own error code and exiting: API key,
        /// language ID range, then source file. After that it reads the whole file as text, gets an
        /// access token, sends one synthesis request and either starts playback or reports a
        /// failure.
        /// </summary>
        private void g_StartPlayingTTSTimer_Tick(object sender, EventArgs e)
        {
            g_StartPlayingTTSTimer.IsEnabled = false;
            // A fresh random key is drawn on every attempt, so a token retry may use a different
            // key from the one that failed.
            String strApiKey = RandomlyGetOneKeyFromMSBingTTSEncodedKeysFile();
            if (string.IsNullOrEmpty(strApiKey))
            {
                if (g_DumpLog)
                {
                    MessageBox.Show("MS Bing TTS API Key Not Found !");
                }
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_API_KEY_NOT_FOUND, 0);
                this.Close();
                System.Environment.Exit(0);
                return;
            }
            // The range is checked against the table built in the first tick; with 69 entries,
            // both -1 and 69 fail.
            if ((g_nTTSLanguageID < 0) || (g_nTTSLanguageID >= g_MSBingTTSLangInfoList.Count))
            {
                if (g_DumpLog)
                {
                    MessageBox.Show("Language ID out of range !");
                }
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_LANGUAGE_ID_OUTOFRANGE, 0);
                this.Close();
                System.Environment.Exit(0);
                return;
            }
            String src_text_str = String.Empty;
            // Existence is checked first, so a missing file yields
            // WELVITRA_ERR_SOURCE_TEXT_FILE_NOT_FOUND rather than a read exception.
            if (!System.IO.File.Exists(g_strSourceTextFilePath))
            {
                if (g_DumpLog)
                {
                    MessageBox.Show("Source Text File Not Found !");
                }
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_SOURCE_TEXT_FILE_NOT_FOUND, 0);
                this.Close();
                System.Environment.Exit(0);
                return;
            }

            // StreamReader honours a byte order mark and otherwise reads the file as UTF-8.
            using (StreamReader sourceStream = new StreamReader(g_strSourceTextFilePath))
            {
                src_text_str = sourceStream.ReadToEnd();
            }

            if (g_DumpLog)
            {
                MessageBox.Show("g_StartPlayingTTSTimer_Tick(), enter, langid=" + g_nTTSLanguageID.ToString());
            }

            MSBingTTSLangInfo msBingTTSLangInfo = g_MSBingTTSLangInfoList[g_nTTSLanguageID];


            // The token obtained from this key is sent below as a Bearer authorization value with
            // the synthesis request.
            var auth = new Authentication(strApiKey);
            string accessToken="";
            try
            {
                // An empty token schedules a retry, but an exception skips retrying and goes
                // straight to WELVITRA_ERR_FAILED_AUTHENTICATION.
                accessToken = auth.GetAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    if (g_DumpLog)
                    {
                        MessageBox.Show("Failed Access Token");
                    }
                    if (g_nRetryTTSCount >= RETRY_TTS_MAX_COUNT)
                    {
                        PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_FAILED_ACCESS_TOKEN_AND_OVER_RETRY_MAX_COUNT, 0);
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    else
                    {
                        // Each retry builds a new 100 ms timer that re-enters this method from the
                        // top, repeating the key, range and file checks. Trace: counts 0 to 4 each
                        // schedule a retry, and the failure seen with count 5 posts the error, for
                        // six token attempts in all.
                        g_nRetryTTSCount++;
                        g_StartPlayingTTSTimer = new DispatcherTimer();
                        g_StartPlayingTTSTimer.Tick += new EventHandler(g_StartPlayingTTSTimer_Tick);
                        g_StartPlayingTTSTimer.Interval = TimeSpan.FromMilliseconds(100);
                        g_StartPlayingTTSTimer.IsEnabled = true;
                    }
                    return;
                }
            }catch (Exception ex)
            {
                if (g_DumpLog)
                {
                    MessageBox.Show("Failed authentication ! (Exception : "+ex.ToString()+" Msg : "+ex.Message+")");
                }
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_ERR_FAILED_AUTHENTICATION, 0);
                this.Close();
                System.Environment.Exit(0);
                return;
            }
            string requestUri = "https://speech.platform.bing.com/synthesize";

            var cortana = new Synthesize();

            // OnAudioAvailable writes the WAV file and OnError records a message; both are
            // attached before Speak so the results are in place when Wait returns.
            cortana.OnAudioAvailable += SaveAudioDataToFile;
            cortana.OnError += ErrorHandler;
            // Clearing the error first means only a failure from this request is reported.
            g_strMSBingTTSError = string.Empty;
            // Wait blocks the UI thread until the request finishes, so no window message, an abort
            // included, is handled during synthesis. The RIFF 16 kHz 16-bit mono PCM output
            // matches the .wav file that the player opens.
            cortana.Speak(CancellationToken.None, new Synthesize.InputOptions()
            {
                RequestUri = new Uri(requestUri),
                Text = src_text_str,
                VoiceType = msBingTTSLangInfo.VoiceType,
                Locale = msBingTTSLangInfo.Locale,
                VoiceName = msBingTTSLangInfo.VoiceName,
                OutputFormat = AudioOutputFormat.Riff16Khz16BitMonoPcm,
                AuthorizationToken = "Bearer " + accessToken,
            }).Wait();
            // result_code stays 0 on success; any branch that sets it marks a failure to report.
            Int32 result_code = 0;
            // Error text is classified by substring: a message containing TooLarge maps to
            // WELVITRA_ERR_FAILED_REQUEST_DUE_TO_TOO_LARGE_CONTENT, any other to
            // WELVITRA_ERR_FAILED_REQUEST.
            if (!string.IsNullOrEmpty(g_strMSBingTTSError))
            {
                if (g_DumpLog)
                {
                    MessageBox.Show(g_strMSBingTTSError);
                }
                if (g_strMSBingTTSError.Contains("TooLarge"))
                {
                    result_code = WELVITRA_ERR_FAILED_REQUEST_DUE_TO_TOO_LARGE_CONTENT;
                }
                else
                {
                    result_code = WELVITRA_ERR_FAILED_REQUEST;
                }
            }
            else{
                // Playback is asynchronous: Play returns at once, result_code stays 0 and the
                // process keeps running until Player_MediaEnded or an abort message ends it.
                if (System.IO.File.Exists(g_strTargetAudioFilePath))
                {
                    Uri mediaUri = new Uri(g_strTargetAudioFilePath);
                    g_player = new System.Windows.Media.MediaPlayer();
                    g_player.MediaEnded += Player_MediaEnded;
                    g_player.Open(mediaUri);
                    g_player.Play();
                }
                else
                {
                    if (g_DumpLog)
                    {
                        MessageBox.Show("Wave File Not Found !");
                    }
                    result_code = WELVITRA_ERR_AUDIO_FILE_NOT_FOUND;
                }
            }
            // A nonzero code here is always an error, and the process ends with exit code 0.
            if (result_code != 0)
            {
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, result_code, 0);
                this.Close();
                System.Environment.Exit(0);
            }
            if (g_DumpLog)
            {
                MessageBox.Show("g_StartPlayingTTSTimer_Tick() leave !");
            }
        }

        /// <summary>
        /// FileMode.Create replaces any earlier file at the fixed path; the incoming stream is
        /// disposed here once its contents are copied.
        /// </summary>
        private void SaveAudioDataToFile(object sender, GenericEventArgs<Stream> args)
        {
            using (var file = new FileStream(g_strTargetAudioFilePath, FileMode.Create, FileAccess.Write))
            {
                args.EventData.CopyTo(file);
                file.Close();
            }

            args.EventData.Dispose();
        }

        /// <summary>
        /// Each call overwrites the stored message, and the tick reads it after Wait returns to
        /// choose the error code.
        /// </summary>
        private void ErrorHandler(object sender, GenericEventArgs<Exception> e)
        {
            g_strMSBingTTSError = "Unable to complete the TTS request: (" + e.EventData.Message + ")";
        }

        /// <summary>
        /// This is the only path that exits with WELVITRA_RESULT_COMPLETED as the process exit
        /// code. All other exits use 0.
        /// </summary>
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            if (g_DumpLog)
            {
                MessageBox.Show("Player_MediaEnded() ENTER !");
            }
            // Cleanup runs only while a player is held; closing it first releases the opened media
            // before its file is deleted.
            if (g_player != null)
            {
                g_player.Close();
                g_player = null;
                System.IO.File.Delete(g_strTargetAudioFilePath);
                if (g_DumpLog)
                {
                    MessageBox.Show("TTS playing completed !");
                }
                PostMessage(g_intptrCallbackHWnd, g_uiCallbackMsg, WELVITRA_RESULT_COMPLETED, 0);
                this.Close();
                System.Environment.Exit(WELVITRA_RESULT_COMPLETED);
            }
        }

        /// <summary>
        /// This returns an empty string if decryption fails, if the product ID does not match, if
        /// the key list is empty, or on any exception. The caller treats empty as
        /// WELVITRA_ERR_API_KEY_NOT_FOUND.
        /// </summary>
        private String RandomlyGetOneKeyFromMSBingTTSEncodedKeysFile()
        {
            // After decryptFile, a key is taken only when the return code is SUCCESS and the
            // object's ProductID matches the expected text.
            String strKeyValue = String.Empty;
            EncryptDecryptObj encryptDecryptObj = null;
            try
            {
                encryptDecryptObj = new EncryptDecryptObj();
                encryptDecryptObj.init(CoderDecoder.EncoderType.DEFAULT, null, null, null);

                String strDecodedString = string.Empty;
                // The encoded key file is read from the application's base directory.
                String strEncodedFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\welvitra.enc";
                ServiceResult encoderesult = encryptDecryptObj.decryptFile(strEncodedFilePath, out strDecodedString, null, true);
                if (g_DumpLog)
                {
                    MessageBox.Show("strEncodedFilePath="+ strEncodedFilePath+", result.retcode=" + encoderesult.RetCode);
                }
                if ((encoderesult.RetCode == (int)TaltaLinStatus.SUCCESS) && encryptDecryptObj.ProductID.Equals("PPKey for MS Bing TTS"))
                {
                    Int32 nKeyCount = encryptDecryptObj.KeyList.Count;
                    if (nKeyCount > 0)
                    {
                        // Seeding with the current millisecond gives one of 1000 seeds, and Next's
                        // upper bound is exclusive: with 3 keys the index is 0, 1 or 2.
                        System.Random rnd = new Random(DateTime.Now.Millisecond);
                        int nTargetIdx = rnd.Next(0, nKeyCount);
                        strKeyValue = encryptDecryptObj.KeyList[nTargetIdx].key1;
                    }
                }
            }
            catch (Exception ex)
            {
                if (g_DumpLog)
                {
                    System.Windows.MessageBox.Show("Get MS Bing TTS Api Key Failed, error msg : " + ex.Message);
                }
            }
            finally
            {
                // The finally block disposes the decryptor whether or not decryption or key
                // selection threw.
                if (encryptDecryptObj != null)
                {
                    encryptDecryptObj.Dispose();
                    encryptDecryptObj = null;
                }
            }

            return strKeyValue;
        }

    }
}
