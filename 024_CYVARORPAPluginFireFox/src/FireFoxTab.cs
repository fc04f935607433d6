/*
 * Wraps one browser tab, identified by an integer id, and turns each operation into a named
 * command that is sent with a JSON parameter object over a shared IBrowserConnection, usually
 * returning the reply's Result.Content as text. Most methods are a single round trip. StartCapture
 * and StartConfig send a start command and then a close command 200 ms later, and the Old query
 * methods retry in a second matching mode when the first finds nothing. Screen coordinates come
 * from UI Automation through FlaUI: both GetMousePosition overloads write the static location
 * rectangle, which every instance shares, and ElementFormPoint and BuildElementBounding read it as
 * their offset. CompareBulidSimileSelector merges two recorded selector paths into one that keeps
 * only the properties its rules accept.
 */
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// 标签页操作
    /// </summary>
    public class FireFoxTab
    {
        /// <summary>
        /// Browser-side id of this tab, sent as tabId with nearly every command below; Close can
        /// target another id.
        /// </summary>
        private readonly int tabId;

        /// <summary>
        /// Connection that carries every command; this class never creates or disposes it.
        /// </summary>
        private readonly IBrowserConnection conn;

        /// <summary>
        /// Rectangle last computed by BuildRelativeElementBounding or BuildElementBounding. Both
        /// overwrite its fields in place and return it, and because Rectangle is a struct, callers
        /// get a copy.
        /// </summary>
        private Rectangle boundingRectangle;

        /// <summary>
        /// Static, so shared by all tabs. Both GetMousePosition overloads write it, and
        /// ElementFormPoint and BuildElementBounding read it as an offset. Only X and Y are read in
        /// this class; Width and Height receive the found element's Right and Bottom coordinates.
        /// It starts as all zeros and keeps its last value when a search finds nothing.
        /// </summary>
        private static Rectangle location;
        /// <summary>
        /// Read access to the id given to the constructor.
        /// </summary>
        public int TabId
        {
            get { return tabId; }
            set
            {
                value = tabId;
            }
        }
        /// <summary>
        /// Read access to the connection given to the constructor.
        /// </summary>
        public IBrowserConnection Connection
        {
            get { return conn; }
            set
            {
                value = conn;
            }
        }

        /// <summary>
        /// Copy of the rectangle from the last Build bounding call; all zeros until one has run.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get { return boundingRectangle; }
        }

        /// <summary>
        /// Point last passed to GetElementBounding, which stores it and passes it straight to
        /// GetMousePosition.
        /// </summary>
        private Point _point;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="conn"></param>
        public FireFoxTab(int tabId, IBrowserConnection conn)
        {
            // Neither argument is checked; a null connection fails only when the first command is
            // sent.
            this.tabId = tabId;
            this.conn = conn;
        }

        /// <summary>
        /// 开启截取
        /// </summary>
        /// <returns></returns>
        public string StartCapture(string info)
        {
            try
            {
                // info must be JSON object text. A parse failure here is not a FireFoxException,
                // so it reaches the caller unchanged.
                JObject data = JObject.Parse(info);
                // The parsed info is sent wrapped under an info key; the reply content holds
                // either the captured data or a fail object.
                var responseData = conn.Send("dataCapture.startCapture", new JObject { { "info", data } }, 5000);
                // Pauses 200 ms before the capture session is closed with a second command, whose
                // reply is not read.
                Thread.Sleep(200);
                conn.Send("dataCapture.closeStart", new JObject(), 5000);

                JToken infoList = null;

                try
                {
                    // Content that is not valid JSON is reported as a data error. That exception
                    // is not a FireFoxException, so it reaches the caller unchanged.
                    infoList = JToken.Parse(responseData.Result.Content.ToString());
                }
                catch (Exception)
                {
                    throw new Exception("数据返回错误");
                }

                if (infoList != null)
                {

                    // A reply shaped like {"method":"fail","payload":[...]} reports a failure, and
                    // its first payload entry is returned as the result, so callers get a string
                    // either way and must inspect it. Arrays and other JSON types skip this test
                    // and go to the success branch.
                    if (infoList.Type == JTokenType.Object && ((JObject)infoList).ContainsKey("method") && infoList.Value<string>("method") == "fail")
                    {
                        JArray payload = infoList.Value<JArray>("payload");
                        if (payload.Count > 0)
                        {
                            // Only the first payload entry is returned; later entries are ignored.
                            return payload[0].ToString();
                        }
                        else
                        {
                            // An empty payload throws a plain Exception, which is not a
                            // FireFoxException and so escapes the catch below.
                            throw new Exception("数据返回错误");
                        }
                        
                    }
                    else
                    {
                        // Success returns the content text as the reply carries it, not the parsed
                        // token.
                        return responseData.Result.Content.ToString();
                    }
                    
                }
            }
            catch (FireFoxException)
            {
                // Only FireFoxException is translated, into an RPAException tagged with the
                // browser component type; every other exception propagates unchanged.
                throw new RPAException(eErrorMessageType.FireFoxStartCpatureValueError, eComponentType.FireFox);
            }
            return null;
        }

        /// <summary>
        /// 开始配置
        /// </summary>
        /// <returns></returns>
        public string StartConfig()
        {
           
            // Same start, pause and close sequence as StartCapture, but with no payload and no
            // translation of connection exceptions.
            var responseData = conn.Send("dataCapture.startConfig", new JObject(), 5000);
            Thread.Sleep(200);
            conn.Send("dataCapture.closeConfig", new JObject(), 5000);
            // Null content means there is no configuration result, and the method returns null.
            if (responseData.Result.Content != null)
            {
                JObject infoList = null;
                try
                {
                    // Unlike StartCapture, the content must be a JSON object; an array or scalar
                    // fails here and becomes the generic data-error exception.
                    infoList = JObject.Parse(responseData.Result.Content.ToString());
                }
                catch (Exception)
                {
                    throw new Exception("数据返回错误");
                }
                
                if (infoList != null)
                {
                    if (infoList.ContainsKey("method") && infoList.Value<string>("method") == "fail")
                    {
                        JArray payload = infoList.Value<JArray>("payload");
                        if (payload.Count > 0)
                        {
                            // Only the first payload entry is returned; an empty payload throws in
                            // the else branch.
                            return payload[0].ToString();
                        } else
                        {
                            throw new Exception("数据返回错误");
                        }
                        
                    }
                    else
                    {
                        // Returns the re-serialized object, so its formatting can differ from the
                        // raw reply text.
                        return infoList.ToString();
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// 执行代码
        /// </summary>
        /// <param name="inject"></param>
        public void InJectScript(string inject)
        {
            // Sends the script text together with this tab's id; the reply is not read.
            conn.Send("dataCapture.initInjectScript", new JObject { { "tabId", tabId }, { "code", inject } }, 5000);
        }

        /// <summary>
        /// 是否执行
        /// </summary>
        /// <returns></returns>
        public bool IsExecutorJavaScript()
        {
            // The executor key carries a fixed marker string, and the reply content is read as a
            // boolean.
            var responseData = conn.Send("dataCapture.isExecutorJavaScript", new JObject{
                { "tabId",tabId},
                { "executor","#executorFlag"}
            }, 5000);
            // Null content gives false. Otherwise Convert.ToBoolean decides: a JSON true or the
            // string "true" gives true, and text that is not a boolean throws.
            return responseData.Result.Content != null && Convert.ToBoolean(responseData.Result.Content);
        }

        /// <summary>
        /// 判断标签页是否加载完毕
        /// </summary>
        /// <returns></returns>
        public bool IsLoaded()
        {
            try
            {
                // Reads the status field of the tab details; only the exact value complete counts
                // as loaded.
                if (GetTabDetail("status") == "complete")
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                // Any exception is logged and reported as not loaded, so Wait keeps polling
                // instead of throwing.
                NLogger.Default.Error(ex.Message);
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// 等待标签页加载完成
        /// </summary>
        /// <param name="timeout">超时时间，默认为10秒</param>
        /// <returns></returns>
        public bool Wait(int timeout = 10000)
        {
            // A Stopwatch measures real elapsed time, so the time spent in IsLoaded round trips
            // counts toward the timeout.
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // The loop runs while elapsed time is at most timeout, with one check per 200 ms sleep
            // plus its round trip, so the default 10000 allows at most about 50 checks. A timeout
            // of 0 still sleeps once and checks once, because the first test sees 0 ms elapsed.
            while (stopWatch.ElapsedMilliseconds <= timeout)
            {
                // 如果不sleep会造成假死
                Thread.Sleep(200);
                if (IsLoaded())
                {
                    stopWatch.Stop();
                    return true;
                }
            }
            stopWatch.Stop();
            return false;
        }

        /// <summary>
        /// 获取标签页详情
        /// </summary>
        /// <returns></returns>
        public string GetTabDetail(string value = null)
        {
            // Send is called here without the timeout argument that the capture commands pass.
            var response = conn.Send("tabs.get", new JObject { { "tabId", tabId } });
            // Given a field name, returns that top-level property as a string, or null if it is
            // absent; IsLoaded passes status. Given null or empty, returns the whole detail
            // object.
            if (!string.IsNullOrEmpty(value))
            {
                return response.Result.Content.Value<string>(value);
            }
            // Whole tab detail object as JSON text.
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 激活当前tab
        /// </summary>
        /// <returns></returns>
        public FireFoxTab FireFoxTabs()
        {
            // The reply to the query command is discarded.
            conn.Send("tabs.query", new JObject());
            // Returns a new wrapper around the same tab id and connection, not a different tab.
            return new FireFoxTab(this.tabId, this.conn);
        }

        public string Stop()
        {
            // Null-conditional, so the method returns null when the reply has no content; most
            // other methods here call ToString directly.
            return conn.Send("tabs.stop", new JObject { { "tabId", tabId } }).Result.Content?.ToString();
        }

        public string GetDocument()
        {
            // Returns the document content of this tab as reply text.
            return conn.Send("tabs.getDocument", new JObject { { "tabId", tabId } }).Result.Content.ToString();
        }

        /// <summary>
        /// 获取对象的选择器
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="index"></param>
        /// <returns></returns>

        public string QueryCssSelector(string selector, int index, string parent)
        {
            // selector must be JSON text for an array; each element is cast to JObject, so an
            // element of any other type throws InvalidCastException.
            var selectorlist = (JToken)JsonHelper.JsonDesByNewtonJson(selector);

            string cssSelector = string.Empty;
            string outerText = string.Empty;
            var jobArray2 = new JArray();

            // Each level is copied without its selector and text keys. Example:
            // [{tagName:div,id:a,cssSelector:#a},{tagName:span,outertext:Hi,cssSelector:#a>span}]
            // becomes [{tagName:div,id:a},{tagName:span}], and the step after the loop appends
            // {tagName:document,cssSelector:#a>span,outertext:Hi}.
            foreach (JObject rss in selectorlist)
            {
                // A level with neither selector key and an empty or missing tagName is dropped
                // entirely; a level with a selector key but no tagName is kept.
                if (rss.Value<string>("cssSelector") == null && rss.Value<string>("cssSelectorEx") == null)
                {
                    if (string.IsNullOrEmpty(rss.Value<string>("tagName")?.ToString()))
                    {
                        continue;
                    }
                }
                var jobObject2 = new JObject();
                foreach (JProperty jprop in rss.Properties())
                {
                    // The plain and Ex variants write the same variable, and each later level
                    // overwrites it, so only the last value seen survives.
                    if (jprop.Name == "cssSelector")
                    {
                        cssSelector = jprop.Value.ToString();
                    }
                    else if (jprop.Name == "cssSelectorEx")
                    {
                        cssSelector = jprop.Value.ToString();
                    }
                    else if (jprop.Name == "outertext")
                    {
                        outerText = jprop.Value.ToString();
                    }
                    else if (jprop.Name == "outertextEx")
                    {
                        outerText = jprop.Value.ToString();
                    }
                    else
                    {
                        jobObject2.Add(jprop.Name, jprop.Value);
                    }
                }
                jobArray2.Add(jobObject2);
            }
            // A synthetic final level named document carries the last CSS selector and, when it is
            // non-empty, the last outer text.
            var lastSelectorProps = new JObject();
            lastSelectorProps.Add("tagName", "document");
            lastSelectorProps.Add("cssSelector", cssSelector);
            if (!string.IsNullOrEmpty(outerText))
            {
                lastSelectorProps.Add("outertext", outerText);
            }
            jobArray2.Add(lastSelectorProps);
            // Converted in the equal matching mode; the Old query methods below fall back to
            // regular when equal finds nothing.
            var bapteemst = BrowserSelectorItem.GetAllSelectorJson(jobArray2.ToString(), "FireFox", "equal");
            // parent is passed through as given, including null.
            var result = conn.Send("tabs.queryCSSSelector", new JObject { { "tabId", tabId }, { "selector", bapteemst }, { "index", index }, { "parent", parent } });
            return result.Result.Content.ToString();
        }
        /// <summary>
        /// 执行js
        /// </summary>
        /// <param name="scriptCode"></param>
        /// <returns></returns>
        public string Executejs(string scriptCode)
        {
            // Sends the same command as ExecuteScript and returns the reply content as text.
            var response = conn.Send("tabs.executeScript", new JObject { { "tabId", tabId }, { "code", scriptCode } });
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 滚动
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="value"></param>
        public string Scroll(string direction, int value)
        {
            // direction and value are forwarded unchanged, and the reply content comes back as
            // text.
            var response = conn.Send("tabs.scroll", new JObject { { "tabId", tabId }, { "direction", direction }, { "value", value } });
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 获取滚动条
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public string GetScroll(string direction)
        {
            // Returns the reply for the requested direction as text.
            var response = conn.Send("tabs.getScroll", new JObject { { "tabId", tabId }, { "direction", direction } });
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 执行脚本
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string ExecuteScript(string code)
        {
            var response = conn.Send("tabs.executeScript", new JObject { { "tabId", tabId }, { "code", code } });
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 下载链接
        /// </summary>
        /// <returns></returns>
        public JToken Downloading()
        {
            // Sends no tabId, so this asks for every download in the in_progress state; the raw
            // token is returned, and null content comes back as null.
            var response = conn.Send("downloads.search", new JObject { { "state", "in_progress" } });
            return response.Result.Content;
        }

        /// <summary>
        /// 获取下载信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JToken DownLoadSearch(int id)
        {
            // Filters downloads by id and returns the raw reply token.
            var response = conn.Send("downloads.search", new JObject { { "id", id } });
            return response.Result.Content;
        }

        /// <summary>
        /// 下载链接信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string DownLoadUrl(string url)
        {
            // Sends no tabId; the download request is tied to the connection, not to this tab.
            var response = conn.Send("downloads.downloadUrl", new JObject { { "url", url } });
            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="url"></param>
        /// <param name="value"></param>
        public void SetCookie(string url, string value)
        {
            // value must be a JSON object of cookie fields; the cast throws for any other JSON
            // type.
            var cookies = (JObject)JsonHelper.JsonDesByNewtonJson(value);
            // url is added to the parsed object, so value must not already contain a url key,
            // because JObject.Add throws on a duplicate name.
            cookies.Add("url", url);
            conn.Send("cookies.set", cookies);
        }

        /// <summary>
        ///  移除cookie
        /// </summary>
        /// <param name="url">当前url</param>
        /// <param name="name">cookie的唯一id</param>
        public void RemoveCookie(string url = null, string name = null)
        {
            // Both keys are always sent, and an omitted argument becomes a JSON null value.
            conn.Send("cookies.remove", new JObject { { "url", url }, { "name", name } });
        }

        /// <summary>
        /// 获取cookie
        /// </summary>
        /// <param name="url">当前url</param>
        /// <param name="name">cookie唯一id</param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public string GetCookies(string url = null, string name = null, string domain = null)
        {
            // All three filters are sent, and null ones go as JSON null values.
            var response = conn.Send("cookies.getAll", new JObject { { "url", url }, { "name", name }, { "domain", domain } });

            return response.Result.Content.ToString();
        }

        /// <summary>
        /// 导航到某个URL
        /// </summary>
        /// <param name="url"></param>
        public void Navigate(string url)
        {
            var p = new JObject
            {
                {
                    "tabId",tabId
                },
                {
                    "url",url
                }
            }; 
            // The reply is not read; callers that need the new page can poll with Wait.
            conn.Send("tabs.navigate", p);
         }

         /// <summary>
         /// 标签页关闭
         /// </summary>
         /// <returns></returns>
        public void Close(int tabId = 0)
        {
            // 0 stands for this tab, so an explicit id of 0 cannot be told apart from the default.
            if (tabId != 0)
            {
                conn.Send("tabs.close", new JObject { { "tabId", tabId } });
            }
            else
            {
                conn.Send("tabs.close", new JObject { { "tabId", this.tabId } });
            }
        }

        /// <summary>
        /// 标签页是否后退
        /// </summary>
        public void GoBack()
        {
            // The reply is not read.
            conn.Send("tabs.goBack", new JObject { { "tabId", tabId } });
        }

        /// <summary>
        /// 标签页前进
        /// </summary>
        public void GoForward()
        {
            conn.Send("tabs.goForward", new JObject { { "tabId", tabId } });
        }
        public void Reload()
        {
            // bypassCache is fixed to false.
            conn.Send("tabs.reload", new JObject { { "tabId", tabId }, { "bypassCache", false } });
        }

        /// <summary>
        /// 根据鼠标的坐标获取到网页上元素的详细信息
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public string ElementFormPoint(System.Drawing.Point point)
        {
            PipeResponse result = null;
            try
            {
                // Refreshes the shared location field from UI Automation before any coordinates
                // are converted.
                GetMousePosition(point);
                // A Y of 0 or less returns null without sending a command. Because location is
                // static, a value left by an earlier search also passes this test.
                if (location.Y > 0)
                {

                    // The screen point minus the element origin gives a point inside the page,
                    // which is then scaled by the display factors. Example: point (500,300),
                    // location (0,120) and ScaleX and ScaleY of 1.25 give x=625 and y=225.
                    result = conn.Send("tabs.elementFromPoint", new JObject {
                         { "tabId", tabId },
                         { "x", (int)((point.X - location.X) * NativeMethods.ScaleX)  },
                         { "y", (int)((point.Y - location.Y) * NativeMethods.ScaleY)  },
                     });
                }
                else
                {
                    return null;
                }
                if (result != null)
                {
                    // Returns null when the reply has no content.
                    return result.Result.Content?.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // When a response with an error exists, its error text is logged instead of the
                // exception message.
                NLogger.Default.Error(result?.Result?.Error != null ? result.Result.Error.Message.ToString() : ex.Message, ex);
                return null;
            }

          
        }

        public static void GetMousePosition(System.Drawing.Point point)
        {
            try
            {
                // Finds the top-level window under the screen point; Zero means there is no window
                // there, and only an info message is logged.
                var window = UiCommon.GetRootWindow(point);
                if (window != IntPtr.Zero)
                {
                    var element = UiCommon.UIAAutomation.FromHandle(window);

                    // Candidates are direct children whose legacy accessibility role is property
                    // page or grouping.
                    var condList = new FlaUI.Core.Conditions.OrCondition(new List<FlaUI.Core.Conditions.ConditionBase>()
                    {
                        new FlaUI.Core.Conditions.PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE),
                        new FlaUI.Core.Conditions.PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_GROUPING)
                    });
                    var contronts = element.FindAllChildren(condList);

                    foreach (FlaUI.Core.AutomationElements.AutomationElement item in contronts)
                    {

                        // In the condition below, && binds tighter than ||. A property page passes
                        // when both patterns are supported, and a grouping passes when its state
                        // is 0, without that support test.
                        try
                        {
                            //Controls are not hidden 
                            if (item.Patterns.LegacyIAccessible.Pattern.Role.IsSupported && item.Patterns.LegacyIAccessible.Pattern.State.IsSupported &&
                               (FlaUI.Core.WindowsAPI.AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role ==
                               FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE || (FlaUI.Core.WindowsAPI.AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role ==
                               FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_GROUPING && item.Patterns.LegacyIAccessible.Pattern.State.ValueOrDefault == (FlaUI.Core.WindowsAPI.AccessibilityState)0 /* STATE_SYSTEM_NORMAL, which FlaUI 5 does not name */)
                            {

                                //check whether the item have child
                                FlaUI.Core.AutomationElements.AutomationElement findItem = null;
                                var children = item.FindAllChildren();
                                NLogger.Default.Trace("Find All Element" + children.Length);
                                if (children.Length > 0)
                                {
                                    NLogger.Default.Trace("Find First Element");
                                    // The first child whose rectangle contains the point is
                                    // recorded. break leaves only the child loop, and the outer
                                    // loop goes on, so a later matching candidate overwrites
                                    // location.
                                    foreach (var childItem in children)
                                    {
                                        NLogger.Default.Trace("Come On");
                                        try
                                        {
                                            // This trace reads the rectangle before the support
                                            // test, so an element without one throws here and the
                                            // catch skips it.
                                            NLogger.Default.Trace("Find  Element Bounding" + childItem.BoundingRectangle.ToString());
                                            if (childItem.Properties.BoundingRectangle.IsSupported)
                                            {
                                                //1.find the control that match the click mouse arguments if found break the loop
                                                if (childItem.BoundingRectangle.Contains(point))
                                                {
                                                    findItem = childItem;
                                                    // Only this branch changes location; if no child
                                                    // contains the point, location keeps the value from
                                                    // the previous call.
                                                    location.X = findItem.BoundingRectangle.Left;
                                                    location.Y = findItem.BoundingRectangle.Top;
                                                    location.Width = findItem.BoundingRectangle.Right;
                                                    location.Height = findItem.BoundingRectangle.Bottom;
                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing child is logged at trace level, and the
                                            // search moves on to the next child.
                                            NLogger.Default.Trace("Find  Element Bounding Error" + ex?.ToString());

                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing candidate is logged and skipped, and the remaining
                            // candidates are still examined.
                            NLogger.Default.Error("无法找到ControlType" + ex);
                        }
                    }


                }
                else
                {
                    NLogger.Default.Info("FireFox 窗口不存在");
                }
            }
            catch (Exception eee)
            {

                // Errors are logged and swallowed; callers can see failure only because location
                // is unchanged.
                NLogger.Default.Error(eee);
            }
        }
        public static Rectangle GetMousePosition(string title)
        {
           // Looks up a top-level window by exact title, the given title followed by a fixed
           // suffix; a title that differs in any way gives Zero.
           var window = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, title + " — Mozilla Firefox");
            if (window != IntPtr.Zero)
            {
                // Unlike the point overload, the window lookup and the automation calls sit
                // outside any try, so their exceptions reach the caller.
                var element = UiCommon.UIAAutomation.FromHandle(window);

                var condList = new FlaUI.Core.Conditions.OrCondition(new List<FlaUI.Core.Conditions.ConditionBase>()
                {
                        new FlaUI.Core.Conditions.PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE),
                        new FlaUI.Core.Conditions.PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.LegacyIAccessible.Role, FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_GROUPING)
                });
                var contronts = element.FindAllChildren(condList);

                foreach (FlaUI.Core.AutomationElements.AutomationElement item in contronts)
                {

                    try
                    {
                        //Controls are not hidden 
                        if (item.Patterns.LegacyIAccessible.Pattern.Role.IsSupported && item.Patterns.LegacyIAccessible.Pattern.State.IsSupported &&
                           (FlaUI.Core.WindowsAPI.AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role ==
                           FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_PROPERTYPAGE || (FlaUI.Core.WindowsAPI.AccessibilityRole)item.Patterns.LegacyIAccessible.Pattern.Role ==
                           FlaUI.Core.WindowsAPI.AccessibilityRole.ROLE_SYSTEM_GROUPING && item.Patterns.LegacyIAccessible.Pattern.State.ValueOrDefault == (FlaUI.Core.WindowsAPI.AccessibilityState)0 /* STATE_SYSTEM_NORMAL, which FlaUI 5 does not name */)
                        {

                            //check whether the item have child
                            FlaUI.Core.AutomationElements.AutomationElement findItem = null;
                            var children = item.FindAllChildren();
                            NLogger.Default.Trace("Find All Element" + children.Length);
                            if (children.Length > 0)
                            {
                                NLogger.Default.Trace("Find First Element");
                                // No containment test is made here. The first child with a
                                // supported rectangle, under the first qualifying candidate, is
                                // taken and returned at once.
                                foreach (var childItem in children)
                                {
                                    NLogger.Default.Trace("Come On");
                                    try
                                    {
                                        
                                        NLogger.Default.Trace("Find  Element Bounding" + childItem.BoundingRectangle.ToString());
                                        if (childItem.Properties.BoundingRectangle.IsSupported)
                                        {
                                            // A factor of 1.0 leaves the coordinates unchanged.
                                            var multiple = 1.0;
                                            findItem = childItem;

                                          
                                            location.X = (int)(findItem.BoundingRectangle.Left * multiple);
                                            location.Y = (int)(findItem.BoundingRectangle.Top * multiple);
                                            location.Width = (int)(findItem.BoundingRectangle.Right * multiple);
                                            location.Height = (int)(findItem.BoundingRectangle.Bottom * multiple);
                                            // Also stores the rectangle in the static location,
                                            // where later BuildElementBounding calls use it as
                                            // their offset.
                                            return location;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        NLogger.Default.Trace("Find  Element Bounding Error" + ex?.ToString());

                                    }

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogger.Default.Error("无法找到ControlType" + ex);
                    }
                }

            }
            else
            {
                NLogger.Default.Info("FireFox 窗口不存在");
            }

            // All-zero rectangle when the window or a usable child is not found.
            return default(Rectangle);

        }

        /// <summary>
        /// 获取相对坐标
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public Rectangle BuildRelativeElementBounding(string elementId)
        {
            try
            {
                // Reply coordinates are divided by the display scale. Example: left 200 with
                // ScaleX 1.25 gives X 160.
                var ScaleX = NativeMethods.ScaleX;
                var ScaleY = NativeMethods.ScaleY;
                var result = conn.Send("elements.getBounding", new JObject
                    {
                        { "tabId", tabId },
                        { "elementId", elementId }
                    });
                // No window offset is added, so the result is relative to the page.
                boundingRectangle.X = (int)(result?.Result.Content.Value<int>("left") / ScaleX);
                boundingRectangle.Y = (int)(result?.Result.Content.Value<int>("top") / ScaleY);
                boundingRectangle.Width = (int)(result?.Result.Content.Value<int>("width") / ScaleX);
                boundingRectangle.Height = (int)(result?.Result.Content.Value<int>("height") / ScaleY);
                return boundingRectangle;
            }
            catch (FireFoxException ex)
            {
                // Only FireFoxException is caught here; other failures propagate.
                NLogger.Default.Error("FireFox 获取控件坐标失败" + ex.Message.ToString());
                return default(Rectangle);
            }

        }

        /// <summary>
        /// 获取绝对坐标
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public Rectangle BuildElementBounding(string elementId)
        {
            try
            {
                var ScaleX = NativeMethods.ScaleX;
                var ScaleY = NativeMethods.ScaleY;
                var result = conn.Send("elements.getBounding", new JObject
                    {
                        { "tabId", tabId },
                        { "elementId", elementId }
                    });
                // Adds the origin from static location after scaling, which turns page coordinates
                // into screen ones. Example: left 200, ScaleX 1.25 and location.X 10 give X 170.
                boundingRectangle.X = (int)(result?.Result.Content.Value<int>("left") / ScaleX + location.X);
                boundingRectangle.Y = (int)(result?.Result.Content.Value<int>("top") / ScaleX + location.Y);
                boundingRectangle.Width = (int)(result?.Result.Content.Value<int>("width") / ScaleY);
                boundingRectangle.Height = (int)(result?.Result.Content.Value<int>("height") / ScaleY);
                return boundingRectangle;
            }
            catch (FireFoxException ex)
            {
                NLogger.Default.Error("FireFox 获取控件坐标失败" + ex.Message.ToString());
                return default(Rectangle);
            }

        }

        /// <summary>
        /// 获取元素
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public Rectangle GetElementBounding(Point point, string elementId)
        {
            // GetMousePosition runs first so that location matches the window under point;
            // BuildElementBounding on its own would use whatever location was stored last.
            _point = point;
            GetMousePosition(_point);
            return BuildElementBounding(elementId);
        }
        public string BuildSimilarSelector(string selector, string similarselector, string id)
        {
            // ExtractViewData normalizes both selectors into JSON lists of SelectorProps before
            // they are compared.
            var som = ExtractViewData.ExtractSelectors(selector);
            var som2 = ExtractViewData.ExtractSelectors(similarselector);
            var f1 = JsonConvert.DeserializeObject<List<SelectorProps>>(som);
            var f2 = JsonConvert.DeserializeObject<List<SelectorProps>>(som2);
            // Throws FireFoxException when the two paths differ in length, or in type or name at
            // any level.
            var result = CompareBulidSimileSelector(f1, f2);
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 获取cssselector
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public string BuildCssSelector(string elementId)
        {
            // Any failure, including a reply without a path property, gives an empty string.
            try
            {
                var element = new FireFoxElement(this, elementId);
                var content = element.BuildCssSelector();
                var selector = JToken.Parse(content)["path"];
                return selector.ToString();
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// 获取选择器
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public string BuildSelector(string elementId)
        {
            // Delegates to FireFoxElement; exceptions are not caught here, unlike in
            // BuildCssSelector.
            var ele = new FireFoxElement(this, elementId);
            return ele.BuildSelector();
        }

        /// <summary>
        /// 判断当前tab是否激活
        /// </summary>
        /// <returns></returns>
        public bool IsActive()
        {
            // The 200 ms pause comes after the reply, so every call takes at least that long; the
            // content is read as a boolean in the same way as in IsExecutorJavaScript.
            var result = conn.Send("tabs.active", new JObject { { "tabId", tabId } });
            Thread.Sleep(200);
            return Convert.ToBoolean(result.Result.Content);
        }

        /// <summary>
        /// 查询元素selecttor
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="cssSelector"></param>
        /// <param name="index"></param>
        /// <param name="parentElementId"></param>
        /// <returns></returns>
        public string QuerySelector(string selector, string cssSelector, int index = 0, string parentElementId = null)
        {
           

            // This overload sends the selector array, a cssSelector string and the index. selector
            // must be JSON array text, or JArray.Parse throws.
            var result = conn.Send("tabs.querySelector", new JObject
                {
                    { "tabId", tabId },
                    { "selector", JArray.Parse(selector)},
                    { "cssSelector", cssSelector },
                    { "index", index }
                });
            return result.Result.Content.ToString();
        }

        public string QuerySelector(string selector, int index = 0, string parentElementId = null)
        {
            
            // Sends parent in place of cssSelector; a null parentElementId goes as JSON null.
            var result = conn.Send("tabs.querySelector", new JObject
                {
                    { "tabId", tabId },
                    { "selector", JArray.Parse(selector)},
                    { "parent",parentElementId},
                    { "index", index },
                });
            return result.Result.Content.ToString();
        }

        public string QuerySelectorAllAttr(string selector, string resultAttrName)
        {
            // Passes -1 as index and no cssSelector, adding only the attribute name.
            return QuerySelectorAll(selector, null, -1, null, resultAttrName);
        }
        public string QuerySelectorAll(string selector, string cssSelector, int index = -1, string parentElementId = null, string resultAttrName = null)
        {
          
            
            var r = conn.Send("tabs.querySelectorAll", new JObject
                {
                    { "tabId", tabId },
                    { "selector", JArray.Parse(selector)},
                    { "cssSelector",cssSelector },
                    { "index", index },
                    { "resultAttrName", resultAttrName }
                }
            ).Result.Content;

            // Parsing and re-serializing requires the reply to be a JSON array and normalizes its
            // formatting.
            return JArray.Parse(r?.ToString()).ToString();
        }

        public string QuerySelectorAll(string selector, int index = -1, string parentElementId = null)
        {
           
            var r = conn.Send("tabs.querySelectorAll", new JObject
                {
                    { "tabId", tabId },
                    { "selector", JArray.Parse(selector)},
                    { "parent",parentElementId},
                    { "index", index },
                }
            ).Result.Content;

            return JArray.Parse(r?.ToString()).ToString();
        }

        public string QuerySelectorAllOld(string selector, int index = -1, string parentElementId = null)
        {
            // Unlike QuerySelectorAll, the selector is first converted by BrowserSelectorItem in
            // the equal mode.
            var selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "FireFox", "equal");
            var responseData = conn.Send("tabs.querySelectorAll", new JObject
                {
                    { "tabId", tabId },
                    { "selector",selectorjson},
                    { "parent",parentElementId},
                    { "index", index },
                    
                }
            );
            // An empty array from equal matching triggers one retry in regular mode, and the
            // second reply is returned whatever it holds.
            if (JArray.Parse(responseData.Result.Content.ToString()).Count == 0)
            {
                 selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "FireFox", "regular");
                 responseData = conn.Send("tabs.querySelectorAll", new JObject
                {
                    { "tabId", tabId },
                    { "selector",selectorjson},
                    { "parent",parentElementId},
                    { "index", index },
                    
                });

                return responseData.Result.Content.ToString();
            }
            else
            {
                return responseData.Result.Content.ToString();
            }
            
        }

        public string QuerySelectorOld(string selector, int index = 0, string parentElementId = null)
        {
            var selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "FireFox", "equal");
            // The converted selector is parsed into a JArray for the first request; the fallback
            // sends the converted value directly.
            var jarray = JArray.Parse(selectorjson.ToString());
            var responseData = conn.Send("tabs.querySelector", new JObject
                {
                    { "tabId", tabId },
                    { "selector", jarray},
                    { "parent",parentElementId},
                    { "index", index },
                    
                });
            // Empty content text means no match, and the query is repeated once with regular
            // matching.
            if (string.IsNullOrEmpty(responseData.Result.Content.ToString()))
            {
                selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "FireFox", "regular");
                responseData = conn.Send("tabs.querySelector", new JObject
                {
                    { "tabId", tabId },
                    { "selector", selectorjson},
                    { "parent",parentElementId},
                    { "index", index }
                    
                });

                return responseData.Result.Content.ToString();
            }
            else
            {
                return responseData.Result.Content.ToString();
            }
        }

        public string GetControlType(string elementId)
        {
            var result = conn.Send("elements.getControlType", new JObject
                {
                    { "tabId", tabId },
                    { "elementId", elementId }
                });
            // Empty content maps to an empty string.
            if (string.IsNullOrEmpty(result.Result.Content.ToString()))
            {
                return "";
            }
            else
            {
                return result.Result.Content.ToString();
            }
        }

        public string GetIsTableName(string elementId)
        {
            try
            {
                // Any failure, including null reply content, returns an empty string.
                return conn.Send("elements.getIsTableName", new JObject
                {
                    { "tabId", tabId },
                    { "elementId", elementId }
                }).Result.Content.ToString();
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds one selector path from two recorded paths of similar elements, level by level,
        /// and keeps only the properties that the rules below accept. Properties are paired by
        /// their position in both lists, not by name, so the same attributes in a different order
        /// are dropped. Kept Props are the same objects that sit in s1, and this method can change
        /// their Accurate values.
        /// </summary>
        internal static List<SelectorProps> CompareBulidSimileSelector(List<SelectorProps> s1, List<SelectorProps> s2)
        {
            //list count
            if (s1.Count != s2.Count)
            {
                // Paths of different depth cannot be merged.
                throw new FireFoxException(eErrorMessageType.SelectorNotSimilar);
            }

            var result = new List<SelectorProps>();
            //遍历两个集合
            for (int i = 0; i < s1.Count; i++)
            {
                var item = new SelectorProps();
                //不同的行为类型
                if (s1[i].Type != s2[i].Type)
                {
                    // Each level must agree first on Type and then on Name, and the first mismatch
                    // aborts the whole merge.
                    throw new FireFoxException(eErrorMessageType.SelectorNotCompareName);
                }
                item.Type = s1[i].Type;

                if (s1[i].Name != s2[i].Name)
                {
                    throw new FireFoxException(eErrorMessageType.SelectorNotCompareElement);
                }
                item.Name = s1[i].Name;
                //判断两者属性数量
                int propsCount = 0;
                // Only the shorter property count is compared; for example, 4 and 3 props compare
                // only indices 0 to 2.
                if (s1[i].Props.Count <= s2[i].Props.Count)
                {
                    propsCount = s1[i].Props.Count;
                }
                else
                {
                    propsCount = s2[i].Props.Count;
                }
                item.Props = new List<Props>();
                for (int j = 0; j < propsCount; j++)
                {
                    //对比title属性
                    if (s1[i].Props[j]?.Name == "title")
                    {
                        // title is kept whenever both lists have it at this index; equal values
                        // also set Accurate to true on s1's object.
                        if (s2[i].Props[j]?.Name == "title")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate != "true")
                                {
                                    s1[i].Props[j].Accurate = "true";
                                }
                            }
                            item.Props.Add(s1[i].Props[j]);
                        }
                    }

                    if (s1[i].Props[j]?.Name == "url")
                    {
                        // url is kept whenever both lists have it at this index, whether or not
                        // the values match.
                        if (s2[i].Props[j]?.Name == "url")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    s1[i].Props[j].Accurate = "true";
                                }
                            }
                            item.Props.Add(s1[i].Props[j]);
                        }
                    }
                    if (s1[i].Props[j]?.Name == "id")
                    {
                        if (s2[i].Props[j]?.Name == "id")
                        {
                            // id, like src, type and outertext below, is kept only when the values
                            // match and s1 already marks it as accurate.
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                    }

                    if (s1[i]?.Props[j].Name == "src")
                    {
                        if (s2[i].Props[j]?.Name == "src")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                    }
                    //只有最后一个元素class比较加入
                    if (i == s1.Count - 1)
                    {
                        // On the last level, an equal class is kept and marked accurate; a
                        // different class is dropped.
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
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }

                        }

                        // && binds tighter than ||, so this matches nth-child on both sides or
                        // @index on both sides. Equal values are kept and marked accurate, and
                        // different ones are dropped; for example, nth-child 2 against 3 removes
                        // the position from the merged level.
                        if (s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child" || s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                s1[i].Props[j].Accurate = "true";
                                item.Props.Add(s1[i].Props[j]);
                            }
                        }
                        if (s1[i].Props[j]?.Name == "innertext")
                        {
                            // On the last level, innertext is kept whatever its value, and an
                            // Accurate of true is changed to false.
                            if (s2[i].Props[j]?.Name == "innertext")
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    s1[i].Props[j].Accurate = "false";
                                }

                                item.Props.Add(s1[i].Props[j]);

                            }
                        }

                    }
                    else
                    {
                        // Earlier levels keep an equal class but leave its Accurate flag as it is.
                        if (s1[i].Props[j]?.Name == "class")
                        {
                            if (s2[i].Props[j]?.Name == "class")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                                {
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }

                        }

                        // Same positional rule for nth-child and @index as on the last level.
                        if (s1[i].Props[j]?.Name == "nth-child" && s2[i].Props[j]?.Name == "nth-child" || s1[i].Props[j]?.Name == "@index" && s2[i].Props[j]?.Name == "@index")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                s1[i].Props[j].Accurate = "true";
                                item.Props.Add(s1[i].Props[j]);
                            }
                        }
                    }
                    

                    //添加Tag属性
                    if (s1[i]?.Props[j].Name == "type")
                    {
                        if (s2[i].Props[j]?.Name == "type")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                    }
                    if (s1[i]?.Props[j].Name == "outertext")
                    {
                        if (s2[i].Props[j]?.Name == "outertext")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    item.Props.Add(s1[i].Props[j]);
                                }
                            }
                        }
                    }
                }
                // Every level yields an item even when no property survived, so the result has as
                // many levels as the inputs.
                result.Add(item);
            }
            return result;
        }

        public string GetNextElementBuildSelector(string cssSelector = "")
        {
            // The default empty cssSelector is sent as an empty string, not as null.
            var result = conn.Send("elements.getNextElementBuildSelector", new JObject
                {
                    { "tabId", tabId },
                    { "cssSelector", cssSelector }
                }).Result;

            return result.Content.ToString();
        }

        /// <summary>
        /// 采集表格数据
        /// </summary>
        /// <param name="parentSelector"></param>
        /// <param name="selectorDataList"></param>
        /// <returns></returns>
        public string QueryCollectionData(string parentSelector, string selectorDataList)
        {
            // Both arguments must be JSON array text, or JArray.Parse throws.
            var result = conn.Send("tabs.queryCollectionData", new JObject{
                    { "tabId", tabId },
                    { "parentSelector", JArray.Parse(parentSelector)},
                    { "selectorDataList",  JArray.Parse(selectorDataList)}
                }).Result.Content;

            // A reply without content returns null rather than an empty string.
            if (result == null)
            {
                return null;
            }

            return result.ToString();
        }
    }
}
