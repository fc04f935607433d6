using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BrowserBridge;
using CYVARO.RPA;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Elements;
using Errors;
using FlaUI.Core.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UiAutomation.Nodes
{
    /// <summary>
    /// An element of a Chrome page, for SDK's "chrome" selectors, reached through the extension's
    /// pipe (020's BrowserAutomationClient, BrowserSession, PluginPipeClient). As in 009's
    /// UiElementNode, the statics act on the element found last by FindNode: SDK's attribute
    /// calls, the Chrome driver's script, download and screenshot calls, and the data capture.
    /// </summary>
    internal class AutomationGuiNode : Selector, IGuiNode
    {
        /// <summary>The element FindNode found last.</summary>
        private static AutomationGuiNode lastNode;

        /// <summary>A selector picked at a point; BrowserAutomationClient then takes the tab it names.</summary>
        public static string LastPointSelector;

        private readonly BrowserSession session;
        private readonly PluginPipeClient element;
        private readonly string path;

        private AutomationGuiNode(string selector, BrowserSession session, string path) : base(selector)
        {
            this.session = session;
            this.path = path;
            element = new PluginPipeClient(session, path);
        }

        /// <summary>The element the selector names in the current tab (Search), or null.</summary>
        public static AutomationGuiNode FindNode(string selector, bool findOnce)
        {
            new BrowserAutomationClient(10);
            BrowserSession tab = BrowserAutomationClient.currentElement;
            if (tab == null)
            {
                return null;
            }
            string found = tab.Search(selector);
            if (string.IsNullOrEmpty(found))
            {
                return null;
            }
            lastNode = new AutomationGuiNode(selector, tab, found);
            return lastNode;
        }

        private static AutomationGuiNode Last => lastNode ?? throw new CommandException(eErrorMessageType.ElementNotFound);

        /// <summary>SDK's GetAttribute: the attribute of the element found last.</summary>
        public static string GetElementName(string name) => Last.GetElementAttribute(name);

        /// <summary>Saves the screen inside region to path (PNG); a zero or negative size fails.</summary>
        public static void SaveRegionImage(Rectangle region, string path)
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(region.Width, region.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(region.X, region.Y, 0, 0, region.Size);
                    }
                    bitmap.Save(path, ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                throw new CommandException(eErrorMessageType.ScreenShootExceptionOccurred, ex);
            }
        }

        /// <summary>The Chrome driver's Screenshot: the window whose title this is, saved to path.</summary>
        public static void CaptureScreenshot(string title, string path)
        {
            SaveRegionImage(BrowserSession.FindWindowRect(title), path);
        }

        /// <summary>
        /// The Chrome driver's element script: scriptCode is a function expression, called on the
        /// page with the items of the JSON array @params (none when null).
        /// </summary>
        public static string InvokeScript(string scriptCode, string @params)
        {
            string args = string.IsNullOrEmpty(@params) || @params == "null" ? string.Empty
                : string.Join(",", JArray.Parse(@params).Select(a => a.ToString(Formatting.None)));
            return Last.element.ReadValue($"({scriptCode})({args})");
        }

        /// <summary>
        /// Checks that this Windows has what the driver needs, as 009's UiElementNode does: the
        /// AppX service, running.
        /// </summary>
        public static void CheckRuntimeEnvironment()
        {
            string[] services = Registry.CurrentUser.OpenSubKey("SYSTEM\\CurrentControlSet\\Services").GetSubKeyNames();
            if (!services.Contains("AppXSvc") && !services.Contains("uCPDSvc"))
            {
                throw new CommandException((eErrorMessageType)995);
            }
            if (Process.GetProcessesByName("AppXSVC").Length == 0)
            {
                throw new CommandException((eErrorMessageType)996);
            }
        }

        /// <summary>
        /// Clicks the element found last and waits for the download it starts to land in folder
        /// (as fileName when given, else the newest file there); answers with the file's path.
        /// </summary>
        public static string WaitForDownloadedFile(string folder = "", string fileName = "", int timeout = 10000)
        {
            DateTime started = DateTime.Now;
            Last.element.Terminate();
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds <= timeout)
            {
                string file = string.IsNullOrEmpty(fileName)
                    ? new DirectoryInfo(folder).GetFiles().Where(f => f.LastWriteTime >= started).OrderByDescending(f => f.LastWriteTime).FirstOrDefault()?.FullName
                    : Path.Combine(folder, fileName);
                if (file != null && File.Exists(file))
                {
                    return file;
                }
                Thread.Sleep(100);
            }
            throw new CommandException(eErrorMessageType.DownloadTimeout);
        }

        /// <summary>Downloads url to path within timeout; answers with the path.</summary>
        public static string DownloadFileById(string url, string path = "", int timeout = 10000)
        {
            using (WebClient client = new WebClient())
            {
                var download = client.DownloadFileTaskAsync(url, path);
                if (!download.Wait(timeout))
                {
                    client.CancelAsync();
                    throw new CommandException(eErrorMessageType.DownloadTimeout);
                }
            }
            return path;
        }

        /// <summary>Data capture (non-IE): the capture state the extension holds for the current tab.</summary>
        public static string GetCaptureJSON(string jsFile)
        {
            new BrowserAutomationClient(10);
            return (BrowserAutomationClient.currentElement ?? throw new CommandException(eErrorMessageType.BrowserNotAcquired)).ReadStateJson();
        }

        /// <summary>Data capture (non-IE): runs the capture rule (JSON) in the current tab.</summary>
        public static string QuerySelectorValue(string rule)
        {
            new BrowserAutomationClient(10);
            return (BrowserAutomationClient.currentElement ?? throw new CommandException(eErrorMessageType.BrowserNotAcquired)).RunCommand(rule);
        }

        public Rectangle GetRegion(int positionType) => session.GetElementRectOffset(path);

        public Rectangle BoundingRectangle => GetRegion(3);

        public string NodeSelector => ToString();

        public string GetText() => element.GetText();

        public string GetElementAttribute(string name) => element.SubmitValuePair(name, "attribute");

        public void SetElementAttribute(string name, string value)
        {
            element.ReadValue($"(function(e){{e.setAttribute({JsonConvert.SerializeObject(name)},{JsonConvert.SerializeObject(value)});}})(this)");
        }

        public void Focus() => element.Activate();

        public Point GetClickablePoint()
        {
            Rectangle r = GetRegion(3);
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        private void MoveTo(int offsetX, int offsetY)
        {
            Point p = GetClickablePoint();
            Mouse.Position = new Point(p.X + offsetX, p.Y + offsetY);
        }

        /// <summary>The extension clicks the element itself (no offset, operateType 0); otherwise the mouse does.</summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (offsetX == 0 && offsetY == 0 && (clickParams == null || clickParams.operateType == 0))
            {
                element.Terminate();
                return;
            }
            MoveTo(offsetX, offsetY);
            Mouse.LeftClick();
        }

        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            MoveTo(offsetX, offsetY);
            Mouse.LeftDoubleClick();
        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            MoveTo(offsetX, offsetY);
            Mouse.RightClick();
        }

        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            MoveTo(offsetX, offsetY);
            Mouse.RightDoubleClick();
        }

        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            MoveTo(offsetX, offsetY);
            Mouse.Click(MouseButton.Middle);
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            MoveTo(offsetX, offsetY);
            Mouse.DoubleClick(MouseButton.Middle);
        }

        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            MoveTo(hoverParams?.offsetX ?? 0, hoverParams?.offsetY ?? 0);
        }

        /// <summary>Focuses the element and types the text (after the old one unless isReplace is 0).</summary>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            element.Activate();
            if (isReplace == 0)
            {
                Keyboard.TypeSimultaneously(FlaUI.Core.WindowsAPI.VirtualKeyShort.CONTROL, FlaUI.Core.WindowsAPI.VirtualKeyShort.KEY_A);
                Keyboard.Type(FlaUI.Core.WindowsAPI.VirtualKeyShort.DELETE);
            }
            Keyboard.Type(text);
        }

        public string GetSubElements() => element.RunOperation();

        public string UserDefinedID => throw new NotSupportedException();
        public string Idx => throw new NotSupportedException();
        public string AutomationId => throw new NotSupportedException();
        public string ClassName => throw new NotSupportedException();
        public string ControlType => throw new NotSupportedException();
        public string Name => throw new NotSupportedException();
        public string Role => throw new NotSupportedException();
        public string Description => throw new NotSupportedException();
        public string ProcessName => throw new NotSupportedException();
        public string ProcessFullPath => throw new NotSupportedException();
        public IntPtr WindowHandle => throw new NotSupportedException();
        public IGuiNode Parent => throw new NotSupportedException();
        public IGuiNode AutomationElementParent => throw new NotSupportedException();
        public List<IGuiNode> Children => throw new NotSupportedException();
        public bool IsTopLevelWindow => throw new NotSupportedException();
        public List<IGuiNode> FindAll(IGuiNode fromElement, int maxResult, int milliseconds) => throw new NotSupportedException();
        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY) => throw new NotSupportedException();
        public IGuiNode GetChildByIdx(int idx) => throw new NotSupportedException();
        public void SetForeground() => throw new NotSupportedException();
        public string GetEnableClick() => throw new NotSupportedException();
        public string GetElementCheck() => throw new NotSupportedException();
        public void SetElementCheck(int check) => throw new NotSupportedException();
        public string GetElementSelect(int selectType) => throw new NotSupportedException();
        public void SetElementSelect(int selectType, string setValue) => throw new NotSupportedException();
        public void SetElementMultipleSelect(int selectType, string setValue) => throw new NotSupportedException();
        public string FindElementWithPicPath(string strPicPath) => throw new NotSupportedException();
        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context) => throw new NotSupportedException();
        public string GetTableData(string input) => throw new NotSupportedException();
    }
}
