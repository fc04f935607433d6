/*
 * Hosts the window whose Loaded event runs the parsed command and then ends the process. Once the
 * window has a handle, it adds an extended window style and keeps the window topmost. After
 * loading, it calls ReactAsync with a 60-second cancellation token, waits 200 ms and exits with
 * code 0 whatever the outcome.
 */
using CYVARO.RPA.Bot.Contracts.States.OsStates;
using CYVARO.RPA.Bot.Contracts.Tools.ZTentacles;

using Newtonsoft.Json;

using Refit;

using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Logging = CYVARO.RPA.Bot.Common.Logging;

namespace CYVARO.RPA.Tentacle
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WS_EX_TRANSPARENT = 32;
        private const int GWL_EXSTYLE = -20;

        [DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(IntPtr hwnd, int nIndex, uint dwNewLong);

        [DllImport("user32", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

        public MainWindow()
        {
            Logging.Logger.Info($"Windows Init");
            InitializeComponent();
            // SourceInitialized is the first point where the native handle exists, so the style
            // change happens here. OR keeps the existing extended styles and only adds the flag.
            this.SourceInitialized += (s, e) =>
            {
                try
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    var extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                    SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
                    this.Topmost = true;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Info("SourceInitialized EX: " + ex.ToString());
                }
            };

            this.Loaded += async (s, e) =>
            {
                // This 60-second timeout is what stops ReactAsync's retry loops when the screen
                // cannot be read or the server keeps failing.
                var taskCancelSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                await CommandReactor.ReactAsync(taskCancelSource.Token);

                await Task.Delay(200);

                Environment.Exit(0);
            };
        }
    }
}
