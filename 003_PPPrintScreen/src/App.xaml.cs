using System.Windows;

namespace PPPrintScreen
{
    /// <summary>
    /// PPScrCap.exe [clientHwnd]: with the partner's window handle the overlay runs in companion
    /// mode. The program ends when the overlay closes; a cancelled overlay leaves no capture behind.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            PrintScreenWindow window = new PrintScreenWindow();
            int nClientHwnd;
            if (e.Args.Length > 0 && int.TryParse(e.Args[0], out nClientHwnd))
            {
                window.EnableEntireScreenCapture(true, nClientHwnd);
            }

            if (window.ShowDialog() != true)
            {
                PrintScreenWindow.RemoveTempFile();
            }
            Shutdown();
        }
    }
}
