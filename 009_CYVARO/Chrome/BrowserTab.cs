using System.Threading;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Edge;
using Newtonsoft.Json.Linq;

namespace ClientShutdown
{
    /// <summary>
    /// Chrome's tab is 005's EdgeTab on Chrome's connection: the same tabs.*, cookies.*, downloads.*
    /// and elements.* commands with this tab's id (the callers use EdgeTab's members). Chrome alone
    /// captures through the extension's chrome.debugger (CDP) and chrome.tabs.captureVisibleTab; those
    /// members are written here.
    /// </summary>
    internal class BrowserTab : EdgeTab
    {
        /// <summary>One debugger session at a time: a CDP capture holds it from acquire to release.</summary>
        private static readonly SemaphoreSlim Debugger = new SemaphoreSlim(1, 1);

        public BrowserTab(int tabId, IBrowserConnection conn) : base(tabId, conn)
        {
        }

        /// <summary>Waits up to timeout ms for the debugger session and answers the key it is held by.</summary>
        public string TabSemaphroteAcquire(int windowId, int timeout, string key)
        {
            if (!Debugger.Wait(timeout))
                throw new AutomationErrors.AutomationErrorException(CYVARO.RPA.WinAutomation.CommonUtility.eErrorMessageType.GuiTimeout);
            return key ?? windowId + "_" + TabId;
        }

        /// <summary>Attaches the debugger to this tab (chrome.debugger.attach), waiting up to attachTimeout ms
        /// (the session's window and key, the retry interval and the command timeout ask nothing of the extension).</summary>
        public void TabEmulationAttach(int windowId, int interval, int attachTimeout, int commandTimeout, string key)
        {
            Send("debugger.attach", new JObject { { "tabId", TabId } }, attachTimeout);
        }

        /// <summary>Detaches the debugger and frees the session (when it is held).</summary>
        public void TabSemaphroteRelease()
        {
            try
            {
                Connection.Send("debugger.detach", new JObject { { "tabId", TabId } }, 5000);
            }
            finally
            {
                if (Debugger.CurrentCount == 0)
                    Debugger.Release();
            }
        }

        /// <summary>One CDP command on the attached tab (chrome.debugger.sendCommand); answers its result.</summary>
        public JToken ExecuteCdp(string method, JObject commandParams, int timeout)
        {
            return Send("debugger.sendCommand", new JObject { { "tabId", TabId }, { "method", method }, { "commandParams", commandParams } }, timeout);
        }

        /// <summary>The visible part of the tab as a PNG data url (chrome.tabs.captureVisibleTab).</summary>
        public JToken CaptureScreenshotByDriver(int timeout)
        {
            return Send("tabs.captureVisibleTab", new JObject { { "tabId", TabId }, { "format", "png" } }, timeout);
        }

        private JToken Send(string command, JObject args, int timeout)
        {
            var response = Connection.Send(command, args, timeout);
            if (response == null || response.Result.Error != null)
                throw new AutomationErrors.AutomationErrorException(CYVARO.RPA.WinAutomation.CommonUtility.eErrorMessageType.CommonScreenshotFailed,
                    new System.Exception(response == null ? command + ": no answer" : response.Result.Error.Message));
            return response.Result.Content;
        }
    }
}
