/*
 * Drives one browser tab over an IBrowserConnection: nearly every method builds a small JSON
 * command, usually carrying the tab id, sends it, and returns the reply content as a string or
 * JToken. Some methods do more than relay. Some reshape selector JSON before querying. Others turn
 * element boxes from page coordinates into screen coordinates using a static window rectangle that
 * GetMousePosition fills. Two recorded selectors can also be merged into one looser selector that
 * matches both elements. Because that rectangle is static and shared by every instance,
 * ElementFormPoint and BuildElementBounding depend on GetMousePosition running first for the right
 * window, as GetElementBounding arranges.
 */
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace CYVARO.RPA.Plugin.Sogou
{
    /// <summary>
    /// the <see cref="SogouTab"/> class
    /// </summary>
    internal class SogouTab
    {
        #region Private Variables
        /// <summary>
        /// Fixed at construction and sent as "tabId" with every tab-scoped command; Close can
        /// target another id instead.
        /// </summary>
        private readonly int tabId;
        /// <summary>
        /// Channel for every command this class sends; it is used as given and never replaced.
        /// </summary>
        private readonly IBrowserConnection conn;

        /// <summary>
        /// Holds the last box computed by BuildRelativeElementBounding or BuildElementBounding and
        /// stays an empty Rectangle until one of them succeeds.
        /// </summary>
        private Rectangle boundingRectangle;
        /// <summary>
        /// Static, so one value is shared by all tabs. GetMousePosition writes the window's left
        /// and top into X and Y, and its right and bottom edges into Width and Height.
        /// BuildElementBounding and ElementFormPoint read X and Y as the page origin on screen.
        /// </summary>
        static Rectangle location;
        /// <summary>
        /// Keeps the last point passed to GetElementBounding.
        /// </summary>
        Point _point;
        #endregion
        #region Properties
        /// <summary>
        /// Returns the id given to the constructor.
        /// </summary>
        public int TabId
        {
            get
            {
                return this.tabId;
            }
            set
            {
                value = this.tabId;
            }
        }

        public IBrowserConnection Connection
        {
            get
            {
                return this.conn;
            }
            set
            {
                value = this.conn;
            }
        }
        /// <summary>
        /// Read-only view of the box stored by the most recent successful bounding call.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                return boundingRectangle;
            }
        }
        #endregion

        /// <summary>
        /// Stores the id and connection without checking them; a null connection only fails when
        /// the first command is sent.
        /// </summary>
        public SogouTab(int tabId, IBrowserConnection conn)
        {
            this.tabId = tabId;
            this.conn = conn;
        }
        /// <summary>
        /// Any exception, including a reply with no content, is swallowed and gives an empty
        /// string, so callers cannot tell a failure from an empty answer.
        /// </summary>
        public string GetIsTableName(string elementId)
        {
            try
            {
                return conn.Send("elements.getIsTableName", new JObject { { "tabId", tabId }, { "elementId", elementId } }).Result.Content.ToString();
            }
            catch (Exception ex)
            {

                return "";
            }
        }
        public string StartCapture(string info)
        {
            try
            {
                // info must be JSON object text. A parse error here is not a SogouException, so it
                // goes straight to the caller instead of being wrapped below.
                JObject param = JObject.Parse(info);

                // Timeout of 600000 ms, which is ten minutes: the call blocks while the capture
                // interaction runs in the browser.
                var response = conn.Send("dataCapture.startCapture", new JObject { { "info", param } }, 600000);

                // After a 200 ms pause a close command is sent with a 5 s timeout. This happens
                // before the reply is examined, so the close is still sent when the reply later
                // proves unreadable.
                Thread.Sleep(200);
                conn.Send("dataCapture.closeStart", new JObject(), 5000);
                JToken jarr = null;
                try
                {
                    // The reply is a JSON array, or a JSON object for a fail reply. Any parse failure is logged with the raw
                    // content and rethrown as a generic exception.
                    jarr = JToken.Parse(response.Result.Content.ToString());
                }
                catch (Exception ex)
                {
                    NLogger.Default.Trace("数据返回错误:" + response.Result.Content.ToString());
                    throw new Exception("数据返回错误");

                }
                if (jarr != null)
                {
                    // Only a JSON object whose "method" is "fail" is treated as a failure; arrays
                    // and other objects fall through to the raw return. For example,
                    // {"method":"fail","payload":["cancelled"]} makes the method return
                    // "cancelled".
                    if (jarr is JObject && ((JObject)jarr).ContainsKey("method"))
                    {
                        if (((JToken)jarr).Value<string>("method") == "fail")
                        {

                            var obj = ((JToken)jarr).Value<JArray>("payload");
                            if (obj.Count > 0)
                            {
                                // The first payload entry is handed back as the result string
                                // instead of being thrown.
                                return obj[0].ToString();
                            }
                            else
                            {
                                NLogger.Default.Trace(string.Format("数据返回错误:{0}", obj));
                                throw new RPAException(eErrorMessageType.DATACAPTUREERROR, obj[0].ToString());
                            }
                        }
                    }
                    // Any reply that is not a fail object, such as a captured data array, is
                    // returned exactly as the browser sent it.
                    return response.Result.Content.ToString();
                }
                return null;
            }
            catch (SogouException ex)
            {
                // SogouExceptions raised inside the capture flow are wrapped as an RPAException
                // with the ELEMENTNOTCAPTURED code and the DataCapture component. Other exception
                // types pass through unchanged.
                throw new RPAException(eErrorMessageType.ELEMENTNOTCAPTURED, eComponentType.DataCapture, ex);
            }
        }
        public string StartConfig(string config)
        {
            JObject cs = null;
            // A null or empty config becomes an empty JSON object, so the command always carries a
            // "config" property.
            if (!string.IsNullOrEmpty(config))
            {
                cs = JObject.Parse(config);
            }
            else
            {
                cs = new JObject();
            }

            // Same ten-minute blocking call and follow-up close as StartCapture, but for the
            // configuration dialog.
            var response = conn.Send("dataCapture.startConfig", new JObject { { "config", cs } }, 600000);

            Thread.Sleep(200);
            conn.Send("dataCapture.closeConfig", new JObject(), 5000);
            // A reply with no content makes the method return null.
            if (response.Result.Content != null)
            {
                JObject jarr = null;
                try
                {
                    // Unlike StartCapture, the reply must be a JSON object. An array reply fails
                    // here and surfaces as the generic exception after being logged.
                    jarr = JObject.Parse(response.Result.Content.ToString());
                }
                catch (Exception ex)
                {
                    NLogger.Default.Trace("数据返回错误:" + response.Result.Content.ToString());
                    throw new Exception("数据返回错误");

                }
                if (jarr != null)
                {
                    // A fail object returns its first payload entry, just as StartCapture does.
                    if (jarr.ContainsKey("method"))
                    {
                        if (((JToken)jarr).Value<string>("method") == "fail")
                        {

                            var obj = ((JToken)jarr).Value<JArray>("payload");
                            if (obj.Count > 0)
                            {
                                return obj[0].ToString();
                            }
                            else
                            {
                                NLogger.Default.Trace(string.Format("数据返回错误:{0}", obj));
                                throw new RPAException(eErrorMessageType.DATACAPTUREERROR, obj[0].ToString());
                            }
                        }
                    }
                    // Successful replies are re-serialized from the parsed object instead of
                    // returned verbatim, so formatting may differ from what the browser sent.
                    return (jarr).ToString();
                }
            }
            return null;
        }

        public void InJectScript(string inject)
        {
            // Sends the script text for this tab; the reply is not read.
            conn.Send("dataCapture.initInjectScript", new JObject { { "tabId", tabId }, { "code", inject } });
        }

        public bool IsExecutorJavaScript()
        {
            // The executor value is the fixed string "#executorFlag".
            var response = conn.Send("dataCapture.isExecutorJavaScript", new JObject { { "tabId", tabId }, { "executor", "#executorFlag" } });
            // Missing reply content counts as false. Otherwise the content is converted with
            // Convert.ToBoolean, which throws if it is not convertible.
            return response.Result.Content != null ? Convert.ToBoolean(response.Result.Content) : false;
        }
        /// <summary>
        /// 校验是否加载完成
        /// </summary>
        public bool IsLoaded()
        {
            try
            {
                // True only when the tab's "status" field equals "complete". A missing field gives
                // null and therefore false.
                if (this.GetTabDetail("status") == "complete")
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Transport or parse failures are logged and reported as not loaded, so Wait keeps
                // polling through them.
                NLogger.Default.Error(ex.Message);
                return false;
            }
            return false;
        }
        /// <summary>
        /// 等待加载完成
        /// </summary>
        /// <param name="timeout"></param>
        public bool Wait(int timeout = 10000)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Polls until the elapsed time passes timeout, sleeping 200 ms before each check. With
            // the default 10000 ms that means at most about 50 checks, fewer when round trips are
            // slow. A negative timeout returns false without checking once.
            while (sw.ElapsedMilliseconds <= timeout)
            {
                Thread.Sleep(200);
                if (this.IsLoaded())
                {
                    sw.Stop();
                    return true;
                }
            }
            sw.Stop();
            return false;

        }

        public string GetTabDetail(string value = null)
        {
            var response = conn.Send("tabs.get", new JObject { { "tabId", tabId } });
            // With no key, the whole tab description is returned as JSON text. With a key, only
            // that field is returned as a string, which is null when the field is absent.
            if (!string.IsNullOrEmpty(value))
            {
                return response.Result.Content.Value<string>(value);
            }
            return response.Result.Content.ToString();
        }
        public SogouTab SogouTabs()
        {
            // The query reply is ignored; the returned wrapper simply reuses this tab's id and
            // connection.
            conn.Send("tabs.query", new JObject { });
            return new SogouTab(tabId, conn);
        }
        public string Stop()
        {
            // Returns the reply content as text; a reply with no content throws.
            return conn.Send("tabs.stop", new JObject { { "tabId", tabId } }).Result.Content.ToString();
        }
        /// <summary>
        /// 获取文档
        /// </summary>
        /// <returns></returns>
        public string GetDocument()
        {
            return conn.Send("tabs.getDocument", new JObject {{ "tabId", tabId }}).Result.Content.ToString();
        }
        /// <summary>
        /// The selector text is parsed and walked as a sequence of node objects. Each node loses
        /// its css-path and outer-text properties, and the last values seen across all nodes are
        /// moved onto a trailing "document" node. The array is then converted in "equal" mode and
        /// sent to find every match in the tab.
        /// </summary>
        public string QueryCssSelectorAll(string selector)
        {
            JToken j = JsonHelper.JsonDesByNewtonJson(selector);
            string csspath = string.Empty;
            string outertext = string.Empty;
            JArray fa = new JArray();
            foreach (JToken jToken in j)
            {
                // A node is skipped only when it has neither cssSelector nor cssSelectorEx and
                // also no tagName.
                if (jToken.Value<string>("cssSelector") == null && jToken.Value<string>("cssSelectorEx") == null)
                {
                    if (string.IsNullOrEmpty(jToken.Value<string>("tagName")?.ToString()))
                    {
                        continue;
                    }
                }
                JObject js = new JObject();
                foreach (JToken jproperty in jToken)
                {
                    // The cast requires every node to be a JSON object whose children are
                    // properties; other shapes throw InvalidCastException.
                    JProperty jj = (JProperty)jproperty;
                    // The css path and outer text live in variables shared across nodes, so a
                    // later node or a later property overwrites an earlier one. For example,
                    // cssSelector "a>b" then cssSelectorEx "a>c" leaves "a>c".
                    if (jj.Name == "cssSelector")
                    {
                        csspath = jj.Value.ToString();
                    }
                    else if (jj.Name == "cssSelectorEx")
                    {
                        csspath = jj.Value.ToString();
                    }
                    else if (jj.Name == "outertext")
                    { outertext = jj.Value.ToString(); }
                    else if (jj.Name == "outertextEx")
                    { outertext = jj.Value.ToString(); }
                    else
                    {
                        js.Add(jj.Name, jj.Value);
                    }
                }
                // A node is added even when every one of its properties was extracted, so it may
                // be an empty object.
                fa.Add(js);
            }
            // Example: [{"tagName":"div","cssSelector":"body>div"}] becomes
            // [{"tagName":"div"},{"tagName":"document","cssSelector":"body>div"}]. If no node had
            // a css path, cssSelector is an empty string here.
            JObject d = new JObject();
            d.Add("tagName", "document");
            d.Add("cssSelector", csspath);
            if (!string.IsNullOrEmpty(outertext))
            {
                d.Add("outertext", outertext);
            }
            fa.Add(d);
            var f = BrowserSelectorItem.GetAllSelectorJson(fa.ToString(), "Sogou", "equal");
            var response = conn.Send("tabs.queryCSSSelectorAll", new JObject { { "tabId", tabId }, { "selector", f } });

            return response.Result.Content.ToString();
        }
        /// <summary>
        /// Builds the selector exactly as QueryCssSelectorAll does, but asks for a single match.
        /// index picks which match (default 0), and parent is sent as JSON null when not given.
        /// </summary>
        public string QueryCssSelector(string selector,int index = 0,string parent = null)
        {
            JToken j = JsonHelper.JsonDesByNewtonJson(selector);
            string csspath = string.Empty;
            string outertext = string.Empty;
            JArray fa = new JArray();
            foreach (JToken jToken in j)
            {
                if (jToken.Value<string>("cssSelector") == null && jToken.Value<string>("cssSelectorEx") == null)
                {
                    if (string.IsNullOrEmpty(jToken.Value<string>("tagName")?.ToString()))
                    {
                        continue;
                    }
                }
                JObject js = new JObject();
                foreach (JToken jproperty in jToken)
                {
                    JProperty jj = (JProperty)jproperty;
                    if (jj.Name == "cssSelector")
                    {
                        csspath = jj.Value.ToString();
                    }
                    else if (jj.Name == "cssSelectorEx")
                    {
                        csspath = jj.Value.ToString();
                    }
                    else if (jj.Name == "outertext")
                    { outertext = jj.Value.ToString(); }
                    else if (jj.Name == "outertextEx")
                    { outertext = jj.Value.ToString(); }
                    else
                    {
                        js.Add(jj.Name, jj.Value);
                    }
                }
                fa.Add(js);
            }
            JObject d = new JObject();
            d.Add("tagName", "document");
            d.Add("cssSelector", csspath);
            if (!string.IsNullOrEmpty(outertext))
            {
                d.Add("outertext", outertext);
            }
            fa.Add(d);
            var f = BrowserSelectorItem.GetAllSelectorJson(fa.ToString(), "Sogou","equal");
            // The converted selector goes out with the index and parent alongside it; the reply
            // content is returned as text.
            var response = conn.Send("tabs.queryCSSSelector", new JObject { { "tabId", tabId }, { "selector", f }, {"index" ,index },{"parent", parent } });

            return response.Result.Content.ToString();
        }
        /// <summary>
        /// 执行js语句
        /// </summary>
        /// <param name="scriptCode"></param>
        /// <returns></returns>
        public string Executejs(string scriptCode)
        {
            // Sends the same command as ExecuteScript, so the two methods behave identically.
            var response = conn.Send("tabs.executeScript", new JObject { { "tabId", tabId }, { "code", scriptCode } });
            return response.Result.Content.ToString();
        }
        /// <summary>
        /// 滚动条向下
        /// </summary>
        /// <param name="value"></param>
        public string Scroll(string direction, int value)
        {
            // Direction and amount are passed through unchecked; the browser side interprets them.
            var response = conn.Send("tabs.scroll", new JObject { { "tabId", tabId }, { "direction", direction }, { "value", value } });
            return response.Result.Content.ToString();
        }

        public string GetScroll(string direction)
        {
            // Asks the tab for its scroll value in the given direction and returns the reply as
            // text.
            var response = conn.Send("tabs.getScroll", new JObject { { "tabId", tabId }, { "direction", direction } });
            return response.Result.Content.ToString();
        }
        public string ExecuteScript(string code)
        {
            // Sends the same command and parameters as Executejs.
            var response = conn.Send("tabs.executeScript", new JObject { { "tabId", tabId }, { "code", code } });
            return response.Result.Content.ToString();
        }
        public JToken Downloading()
        {
            // Not tab-scoped: it queries downloads in progress across the browser connection and
            // returns the raw reply token, which may be null.
            var response = conn.Send("downloads.search", new JObject { { "state", "in_progress" } });
            return response.Result.Content;
        }
        public JToken DownLoadSearch(int id)
        {
            // Looks up downloads by numeric id and returns the raw reply token.
            var response = conn.Send("downloads.search", new JObject { { "id", id } });
            return response.Result.Content;
        }
        public string DownLoadUrl(string url)
        {
            // Not tab-scoped; the download is requested through the connection and the reply is
            // returned as text.
            var response = conn.Send("downloads.downloadUrl", new JObject { { "url", url } });
            return response.Result.Content.ToString();
        }
        public void SetCookie(string url, string value)
        {
            // value must be JSON object text, or the cast throws. JObject.Add throws if that
            // object already has a "url" property.
            JObject a = (JObject)JsonHelper.JsonDesByNewtonJson(value);
            a.Add("url", url);
            conn.Send("cookies.set", a);
        }
        public void RemoveCookie(string url = null, string name = null)
        {
            // Arguments left as null are sent as JSON null values.
            conn.Send("cookies.remove", new JObject { { "url", url }, { "name", name } });
        }
        public string GetCookies(string url = null, string name = null, string domain = null)
        {
            // Null filters are sent as JSON nulls; the cookie list comes back as text.
            var response = conn.Send("cookies.getAll", new JObject { { "url", url }, { "name", name }, { "domain", domain } });
            return response.Result.Content.ToString();
        }
        public void Navigate(string url)
        {
            // Does not wait for loading; pair it with Wait when later calls need a finished page.
            conn.Send("tabs.navigate", new JObject { { "tabId", tabId }, { "url", url } });
        }
        public void Close(int tabId = 0 )
        {
            // An argument of 0 means this tab. Any other value closes that tab id through the same
            // connection, leaving this wrapper's own id unchanged.
            if (tabId!=0) { conn.Send("tabs.close", new JObject { { "tabId", tabId } }); } else { conn.Send("tabs.close", new JObject { { "tabId", this.tabId } }); }
        }
        public void GoBack()
        {
            conn.Send("tabs.goBack", new JObject { { "tabId", tabId } });
        }
        public void GoForward()
        {
            conn.Send("tabs.goForward", new JObject { { "tabId", tabId } });
        }
        public void Reload()
        {
            // bypassCache is always false here, so the reload may be served from the cache.
            conn.Send("tabs.reload", new JObject { { "tabId", tabId }, { "bypassCache", false } });
        }
        /// <summary>
        /// 获取鼠标坐标元素Id
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public string ElementFormPoint(System.Drawing.Point point)
        {
            PipeResponse response = null;
            try
            {
                // Refreshes the shared window rectangle from the window under the point before
                // converting coordinates.
                GetMousePosition(point);
                // When the window's top edge is 0 or above the screen, null is returned without
                // asking the browser.
                if (location.Y > 0)
                {
                    // Screen point to page point: subtract the window origin, then multiply by the
                    // scale. For example, point (500,400), window at (100,150) and scale 1.5 give
                    // x=(400*1.5)=600 and y=(250*1.5)=375.
                    response = conn.Send("tabs.elementFromPoint", new JObject { { "tabId", tabId }, { "x", (int)((point.X - location.X) * NativeMethods.ScaleX) }, { "y", (int)((point.Y - location.Y) * NativeMethods.ScaleY) } }, 5000);
                }
                else
                {
                    return null;
                }

                // Returns the element id reported by the browser as text.
                return response != null ? response.Result.Content.ToString() : null;
            }
            catch (Exception ex)
            {
                // The reply's error message is preferred when the reply exists. A failed send
                // leaves response null, so the exception's own message is logged instead.
                string message = response != null && response.Result != null && response.Result.Error != null ? response.Result.Error.Message.ToString() : ex.Message;
                NLogger.Default.Error(message, ex);

                return null;
            }
        }
        /// <summary>
        /// 第二种方法  title最好
        /// </summary>
        /// <param name="point"></param>
        public static void GetMousePosition(Point point)
        {
            // Finds the window under the screen point; a zero handle leaves the shared rectangle
            // unchanged and only logs.
            var zz = NativeMethods.WindowFromPoint(point);
            if (zz != IntPtr.Zero)
            {
                StringBuilder s = new StringBuilder(NativeMethods.GetWindowTextLength(zz) * 2);

                NativeMethods.GetWindowText(zz, s, s.Capacity);
                NativeMethods.RECT crect;
                crect = new NativeMethods.RECT();

                // The window rectangle is in screen coordinates.
                NativeMethods.GetWindowRect(zz, ref crect);
                var scaleX = NativeMethods.ScaleX;
                var scaleY = NativeMethods.ScaleY;

                // Because location is static, this overwrites the origin every SogouTab instance
                // uses.
                location.X = crect.Left;
                location.Y = crect.Top;
                location.Width = crect.Right;
                location.Height = crect.Bottom;

            }
            else
                NLogger.Default.Info("Sogou 窗口不存在");
        }
        /// <summary>
        /// 通过窗口标题获取窗口句柄
        /// </summary>
        /// <param name="title">窗口标题</param>
        /// <returns>窗口句柄</returns>
        public static IntPtr FindWindowHandle(string title)
        {
            // title is used as a case-insensitive regular expression, so its special characters
            // take effect, and an invalid pattern throws.
            NLogger.Default.Trace("Find Window handle by title " + title);
            List<string> browserListTitle = new List<string>();
            // Only processes with the names in this list are searched.
            browserListTitle.Add("360se");
            foreach (var windowname in browserListTitle)
            {
                foreach (Process p in Process.GetProcessesByName(windowname))
                {
                    // Checks each process's main window title for pattern matches.
                    foreach (var word in Regex.Matches(p.MainWindowTitle, title, RegexOptions.IgnoreCase))
                    {

                        // A match is always a piece of the same title, so the first process with
                        // any match returns its main window handle.
                        if (p.MainWindowTitle.IndexOf(word.ToString()) != -1)
                        {
                            return p.MainWindowHandle;
                        }
                    }
                }

            }


            return IntPtr.Zero;//No windows found           
        }
        /// <summary>
        /// 第一种方法  有时候不正常 废弃
        /// </summary>
        /// <param name="title"></param>
        public static Rectangle GetMousePosition(string title)
        {

            // A null or empty title is only logged; the search still runs with the bare suffix as
            // the title.
            if (string.IsNullOrEmpty(title))
            {
                NLogger.Default.Info("from title is null");
            }
            // Looks for a top-level window by class name and the title plus a fixed suffix, then
            // for its child window of class "SE_TuotuoMDIClient".
            var getWindow = NativeMethods.FindWindowEx(NativeMethods.FindWindow("SE_SogouExplorerFrame", title + " - 搜狗高速浏览器"), IntPtr.Zero, "SE_TuotuoMDIClient", null);
            if (getWindow != IntPtr.Zero)
            {
                NativeMethods.RECT Rect;
                Rect = new NativeMethods.RECT();
                NativeMethods.GetWindowRect(getWindow, ref Rect);
                location.X = Rect.Left;
                location.Y = Rect.Top;
                location.Width = Rect.Right;
                location.Height = Rect.Bottom;
                // Returns the shared rectangle after updating it.
                return location;
            }
            else
                NLogger.Default.Info("Sogou 窗口不存在");
            // When no window is found, an empty rectangle is returned and the shared rectangle
            // keeps its old value.
            return new System.Drawing.Rectangle();
        }
        public Rectangle BuildRelativeElementBounding(string elementId)
        {
            PipeResponse response;
            try
            {
                // Asks for the element's page box as left, top, width and height fields. Missing
                // fields or no content throw exceptions other than SogouException, and those reach
                // the caller.
                response = conn.Send("elements.getBounding", new JObject { { "tabId", tabId }, { "elementId", elementId } }, 5000);
                boundingRectangle.X = response.Result.Content.Value<int>("left");
                boundingRectangle.Y = response.Result.Content.Value<int>("top");
                boundingRectangle.Width = response.Result.Content.Value<int>("width");
                boundingRectangle.Height = response.Result.Content.Value<int>("height");
                // Each value is divided by the scale and truncated, with no window offset added.
                // For example, left 300 at scale 1.5 becomes 200, and width 101 becomes 67.
                boundingRectangle = new Rectangle()
                {
                    X = (int)(boundingRectangle.X / Plugin.Core.NativeMethods.ScaleX),
                    Y = (int)(boundingRectangle.Y / Plugin.Core.NativeMethods.ScaleY),
                    Width = (int)(boundingRectangle.Width / Plugin.Core.NativeMethods.ScaleX),
                    Height = (int)(boundingRectangle.Height / Plugin.Core.NativeMethods.ScaleY),
                };
                return boundingRectangle;
            }
            catch (SogouException ex)
            {
                // Only SogouException is logged and turned into an empty rectangle.
                NLogger.Default.Error("Sogou 获取控件坐标失败" + ex.Message.ToString());
                return new Rectangle();
            }
        }
        /// <summary>
        /// 通过标识符，获取坐标
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public Rectangle BuildElementBounding(string elementId)
        {
            PipeResponse response;
            try
            {
                // Same reply handling as BuildRelativeElementBounding.
                response = conn.Send("elements.getBounding", new JObject { { "tabId", tabId }, { "elementId", elementId } }, 5000);
                boundingRectangle.X = response.Result.Content.Value<int>("left");
                boundingRectangle.Y = response.Result.Content.Value<int>("top");
                boundingRectangle.Width = response.Result.Content.Value<int>("width");
                boundingRectangle.Height = response.Result.Content.Value<int>("height");
                // The shared window origin is added after scaling, giving a screen position. For
                // example, left 300 and top 120 at scale 1.5 with the window at (100,150) give
                // X=200+100=300 and Y=80+150=230. The offset is right only if location was last
                // set for this tab's window.
                boundingRectangle = new Rectangle()
                {
                    X = (int)(boundingRectangle.X / Plugin.Core.NativeMethods.ScaleX) + location.X,
                    Y = (int)(boundingRectangle.Y / Plugin.Core.NativeMethods.ScaleY) + location.Y,
                    Width = (int)(boundingRectangle.Width / Plugin.Core.NativeMethods.ScaleX),
                    Height = (int)(boundingRectangle.Height / Plugin.Core.NativeMethods.ScaleY),
                };
                return boundingRectangle;
            }
            catch (SogouException ex)
            {
                NLogger.Default.Error("Sogou 获取控件坐标失败" + ex.Message.ToString());
                return new Rectangle();
            }
        }
        /// <summary>
        /// 获取页面指定标记的元素坐标
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public Rectangle GetElementBounding(Point point, string elementId)
        {
            // Refreshes the shared window rectangle from the point first, so the box is offset by
            // the window under that point.
            _point = point;
            GetMousePosition(_point);
            return BuildElementBounding(elementId);
        }
        /// <summary>
        /// 通过控件生成和上一个控件相似但已经接近的selector
        /// </summary>
        /// <param name="selector">第一次的selector</param>
        /// <param name="similarselector">第二次的selector</param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string BuildSimilarSelector(string selector, string similarselector, string id)
        {

            //兼容老数据
            if (selector.Contains("fullSelector") && similarselector.Contains("fullSelector") || selector.Contains("webCtrl") && similarselector.Contains("webCtrl"))
            {
                try
                {
                    return BuildSimilarSelectorOld(selector, similarselector, id);
                }
                catch (Exception ex)
                {


                }

            }
            // Both selectors are reduced to lists of nodes, each with a type, a name and an
            // ordered property list, then merged.
            var s1 = ExtractViewData.ExtractSelectors(selector);
            var s2 = ExtractViewData.ExtractSelectors(similarselector);
            List<SelectorProps> ls1 = JsonConvert.DeserializeObject<List<SelectorProps>>(s1);
            List<SelectorProps> ls2 = JsonConvert.DeserializeObject<List<SelectorProps>>(s2);
            // This path returns the merged node list as JSON. The older path returns whatever
            // GetAllSelectorItem produces.
            return JsonConvert.SerializeObject(CompareBulidSimileSelector(ls1, ls2));

        }
        /// <summary>
        /// 生成相似的selector
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        internal static List<SelectorProps> CompareBulidSimileSelector(List<SelectorProps> s1, List<SelectorProps> s2)
        {
           
                // Mismatched node counts are rejected before any node is compared.
                if (s1.Count != s2.Count)
                {
                    throw new SogouException(eErrorMessageType.ELEMENTSIMILARNODENUMBER);
                }
                List<SelectorProps> res = new List<SelectorProps>();
                for (int i = 0; i < s1.Count; i++)
                {
                    SelectorProps sp = new SelectorProps();
                    if (s1[i].Type != s2[i].Type)
                    {
                        throw new SogouException(eErrorMessageType.ELEMENTSIMILARTYPENOMATCH);
                    }
                    sp.Type = s1[i].Type;
                    if (s1[i].Name != s2[i].Name)
                    {

                        throw new SogouException(eErrorMessageType.ELEMENTSIMILARNONAMEMATCH);
                    }
                    sp.Name = s1[i].Name;
                    int len = 0;
                    // Properties are compared by position up to the shorter list. A property
                    // counts only when both lists have the same name at the same index, so a
                    // reordered property is dropped.
                    if (s1[i].Props.Count <= s2[i].Props.Count)
                    {
                        len = s1[i].Props.Count;
                    }
                    else
                    {
                        len = s2[i].Props.Count;
                    }
                    sp.Props = new List<Props>();
                    for (int j = 0; j < len; j++)
                    {

                        // Title and url are kept whenever both sides have them at that position,
                        // and are marked accurate only when their values are equal.
                        if (s1[i].Props[j]?.Name == "title")
                        {
                            if (s2[i].Props[j]?.Name == "title")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    if (s1[i].Props[j].Accurate != "true")
                                    {
                                        s1[i].Props[j].Accurate = "true";
                                    }
                                }
                                sp.Props.Add(s1[i].Props[j]);
                            }
                        }
                        if (s1[i].Props[j]?.Name == "url")
                        {
                            if (s2[i].Props[j]?.Name == "url")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    if (s1[i].Props[j].Accurate != "true")
                                    {
                                        s1[i].Props[j].Accurate = "true";
                                    }
                                }
                                sp.Props.Add(s1[i].Props[j]);
                            }
                        }
                        // id, src, type and outertext are kept only when the values are equal and
                        // s1 already marked them accurate; otherwise they are dropped.
                        if (s1[i].Props[j]?.Name == "id")
                        {
                            if (s2[i].Props[j]?.Name == "id")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }


                        }
                        if (s1[i]?.Props[j].Name == "src")
                        {
                            if (s2[i].Props[j]?.Name == "src")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }


                        }
                        // On the last node, the target element, a class or index kept because its
                        // values are equal is also marked accurate. For example, class "btn" with
                        // nth-child 3 against class "btn" with nth-child 4 keeps class "btn" as
                        // accurate and drops nth-child.
                        if (i == s1.Count - 1)
                        {
                            if (s1[i].Props[j]?.Name == "class")
                            {
                                if (s2[i].Props[j]?.Name == "class")
                                {
                                    if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                    {
                                        if (s1[i].Props[j].Accurate != "true")
                                        {
                                            s1[i].Props[j].Accurate = "true";
                                        }
                                        sp.Props.Add(s1[i].Props[j]);
                                    }

                                }
                            }
                            if ((s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child") || (s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index"))
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    if (s1[i].Props[j].Accurate != "true")
                                    {
                                        s1[i].Props[j].Accurate = "true";
                                    }
                                    sp.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                        else
                        {
                            // On ancestor nodes, class and nth-child or @index are kept only when
                            // equal and are not marked accurate.
                            if (s1[i].Props[j]?.Name == "class")
                            {
                                if (s2[i].Props[j]?.Name == "class")
                                {
                                    if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                    {
                                        sp.Props.Add(s1[i].Props[j]);
                                    }

                                }
                            }
                            if ((s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child") || (s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index"))
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }

                        // Value comparisons use ordinal string equality, so case differences count
                        // as a mismatch.
                        if (s1[i]?.Props[j].Name == "type")
                        {
                            if (s2[i].Props[j]?.Name == "type")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }
                        }
                        if (s1[i]?.Props[j].Name == "outertext")
                        {
                            if (s2[i].Props[j]?.Name == "outertext")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }
                        }
                    }
                    res.Add(sp);
                }
                return res;
        }
        public string BuildSimilarSelectorOld(string selector, string similarselector, string id)
        {
            JArray jarr = JArray.Parse(selector);
            JArray ss = JArray.Parse(similarselector);
            // Path for selectors whose first entry holds a non-empty fullSelector on both sides.
            // It applies the same node merge as CompareBulidSimileSelector and converts the result
            // with GetAllSelectorItem.
            if ((jarr[0]["fullSelector"] != null && ss[0]["fullSelector"] != null) && (!string.IsNullOrEmpty(jarr[0]["fullSelector"].ToString()) && !string.IsNullOrEmpty(ss[0]["fullSelector"].ToString())))
            {
                List<SelectorProps> s1 = JsonConvert.DeserializeObject<List<SelectorProps>>(JsonConvert.SerializeObject(jarr[0]["fullSelector"]));
                List<SelectorProps> s2 = JsonConvert.DeserializeObject<List<SelectorProps>>(JsonConvert.SerializeObject(ss[0]["fullSelector"]));
                if (s1.Count != s2.Count)
                {
                    throw new SogouException(eErrorMessageType.ELEMENTSIMILARNODENUMBER);
                }
                List<SelectorProps> res = new List<SelectorProps>();
                for (int i = 0; i < s1.Count; i++)
                {
                    SelectorProps sp = new SelectorProps();
                    if (s1[i].Type != s2[i].Type)
                    {
                        throw new SogouException(eErrorMessageType.ELEMENTSIMILARTYPENOMATCH);
                    }
                    sp.Type = s1[i].Type;
                    if (s1[i].Name != s2[i].Name)
                    {

                        throw new SogouException(eErrorMessageType.ELEMENTSIMILARNONAMEMATCH);
                    }
                    sp.Name = s1[i].Name;
                    int len = 0;
                    if (s1[i].Props.Count <= s2[i].Props.Count)
                    {
                        len = s1[i].Props.Count;
                    }
                    else
                    {
                        len = s2[i].Props.Count;
                    }
                    sp.Props = new List<Props>();
                    for (int j = 0; j < len; j++)
                    {

                        if (s1[i].Props[j]?.Name == "title")
                        {
                            if (s2[i].Props[j]?.Name == "title")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate != "true")
                                {
                                    s1[i].Props[j].Accurate = "true";

                                }
                                sp.Props.Add(s1[i].Props[j]);
                            }
                        }
                        if (s1[i].Props[j]?.Name == "url")
                        {
                            if (s2[i].Props[j]?.Name == "url")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate != "true")
                                {
                                    s1[i].Props[j].Accurate = "true";
                                }
                                sp.Props.Add(s1[i].Props[j]);
                            }
                        }
                        if (s1[i].Props[j]?.Name == "id")
                        {
                            if (s2[i].Props[j]?.Name == "id")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }


                        }
                        if (s1[i]?.Props[j].Name == "src")
                        {
                            if (s2[i].Props[j]?.Name == "src")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }


                        }
                        if (i == s1.Count - 1)
                        {
                            if (s1[i].Props[j]?.Name == "class")
                            {
                                if (s2[i].Props[j]?.Name == "class")
                                {
                                    if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                    {
                                        if (s1[i].Props[j].Accurate != "true")
                                        {
                                            s1[i].Props[j].Accurate = "true";
                                        }
                                        sp.Props.Add(s1[i].Props[j]);
                                    }

                                }
                            }
                            if ((s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child") || (s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index"))
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    if (s1[i].Props[j].Accurate != "true")
                                    {
                                        s1[i].Props[j].Accurate = "true";
                                    }
                                    sp.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                        else
                        {
                            if (s1[i].Props[j]?.Name == "class")
                            {
                                if (s2[i].Props[j]?.Name == "class")
                                {
                                    if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                    {
                                        sp.Props.Add(s1[i].Props[j]);
                                    }

                                }
                            }
                            if ((s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child") || (s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index"))
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }

                        if (s1[i]?.Props[j].Name == "type")
                        {
                            if (s2[i].Props[j]?.Name == "type")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }
                        }
                        if (s1[i]?.Props[j].Name == "outertext")
                        {
                            if (s2[i].Props[j]?.Name == "outertext")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value && s1[i].Props[j].Accurate == "true")
                                {
                                    sp.Props.Add(s1[i].Props[j]);
                                }

                            }
                        }
                    }
                    res.Add(sp);
                }
                // The merged node list is serialized, parsed back into a token and converted for
                // the browser type.
                return BrowserSelectorItem.GetAllSelectorItem(JToken.Parse(JsonConvert.SerializeObject(res)), "Sogou");

            }
            else
            {
                // Flat format: entry 0 describes the page, and later entries carry tagName values.
                // iframeIndex ends at the last frame or iframe entry, or stays 0 when there is
                // none.
                int iframeIndex = 0;
                for (int i = 0; i < jarr.Count; i++)
                {
                    if (jarr[i].Value<string>("tagName") != null || jarr[i].Value<string>("tagName") != null)
                    {
                        if (jarr[i].Value<string>("tagName").ToLower() == "iframe" || jarr[i].Value<string>("tagName").ToLower() == "frame")
                        {
                            iframeIndex = i;
                        }
                    }
                }
                JArray jj = new JArray();
                // The loop returns early. Without frames it returns at entry 1 with the page
                // object plus nodes built from the css paths. With a frame, entries up to the
                // frame each add an empty object before the css nodes are appended. With one
                // entry, only the page object is returned.
                for (int i = 0; i < jarr.Count; i++)
                {
                    JObject p = new JObject();
                    if (i == 0)
                    {
                        // The page entries must agree exactly on title, url and selector, or a
                        // SogouException is thrown.
                        if (jarr[i].Value<string>("title") != ss[i].Value<string>("title"))
                        {
                            throw new SogouException(eErrorMessageType.ELEMENTSIMILARUNQUININESS);
                        }
                        p.Add("title", jarr[i].Value<string>("title"));
                        if (jarr[i].Value<string>("url") != ss[i].Value<string>("url"))
                        {
                            throw new SogouException(eErrorMessageType.ELEMENTSIMILARUNQUININESS);
                        }
                        p.Add("url", jarr[i].Value<string>("url"));

                        if (jarr[i].Value<string>("selector") != ss[i].Value<string>("selector"))
                        {
                            throw new SogouException(eErrorMessageType.ELEMENTSIMILARTYPENOMATCH);
                        }
                        p.Add("selector", jarr[i].Value<string>("selector"));
                        // The entry counts are checked only after the page fields have been
                        // compared.
                        if (jarr.Count != ss.Count)
                        {
                            throw new SogouException(eErrorMessageType.ELEMENTSIMILARNODENUMBER);
                        }
                    }
                    else
                    {
                        // Each later entry must have the same tagName on both sides before any
                        // path is built.
                        if (jarr[i].Value<string>("tagName") != ss[i].Value<string>("tagName"))
                        {
                            throw new SogouException(eErrorMessageType.ELEMENTSIMILARNONAMEMATCH);
                        }
                        // Both branches build nodes from entry 0's paths: cssSelectorEx from the
                        // first selector and cssSelector from the second. Each path is split into
                        // segments at '>'.
                        if (iframeIndex != 0 && i > iframeIndex)
                        {
                            //如果是iframe控件 则取消nth-chilld属性
                            string[] css1 = jarr[0].Value<string>("cssSelectorEx").ToString().Split('>');
                            string[] css2 = ss[0].Value<string>("cssSelector").ToString().Split('>');
                            for (int j = 0; j < css1.Length; j++)
                            {
                                p = new JObject();
                                // Each segment splits at ':' into a tag and an optional pseudo
                                // part; the tags must be equal, or a SogouException is thrown.
                                string[] c1 = css1[j].Split(':');
                                string[] c2 = css2[j].Split(':');
                                if (c1[0].Equals(c2[0]))
                                {
                                    // An identical pseudo part on both sides keeps the index.
                                    // Differing or missing parts keep only the tag, so the node
                                    // matches either element.
                                    if (c1.Length > 1 && c2.Length > 1 && c1[1].Equals(c2[1]))
                                    {
                                       
                                        p.Add("tagName", c1[0].ToString());
                                        // Removing the first 10 characters strips "nth-child(",
                                        // and the first ')' is then removed. For example,
                                        // "nth-child(3)" becomes "3".
                                        var at = c1[1].Remove(0, 10);
                                        var d = at.Remove(at.IndexOf(')'), 1);
                                        p.Add("nth-child", d);
                                    }
                                    else
                                    {
                                        p.Add("tagName", c1[0].ToString());
                                       
                                    }
                                }
                                else
                                {
                                    throw new SogouException(eErrorMessageType.ELEMENTSIMILARNODENUMBER);
                                }
                                jj.Add(p);
                            }
                            return jj.ToString();
                        }
                        else
                        {
                            // With no frame, the nodes are built from the same paths, without the
                            // frame condition.
                            if (iframeIndex == 0)
                            {
                                string[] css1 = jarr[0].Value<string>("cssSelectorEx").ToString().Split('>');
                                string[] css2 = ss[0].Value<string>("cssSelector").ToString().Split('>');
                                for (int j = 0; j < css1.Length; j++)
                                {
                                    p = new JObject();
                                    string[] c1 = css1[j].Split(':');
                                    string[] c2 = css2[j].Split(':');
                                    if (c1[0].Equals(c2[0]))
                                    {
                                        if (c1.Length > 1 && c2.Length > 1 && c1[1].Equals(c2[1]))
                                        {
                                            
                                            p.Add("tagName", c1[0].ToString());
                                            var at = c1[1].Remove(0, 10);
                                            var d = at.Remove(at.IndexOf(')'), 1);
                                            p.Add("nth-child", d);
                                        }
                                        else
                                        {
                                            p.Add("tagName", c1[0].ToString());
                                          
                                        }
                                    }
                                    else
                                    {
                                        throw new SogouException(eErrorMessageType.ELEMENTSIMILARNODENUMBER);
                                    }
                                    jj.Add(p);
                                }
                                return jj.ToString();
                            }
                        }
                    }
                    // Entry 0 adds the page object. Entries at or before a frame add an empty
                    // object.
                    jj.Add(p);

                }

                // Reached only when no later entry caused an early return.
                return jj.ToString();
            }
        }
        /// <summary>
        /// 生成当前元素的Css
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public string BuildCssSelector(string elementId)
        {
            try
            {
                // The element wrapper builds the CSS description, and only its "path" field is
                // returned.
                SogouElement sframe = new SogouElement(this, elementId);
                var css = JToken.Parse(sframe.BuildCssSelector())["path"];
                return css.ToString();
            }
            catch (Exception ex)
            {

                // Any failure, including a missing "path" field, gives an empty string.
                return "";
            }
        }
        /// <summary>
        /// 通过选择器生成
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public string BuildSelector(string elementId)
        {
            // Unlike BuildCssSelector, failures here reach the caller.
            SogouElement sframe = new SogouElement(this, elementId);
            return sframe.BuildSelector();
        }
        /// <summary>
        /// 是否为浏览器的激活元素
        /// </summary>
        /// <returns></returns>
        public bool IsActive()
        {
            // The reply is converted to a bool after a 200 ms pause that follows it.
            var response = conn.Send("tabs.active", new JObject { { "tabId", tabId } }, 5000);
            System.Threading.Thread.Sleep(200);
            return Convert.ToBoolean(response.Result.Content);
        }

        public string QuerySelector(string selector, string cssSelector, int index = 0, string parentElementId = null)
        {

            // selector must be JSON array text or JArray.Parse throws. This overload sends
            // cssSelector and index, but not parentElementId.
            var response = conn.Send("tabs.querySelector", new JObject { { "tabId", tabId }, { "selector", JArray.Parse(selector) }, { "cssSelector", cssSelector }, { "index", index } }, 5000);
            return response.Result.Content.ToString();
        }

        public string QuerySelector(string selector, int index = 0, string parentElementId = null)
        {
            // This overload sends parentElementId as "parent" instead of a css selector.
            var response = conn.Send("tabs.querySelector", new JObject { { "tabId", tabId }, { "selector", JArray.Parse(selector) }, { "parent", parentElementId }, { "index", index } }, 5000);
            return response.Result.Content.ToString();
        }

        public string QuerySelectorAllAttr(string selector, string resultAttrName)
        {
            // Index -1 with no css selector or parent, asking for the named attribute of each
            // match.
            return QuerySelectorAll(selector, null, -1, null, resultAttrName);
        }

        /// <summary>
        /// 访问页面元素 cssSelector
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="cssSelector"></param>
        /// <param name="index"></param>
        /// <param name="parentElementId"></param>
        /// <returns></returns>
        public string QuerySelectorAll(string selector, string cssSelector, int index = -1, string parentElementId = null, string resultAttrName = null)
        {
            // The defaults are index -1 and null for the css selector and attribute name; a null
            // is sent as a JSON null.
            var response = conn.Send("tabs.querySelectorAll", new JObject { { "tabId", tabId }, { "selector", JArray.Parse(selector) }, { "cssSelector", cssSelector }, { "index", index }, { "resultAttrName", resultAttrName } }, 5000);
            // The reply is parsed as a JSON array and re-serialized. Missing content or a
            // non-array reply makes JArray.Parse throw.
            return JArray.Parse(response.Result.Content?.ToString()).ToString();
        }

        /// <summary>
        /// 访问页面元素
        /// 第一次生成的selector
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="index"></param>
        /// <param name="parentElementId"></param>
        /// <returns></returns>
        public string QuerySelectorAll(string selector, int index = -1, string parentElementId = null)
        {
            // Same as the other overload, but scoped by parent element instead of a css selector.
            var response = conn.Send("tabs.querySelectorAll", new JObject { { "tabId", tabId }, { "selector", JArray.Parse(selector) }, { "parent", parentElementId }, { "index", index } }, 5000);
            return JArray.Parse(response.Result.Content?.ToString()).ToString();
        }
        public string QuerySelectorAllOld(string selector, int index = -1, string parentElementId = null)
        {
            // Tries an "equal" conversion of the selector first.
            var s = BrowserSelectorItem.GetAllSelectorJson(selector, "Sogou","equal");
            var response = conn.Send("tabs.querySelectorAll", new JObject { { "tabId", tabId }, { "selector", s }, { "parent", parentElementId }, { "index", index } }, 5000);
            // Only when the first pass finds zero matches is the selector converted again in
            // "regular" mode and sent once more. That second reply is returned whether or not it
            // is empty.
            if (JArray.Parse(response.Result.Content.ToString()).Count == 0 )
            {
                s = BrowserSelectorItem.GetAllSelectorJson(selector, "Sogou","regular");
                response = conn.Send("tabs.querySelectorAll", new JObject { { "tabId", tabId }, { "selector", s }, { "parent", parentElementId }, { "index", index } }, 5000);
                return response.Result.Content.ToString();
            }
            return response.Result.Content.ToString();
        }
        /// <summary>
        /// 访问页面元素
        /// 第二次生成的selector
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="index"></param>
        /// <param name="parentElementId"></param>
        /// <returns></returns>
        public string QuerySelectorOld(string selector, int index = 0, string parentElementId = null)
        {
            // The converted selector is parsed into an array for the first attempt. The fallback
            // sends the converted value as it is.
            var s = BrowserSelectorItem.GetAllSelectorJson(selector, "Sogou","equal");
            var response = conn.Send("tabs.querySelector", new JObject { { "tabId", tabId }, { "selector", JArray.Parse(s.ToString()) }, { "parent", parentElementId }, { "index", index } }, 5000);
            // An empty first reply triggers the "regular" retry, and the second reply is returned
            // unchecked.
            if (string.IsNullOrEmpty(response.Result.Content.ToString()))
            {
                s = BrowserSelectorItem.GetAllSelectorJson(selector, "Sogou","regular");
                response = conn.Send("tabs.querySelector", new JObject { { "tabId", tabId }, { "selector", s }, { "parent", parentElementId }, { "index", index } }, 5000);
                return response.Result.Content.ToString();
            }
            return response.Result.Content.ToString();
        }
        public string GetNextElementBuildSelector(string cssSelector = "")
        {
            // The default css selector is an empty string, sent as given.
            var response = conn.Send("elements.getNextElementBuildSelector", new JObject { { "tabId", tabId }, { "cssSelector", cssSelector } }, 5000);
            return response.Result.Content.ToString();
        }
    }
}
