// Stand-in for CefSharp's IBrowser, IFrame, JavascriptResponse and the event arguments of the
// browser control (CefSharp, not served). The stand-in engine reads pages but runs no script: a
// frame answers each script with Success = false.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IBrowser
    {
        IFrame MainFrame { get; }

        List<long> GetFrameIdentifiers();

        IFrame GetFrame(long identifier);

        void StopLoad();
    }

    public interface IFrame
    {
        long Identifier { get; }

        string Url { get; }

        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null);

        Task<JavascriptResponse> EvaluateScriptAsPromiseAsync(string script, TimeSpan? timeout = null);

        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address) { Address = address; }

        public string Address { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title) { Title = title; }

        public string Title { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool canGoForward, bool canGoBack, bool isLoading)
        {
            CanGoForward = canGoForward;
            CanGoBack = canGoBack;
            IsLoading = isLoading;
        }

        public bool CanGoForward { get; }

        public bool CanGoBack { get; }

        public bool IsLoading { get; }
    }
}
