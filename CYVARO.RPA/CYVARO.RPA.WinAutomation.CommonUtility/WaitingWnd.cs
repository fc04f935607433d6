using System.Windows;
using System.Windows.Controls;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The modal "please wait" window the CV calls show while a worker thread waits for the vision
    /// service; the worker closes it through its Dispatcher. A WPF window: under Mono, which has no
    /// PresentationFramework, the paths that show it are followed through the code.
    /// </summary>
    public class WaitingWnd : Window
    {
        public WaitingWnd()
        {
            Title = "WaitingWnd";
            Width = 240;
            Height = 80;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            ShowInTaskbar = false;
            Content = new TextBlock
            {
                Text = "正在识别，请稍候...",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
