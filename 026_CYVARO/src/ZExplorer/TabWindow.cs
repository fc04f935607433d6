using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using CYVARO.ZExplorer.Models;

namespace CYVARO.ZExplorer
{
    /// <summary>
    /// 标签页: the content of one tab, a browser control on the url. Its Tag and HWeb.id hold the tab id
    /// the IPC side looks tabs up by; HWeb follows the page's address, title and load state.
    /// </summary>
    public class TabWindow : Form
    {
        private static int _lastId;

        public ChromiumWebBrowser WebBrowser { get; }

        public HWeb HWeb { get; }

        public TabWindow(string url)
        {
            HWeb = new HWeb { id = Interlocked.Increment(ref _lastId), url = url, documentReadyState = "loading" };
            Tag = HWeb.id;
            WebBrowser = new ChromiumWebBrowser(url) { Dock = DockStyle.Fill };
            WebBrowser.AddressChanged += (s, e) => HWeb.url = e.Address;
            WebBrowser.TitleChanged += (s, e) => Text = HWeb.title = e.Title;
            WebBrowser.LoadingStateChanged += (s, e) => HWeb.documentReadyState = e.IsLoading ? "loading" : "complete";
            Controls.Add(WebBrowser);
        }
    }
}
