/*
 * Starts the browser. It opens one tab at the first command-line argument when that is a
 * well-formed absolute URI, and otherwise at the built-in start page. It then publishes the window
 * to the IPC layer and runs the tabbed message loop.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using EasyTabs;
using CYVARO.ZExplorer;
using CYVARO.RPA.Plugin.ZExplorer.IPC;

namespace CYVARO.ZExplorer
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var mainWindow = new MainWindow();

            if(args != null && args.Length > 0 && Uri.IsWellFormedUriString(args[0], UriKind.Absolute))
            {
                mainWindow.Tabs.Add(new TitleBarTab(mainWindow)
                {
                    Content = new TabWindow(args[0])
                });
            }
            else {
                mainWindow.Tabs.Add(new TitleBarTab(mainWindow)
                {
                    Content = new TabWindow("elletor://rpa/"){ 
                        Text = "章鱼浏览器"
                    }
                });
            }
            mainWindow.SelectedTabIndex = 0;
            // Browser is assigned before Init so remote callers can reach the window as soon as
            // the channel is open.
            BrowserIPC.Browser = mainWindow;
            BrowserIPC.Init();
            var tabsApplicationContext = new TitleBarTabsApplicationContext();
            tabsApplicationContext.Start(mainWindow);
            Application.Run(tabsApplicationContext);
        }
    }
}
