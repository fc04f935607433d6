// Stand-in for CefSharp.WinForms.ChromiumWebBrowser and CefSettings (CefSharp, not served): a
// WinForms control that takes an address and reads the page (a local file, a custom scheme
// registered through Cef.Initialize, or http on this machine), shows its title and text, keeps
// the history for back/forward/reload, and runs no script.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    /// <summary>
    /// This control never runs script and never draws a rendered page. CefSharp's control renders
    /// the page with Chromium and runs its scripts.
    /// </summary>
    public class ChromiumWebBrowser : Control
    {
        private static long _lastFrameId;
        private readonly List<string> _history = new List<string>();
        private readonly List<Action> _pending = new List<Action>();
        private readonly StandInBrowser _browser;
        private int _index = -1;
        private int _loadNumber;
        private string _text = string.Empty;

        public ChromiumWebBrowser(string address = "")
        {
            _browser = new StandInBrowser(this);
            if (!string.IsNullOrEmpty(address))
                Load(address);
        }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address { get; private set; }

        public string Title { get; private set; }

        public string Source { get; private set; } = string.Empty;

        public bool IsLoading { get; private set; }

        public bool CanGoBack => _index > 0;

        public bool CanGoForward => _index < _history.Count - 1;

        public IBrowser GetBrowser() => _browser;

        public void Load(string url)
        {
            OnUi(() =>
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                _history.Add(url);
                _index = _history.Count - 1;
                Fetch(url);
            });
        }

        public void Back() => OnUi(() => { if (CanGoBack) Fetch(_history[--_index]); });

        public void Forward() => OnUi(() => { if (CanGoForward) Fetch(_history[++_index]); });

        public void Reload() => OnUi(() => { if (_index >= 0) Fetch(_history[_index]); });

        public void Stop() => OnUi(() =>
        {
            _loadNumber++;
            if (IsLoading) SetLoading(false);
        });

        public Task<string> GetSourceAsync() => Task.FromResult(Source);

        private void Fetch(string url)
        {
            int number = ++_loadNumber;
            Address = url;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
            SetLoading(true);
            Task.Run(() => Read(url)).ContinueWith(t => OnUi(() =>
            {
                if (number != _loadNumber) return;
                Source = t.IsFaulted ? ErrorPage(url, t.Exception.GetBaseException().Message) : t.Result;
                var m = Regex.Match(Source, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Title = m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : url;
                _text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Source, "<(script|style|title)[^>]*>.*?</\\1>", " ",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline), "<[^>]*>", " "));
                _text = Regex.Replace(_text, "\\s+", " ").Trim();
                ((StandInFrame)_browser.MainFrame).Url = url;
                TitleChanged?.Invoke(this, new TitleChangedEventArgs(Title));
                SetLoading(false);
                Invalidate();
            }));
        }

        /// <summary>The page text: a custom scheme through its handler, a file, or http on this machine.</summary>
        private static string Read(string url)
        {
            if (url == "about:blank") return string.Empty;
            var uri = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : new Uri(Path.GetFullPath(url));
            var handler = Cef.FindSchemeHandler(uri);
            if (handler != null)
                return handler.Read(uri) ?? throw new FileNotFoundException("ERR_FILE_NOT_FOUND", url);
            if (uri.IsFile)
                return File.ReadAllText(uri.LocalPath);
            // Only loopback and this machine's http and https addresses are read here. Any other
            // address gives an error page, where CefSharp loads any reachable address.
            if ((uri.Scheme == "http" || uri.Scheme == "https") && (uri.IsLoopback || uri.Host == Environment.MachineName))
                using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                    return client.DownloadString(uri);
            throw new WebException("ERR_NAME_NOT_RESOLVED: the stand-in engine reads only this machine's pages");
        }

        private static string ErrorPage(string url, string message)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(url) + "</title></head><body>" + WebUtility.HtmlEncode(message) + "</body></html>";
        }

        private void SetLoading(bool loading)
        {
            IsLoading = loading;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(CanGoForward, CanGoBack, loading));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Color.White);
            using (var bold = new Font(Font.FontFamily, 14, FontStyle.Bold))
                e.Graphics.DrawString(Title ?? Address ?? string.Empty, bold, Brushes.Black, 10, 10);
            e.Graphics.DrawString(_text, Font, Brushes.Black, new RectangleF(10, 40, Width - 20, Height - 50));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        // The control is asked from other threads: its state changes run in order on its own thread,
        // once its window exists.
        private void OnUi(Action action)
        {
            lock (_pending)
            {
                if (!IsHandleCreated)
                {
                    _pending.Add(action);
                    return;
                }
            }
            BeginInvoke(action);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            lock (_pending)
            {
                foreach (var action in _pending) action();
                _pending.Clear();
            }
        }

        private sealed class StandInBrowser : IBrowser
        {
            private readonly ChromiumWebBrowser _owner;

            public StandInBrowser(ChromiumWebBrowser owner)
            {
                _owner = owner;
                MainFrame = new StandInFrame();
            }

            public IFrame MainFrame { get; }

            public List<long> GetFrameIdentifiers() => new List<long> { MainFrame.Identifier };

            public IFrame GetFrame(long identifier) => identifier == MainFrame.Identifier ? MainFrame : null;

            public void StopLoad() => _owner.Stop();
        }

        private sealed class StandInFrame : IFrame
        {
            public long Identifier { get; } = Interlocked.Increment(ref _lastFrameId);

            public string Url { get; set; }

            /// <summary>
            /// The script is never run, and the answer is always Success = false. CefSharp
            /// evaluates it in the frame.
            /// </summary>
            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null)
                => Task.FromResult(NotRun());

            public Task<JavascriptResponse> EvaluateScriptAsPromiseAsync(string script, TimeSpan? timeout = null)
                => Task.FromResult(NotRun());

            /// <summary>
            /// The code is ignored here, where CefSharp runs it in the frame.
            /// </summary>
            public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
            {
            }

            private static JavascriptResponse NotRun()
                => new JavascriptResponse { Success = false, Message = "the stand-in engine runs no script" };
        }
    }
}
