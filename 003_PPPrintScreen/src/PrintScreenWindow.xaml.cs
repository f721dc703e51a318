/*
 * Covers the primary screen with a WPF window where the user drags out a rectangle, then saves
 * screen pixels as a BMP under the application-data folder using GDI+ CopyFromScreen. Mouse down,
 * move and up resize three border elements that frame the selection in device-independent units,
 * and Util's DPI ratios convert them to device pixels at capture time. In rectangle mode,
 * releasing the mouse shows an option panel; its OK button hides the overlay, waits 50 ms and
 * saves only the selected region before closing with DialogResult true. In entire-screen mode, set
 * by EnableEntireScreenCapture, releasing the mouse saves the full primary-screen area, records
 * the path and rectangle in an INI file and notifies a client window through a registered message,
 * which also receives exit and topmost requests. Every cancel path closes with DialogResult false,
 * so the window must be shown with ShowDialog.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;


using System.Drawing.Imaging;
using System.Windows.Threading;
using System.IO;
using PPJr8;


namespace PPPrintScreen
{
    /// <summary>
    /// Interaction logic for PrintScreenWindow.xaml
    /// </summary>
    public partial class PrintScreenWindow : Window
    {
        public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        /// <summary>
        /// Passed as hWndInsertAfter to SetWindowPos, -1 places the window above all non-topmost
        /// windows and keeps it there.
        /// </summary>
        public const int HWND_TOPMOST = -1;

        /// <summary>
        /// Win32 SetWindowPos; SetTopMost and the Window overload both route through this import.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// Flag bits for SetWindowPos's uFlags, combined with bitwise OR, as SetTopMost does with
        /// NOMOVE and NOSIZE so only the z-order changes.
        /// </summary>
        public const int SWP_NOSIZE = 0x1;
        public const int SWP_NOMOVE = 0x2;
        public const int SWP_NOZORDER = 0x4;
        public const int SWP_NOACTIVATE = 0x10;
        public const int SWP_SHOWWINDOW = 0x40;
        public const int SWP_HIDEWINDOW = 0x80;
        public const int SWP_DRAWFRAME = 0x20;

        /// <summary>
        /// Queues the message for the target window and returns without waiting for it to be
        /// handled; the result is ignored at every call here.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Returns the same id in every process that registers the same string, which is how the
        /// client window recognises NOTIFY_FROM_PPSCRCAP.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Folder for captured BMPs and ScrCapture.ini; the constructor creates it and
        /// RemoveTempFile empties it.
        /// </summary>
        private static string TargetFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SollaNo\\PPPrintScreen";

        /// <summary>
        /// Set by delayCaptureTimer_Tick in rectangle mode only; it stays null until then, which
        /// matters to GetBitmapSource.
        /// </summary>
        public string _CaptureScreenImagePath;
        public string CaptureScreenImagePath
        {
            get { return _CaptureScreenImagePath; }
        }

        /// <summary>
        /// Set on each entire-screen capture, from either the mouse-up handler or
        /// delayCaptureTimer_Tick.
        /// </summary>
        public string _CaptureEntireScreenImagePath;
        public string CaptureEntireScreenImagePath
        {
            get { return _CaptureEntireScreenImagePath; }
        }

        /// <summary>
        /// Top-left of the selection in device pixels (DIP size times the DPI ratio), filled only
        /// in entire-screen mode.
        /// </summary>
        public Point _CaptureScreenLeftTop;
        public Point CaptureScreenLeftTop
        {
            get { return _CaptureScreenLeftTop; }
        }

        /// <summary>
        /// Selection width in X and height in Y, in device pixels; the Point is used as a pair of
        /// sizes, not as a position.
        /// </summary>
        public Point _CaptureScreenWidthHeight;
        public Point CaptureScreenWidthHeight
        {
            get { return _CaptureScreenWidthHeight; }
        }

        /// <summary>
        /// wParam values for NOTIFY_FROM_PPSCRCAP: 1 follows a finished entire-screen save and INI
        /// write, 2 is sent on load and on each press, 0 goes out on every cancel path.
        /// </summary>
        public const int SCRCAP_DICT_MODE_DATA_COMING = 1;
        /// <summary>
        /// Gap in DIPs kept between the option panel and the release point.
        /// </summary>
        private const int defaultMargin = 15;

        /// <summary>
        /// True once EnableEntireScreenCapture(true, ...) has run; it switches every handler to
        /// entire-screen behaviour.
        /// </summary>
        private bool g_bEnableEntireScreenCaptured;
        /// <summary>
        /// Receiver of every NOTIFY_FROM_PPSCRCAP message; set only when entire-screen mode is
        /// enabled.
        /// </summary>
        private IntPtr g_intptrClientHwnd;
        private static uint NOTIFY_FROM_PPSCRCAP = RegisterWindowMessage("Notify From PPScrCap.exe");

        public const int SCRCAP_DICT_MODE_SET_SCANEYE_TOPMOST = 2;
        public const int SCRCAP_DICT_MODE_EXIT = 0;

        /// <summary>
        /// A new timer is made on each OK click; its tick disables it first so the capture runs
        /// once.
        /// </summary>
        private DispatcherTimer delayCaptureTimer;

        /// <summary>
        /// Closes the dialog as cancelled, first telling the client to exit when in entire-screen
        /// mode; the key, right-button and wheel handlers follow the same sequence.
        /// </summary>
        public void ForcelyExitPPScrCapExe()
        {
            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_EXIT, 0);
            }

            DialogResult = false;
        }

        /// <summary>
        /// Must run before the window loads for PrintScreenWindow_Loaded to notify the client.
        /// Passing false only clears the flag; the stored handle, cursor and brush are left as they
        /// are.
        /// </summary>
        public void EnableEntireScreenCapture(bool bEnable, int nClientHwnd)
        {
            g_bEnableEntireScreenCaptured = bEnable;

            if (g_bEnableEntireScreenCaptured)
            {
                g_intptrClientHwnd = new IntPtr(nClientHwnd);

                this.Cursor = System.Windows.Input.Cursors.Help;

                SolidColorBrush background = (SolidColorBrush)this.TryFindResource("MaskBackgroundBrush");
                if (background != null)
                {
                    // Alpha 1 of 255 leaves the mask almost fully see-through; the change happens
                    // only if the window's resources define MaskBackgroundBrush.
                    background.Color = Color.FromArgb(1, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Resolves the window's Win32 handle first; WindowInteropHelper gives IntPtr.Zero before
        /// that handle exists.
        /// </summary>
        public static bool SetWindowPos(Window window, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(window);

            return SetWindowPos(wndHelper.Handle, hWndInsertAfter, X, Y, cx, cy, uFlags);
        }

        public static void SetTopMost(IntPtr hWnd)
        {
            // The position and size arguments are ignored because of SWP_NOMOVE | SWP_NOSIZE.
            SetWindowPos(hWnd, new IntPtr(HWND_TOPMOST), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
        }

        /// <summary>
        /// Sizes the overlay to the primary screen in DIPs at (0,0), so other monitors are not
        /// covered; the folder is created up front so later saves and the INI write have a place to
        /// go.
        /// </summary>
        public PrintScreenWindow()
        {
            InitializeComponent();

            if (false == Directory.Exists(TargetFolder))
            {
                Directory.CreateDirectory(TargetFolder);
            }

            this.Top = 0;
            this.Left = 0;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;

            g_bEnableEntireScreenCaptured = false;

            this.Loaded += PrintScreenWindow_Loaded;
        }

        private void PrintScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_SET_SCANEYE_TOPMOST, 0);
            }
        }

        /// <summary>
        /// Deletes every file in TargetFolder, including ScrCapture.ini and any saved image; the
        /// first failure ends the loop and is only written to the console.
        /// </summary>
        public static void RemoveTempFile()
        {
            try
            {
                if (System.IO.Directory.Exists(TargetFolder))
                {
                    string[] files = System.IO.Directory.GetFiles(TargetFolder);

                    foreach (string s in files)
                    {
                        System.IO.File.Delete(s);
                    }
                }
            }
            catch (Exception err)
            {
                System.Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// Builds the image from CaptureScreenImagePath, so call it only after a rectangle-mode OK;
        /// the path is null before then, and entire-screen captures never set it.
        /// </summary>
        public BitmapSource GetBitmapSource()
        {
            BitmapImage bitmapImage = new BitmapImage(new System.Uri(this.CaptureScreenImagePath));
            return bitmapImage;
        }

        /// <summary>
        /// Names the file after the current time to the second; if that name exists, the loop keeps
        /// rebuilding it until the clock reaches a new second, so two captures in one second make
        /// the later one wait.
        /// </summary>
        private String FindAvailableFilePath(string folder)
        {
            string retPath = null;

            do
            {
                retPath = folder + "\\ScreenShot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bmp";
            }
            while (System.IO.File.Exists(retPath));

            return retPath;
        }

        #region event handler

        /// <summary>
        /// Guards against a second press before release and tells MouseMove whether a drag is in
        /// progress.
        /// </summary>
        private bool bIsMouseDown;
        /// <summary>
        /// Press point in whole DIPs relative to the window; the int casts drop any fraction.
        /// </summary>
        private System.Drawing.Point mouseDownPos;
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bIsMouseDown) { return; }
            // Fills Util's DPI ratios on the first press; the capture code reads them, so they
            // stay zero until a press has happened.
            Util.GetDpiSetting(this);

            bIsMouseDown = true;
            mouseDownPos.X = (int)e.GetPosition(this).X;
            mouseDownPos.Y = (int)e.GetPosition(this).Y;
            System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(this);
            // Capturing the mouse keeps move and up events coming even when the cursor leaves the
            // window.
            Mouse.Capture(this);
            OptionPanel.Visibility = Visibility.Hidden;
            SetTopMost(wndHelper.Handle);

            // Starts the selection at the press point; CenterBorder keeps its previous size until
            // the first move.
            TopBorder.Height = mouseDownPos.Y;
            LeftBorder.Width = mouseDownPos.X;
            e.Handled = true;

            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_SET_SCANEYE_TOPMOST, 0);
            }
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            Point curMousePos = e.GetPosition(this);
            // With the mouse captured the cursor can reach a screen left of or above the overlay;
            // the selection then stops at the overlay's edge.
            curMousePos.X = Math.Max(0, curMousePos.X);
            curMousePos.Y = Math.Max(0, curMousePos.Y);
            // Signed drag distance, truncated toward zero; its sign decides which side of the
            // press point the selection extends to.
            int diffX = (int)(curMousePos.X - mouseDownPos.X);
            int diffY = (int)(curMousePos.Y - mouseDownPos.Y);

            // Crosshair lines follow the cursor only while the option panel is not visible and
            // only in rectangle mode.
            if (OptionPanel.Visibility != Visibility.Visible)
            {
                if (g_bEnableEntireScreenCaptured == false)
                {
                    if (diffY > 0)
                    {
                        HorizontalLine.Margin = new System.Windows.Thickness(0, curMousePos.Y, 0, 0);
                    }
                    else
                    {
                        // When the drag goes up, or has not moved vertically, the line is drawn
                        // one DIP above the cursor instead of at it; the vertical line below does
                        // the same to the left.
                        HorizontalLine.Margin = new System.Windows.Thickness(0, curMousePos.Y - 1, 0, 0);
                    }

                    if (diffX > 0)
                    {
                        VerticalLine.Margin = new System.Windows.Thickness(curMousePos.X, 0, 0, 0);
                    }
                    else
                    {
                        VerticalLine.Margin = new System.Windows.Thickness(curMousePos.X - 1, 0, 0, 0);
                    }
                }
            }

            if (bIsMouseDown)
            {
                // Left edge is the smaller x of press and cursor, width the absolute distance.
                // E.g. press (200,100), cursor (150,160): diffX -50, diffY 60, so LeftBorder 150,
                // TopBorder 100, CenterBorder 50x60.
                if (diffX < 0)
                {
                    LeftBorder.Width = curMousePos.X;
                }
                else
                {
                    LeftBorder.Width = mouseDownPos.X;
                }

                if (diffY < 0)
                {
                    TopBorder.Height = curMousePos.Y;
                }
                else
                {
                    TopBorder.Height = mouseDownPos.Y;
                }

                CenterBorder.Width = Math.Abs(diffX);
                CenterBorder.Height = Math.Abs(diffY);

                e.Handled = true;
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bIsMouseDown)
            {
                // Refreshes layout before the panel's Width and Height are read for placement.
                OptionPanel.UpdateLayout();

                Point mouseUpPos = e.GetPosition(this);
                mouseUpPos.X = Math.Max(0, mouseUpPos.X);
                mouseUpPos.Y = Math.Max(0, mouseUpPos.Y);

                // Released up and left of the press, so the release point is the selection's
                // top-left corner: the panel goes above it if it fits, else to its left, else
                // inside the selection offset by the margin.
                if ((mouseUpPos.X < mouseDownPos.X) && (mouseUpPos.Y < mouseDownPos.Y))
                {
                    if (mouseUpPos.Y > (PrintScreenWindow.defaultMargin + OptionPanel.Height))
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X, mouseUpPos.Y - PrintScreenWindow.defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else if (mouseUpPos.X > (PrintScreenWindow.defaultMargin + OptionPanel.Width))
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - PrintScreenWindow.defaultMargin - OptionPanel.Width, mouseUpPos.Y, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X + PrintScreenWindow.defaultMargin, mouseUpPos.Y + PrintScreenWindow.defaultMargin, 0, 0);
                    }
                }
                else if (mouseUpPos.X < mouseDownPos.X)
                {
                    // Released left and not above: the release is the bottom-left corner; the
                    // panel goes just below if it fits on screen, else up and to the left, else up
                    // and to the right.
                    if (((mouseUpPos.Y + PrintScreenWindow.defaultMargin + OptionPanel.Height) < SystemParameters.PrimaryScreenHeight))
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X, mouseUpPos.Y + PrintScreenWindow.defaultMargin, 0, 0);
                    }
                    else if (mouseUpPos.X > (PrintScreenWindow.defaultMargin + OptionPanel.Width))
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - PrintScreenWindow.defaultMargin - OptionPanel.Width, mouseUpPos.Y - PrintScreenWindow.defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X + PrintScreenWindow.defaultMargin, mouseUpPos.Y - PrintScreenWindow.defaultMargin - OptionPanel.Height, 0, 0);
                    }
                }
                else if (mouseUpPos.Y < mouseDownPos.Y)
                {
                    // Released above and not left: the top-right corner; the panel goes above with
                    // its right edge at X, else to the right at the same height, else left and
                    // below.
                    if (mouseUpPos.Y > (PrintScreenWindow.defaultMargin + OptionPanel.Height))
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - OptionPanel.Width, mouseUpPos.Y - PrintScreenWindow.defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else if ((mouseUpPos.X + PrintScreenWindow.defaultMargin + OptionPanel.Width) < SystemParameters.PrimaryScreenWidth)
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X + PrintScreenWindow.defaultMargin, mouseUpPos.Y, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - PrintScreenWindow.defaultMargin - OptionPanel.Width, mouseUpPos.Y + PrintScreenWindow.defaultMargin, 0, 0);
                    }
                }
                else
                {
                    // Released down-right or on the press row or column: the bottom-right corner.
                    // E.g. margin 15, panel 200x40, screen height 1080, release (900,1060):
                    // 1060+15+40 exceeds 1080, so the panel goes to (915,1020) if 915+200 is under
                    // the screen width.
                    if ((mouseUpPos.Y + PrintScreenWindow.defaultMargin + OptionPanel.Height) < SystemParameters.PrimaryScreenHeight)
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - OptionPanel.Width, mouseUpPos.Y + PrintScreenWindow.defaultMargin, 0, 0);
                    }
                    else if ((mouseUpPos.X + PrintScreenWindow.defaultMargin + OptionPanel.Width) < SystemParameters.PrimaryScreenWidth)
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X + PrintScreenWindow.defaultMargin, mouseUpPos.Y - OptionPanel.Height, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(mouseUpPos.X - PrintScreenWindow.defaultMargin - OptionPanel.Width, mouseUpPos.Y - PrintScreenWindow.defaultMargin - OptionPanel.Height, 0, 0);
                    }
                }

                // Entire-screen mode accepts a plain click of zero size and bumps it to 1x1 below;
                // rectangle mode drops a zero-width or zero-height drag, showing no panel and only
                // ending the drag.
                bool bCenterBorderSizeIsOK = false;

                if (g_bEnableEntireScreenCaptured)
                {
                    bCenterBorderSizeIsOK = (CenterBorder.Width >= 0) && (CenterBorder.Height >= 0);
                }
                else
                {
                    bCenterBorderSizeIsOK = (CenterBorder.Width > 0) && (CenterBorder.Height > 0);
                }


                if (bCenterBorderSizeIsOK)
                {
                    if (CenterBorder.Width <= 0)
                    {
                        CenterBorder.Width = 1;
                    }
                    if (CenterBorder.Height <= 0)
                    {
                        CenterBorder.Height = 1;
                    }

                    if (g_bEnableEntireScreenCaptured)
                    {
                        System.Drawing.Bitmap capture = null;
                        System.Drawing.Graphics graphics = null;

                        // Bitmap size converts the window's DIP size to device pixels, e.g. 1536
                        // DIPs at ratio 1.25 gives 1920 pixels; the whole screen area is copied,
                        // not just the selection.
                        capture = new System.Drawing.Bitmap((int)(this.Width * Util.dpiXRatio), (int)(this.Height * Util.dpiYRatio));
                        graphics = System.Drawing.Graphics.FromImage(capture);
                        graphics.CopyFromScreen(new System.Drawing.Point(0, 0), new System.Drawing.Point(0, 0), new System.Drawing.Size((int)(this.Width * Util.dpiXRatio), (int)(this.Height * Util.dpiYRatio)));

                        _CaptureEntireScreenImagePath = FindAvailableFilePath(PrintScreenWindow.TargetFolder);
                        capture.Save(_CaptureEntireScreenImagePath, ImageFormat.Bmp);
                        capture.Dispose();
                        graphics.Dispose();

                        // Path and rectangle go into ScrCapture.ini inside TargetFolder, under the
                        // section Screen Image Capture.
                        string CapFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SollaNo\\PPPrintScreen\\ScrCapture.ini";
                        IniFile CapFile = new IniFile(CapFilePath);
                        CapFile.IniWriteValue("Screen Image Capture", "EntireScreenImagePath", _CaptureEntireScreenImagePath);

                        // Selection converted to device pixels and truncated to int for the INI,
                        // e.g. LeftBorder 100 DIPs at ratio 1.5 writes Left=150.
                        _CaptureScreenLeftTop.X = LeftBorder.Width * Util.dpiXRatio;
                        _CaptureScreenLeftTop.Y = TopBorder.Height * Util.dpiYRatio;
                        _CaptureScreenWidthHeight.X = CenterBorder.Width * Util.dpiXRatio;
                        _CaptureScreenWidthHeight.Y = CenterBorder.Height * Util.dpiYRatio;

                        int nLeft = (int)_CaptureScreenLeftTop.X;
                        int nTop = (int)_CaptureScreenLeftTop.Y;
                        int nWidth = (int)_CaptureScreenWidthHeight.X;
                        int nHeight = (int)_CaptureScreenWidthHeight.Y;

                        CapFile.IniWriteValue("Screen Image Capture", "Left", nLeft.ToString());
                        CapFile.IniWriteValue("Screen Image Capture", "Top", nTop.ToString());
                        CapFile.IniWriteValue("Screen Image Capture", "Width", nWidth.ToString());
                        CapFile.IniWriteValue("Screen Image Capture", "Height", nHeight.ToString());

                        // Spins until the saved file is visible, so DATA_COMING is not posted
                        // before the file exists.
                        while (false == System.IO.File.Exists(_CaptureEntireScreenImagePath))
                        {
                        }

                        // The window stays open after this; it closes only through the exit or
                        // cancel handlers.
                        PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_DATA_COMING, 0);
                    }//if (g_bEnableEntireScreenCaptured)
                    else
                    {
                        // Pins the crosshair to the release point, since MouseMove stops moving it
                        // once the panel is visible.
                        int diffX = (int)(mouseUpPos.X - mouseDownPos.X);
                        int diffY = (int)(mouseUpPos.Y - mouseDownPos.Y);

                        if (diffY > 0)
                        {
                            HorizontalLine.Margin = new System.Windows.Thickness(0, mouseUpPos.Y, 0, 0);
                        }
                        else
                        {
                            HorizontalLine.Margin = new System.Windows.Thickness(0, mouseUpPos.Y - 1, 0, 0);
                        }

                        if (diffX > 0)
                        {
                            VerticalLine.Margin = new System.Windows.Thickness(mouseUpPos.X, 0, 0, 0);
                        }
                        else
                        {
                            VerticalLine.Margin = new System.Windows.Thickness(mouseUpPos.X - 1, 0, 0, 0);
                        }

                        OptionPanel.Visibility = Visibility.Visible;
                    }
                }

                // Ends the drag whether or not a capture happened and releases the mouse capture
                // taken on press.
                bIsMouseDown = false;
                Mouse.Capture(null);
                e.Handled = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OptionPanel.Visibility = Visibility.Hidden;
            // Making the overlay fully transparent keeps the mask and panel out of the image; the
            // 50 ms timer gives WPF time to render that before CopyFromScreen runs.
            this.Opacity = 0f;

            delayCaptureTimer = new DispatcherTimer();
            delayCaptureTimer.Tick += new EventHandler(delayCaptureTimer_Tick);
            delayCaptureTimer.Interval = TimeSpan.FromMilliseconds(50);
            delayCaptureTimer.IsEnabled = true;
        }

        private void delayCaptureTimer_Tick(object sender, EventArgs e)
        {
            delayCaptureTimer.IsEnabled = false;

            System.Drawing.Bitmap capture = null;
            System.Drawing.Graphics graphics = null;

            if (g_bEnableEntireScreenCaptured)
            {
                // Copies the full screen area and records the rectangle, but unlike the mouse-up
                // path writes no INI and posts no message.
                capture = new System.Drawing.Bitmap((int)(this.Width * Util.dpiXRatio), (int)(this.Height * Util.dpiYRatio));
                graphics = System.Drawing.Graphics.FromImage(capture);
                graphics.CopyFromScreen(new System.Drawing.Point(0, 0), new System.Drawing.Point(0, 0), new System.Drawing.Size((int)(this.Width * Util.dpiXRatio), (int)(this.Height * Util.dpiYRatio)));

                _CaptureEntireScreenImagePath = FindAvailableFilePath(PrintScreenWindow.TargetFolder);
                capture.Save(_CaptureEntireScreenImagePath, ImageFormat.Bmp);

                _CaptureScreenLeftTop.X = LeftBorder.Width * Util.dpiXRatio;
                _CaptureScreenLeftTop.Y = TopBorder.Height * Util.dpiYRatio;
                _CaptureScreenWidthHeight.X = CenterBorder.Width * Util.dpiXRatio;
                _CaptureScreenWidthHeight.Y = CenterBorder.Height * Util.dpiYRatio;
            }
            else
            {
                // Copies only the selection: source corner and size are the border sizes in device
                // pixels. E.g. at 1.25, LeftBorder 100, TopBorder 50, CenterBorder 300x200 give
                // source (125,62) and a 375x250 bitmap.
                capture = new System.Drawing.Bitmap((int)(CenterBorder.Width * Util.dpiXRatio), (int)(CenterBorder.Height * Util.dpiYRatio));
                graphics = System.Drawing.Graphics.FromImage(capture);
                graphics.CopyFromScreen(new System.Drawing.Point((int)(LeftBorder.Width * Util.dpiXRatio), (int)(TopBorder.Height * Util.dpiYRatio)), new System.Drawing.Point(0, 0), new System.Drawing.Size((int)(CenterBorder.Width * Util.dpiXRatio), (int)(CenterBorder.Height * Util.dpiYRatio)));
                _CaptureScreenImagePath = FindAvailableFilePath(PrintScreenWindow.TargetFolder);
                capture.Save(_CaptureScreenImagePath, ImageFormat.Bmp);
            }
            capture.Dispose();
            graphics.Dispose();

            // Ends the ShowDialog call with true; the caller can then read the path and rectangle
            // properties.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Any key cancels, after telling the client to exit in entire-screen mode.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_EXIT, 0);
            }

            this.DialogResult = false;
        }

        /// <summary>
        /// Releasing the right button cancels the same way.
        /// </summary>
        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_EXIT, 0);
            }

            this.DialogResult = false;
        }

        /// <summary>
        /// Any wheel movement cancels as well.
        /// </summary>
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (g_bEnableEntireScreenCaptured)
            {
                PostMessage(g_intptrClientHwnd, NOTIFY_FROM_PPSCRCAP, SCRCAP_DICT_MODE_EXIT, 0);
            }

            this.DialogResult = false;
        }
        #endregion
    }

    /// <summary>
    /// Holds DPI ratios shared by every window in the process.
    /// </summary>
    class Util
    {
        #region static method

        public static double dpiXRatio;
        public static double dpiYRatio;

        public static void GetDpiSetting(Window target)
        {
            // Computed only once; later calls keep the first values even if the display scaling
            // changes.
            if (dpiXRatio > 0 || dpiYRatio > 0) return;

            // TransformToDevice maps DIPs to device pixels; M11 and M22 are the x and y scales,
            // e.g. 144 DPI gives 1.5. The window must already be shown, or FromVisual returns
            // null.
            Matrix m = PresentationSource.FromVisual(target).CompositionTarget.TransformToDevice;

            dpiXRatio = m.M11;
            dpiYRatio = m.M22;

        }
        #endregion
    }
}
