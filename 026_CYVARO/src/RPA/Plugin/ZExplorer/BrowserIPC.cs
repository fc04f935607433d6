/*
 * Exposes the browser form to another process through classes derived from MarshalByRefObject,
 * which can be used by reference across application domain or remoting boundaries. Background does
 * the frame work for the other two. It builds a call to the page's injected rpa.handle script,
 * runs it in a CefSharp frame, and reads the reply. Browser handles window and tab operations.
 * BrowserDom handles element operations: most of them parse the tab id and element id from the
 * JSON request and forward a handler name to Background.RequestOnFrame. All three read and drive
 * the shared static BrowserIPC.Browser form, and every script evaluation blocks on .Result until
 * the frame answers.
 */
using CefSharp;
using CYVARO.ZExplorer;
using CYVARO.ZExplorer.Helper;
using CYVARO.ZExplorer.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EasyTabs;
using CYVARO.RPA.Plugin.Core.Commons;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    namespace IPC
    {
        /// <summary>
        /// Static frame helpers shared by Browser and BrowserDom; they locate a frame, make sure
        /// the injected script is present, evaluate a script and interpret its serialized reply.
        /// </summary>
        public class Background
        {
            /// <summary>
            /// Asks every frame in identifier order whether it holds the element and returns the
            /// identifier of the first frame whose answer is not "-1". It returns 0 when none
            /// answers, and BuildSelector treats that 0 as "element not found".
            /// </summary>
            public static long GetFrameUrl(TabWindow tabWindow, string eleId)
            {
                BrowserLog.Write("GetFrameUrl",eleId);
                var frames = tabWindow.WebBrowser.GetBrowser().GetFrameIdentifiers();
                foreach (var f in frames)
                {
                    var frame = tabWindow.WebBrowser.GetBrowser().GetFrame(f);
                    // SerializeObject turns the id into a quoted, escaped JavaScript string
                    // literal, e.g. a"b becomes "a\"b", so it can be spliced into the call text.
                    var ret = frame.EvaluateScriptAsync("rpa.handlers.getFrameUrl(" + JsonConvert.SerializeObject(eleId) + ")", "about:blank").Result.Result;
                    BrowserLog.Write("GetFrameUrl Result", ret);
                    // A null script result means this frame cannot answer, so it is skipped.
                    if (ret != null && ret.ToString() != "-1")
                    {
                        return f;
                    }
                }
                return 0;
            }

            ///<summary>请求指定Frame</summary>
            ///<param name="tabId">Tab ID</param>
            ///<param name="frameId">Frame Id</param>
            ///<param name="method">脚本方法</param>
            ///<param name="param">参数</param>
            ///<param name="frameIndex">Frame ID</param>
            static public JSResponse RequestOnFrame(int tabId, long frameId, string method, string param = "{}",int frameIndex=0)
            {
                // Runs rpa.handle(method, param) in one frame and picks a branch by searching the
                // serialized reply text. A reply containing "result" is returned directly. The
                // not-found text makes it retry in the child frames. A "next" reply hops to
                // another frame by URL. Anything else becomes code 1001.
                BrowserLog.Write("RequestOnFrame Param", new { tabId, frameId, frameIndex, method, param} );
                var tabWindow = BrowserIPC.Browser.GetTabWindow(tabId);
                JObject pJson = param.ParseJObject();
                // frameId is added only when the caller did not supply one, so an explicit value
                // in param wins; frameIndex 0 becomes the JSON number 0.
                if(!pJson.ContainsKey("frameId")) pJson.Add("frameId", JToken.Parse( frameIndex.ToString() ));
                // A frame id of 0 stands for the main frame, whose real identifier is looked up
                // here.
                if (frameId == 0) frameId = tabWindow.WebBrowser.GetBrowser().MainFrame.Identifier;

                // The method name is placed inside single quotes and the JSON object follows as
                // the second argument, e.g. rpa.handle('click',{"tabId":1,...}).
                string script = string.Format("rpa.handle('{0}',{1})", method, pJson);
                BrowserLog.Write("RequestOnFrame Script", script);
                var scriptFrame = tabWindow.WebBrowser.GetBrowser().GetFrame(frameId);
                // Reinjects the rpa script into this frame if it is missing, before the call that
                // depends on it.
                CheckInjectState(scriptFrame);
                // The first .Result waits for the evaluation to finish; the second is the returned
                // JavaScript value, which is null when the script did not produce one.
                var r = scriptFrame.EvaluateScriptAsync(script,"about:blank").Result.Result;

                var response = JsonConvert.SerializeObject(r);
                BrowserLog.Write("RequestOnFrame Result", response);
                // The branches are tested in this order on the whole JSON text, so a reply that
                // mentions "result" anywhere is treated as success even if it also contains the
                // not-found text or "next".
                if (response.Contains("result"))
                {
                    return JsonConvert.DeserializeObject<JSResponse>(response);
                }
                else if (response.Contains("未找到元素"))
                {
                    // Fallback for the not-found case: the same script is sent to each frame
                    // except the main one, and the first reply containing "result" is returned; if
                    // none does, the caller gets code 1001 with the not-found text.
                    var frames = tabWindow.WebBrowser.GetBrowser().GetFrameIdentifiers();
                    foreach (var frame in frames)
                    {
                        if (frame == tabWindow.WebBrowser.GetBrowser().MainFrame.Identifier) continue;
                        var child = tabWindow.WebBrowser.GetBrowser().GetFrame(frame);
                        var r2 = child.EvaluateScriptAsync(script, "about:blank").Result.Result;

                        var response2 = JsonConvert.SerializeObject(r2);
                        BrowserLog.Write("___RequestOnFrame Result", response2);
                        if (response2.Contains("result"))
                        {
                            return JsonConvert.DeserializeObject<JSResponse>(response2);
                        }
                    }

                    return new JSResponse { code = 1001, result = "未找到元素" };
                }
                else if (response.Contains("next"))
                {
                    try
                    {
                        // A cross-domain reply names the next frame by URL in next.frameIndex and
                        // carries the parameters to resend there. The recursive call runs inside
                        // this try, so an exception from a deeper hop gets one more "CrossError:"
                        // prefix per hop.
                        var nextJson = JsonConvert.DeserializeObject<JSResponse_CrossDomain>(response);
                        Frame next = nextJson.next;

                        var frames = tabWindow.WebBrowser.GetBrowser().GetFrameIdentifiers();
                        foreach (var frame in frames)
                        {
                            var child = tabWindow.WebBrowser.GetBrowser().GetFrame(frame);
                            if (child.Url.Equals(next.frameIndex))
                            {
                                BrowserLog.Write("Next Frame", new { frames, next = child.Identifier });
                                // The recursion passes the matched frame's real identifier and
                                // frameIndex 0, and the new param replaces the original one.
                                return RequestOnFrame(tabId, child.Identifier, method, JsonConvert.SerializeObject(next.param),0);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        BrowserLog.Write("CrossError", ex.Message);
                        throw new Exception("CrossError:" + ex.Message);
                    }
                    // Reached when no frame URL equals next.frameIndex; this throw is outside the
                    // try, so it is not wrapped with the CrossError prefix.
                    throw new Exception("Cannot call next frame");
                }
                else
                {
                    return new JSResponse { code = 1001, result = "unknow error!" };
                }
            }

            /// <summary>
            /// Probes the frame with typeof(rpa)==='object'; the boxed boolean prints as "True"
            /// only when the script object exists, and any other answer triggers injection of
            /// CommonUtil.GetInjectJS().
            /// </summary>
            private static void CheckInjectState(IFrame scriptFrame)
            {
                string script = "return (function() { return typeof(rpa)==='object'; })();";
                var rett = scriptFrame.EvaluateScriptAsPromiseAsync(script).Result.Result;
                if (rett.ToString() != "True")
                {
                    //fix bug:网页刚启动时对Frame的脚本注入无效,所以查询不到元素信息
                    //https://github.com/cefsharp/CefSharp/issues/1134
                    //https://github.com/cefsharp/CefSharp/issues/1507
                    scriptFrame.ExecuteJavaScriptAsync(CommonUtil.GetInjectJS(), "about:blank");
                }
            }

            /// <summary>
            /// Unlike RequestOnFrame, a non-zero frameId here is a position in the frame identifier
            /// list, not an identifier, e.g. 2 selects the third identifier; 0 selects the main
            /// frame. The script's value is returned with code 0 whatever it is.
            /// </summary>
            static public JSResponse ExecuteJs(int tabId, long frameId, string code)
            {
                var tabWindow = BrowserIPC.Browser.GetTabWindow(tabId);
                frameId = frameId != 0 ? tabWindow.WebBrowser.GetBrowser().GetFrameIdentifiers()[(int)frameId] : tabWindow.WebBrowser.GetBrowser().MainFrame.Identifier;
                var r = tabWindow.WebBrowser.GetBrowser().GetFrame(frameId).EvaluateScriptAsync(code,"about:blank");
                
                return new JSResponse() { code = 0, result = r.Result.Result };
            }
        }

        /// <summary>
        /// Window and tab operations on the shared browser form. Tab ids come from each tab's
        /// Content.Tag, which is parsed as an int.
        /// </summary>
        public class Browser : MarshalByRefObject, IBrowser
        {
            public void Maximized()
            {
                BrowserIPC.Browser.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            }

            public void Minimized()
            {
                BrowserIPC.Browser.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }

            /// <summary>
            /// Returns the first active tab's id. Any exception, including no active tab (the log
            /// call reads tab.Content before the null check) or a non-numeric Tag, is logged and
            /// becomes 0.
            /// </summary>
            public int GetActiveTab()
            {
                try
                {
                    var tab = BrowserIPC.Browser.Tabs.Find(t => t.Active);
                    BrowserLog.Write("GetActiveTab", tab.Content.Tag.ToString());
                    return tab != null ? int.Parse(tab.Content.Tag.ToString()) : 0;
                }
                catch (Exception ex)
                {
                    BrowserLog.Write("GetActiveTab Error", ex.Message);
                    return 0;
                }
            }

            /// <summary>
            /// A non-empty title takes precedence. It is matched exactly against the caption, and
            /// if no caption matches the result is 0, without trying the url. Otherwise the url
            /// must equal the tab's HWeb.url exactly.
            /// </summary>
            public int GetActiveTabByTitleOrUrl(string title, string url)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    var tab = BrowserIPC.Browser.Tabs.Where(t => t.Caption.Equals(title)).FirstOrDefault();
                    return tab != null ? int.Parse(tab.Content.Tag.ToString()) : 0;
                }
                if (string.IsNullOrEmpty(url)) return 0;

                var tabWindow = BrowserIPC.Browser.Tabs.Where(t => (t.Content as TabWindow).HWeb.url.Equals(url)).FirstOrDefault();
                return tabWindow != null ? int.Parse(tabWindow.Content.Tag.ToString()) : 0;
            }

            public string GetActiveTabsId()
            {
                List<int> tabIds = new List<int>();
                // Produces a JSON array of every tab's id in tab order, e.g. [1,2,5].
                BrowserIPC.Browser.Tabs.ForEach(tab => tabIds.Add(int.Parse(tab.Content.Tag.ToString())));
                return JsonConvert.SerializeObject(tabIds);
            }

            public int NewTab(string title, string url)
            {
                var tabWindow = BrowserIPC.Browser.NewTab(title, url);
                return tabWindow.HWeb.id;
            }

            /// <summary>
            /// These three return null, or the JSON text "null" for GetTabDetail, when no tab has
            /// the given id.
            /// </summary>
            public string GetTitle(int tabId) { return BrowserIPC.Browser.GetTabWindow(tabId)?.Text; }

            public string GetUrl(int tabId) { return BrowserIPC.Browser.GetTabWindow(tabId)?.HWeb.url; }

            public string GetTabDetail(int tabId) { return JsonConvert.SerializeObject(BrowserIPC.Browser.GetTabWindow(tabId)?.HWeb); }


            #region 交互
            public void CloseAll()
            {
                BrowserIPC.Browser.Close();
            }
            public string Query(string param) { return BrowserIPC.Response(BrowserIPC.Browser.GetTabWindow()?.HWeb); }

            public string GetTab(string param) { return BrowserIPC.Response(BrowserIPC.Browser.GetTabWindow(param)?.HWeb); }

            /// <summary>
            /// param is not read; the tab comes from the parameterless GetTabWindow.
            /// </summary>
            public string Stop(string param)
            {
                BrowserIPC.Browser.GetTabWindow()?.WebBrowser.GetBrowser().StopLoad();
                return BrowserIPC.Response();
            }

            /// <summary>
            /// When a parent element id is given, the query runs in that element's frame and the
            /// frame chain is passed to the script as frameTree. The script returns an array of
            /// matches; only the first is kept, e.g. [a,b] yields a, and an empty array yields an
            /// empty response.
            /// </summary>
            public string QueryCssSlector(string param)
            {
                var pJson = param.ParseJObject();
                string parent = pJson.Value<string>("parent");
                long frameId = 0;
                if (!string.IsNullOrEmpty(parent))
                {
                    var p = parent.ParseUniqueId();
                    frameId = p.TargetFrame;
                    pJson.Add("frameTree", JToken.Parse(JsonConvert.SerializeObject( p.FrameIds )));
                }

                var response = Background.RequestOnFrame(pJson.Value<int>("tabId"), frameId, "queryCSSSelector", pJson.ToString());
                var tmp = JToken.Parse(response.result.ToString()).ToList();
                if (tmp.Count <= 0) return BrowserIPC.Response();
                response.result = tmp.First();
                return BrowserIPC.Response(response);
            }

            public string GetScroll(string param)
            {
                // These start in the main frame (0); RequestOnFrame may move to another frame if
                // the script replies with "next".
                return BrowserIPC.Response(Background.RequestOnFrame(param.ParseElement().Item1, 0, "getScroll", param));
            }

            public string Scroll(string param)
            {
                return BrowserIPC.Response(Background.RequestOnFrame(param.ParseElement().Item1, 0, "scroll", param));
            }

            public string Search(string param)
            {
                return BrowserIPC.Response("下载组件暂时未实现");
            }

            public string DownloadUrl(string param)
            {
                return BrowserIPC.Response("下载组件暂时未实现");
            }
            #endregion

            #region 调试
            public void ResetTrace(string param)
            {
            }

            public string GetTraceItems(string param)
            {
                return BrowserIPC.Response("下载组件暂时未实现");
            }

            public void RemoveCookie(string param)
            {

            }
            #endregion

            #region 浏览器/会话

            public string GetCookies(string param)
            {
                return null;
            }

            public void Navigate(string param)
            {
                // param must be JSON with tabId and url; Load starts navigation and returns
                // without waiting for it to finish.
                var pJson = param.ParseJObject();

                var tabWindow = BrowserIPC.Browser.GetTabWindow(pJson.Value<int>("tabId"));
                tabWindow.WebBrowser.Load(pJson.Value<string>("url"));
            }

            public void Close(string param)
            {
                BrowserIPC.Browser.Close(param);
            }

            public void GoBack(string param)
            {
                BrowserLog.Write("GoBack", param);
                var tabWindow = BrowserIPC.Browser.GetTabWindow(param);
                // Without history the call returns silently instead of failing; GoForward below
                // does the same.
                if (!tabWindow.WebBrowser.CanGoBack) return;
                tabWindow.WebBrowser.Back();
            }

            public void GoForward(string param)
            {
                var tabWindow = BrowserIPC.Browser.GetTabWindow(param);
                if (!tabWindow.WebBrowser.CanGoForward) return;
                tabWindow.WebBrowser.Forward();
            }

            public void Reload(string param)
            {
                BrowserIPC.Browser.GetTabWindow(param).WebBrowser.Reload();
            }

            /// <summary>
            /// Any exception from activating the tab is reported as the text "False" rather than
            /// thrown to the caller.
            /// </summary>
            public string Active(string param)
            {
                try
                {
                    BrowserIPC.Browser.ActiveTab(param);
                    return (BrowserIPC.Response("True"));
                }
                catch (Exception ex)
                {
                    return (BrowserIPC.Response("False"));
                }
            }


            #endregion



            #region 脚本
            /// <summary>
            /// Identifies the serving process as name(pid)-Browser, e.g. proc(1234)-Browser.
            /// </summary>
            public string Ping()
            {
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName + "(" + System.Diagnostics.Process.GetCurrentProcess().Id + ")-Browser";
            }

            public string GetAllTab()
            {
                var arrTabs = new List<CYVARO.ZExplorer.Models.HWeb>();
                // Collects the HWeb model of every tab, in tab order, and returns them as one
                // response.
                BrowserIPC.Browser.Tabs.ForEach(tab => arrTabs.Add((tab.Content as TabWindow).HWeb));
                BrowserLog.Write("GetAllTab", arrTabs);
                return BrowserIPC.Response(arrTabs);
            }

            public string GetDocumentPoint()
            {
                return BrowserIPC.GetDocumentPoint();
            }

            #endregion
        }

        /// <summary>
        /// Element operations. Most methods parse tabId and elementId into a UniqueId and pass its
        /// TabId, its TargetFrame and a handler name to Background.RequestOnFrame.
        /// </summary>
        public class BrowserDom : System.MarshalByRefObject, IBrowserDom
        {
            /// <summary>
            /// Builds a selector for an element and puts a tab descriptor at the front of it. A
            /// positive TargetFrame is replaced by the real identifier of the frame that claims the
            /// element; otherwise the main frame is used.
            /// </summary>
            public string BuildSelector(string param)
            {
                UniqueId id = param.ParseUniqueId();
                CYVARO.ZExplorer.TabWindow tabWindow = BrowserIPC.Browser.GetTabWindow(id.TabId);

                if (id.TargetFrame > 0)
                {
                    //计算跨域Frame
                    long frameId = Background.GetFrameUrl(tabWindow, id.Raw);
                    BrowserLog.Write("Frame", frameId);
                    if (frameId == 0)
                    {
                        return BrowserIPC.Response(new JSResponse { code = 1001, result = "未找到元素" });
                    }
                    id.TargetFrame = frameId;
                }
                else
                {
                    id.TargetFrame = 0;
                }
                var hWeb = tabWindow.HWeb;
                var response = Background.RequestOnFrame(id.TabId, id.TargetFrame, "buildSelector", param);
                BrowserLog.Write("buildSelector", response);
                if ("未找到元素".Equals(response.result)) return BrowserIPC.Response(response);
                // The result text is parsed twice so that both a JSON array and a JSON string
                // holding array text end up as a JArray.
                JArray arr = JArray.Parse(JsonConvert.DeserializeObject(response.result.ToString()).ToString());
                // The tab descriptor is {name:"tab", props:[title, url]}, both with the like
                // pattern; the title is marked accurate and the url is not.
                var d = new { name = "tab", props = new List<Props>() };
                Props pt = new Props { Name = "title", Value = hWeb.title, Pattern = Pattern.like.GetPatternAttribute(), Accurate = "true" };
                Props pu = new Props { Name = "url", Value = hWeb.url, Pattern = Pattern.like.GetPatternAttribute(), Accurate = "false" };
                d.props.Add(pt);
                d.props.Add(pu);
                string tabJson = JsonConvert.SerializeObject(d);
                // The serialize and deserialize round trip turns the anonymous object into a
                // JToken that can be inserted at the front of the array.
                object p = JsonConvert.DeserializeObject(tabJson);
                arr.AddFirst(p);
                response.result = arr;
                return BrowserIPC.Response(response);
            }

            public void Click(string param)
            {
                var id = param.ParseUniqueId();
                // The reply is discarded, so a not-found element is not reported to the caller,
                // but exceptions from a cross-domain hop still propagate.
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "click", param);
            }

            public void DoubleClick(string param)
            {
                var id = param.ParseUniqueId();
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "dblclick", param);
            }

            public string ElementBounding(string param)
            {
                JObject pJson = param.ParseJObject();
                var id = param.ParseUniqueId();

                // JObject.Add throws if the request already has a rects or frameIndex property.
                pJson.Add("rects", JToken.Parse("[]"));
                pJson.Add("frameIndex", JToken.Parse("0"));

                var tabWindow = BrowserIPC.Browser.GetTabWindow(id.TabId);
                var frames = tabWindow.WebBrowser.GetBrowser().GetFrameIdentifiers();

                // Each frame is asked in turn, and the first result that is neither an error nor
                // the not-found answer wins. Its page
                // coordinates are converted to screen coordinates relative to the browser control.
                foreach (var f in frames)
                {
                    var frame = tabWindow.WebBrowser.GetBrowser().GetFrame(f);

                    var r = Background.RequestOnFrame(id.TabId, f, "getElementBounding", pJson.ToString());
                    BrowserLog.Write("ElementBounding", r.result);
                    if (r.result.ToString().Contains("error") || r.result.ToString() == "未找到元素")
                    {
                        continue;
                    }

                    var data = JObject.Parse(r.result.ToString());
                    // The element's page position is converted to screen coordinates of the
                    // browser control. For example, left 10 and top 20 on a control whose origin
                    // is at screen (100,200) give left 110 and top 220.
                    var p = tabWindow.WebBrowser.PointToScreen(new System.Drawing.Point(data.Value<int>("left"), data.Value<int>("top")));

                    r.result = JObject.Parse("{\"left\":" + p.X + ", \"top\":" + p.Y + ", \"height\":" + data.Value<int>("height") + ", \"width\":" + data.Value<int>("width") + "}");
                    return BrowserIPC.Response(r);
                }

                // Reached when every frame answered with an error or the not-found text.
                return BrowserIPC.Response("元素查找失败");
            }

            public string ElementFromPoint(string param)
            {
                var p = param.ParseJObject();
                int tabId = p.Value<int>("tabId");
                int x = p.Value<int>("x");
                int y = p.Value<int>("y");
                var tabWindow = BrowserIPC.Browser.GetTabWindow(tabId);
                var point = new System.Drawing.Point(x, y);
                // Screen coordinates become control-relative ones before being sent to the main
                // frame. For example, screen (500,300) on a control at (100,200) becomes
                // (400,100).
                var pp = tabWindow.WebBrowser.PointToClient(point);
                var s = new { tabId, x = pp.X, y = pp.Y, containers = JToken.Parse("[]") };
                JSResponse response = Background.RequestOnFrame(tabId, 0, "elementFromPoint", JToken.FromObject(s).ToString());
                return BrowserIPC.Response(response);
            }

            public string ExecuteScript(string param)
            {
                var tmp = param.ParseElement();
                var code = param.ParseJObject().Value<string>("code");
                // Without an elementId the code runs in the main frame. Otherwise TargetFrame is
                // used, which ExecuteJs treats as a position in the frame list.
                if (string.IsNullOrEmpty(tmp.Item2)) return BrowserIPC.Response(Background.ExecuteJs(tmp.Item1, 0, code));

                UniqueId id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.ExecuteJs(id.TabId, id.TargetFrame, code));
            }


            public void Focus(string param)
            {
                // The browser control of the tab from the parameterless GetTabWindow receives
                // focus first; then the script focuses the element itself.
                BrowserIPC.Browser.GetTabWindow().WebBrowser.Focus();
                var id = param.ParseUniqueId();
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "focus", param);
            }

            public string GetAttribute(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getAttribute", param));
            }

            public string GetCheckStatus(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getCheckStatus", param));
            }

            public string GetChildren(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getChildren", param));
            }

            public string GetHtml(string param)
            {
                var id = param.ParseElement();
                var tabWindow = BrowserIPC.Browser.GetTabWindow(id.Item1);

                // Blocks until the main frame's source is fetched and returns it raw, not wrapped
                // by BrowserIPC.Response as the other methods are.
                var r = tabWindow.WebBrowser.GetSourceAsync().Result;
                return r;
            }

            public string GetProperty(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getProperty", param));
            }

            public string GetSelectOption(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getSelectOption", param));
            }

            public string GetSelectOptions(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getSelectOptions", param));
            }

            public string GetText(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "getText", param));
            }

            public void Input(string param)
            {
                var id = param.ParseUniqueId();
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "input", param);
            }

            public string IsDisplayed(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "isDisplayed", param));
            }

            public string IsEditable(string v, string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "isEditable", param));
            }

            public string Ping()
            {
                // Unlike Browser.Ping, this identifies the process by name only, with a
                // -BrowserDom suffix.
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName + "-BrowserDom";
            }

            public string QuerySelector(string param)
            {
                // Always starts in the main frame. Of the match array, only the first item is kept
                // and reparsed from its text; an empty array yields an empty response.
                JSResponse response = Background.RequestOnFrame(param.ParseElement().Item1, 0, "querySelector", param);
                var tmp = JToken.Parse(response.result.ToString());
                if (tmp.ToList().Count <= 0) return BrowserIPC.Response();
                response.result = JToken.Parse(tmp.ToList().First().ToString());
                return BrowserIPC.Response(response);
            }

            public void RightClick(string param)
            {
                var id = param.ParseUniqueId();
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "rclick", param);
            }

            public void ScrollIntoViewIfNeeded(string param)
            {
                var id = param.ParseUniqueId();
                Background.RequestOnFrame(id.TabId, id.TargetFrame, "scrollIntoViewIfNeeded", param);
            }

            public string SetAttribute(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "setAttribute", param));
            }

            public string SetCheckStatus(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "setCheckStatus", param));
            }

            public string SetSelectOptions(string param)
            {
                var id = param.ParseUniqueId();
                return BrowserIPC.Response(Background.RequestOnFrame(id.TabId, id.TargetFrame, "setSelectOptions", param));
            }
        }
    }
}
