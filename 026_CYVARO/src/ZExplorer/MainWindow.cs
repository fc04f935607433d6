/*
 * A tabbed browser window whose tabs each host a TabWindow. A static constructor configures CEF
 * once for the process before any window exists. The instance methods let callers open, find,
 * close and activate tabs, identifying a tab by comparing its content's Tag string with a tabId
 * read from a JSON parameter.
 */
using System.Linq;
using System.Windows.Forms;
using EasyTabs;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.ZExplorer;
using System;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using CefSharp;
using CefSharp.WinForms;
using System.Drawing;

namespace CYVARO.ZExplorer
{
    public partial class MainWindow : EasyTabs.TitleBarTabs
    {
        public int TabId { get; set; }

        /// <summary>
        /// Base CEF initialization settings
        /// </summary>
        static MainWindow()
        {
            var baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            var settings = new CefSettings()
            {
                Locale = "zh-CN"
            };
            settings.DisableGpuAcceleration();
            settings.RegisterScheme(new CefCustomScheme
            {
                SchemeName = "elletor",
                DomainName = "rpa",
                SchemeHandlerFactory = new CefSharp.SchemeHandler.FolderSchemeHandlerFactory(
                    rootFolder: baseDirectory + "html",
                    hostName: "rpa",
                    defaultPage: "index.html"
                )
            });
            // Cef.Initialize runs in the static constructor, so it happens once and before any
            // browser control is created.
            Cef.Initialize(settings);
        }

        public MainWindow()
        {
            this.InitializeComponent();
            this.AeroPeekEnabled = true;
            this.TabRenderer = new ChromeTabRenderer(this);
            this.Icon = Properties.Resources.DefaultIcon;
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Creates a tab showing the default start page.
        /// </summary>
        public override TitleBarTab CreateTab()
        {
            var tab = new TitleBarTab(this)
            {
                Content = new TabWindow("elletor://rpa/"){
                    Text = "章鱼浏览器"
                }
            };
            return tab;
        }

        /// <summary>
        /// Adds and selects the tab and sizes its content to the window. It then sets the index to
        /// the last position so the new tab becomes the active one.
        /// </summary>
        public TabWindow NewTab(string title, string url)
        {
            var tabWindow = new TabWindow(url);
            tabWindow.Text = title;
            var tab = new TitleBarTab(this)
            {
                Content = tabWindow,
            };
            this.Tabs.Add(tab);
            this.SelectedTab = tab;
            this.ResizeTabContents(tab);
            // 激活新 Tab
            this.SelectedTabIndex = this._tabs.Count - 1;
            return tabWindow;
        }

        public TabWindow GetTabWindow()
        {
            var browserTabForm = this.SelectedTab.Content as TabWindow;
            return browserTabForm;
        }

        public TabWindow GetTabWindow(string param)
        {
            // param is expected to be a JSON object such as {"tabId":3}.
            var json = param.ParseJObject();
            int tabId = json.Value<int>("tabId");
            return GetTabWindow(tabId);
        }

        public TabWindow GetTabWindow(int tabId)
        {
            // Tabs are matched by the string form of Content.Tag; when none matches, null is
            // returned.
            var tab = this.Tabs.Where(t => t.Content.Tag.ToString().Equals(tabId.ToString())).FirstOrDefault();
            var browserTabForm = tab?.Content as TabWindow;
            return browserTabForm;
        }

        public void Close(string param)
        {
            var json = param.ParseJObject();
            int tabId = json.Value<int>("tabId");
            var tab = this.Tabs.Where(t => t.Content.Tag.ToString().Equals(tabId.ToString())).FirstOrDefault();
            // CloseTab runs through Invoke so it executes on the window's UI thread even when
            // Close is called from another thread.
            this.Invoke(new Action(() => CloseTab(tab)));
        }

        public void ActiveTab(string param)
        {
            var json = param.ParseJObject();
            int tabId = json.Value<int>("tabId");
            var tab = this.Tabs.Where(t => t.Content.Tag.ToString().Equals(tabId.ToString()))?.FirstOrDefault();
            this.SelectedTab = tab;
        }
    }
}
