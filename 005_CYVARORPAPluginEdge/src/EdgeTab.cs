/*
 * Drives one Edge browser tab by sending named JSON commands such as "tabs.get" or "cookies.set"
 * over an IBrowserConnection and reading each reply's Result.Content. Most methods wrap a single
 * message for navigation, scripts, cookies, downloads or selector queries. StartCapture and
 * StartConfig send a start message and then a close message, and treat a
 * {"method":"fail","payload":[...]} reply specially. Screen geometry comes from a static location
 * rectangle that the GetMousePosition overloads fill through Win32 window lookups;
 * ElementFormPoint and BuildElementBounding read it, so one of those overloads has to run first,
 * and every EdgeTab shares that value. The selector helpers reshape selector JSON before sending
 * it, and the two similar-selector methods merge two recorded selectors into one that keeps only
 * the properties they agree on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.Plugin.Core.Commons;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// Per-instance state is only the tab id, the connection, the last computed element rectangle
    /// and the last point given to GetElementBounding; EdgeTabs and EdgeElement reuse the same
    /// connection.
    /// </summary>
    internal class EdgeTab
    {
        /// <summary>
        /// Sent as "tabId" in tab and element messages; Close can target another id passed as an
        /// argument instead.
        /// </summary>
        private readonly int tabId;
        /// <summary>
        /// Every command in this class goes through this connection, so all tabs built by EdgeTabs
        /// talk over the same channel.
        /// </summary>
        private readonly IBrowserConnection conn;
        /// <summary>
        /// Overwritten field by field by BuildElementBounding and BuildRelativeElementBounding, so
        /// BoundingRectangle reflects whichever of them ran last.
        /// </summary>
        private Rectangle boundingRectangle;
        /// <summary>
        /// Static, so it is shared by all tabs: the GetMousePosition overloads write it and
        /// ElementFormPoint and BuildElementBounding read it as the window origin.
        /// </summary>
        private static Rectangle location;
        /// <summary>
        /// Holds the point most recently passed to GetElementBounding.
        /// </summary>
        private Point _point;
        public int TabId { get { return tabId; } set { var _ = tabId; } }
        public IBrowserConnection Connection { get { return conn; } set { var _ = conn; } }
        public Rectangle BoundingRectangle { get { return boundingRectangle; }  }

        /// <summary>
        /// Stores the id and connection; no message is sent until a method is called.
        /// </summary>
        public EdgeTab(int tabId, IBrowserConnection conn)
        {
            this.tabId = tabId;
            this.conn = conn;
        }

        //开启取证模式
        public string StartCapture(string info)
        {
            try
            {
                // info must be JSON object text; JObject.Parse throws a JsonReaderException for
                // anything else, and since that is not an EdgeException it leaves this method
                // without being wrapped.
                JObject obj = JObject.Parse(info);
                // Only this reply is interpreted below; it is read after closeStart has also been
                // sent.
                var pipeResponse = this.conn.Send("dataCapture.startCapture", new JObject
                {
                    {"info", obj }
                }, 5000);
                // Pauses 200 ms before sending closeStart, whose reply is discarded.
                Thread.Sleep(200);
                this.conn.Send("dataCapture.closeStart", new JObject(), 5000);
                JToken reslut = null; 
                try
                {
                    // A reply that is not valid JSON is logged with its raw content and rethrown
                    // as a general exception.
                    reslut = JToken.Parse(pipeResponse.Result.Content.ToString());
                }
                catch (Exception e)
                {
                    CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace("数据返回错误:" + pipeResponse.Result.Content.ToString());
                    throw new Exception("数据返回错误");
                }
                if (reslut!=null)
                {
                    // Only an object reply can carry the "method" property.
                    if (reslut is JObject && ((JObject)reslut).ContainsKey("method"))
                    {
                        // A fail reply is not thrown here: its first payload entry is returned as
                        // the result text. Example: {"method":"fail","payload":["no tab"]} returns
                        // no tab.
                        if (reslut.Value<string>("method")== "fail")
                        {
                            var mm = reslut.Value<JArray>("payload");
                            if (mm.Count()>0)
                            {
                                return mm[0].ToString();
                            }
                            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace(string.Format("数据返回错误:{0}", mm));
                            throw new RPAException(eErrorMessageType.Hook_BrowserAddin_SendCMDErrorOrTimeout, mm[0].ToString());
                        }

                    }
                    // Any other parsed reply, including an array or an object without "method", is
                    // returned as the raw content text, not reformatted.
                    return pipeResponse.Result.Content.ToString();
                }
               
            }
            catch (EdgeException e)
            {
                // Only EdgeException is converted to RPAException here; other exceptions,
                // including the one thrown for unparsable replies, pass through unchanged.
                throw new RPAException(eErrorMessageType.ClassPropertyInvalid, eComponentType.Browser_Addins_Plugin_Chrome, e);
            }
            return null;
        }
        //开启数据配置
        public string StartConfig(string config)
        {
           
            // A null or empty config is sent as an empty JSON object; otherwise it must be JSON
            // object text or JObject.Parse throws.
            JObject confg = null; 
            if(!string.IsNullOrEmpty(config))
            {
                confg = JObject.Parse(config);
            }
            else
            {
                confg = new JObject();
            }
                // Same start-then-close sequence as StartCapture, here with
                // "dataCapture.startConfig" followed by "dataCapture.closeConfig".
                var pipeResponse = this.conn.Send("dataCapture.startConfig", new JObject
                {

                    {"config", confg}
                }, 5000);
            Thread.Sleep(200);
            this.conn.Send("dataCapture.closeConfig", new JObject(), 5000);

            // A reply without content falls through and returns null.
            if (pipeResponse.Result.Content != null)
            {
                JObject data = null;
                try
                {
                    // Unlike StartCapture, the reply must be an object; an array reply fails here,
                    // is logged and is rethrown as a general exception.
                    data = JObject.Parse(pipeResponse.Result.Content.ToString());
                }
                catch (Exception e)
                {
                    CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace("数据返回错误:" + pipeResponse.Result.Content.ToString());
                    throw new Exception("数据返回错误");
                }
                if (data!=null)
                {
                    if (data.ContainsKey("method"))
                    {
                        // As in StartCapture, a fail reply returns its first payload entry as
                        // text.
                        if (data.Value<string>("method")== "fail")
                        {
                            var mm = data.Value<JArray>("payload");
                            if (mm.Count()>0)
                            {
                                return mm[0].ToString();
                            }
                            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace(string.Format("数据返回错误:{0}", mm));
                            throw new RPAException(eErrorMessageType.Hook_BrowserAddin_SendCMDErrorOrTimeout, mm[0].ToString());
                        }
                      
                    }
                    // Returns the parsed object re-serialized by JObject.ToString, which is
                    // indented, not the raw reply text.
                    return data.ToString();
                }
                
            }
            return null;
        }

        /// <summary>
        /// Sends the code for this tab and ignores the reply.
        /// </summary>
        public void InJectScript(string inject)
        {
            this.conn.Send("dataCapture.initInjectScript", new JObject
            {
                {"tabId", tabId},
                {"code", inject }
            }, 5000);
        }

        public bool IsExecutorJavaScript()
        {
            // Asks the extension about the "#executorFlag" marker in this tab.
            var data = this.conn.Send("dataCapture.isExecutorJavaScript", new JObject()
            {
                {"tabId",tabId },
                {"executor", "#executorFlag" }
            }, 5000);
            // A reply without content counts as false; otherwise the content is converted to bool.
            return data.Result.Content == null ? false : Convert.ToBoolean(data.Result.Content);
        }

       

        /// <summary>
        /// True only when the tab's "status" field equals "complete"; any other status returns
        /// false.
        /// </summary>
        public bool IsLoaded()
        {
            try
            {
                if (GetTabDetail("status") == "complete")
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a send error or a reply without status, is logged and
                // reported as not loaded, not thrown.
                NLogger.Default.Error(e.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Polls IsLoaded until it succeeds or the timeout in milliseconds passes, returning
        /// whether the tab finished loading.
        /// </summary>
        public bool Wait(int timeout = 10000)
        {
            var sw = new Stopwatch();
            sw.Start();
            // With the default 10000, and each pass taking 200 ms plus one tabs.get round trip,
            // the tab is checked at most about 50 times.
            while (sw.ElapsedMilliseconds <= timeout)
            {
                // The sleep comes before the check, so even an already loaded tab takes at least
                // 200 ms; a timeout of 0 still allows one pass.
                Thread.Sleep(200);
                if (IsLoaded())
                {
                    sw.Stop();
                    return true;
                }
            }
            sw.Stop();
            return false;
        }

        /// <summary>
        /// With a field name, returns only that property of the tab info as a string (null if it is
        /// absent); without one, returns the whole tab info JSON.
        /// </summary>
        public string GetTabDetail(string value = null)
        {
            var data = conn.Send("tabs.get", new JObject
            {
                {"tabId", this.tabId}
            }, 5000);
            if (!string.IsNullOrEmpty(value))
            {
                return data.Result.Content.Value<string>(value); ;
            }
            return data.Result.Content.ToString();

        }

        /// <summary>
        /// Sends "tabs.query" and then returns a new EdgeTab with the same id and connection as
        /// this one.
        /// </summary>
        public EdgeTab EdgeTabs()
        {
            var pipeResponse = conn.Send("tabs.query", new JObject()
            {
            }, 5000);

            return new EdgeTab(tabId, conn);
        }

        /// <summary>
        /// Returns the reply content as text; a reply with no content throws a
        /// NullReferenceException here.
        /// </summary>
        public string Stop()
        {
            var response = conn.Send("tabs.stop", new JObject
            {
                {"tabId", tabId}
            }, 5000);
            return response.Result.Content.ToString();
        }

        public string GetDocument()
        {
            var res = conn.Send("tabs.getDocument", new JObject
            {
                {"tabId", tabId}
            }, 5000);
            return res.Result.Content.ToString();
        }

        /// <summary>
        /// Rewrites a recorded selector path into the form GetAllSelectorJson expects, then queries
        /// this tab with it. The items come first, with their CSS and text fields removed, followed
        /// by a final "document" entry that carries those fields.
        /// </summary>
        public string QueryCssSelector(string selector, int index = 0, string parent = null)
        {
            // The selector must deserialize to a sequence of JSON objects; the JProperty cast
            // below throws if an item holds anything else.
            JToken selectorJson = (JToken)JsonHelper.JsonDesByNewtonJson(selector);
            string cssSelector = string.Empty;
            string outertext = string.Empty;
            JArray arr = new JArray ();
            foreach (var item in selectorJson)
            {
                // Items with neither cssSelector nor cssSelectorEx are skipped when their tagName
                // is missing or empty; items without CSS but with a tagName are kept.
                if(item.Value<string>("cssSelector")==null && item.Value<string>("cssSelectorEx") ==null)
                {
                    if (string.IsNullOrEmpty(item.Value<string>("tagName")?.ToString()))
                    continue;
                }
                var obj = new JObject();

                // cssSelector and cssSelectorEx share one variable, as do outertext and
                // outertextEx, and both variables persist across items. The last such value seen
                // in the whole path wins, and only it reaches the final entry.
                foreach (JToken jToken in item)
                {
                    var props = (JProperty)jToken;
                    if (props.Name == "cssSelector")
                    {
                        cssSelector = props.Value.ToString();
                    }else if (props.Name == "cssSelectorEx")
                    {
                        cssSelector = props.Value.ToString();
                    }
                    else if (props.Name == "outertext")
                    {
                        outertext = props.Value.ToString();
                    }
                    else if (props.Name == "outertextEx")
                    {
                        outertext = props.Value.ToString();
                    }
                    else
                    {
                        
                        // Every other property, such as tagName, is copied into the item's entry.
                        obj.Add(props.Name,props.Value);
                    }
                }
                arr.Add(obj);
            }
            // Example: items
            // [{tagName:"div",cssSelector:"#a"},{tagName:"span",cssSelector:"b",outertext:"x"}]
            // become
            // [{tagName:"div"},{tagName:"span"},{tagName:"document",cssSelector:"b",outertext:"x"}].
            var obj1 = new JObject();
            obj1.Add("tagName", "document");
            obj1.Add("cssSelector", cssSelector);
            // outertext is added only when non-empty, but cssSelector is always added, even as an
            // empty string.
            if (!string.IsNullOrEmpty(outertext))
            {
                obj1.Add("outertext", outertext);
            }
            
            arr.Add(obj1);
            // Converts using "equal" matching only; unlike QuerySelectorAllOld there is no retry
            // with "regular".
            JToken selector2 = BrowserSelectorItem.GetAllSelectorJson(arr.ToString(), "Edge", "equal");

            var res = conn.Send("tabs.queryCSSSelector", new JObject
            {
                {"tabId", tabId},
                {"selector", selector2 },
                {"index", index },
                {"parent",parent }
            }, 5000);
            return res.Result.Content.ToString();
        }

        /// <summary>
        /// Sends the same "tabs.executeScript" message as ExecuteScript and returns the reply
        /// content as text.
        /// </summary>
        public string Executejs(string scriptCode)
        {
            var data = conn.Send("tabs.executeScript", new JObject
            {
                {"tabId", tabId},
                {"code", scriptCode}
            }, 5000);
            return data.Result.Content.ToString();
        }

        /// <summary>
        /// direction and value are passed to the extension unchanged; this method does no
        /// validation.
        /// </summary>
        public string Scroll(string direction, int value)
        {
            var res = conn.Send("tabs.scroll", new JObject {
                {"tabId", tabId},
                {"direction", direction},
                {"value", value}
            }, 5000);
            return res.Result.Content.ToString();
        }

        /// <summary>
        /// Returns the extension's reply for the given direction as text.
        /// </summary>
        public string GetScroll(string direction)
        {
            var res = conn.Send("tabs.getScroll", new JObject
            {
                {"tabId", tabId},
                {"direction", direction}
            }, 5000);
            return res.Result.Content.ToString();
        }

        public string ExecuteScript(string code)
        {
            var res= conn.Send("tabs.executeScript", new JObject{
                {"tabId", tabId},
                {"code", code}
            }, 5000);
            return res.Result.Content.ToString();
        }

        /// <summary>
        /// Searches downloads by state "in_progress"; the message carries no tabId, so the result
        /// is not limited to this tab.
        /// </summary>
        public JToken Downloading()
        {
            var res= conn.Send("downloads.search", new JObject{
                {"state", "in_progress"}
            }, 5000);
            return res.Result.Content;
        }

        /// <summary>
        /// Looks a download up by its id and returns the reply token as is, which may be null.
        /// </summary>
        public JToken DownLoadSearch(int id)
        {
            var res = conn.Send("downloads.search", new JObject{
                {"id", id}
            }, 5000);
            return res.Result.Content;
        }

        /// <summary>
        /// Asks the extension to download the given URL; the message carries no tabId.
        /// </summary>
        public string DownLoadUrl(string url)
        {
            var res = conn.Send("downloads.downloadUrl", new JObject{
                {"url", url}
            }, 5000);
            return res.Result.Content.ToString();
        }

        /// <summary>
        /// value must be JSON object text; the url is added to it, and JObject.Add throws if that
        /// object already has a "url" property.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            JObject obj = (JObject)JsonHelper.JsonDesByNewtonJson(value);
            obj.Add("url", url);
            conn.Send("cookies.set", obj, 5000);
        }

        /// <summary>
        /// Null arguments are still sent as keys with null values, and the message carries no
        /// tabId.
        /// </summary>
        public void RemoveCookie(string url = null, string name = null)
        {
            conn.Send("cookies.remove", new JObject()
            {
                {"url", url},
                {"name", name}
            }, 5000);
        }

        /// <summary>
        /// Any of url, name and domain may be null; all three keys are always sent, and the
        /// matching cookies are returned as text.
        /// </summary>
        public string GetCookies(string url = null, string name = null, string domain = null)
        {
            var data = conn.Send("cookies.getAll", new JObject()
            {
                {"url", url},
                {"name", name},
                {"domain", domain}
            }, 5000);
            return data.Result.Content.ToString();
        }

        /// <summary>
        /// Navigates this tab to the URL; the reply is not read.
        /// </summary>
        public void Navigate(string url)
        {
            conn.Send("tabs.navigate", new JObject
            {
                {"tabId", this.tabId},
                {"url", url}
            }, 5000);
        }

        /// <summary>
        /// The parameter shadows the field: 0, the default, closes this tab, and any other value
        /// closes that tab id instead.
        /// </summary>
        public void Close(int tabId=0)
        {
            if (tabId!=0)
            {
                conn.Send("tabs.close", new JObject
              {
                {"tabId", tabId}
              }, 5000);
              return;
            }
            conn.Send("tabs.close",new JObject
            {
                {"tabId", this.tabId}
            }, 5000);
        }

        public void GoBack()
        {
            conn.Send("tabs.goBack", new JObject{
                {"tabId", this.tabId}
            }, 5000);
        }

        public void GoForward()
        {
            conn.Send("tabs.goForward", new JObject{
                {"tabId", this.tabId}
            }, 5000);
        }

        /// <summary>
        /// Always reloads with bypassCache false.
        /// </summary>
        public void Reload()
        {
            conn.Send("tabs.reload", new JObject{
                {"tabId", this.tabId },
                {"bypassCache",false}
            }, 5000);
        }

        /// <summary>
        /// Converts a screen point into tab-relative coordinates using the static window origin and
        /// returns the extension's element reply, or null.
        /// </summary>
        public string ElementFormPoint(Point point)
        {
            PipeResponse data = null;
            try
            {
                 // Refreshes location only when the window under the point has a non-empty title;
                 // otherwise the previous origin is kept.
                 GetMousePosition(point);
                // A top edge of 0 or less, including an origin that was never set, returns null
                // without sending anything.
                if (location.Y>0)
                {
                    // Example: point (500,400), origin (100,50), scale 1.25 gives x=(400*1.25)=500
                    // and y=(350*1.25)=437.5, truncated to 437.
                    data = conn.Send("tabs.elementFromPoint", new JObject
                    {
                        {"tabId", this.tabId },
                        {"x", (int)((point.X-location.X)*NativeMethods.ScaleX) },
                        {"y", (int)((point.Y-location.Y)*NativeMethods.ScaleY) }
                    }, 5000);
                }
                else
                {
                    return null;
                }

                if (data!=null)
                {
                    // A reply with no content gives null.
                    return data.Result.Content?.ToString();
                }
                return null;
            }
            catch (Exception e)
            {
                // Logs the reply's error message when there is one, otherwise the exception
                // message, and returns null in both cases.
                NLogger.Default.Error(data?.Result?.Error != null ? data.Result.Error.Message.ToString() : e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Finds the window under a screen point and copies its rectangle into the static location,
        /// but only when that window has a title.
        /// </summary>
        public static void GetMousePosition(Point point)
        {
            IntPtr hwnd = NativeMethods.WindowFromPoint(point);
            if (hwnd != IntPtr.Zero)
            {
                // A title of length 0 gives capacity 0, so GetWindowText returns 0 and location
                // stays unchanged.
                var capacity = NativeMethods.GetWindowTextLength(hwnd) * 2;
                var stringBuilder = new StringBuilder(capacity);
                if (NativeMethods.GetWindowText(hwnd, stringBuilder, stringBuilder.Capacity) != 0)
                {
                    NativeMethods.RECT rect = new NativeMethods.RECT();
                    NativeMethods.GetWindowRect(hwnd, ref rect);

                    // The fields are filled straight from RECT: Width receives rect.Right and
                    // Height receives rect.Bottom.
                    location.X = rect.Left;
                    location.Y = rect.Top;
                    location.Width = rect.Right;
                    location.Height = rect.Bottom;

                }
            }
            else
            {
                NLogger.Default.Info("Edge 窗口不存在");
            }
        }
        /// <summary>
        /// Returns the main window handle of the first browser process whose main window title
        /// contains the given text, or IntPtr.Zero if none does.
        /// </summary>
        public static IntPtr FindWindowHandle(string title)
        {
            Process[] ps = Process.GetProcessesByName(EdgeNode.BrowserProcessName);
            foreach (Process p in ps)
            {
                // Matching uses string.IndexOf, so the title only has to contain the text
                // somewhere.
                if (p.MainWindowTitle.IndexOf(title) != -1)
                {
                    return p.MainWindowHandle;
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Locates the browser window by EdgeNode.WindowTitleSuffix, then its child window of class
        /// "Chrome_RenderWidgetHostHWND", and stores that child's rectangle in location.
        /// </summary>
        public static Rectangle GetMousePosition(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                // An empty title is only logged; the lookup below uses the suffix, not the title.
                NLogger.Default.Info("from title is null");
            }
            IntPtr hwnd1=FindWindowHandle(EdgeNode.WindowTitleSuffix);
            // If no process matched, hwnd1 is zero, and FindWindowEx then searches top-level
            // windows for that class.
            IntPtr hwnd = NativeMethods.FindWindowEx(hwnd1, IntPtr.Zero, "Chrome_RenderWidgetHostHWND", null);
            if (hwnd != IntPtr.Zero)
            {
                NativeMethods.RECT rect = new NativeMethods.RECT();
                NativeMethods.GetWindowRect(hwnd, ref rect);

                location.X = rect.Left;
                location.Y = rect.Top;
                location.Width = rect.Right;
                location.Height = rect.Bottom;
                // Returns the updated shared rectangle, so callers see the same value later read
                // by ElementFormPoint and BuildElementBounding.
                return location;


            }
            else
            {
                NLogger.Default.Info("Edge 窗口不存在");
            }
            // On failure it returns an empty rectangle, and location keeps its previous value.
            return new Rectangle();
        }

        /// <summary>
        /// Gets an element's bounding box from the extension and divides it by the scale factors,
        /// giving a rectangle relative to the page, not the screen.
        /// </summary>
        public Rectangle BuildRelativeElementBounding(string elementId)
        {
            try
            {
                double scaleX = NativeMethods.ScaleX;
                double scaleY = NativeMethods.ScaleY;
                var data = conn.Send("elements.getBounding", new JObject
                {
                    {"tabId", tabId},
                    {"elementId", elementId}
                }, 5000);
                // Example: left 301 with ScaleX 1.5 gives 200.67, truncated to 200; each dimension
                // is scaled separately.
                boundingRectangle.X = (int)(data?.Result.Content.Value<int>("left") / scaleX);
                boundingRectangle.Y = (int)(data?.Result.Content.Value<int>("top") / scaleY);
                boundingRectangle.Width = (int)(data?.Result.Content.Value<int>("width") / scaleX);
                boundingRectangle.Height = (int)(data?.Result.Content.Value<int>("height") / scaleY);
               
                   
                return boundingRectangle;
            }
            catch (EdgeException e)
            {
                // Only EdgeException is caught and turned into an empty rectangle; any other
                // failure propagates.
                NLogger.Default.Error("Edge 获取控件坐标失败" + e.Message.ToString());
                return new Rectangle();
            }
        }

        /// <summary>
        /// Same conversion as BuildRelativeElementBounding, but X and Y are then offset by the
        /// static window origin to give screen coordinates.
        /// </summary>
        public Rectangle BuildElementBounding(string elementId)
        {
            try
            {
                double scaleX = NativeMethods.ScaleX;
                double scaleY = NativeMethods.ScaleY;
                var data = conn.Send("elements.getBounding", new JObject
                {
                    {"tabId", tabId},
                    {"elementId", elementId}
                }, 5000);
                // Example: left 300, ScaleX 1.5, location.X 100 gives 200+100=300. A stale or
                // never-set origin shifts the result.
                boundingRectangle.X = (int)(data?.Result.Content.Value<int>("left") / scaleX)+ location.X;
                boundingRectangle.Y = (int)(data?.Result.Content.Value<int>("top") / scaleY) + location.Y;
                boundingRectangle.Width = (int)(data?.Result.Content.Value<int>("width") / scaleX);
                boundingRectangle.Height = (int)(data?.Result.Content.Value<int>("height") / scaleY);
                return boundingRectangle;
            }
            catch (EdgeException e)
            {
                NLogger.Default.Error("Edge 获取控件坐标失败" + e.Message.ToString());
                return new Rectangle();
            }
        }

        /// <summary>
        /// Refreshes the shared origin from the point before building the bounds, which is the
        /// order BuildElementBounding needs.
        /// </summary>
        public Rectangle GetElementBounding(Point point, string elementId)
        {
            _point = point;
            GetMousePosition(_point);
            return BuildElementBounding(elementId);
        }

        /// <summary>
        /// Merges two recorded selectors into one keeping only the properties they agree on, and
        /// returns it as JSON. Matching Props objects from the first selector are marked as
        /// accurate and placed in the result, so the result shares them with the first list.
        /// </summary>
        public string BuildSimilarSelector(string selector,string similarselector,string id)
        {
          
            var thisSelector = ExtractViewData.ExtractSelectors(selector);
            var similarSelector = ExtractViewData.ExtractSelectors(similarselector);
            var thisSelectorList = JsonConvert.DeserializeObject<List<SelectorProps>>(thisSelector);
            var similarSelectorList = JsonConvert.DeserializeObject<List<SelectorProps>>(similarSelector);
            // Both paths must have the same depth, and each level must match in Type and Name;
            // each kind of mismatch throws its own error code.
            if (thisSelectorList.Count != similarSelectorList.Count)
            {
                throw new EdgeException(eErrorMessageType.SimilarSelectorError);
            }
            List<SelectorProps> res = new List<SelectorProps>();
            for (int i = 0; i < thisSelectorList.Count; i++)
            {
                SelectorProps obj = new SelectorProps();
                if (thisSelectorList[i].Type != similarSelectorList[i].Type)
                {
                    throw new EdgeException(eErrorMessageType.SimilarSelectorError2);
                }

                obj.Type = thisSelectorList[i].Type;
                if (thisSelectorList[i].Name != similarSelectorList[i].Name)
                {
                    throw new EdgeException(eErrorMessageType.SimilarSelectorError3);
                }

                obj.Name = thisSelectorList[i].Name;
                int count = 0;
                // Props are paired by position only, up to the shorter list. A title at index 0 in
                // one selector and index 1 in the other is not kept.
                if (thisSelectorList[i].Props.Count <= similarSelectorList[i].Props.Count)
                {
                    count = thisSelectorList[i].Props.Count;
                }
                else
                {
                    count = similarSelectorList[i].Props.Count;
                }

                obj.Props = new List<Props>();
                for (int j = 0; j < count; j++)
                {
                    // Title is kept whenever both sides have it at this position, and is marked
                    // accurate when the values are equal.
                    if (thisSelectorList[i].Props[j]?.Name == "title")
                    {
                        if (similarSelectorList[i].Props[j]?.Name == "title")
                        {
                            if (thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value &&
                                thisSelectorList[i].Props[j].Accurate != "true")
                            {
                                thisSelectorList[i].Props[j].Accurate = "true";
                            }

                            obj.Props.Add(thisSelectorList[i].Props[j]);
                        }
                    }

                    // URL is kept whenever both sides have it at this position; its Accurate value
                    // is left unchanged.
                    if (thisSelectorList[i].Props[j]?.Name == "url")
                    {
                        if (similarSelectorList[i].Props[j]?.Name == "url")
                        {
                            if (thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value &&
                                thisSelectorList[i].Props[j].Accurate == "true")
                            {
                                thisSelectorList[i].Props[j].Accurate = "true";
                            }

                            obj.Props.Add(thisSelectorList[i].Props[j]);
                        }
                    }

                    // id is kept only when the values are equal and the first selector already
                    // marks it accurate.
                    if (thisSelectorList[i].Props[j]?.Name == "id")
                    {
                        if (similarSelectorList[i].Props[j]?.Name == "id" &&
                            thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value &&
                            thisSelectorList[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(thisSelectorList[i].Props[j]);
                        }
                    }

                    // At the last level, equal class and position props are kept and marked
                    // accurate; at earlier levels they are kept with their flags unchanged.
                    if (i == thisSelectorList.Count - 1)
                    {
                        if (thisSelectorList[i].Props[j]?.Name == "class")
                        {
                            if (similarSelectorList[i].Props[j]?.Name == "class" &&
                                thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value)
                            {
                                if (thisSelectorList[i].Props[j].Accurate != "true")
                                {
                                    thisSelectorList[i].Props[j].Accurate = "true";
                                }
                                obj.Props.Add(thisSelectorList[i].Props[j]);
                            }
                        }

                        // && binds tighter than ||, so this condition means both sides are
                        // nth-child, or both sides are @index.
                        if (thisSelectorList[i].Props[j]?.Name == "nth-child" &&
                             similarSelectorList[i].Props[j]?.Name == "nth-child" ||
                             thisSelectorList[i].Props[j]?.Name == "@index" &&
                             similarSelectorList[i].Props[j]?.Name == "@index")
                        {
                            if (thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value)
                            {
                                if (thisSelectorList[i].Props[j].Accurate != "true")
                                {
                                    thisSelectorList[i].Props[j].Accurate = "true";
                                }
                                obj.Props.Add(thisSelectorList[i].Props[j]);
                            }
                        }
                    }
                    else
                    {
                        if (thisSelectorList[i].Props[j]?.Name == "class")
                        {
                            if (similarSelectorList[i].Props[j]?.Name == "class" &&
                                thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value)
                            {
                                obj.Props.Add(thisSelectorList[i].Props[j]);
                            }
                        }
                        if (thisSelectorList[i].Props[j]?.Name == "nth-child" &&
                            similarSelectorList[i].Props[j]?.Name == "nth-child" ||
                            thisSelectorList[i].Props[j]?.Name == "@index" &&
                            similarSelectorList[i].Props[j]?.Name == "@index")
                        {
                            if (thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value)
                            {
                                obj.Props.Add(thisSelectorList[i].Props[j]);
                            }
                        }
                    }

                    // type and outertext are kept only when the values are equal and the first
                    // selector already marks them accurate.
                    if (thisSelectorList[i]?.Props[j].Name == "type")
                    {
                        if (similarSelectorList[i].Props[j]?.Name == "type" &&
                            thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value &&
                            thisSelectorList[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(thisSelectorList[i].Props[j]);
                        }
                    }

                    if (thisSelectorList[i]?.Props[j].Name == "outertext")
                    {
                        if (similarSelectorList[i].Props[j]?.Name == "outertext" &&
                            thisSelectorList[i].Props[j].Value == similarSelectorList[i].Props[j].Value &&
                            thisSelectorList[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(thisSelectorList[i].Props[j]);
                        }
                    }
                }

                // Each level appears in the result even if none of its props survived.
                res.Add(obj);
            }

            return JsonConvert.SerializeObject(res);
        }

        /// <summary>
        /// Gets the element's CSS path through EdgeElement, or returns an empty string if building
        /// or parsing fails or "path" is missing.
        /// </summary>
        public string BuildCssSelector(string elementId)
        {
            try
            {
                var ee = new EdgeElement(this, elementId);
                var jToken = JToken.Parse(ee.BuildCssSelector());
                return jToken["path"].ToString();
            }
            catch (Exception e)
            {
                return "";
            }
       
        }
        /// <summary>
        /// Delegates to EdgeElement and returns its selector text unchanged; exceptions are not
        /// caught here.
        /// </summary>
        public string BuildSelector(string elementId)
        {
            EdgeElement element = new EdgeElement(this, elementId);
            return element.BuildSelector();
        }

        /// <summary>
        /// Sends "tabs.active" for this tab, waits 200 ms, and then converts the reply content to
        /// bool.
        /// </summary>
        public bool IsActive()
        {
            var data = conn.Send("tabs.active", new JObject
            {
                {"tabId", tabId}
            }, 5000);
            Thread.Sleep(200);
            return Convert.ToBoolean(data.Result.Content);
        }

        /// <summary>
        /// selector must be JSON array text. This overload sends cssSelector and index;
        /// parentElementId is not included in the message.
        /// </summary>
        public string QuerySelector(string selector, string cssSelector, int index=0, string parentElementId=null)
        {
            var data = conn.Send("tabs.querySelector", new JObject
            {
                {"tabId", tabId},
                {"selector", JArray.Parse(selector)},
                {"cssSelector", cssSelector},
                {"index", index}
            }, 5000);
            return data.Result.Content.ToString();
        }
        /// <summary>
        /// Sends the parent element id in place of a CSS selector, so queries can be limited to a
        /// previously found element.
        /// </summary>
        public string QuerySelector(string selector, int index=0, string parentElementId=null)
        {
            var data = conn.Send("tabs.querySelector", new JObject
            {
                {"tabId", tabId},
                {"selector", JArray.Parse(selector)},
                {"parent", parentElementId},
                {"index", index}
            }, 5000);
            return data.Result.Content.ToString();
        }
        /// <summary>
        /// Index -1 and no CSS selector ask for every match, returning the named attribute of each.
        /// </summary>
        public string QuerySelectorAllAttr(string selector, string resultAttrName)
        {
            return this.QuerySelectorAll(selector, null, -1, null, resultAttrName);
        }
        /// <summary>
        /// The reply is parsed as a JSON array and re-serialized, so array text is required;
        /// anything else throws.
        /// </summary>
        public string QuerySelectorAll(string selector, string cssSelector, int index=-1, string parentElementId=null, string resultAttrName=null)
        {
            var data = conn.Send("tabs.querySelectorAll", new JObject
            {
                {"tabId", tabId},
                {"selector", JArray.Parse(selector)},
                {"cssSelector", cssSelector},
                {"index", index},
                {"resultAttrName", resultAttrName}
            }, 5000);
            return JArray.Parse(data.Result.Content?.ToString()).ToString();
        }
        /// <summary>
        /// Same array reply handling, but scoped by parent element id instead of a CSS selector.
        /// </summary>
        public string QuerySelectorAll(string selector, int index=-1, string parentElementId=null)
        {
            var data = conn.Send("tabs.querySelectorAll", new JObject
            {
                {"tabId", tabId},
                {"selector", JArray.Parse(selector)},
                {"parent", parentElementId},
                {"index", index}
            }, 5000);
            return JArray.Parse(data.Result.Content?.ToString())?.ToString() ;
        }
        /// <summary>
        /// Tries "equal" matching first and retries once with "regular" matching when the first
        /// query returns an empty array.
        /// </summary>
        public string QuerySelectorAllOld(string selector, int index=-1, string parentElementId=null)
        {
            JToken selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "Edge", "equal");
            var data = conn.Send("tabs.querySelectorAll", new JObject
            {
                {"tabId", tabId},
                {"selector", selectorjson},
                {"parent", parentElementId},
                {"index", index}
            }, 5000);
            // Only an empty array triggers the retry; a non-array reply throws here.
            if (JArray.Parse(data.Result.Content.ToString()).Count==0)
            {
                selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "Edge", "regular");
                var pipeResponse1 = conn.Send("tabs.querySelectorAll", new JObject{
                    {"tabId", tabId },
                    {"selector", selectorjson},
                    {"parent", parentElementId },
                    {"index", index }
                }, 5000);
                return pipeResponse1.Result.Content.ToString();
            }
            return data.Result.Content.ToString();
        }

        /// <summary>
        /// Single-element form of the equal-then-regular retry; an empty content string triggers
        /// the second query.
        /// </summary>
        public string QuerySelectorOld(string selector, int index=0, string parentElementId=null)
        {
            JToken selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "Edge", "equal");
            var data = conn.Send("tabs.querySelector", new JObject
            {
                {"tabId", tabId},
                {"selector", JArray.Parse(selectorjson.ToString())},
                {"parent", parentElementId },
                {"index", index }
            }, 5000);
            if (String.IsNullOrEmpty(data.Result.Content.ToString()))
            {
                selectorjson = BrowserSelectorItem.GetAllSelectorJson(selector, "Edge", "regular");
                var pipeResponse1 = conn.Send("tabs.querySelector", new JObject{
                    {"tabId", tabId},
                    {"selector", selectorjson },
                    {"parent", parentElementId },
                    {"index", index }
                }, 5000);
                return pipeResponse1.Result.Content.ToString();
            }
            return data.Result.Content.ToString();
        }

        /// <summary>
        /// Returns the extension's reply for the element as text, or an empty string on any
        /// failure.
        /// </summary>
        public string GetIsTableName(string elementId)
        {
            try
            {
                var data = conn.Send("elements.getIsTableName", new JObject
                {
                    {"tabId", tabId},
                    {"elementId", elementId}
                }, 5000);
                return data.Result.Content.ToString();
            }
            catch (Exception e)
            {
                return "";
            }
            
        }


        /// <summary>
        /// Same merge as BuildSimilarSelector, applied to already-parsed lists and changing s1's
        /// Props objects in place. It adds several rules: equal src is kept when accurate, and a
        /// last-level class is kept whenever both sides have one. Equal position props are marked
        /// accurate at every level, and a last-level innertext is kept with Accurate forced to
        /// "false".
        /// </summary>
        internal static List<SelectorProps> CompareBulidSimileSelector(List<SelectorProps> s1, List<SelectorProps> s2)
        {
            if (s1.Count != s2.Count)
            {
                throw new EdgeException(eErrorMessageType.SimilarSelectorError);
            }

            List<SelectorProps> res = new List<SelectorProps>();
            for (int i = 0; i < s1.Count; i++)
            {
                SelectorProps obj = new SelectorProps();
                if (s1[i].Type != s2[i].Type)
                {
                    throw new EdgeException(eErrorMessageType.SimilarSelectorError2);
                }

                obj.Type = s1[i].Type;
                if (s1[i].Name != s2[i].Name)
                {
                    throw new EdgeException(eErrorMessageType.SimilarSelectorError3);
                }

                obj.Name = s1[i].Name;
                int count = 0;
                if (s1[i].Props.Count <= s2[i].Props.Count)
                {
                    count = s1[i].Props.Count;
                }
                else
                {
                    count = s2[i].Props.Count;
                }

                obj.Props = new List<Props>();
                for (int j = 0; j < count; j++)
                {
                    if (s1[i].Props[j]?.Name == "title")
                    {
                        if (s2[i].Props[j]?.Name == "title")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value &&
                                s1[i].Props[j].Accurate != "true")
                            {
                                s1[i].Props[j].Accurate = "true";
                            }

                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }

                    if (s1[i].Props[j]?.Name == "url")
                    {
                        if (s2[i].Props[j]?.Name == "url")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value &&
                                s1[i].Props[j].Accurate == "true")
                            {
                                s1[i].Props[j].Accurate = "true";
                            }

                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }

                    if (s1[i].Props[j]?.Name == "id")
                    {
                        if (s2[i].Props[j]?.Name == "id" &&
                            s1[i].Props[j].Value == s2[i].Props[j].Value &&
                            s1[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }

                    // src follows the id rule: it must be equal on both sides and already marked
                    // accurate.
                    if (s1[i]?.Props[j].Name == "src")
                    {
                        if (s2[i].Props[j]?.Name == "src" &&
                            s1[i].Props[j].Value == s2[i].Props[j].Value &&
                            s1[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }

                    if (i == s1.Count - 1)
                    {
                        // Unlike BuildSimilarSelector, the class is kept even when its values
                        // differ; only equal values are marked accurate.
                        if (s1[i].Props[j]?.Name == "class")
                        {
                            if (s2[i].Props[j]?.Name == "class")
                            {
                                if (s1[i].Props[j].Value == s2[i].Props[j].Value &&
                                    s1[i].Props[j].Accurate != "true")
                                {
                                    s1[i].Props[j].Accurate = "true";
                                }

                                obj.Props.Add(s1[i].Props[j]);
                            }
                        }

                        // Position props are marked accurate when equal here, even if they were
                        // not before.
                        if (s1[i].Props[j]?.Name == "nth-child" &&
                            s2[i].Props[j]?.Name == "nth-child" ||
                            s1[i].Props[j]?.Name == "@index" &&
                            s2[i].Props[j]?.Name == "@index")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                s1[i].Props[j].Accurate = "true";
                                obj.Props.Add(s1[i].Props[j]);
                            }
                        }


                        // innertext is kept whenever both sides have it, but its Accurate is set
                        // to "false", so its value is not required to match.
                        if (s1[i].Props[j]?.Name == "innertext")
                        {
                            if (s2[i].Props[j]?.Name == "innertext")
                            {
                                if (s1[i].Props[j].Accurate == "true")
                                {
                                    s1[i].Props[j].Accurate = "false";
                                }

                                obj.Props.Add(s1[i].Props[j]);
                            }
                        }
                    }
                    else
                    {
                        if (s1[i].Props[j]?.Name == "class")
                        {
                            if (s2[i].Props[j]?.Name == "class" &&
                                s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                obj.Props.Add(s1[i].Props[j]);
                            }
                        }

                        // At earlier levels equal position props are also marked accurate, which
                        // BuildSimilarSelector does not do.
                        if (s1[i].Props[j]?.Name == "nth-child" &&
                            s2[i].Props[j]?.Name == "nth-child" ||
                            s1[i].Props[j]?.Name == "@index" &&
                            s2[i].Props[j]?.Name == "@index")
                        {
                            if (s1[i].Props[j].Value == s2[i].Props[j].Value)
                            {
                                s1[i].Props[j].Accurate = "true";
                                obj.Props.Add(s1[i].Props[j]);
                            }
                        }
                    }

                    if (s1[i]?.Props[j].Name == "type")
                    {
                        if (s2[i].Props[j]?.Name == "type" &&
                            s1[i].Props[j].Value == s2[i].Props[j].Value &&
                            s1[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }

                    if (s1[i]?.Props[j].Name == "outertext")
                    {
                        if (s2[i].Props[j]?.Name == "outertext" &&
                            s1[i].Props[j].Value == s2[i].Props[j].Value &&
                            s1[i].Props[j].Accurate == "true")
                        {
                            obj.Props.Add(s1[i].Props[j]);
                        }
                    }
                }

                res.Add(obj);
            }

            
            return res;
        }

        /// <summary>
        /// Sends the CSS selector (empty by default) and returns the reply content as text.
        /// </summary>
        public string GetNextElementBuildSelector(string cssSelector="")
        {
            var data = conn.Send("elements.getNextElementBuildSelector", new JObject
            {
                {"tabId", tabId},
                {"cssSelector", cssSelector}
            }, 5000);
            var strRes = data.Result.Content.ToString();
            return strRes;
        }
        /// <summary>
        /// Both arguments must be JSON array text; a reply with no content returns null, not an
        /// empty string.
        /// </summary>
        public string QueryCollectionData(string parentSelector, string selectorDataList)
        {
           var obj= conn.Send("tabs.queryCollectionData", new JObject()
            {
                {"tabId", tabId },
                {"parentSelector",JArray.Parse(parentSelector) },
                {"selectorDataList",JArray.Parse( selectorDataList) }
            },5000).Result.Content;
            if (obj == null)
            {
                return null;
            }
            return obj.ToString();
        }
    }

    
}
