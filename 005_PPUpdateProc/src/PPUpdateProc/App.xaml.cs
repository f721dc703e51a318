/*
 * Copies up to five positional startup arguments into static fields that other code reads, then
 * creates the user data folder when one was given. Each field is set only when its position is
 * present, so fewer arguments leave the later fields at their defaults.
 */
using System.Windows;

namespace PPUpdateProc
{
    /// <summary>
    /// PPUpdateProc.exe &lt;ProductID&gt; &lt;AppVersion&gt; &lt;UserDataFolder&gt; &lt;langID&gt; [&lt;ProductName&gt;]
    /// A missing argument stays empty (langID 0); MainWindow closes without the first three.
    /// </summary>
    public partial class App : Application
    {
        public static string ProductID = "";
        public static string AppVersion = "";
        public static string UserDataFolder = "";
        public static int langID;
        public static string ProductName = "";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            if (args.Length > 0) ProductID = args[0];
            if (args.Length > 1) AppVersion = args[1];
            if (args.Length > 2) UserDataFolder = args[2];
            // A langID that is not a number leaves langID at 0, because TryParse writes 0 to its
            // out value when it fails.
            if (args.Length > 3) int.TryParse(args[3], out langID);
            if (args.Length > 4) ProductName = args[4];

            // An empty folder is skipped, since there is nothing to create.
            if (!string.IsNullOrEmpty(UserDataFolder))
            {
                UserDataUtil.CreatePathIfNotExist(UserDataFolder);
            }
        }
    }
}
