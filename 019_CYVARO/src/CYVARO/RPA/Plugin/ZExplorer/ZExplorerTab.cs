/*
 * Drives one browser tab over the plugin's IPC connection. Most methods put the tab id and a few
 * arguments into a small JSON object, send its text through the connection's Window or Dom
 * channel, and turn the PipeResponse content into a string, JToken, bool or Rectangle. Wait checks
 * loading by polling IsLoaded, which reads documentReadyState through GetTabDetail.
 * GetMousePosition stores the document origin in a static rectangle shared by every tab, and
 * BuildElementBounding adds that origin to element coordinates, so those two must run in that
 * order. Selector queries send the selector JSON either as given or after conversion by
 * SelectorConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using CYVARO.RPA.Plugin.Core;
using ErrorHandling;
using Selectors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace CYVARO.RPA.Plugin.ZExplorer
{
    /// <summary>
    /// Holds no page state of its own beyond the last bounding rectangle; each call asks the
    /// connection again, so two instances with the same id and connection act on the same tab.
    /// </summary>
    public class ZExplorerTab
    {
        /// <summary>
        /// Id sent as "tabId" in nearly every request; Close can override it for a single call.
        /// </summary>
        private readonly int  _tabId;
        /// <summary>
        /// Channel for all requests; its Window member serves tab and navigation calls and its Dom
        /// member serves page content, script and element calls.
        /// </summary>
        private readonly ZExplorerConnection _connection;
       
        /// <summary>
        /// Last rectangle written by BuildElementBounding or BuildRelativeElementBounding, exposed
        /// through BoundingRectangle.
        /// </summary>
        private Rectangle _boundingRectangle;
        /// <summary>
        /// Static, so one value is shared by all tabs: GetMousePosition writes it and
        /// BuildElementBounding reads its X and Y as an offset. Until the first successful
        /// GetMousePosition it is an all-zero rectangle.
        /// </summary>
        private static Rectangle _mousePosition;
        public int TabId { get => this._tabId; set => value = this._tabId; }
        public ZExplorerConnection Connection => this._connection;
        public Rectangle BoundingRectangle=>_boundingRectangle;


        public ZExplorerTab(int tabId, ZExplorerConnection conn)
        {
            _tabId = tabId;
            _connection = conn;
        }
        /// <summary>
        /// True only when the tab reports documentReadyState "complete"; any other state, a missing
        /// field or an exception thrown by the request gives false, and the exception is logged
        /// rather than rethrown.
        /// </summary>
        public bool IsLoaded()
        {
            try
            {

                if (GetTabDetail("documentReadyState") == "complete")
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e.Message);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Sleeps 200 ms before each check, so even a loaded tab takes at least 200 ms. The loop
        /// test runs before the sleep, so a timeout of 0 still gives one check; with the default
        /// 10000 ms there are at most about 50 checks, fewer if each pipe call is slow.
        /// </summary>
        public bool Wait(int timeout = 10000)
        {

            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds <= timeout)
            {
                System.Threading.Thread.Sleep(200);
                if (this.IsLoaded())
                {
                    sw.Stop();
                    return true;
                }
            }
            sw.Stop();
         
            return false;
        }
        /// <summary>
        /// With no field name, null or empty, returns the whole tab content as text; otherwise
        /// parses that text as JSON and returns the named property as a string, or null when the
        /// property is absent.
        /// </summary>
        public string GetTabDetail(string value = null)
        {
            var param = new JObject { { "tabId", _tabId} };
            PipeResponse pipereq = this._connection.Window.GetTab(param.ToString()).ToPipeResponse();
            if (!string.IsNullOrEmpty(value))
            {
                return JToken.Parse(pipereq.Result.Content.ToString()).Value<string>(value);
            }
            return pipereq.Result.Content.ToString();
        }
        /// <summary>
        /// Sends an empty query to the window, ignores its reply, and returns a new wrapper with
        /// this tab's id and connection.
        /// </summary>
        public ZExplorerTab BrowserTabs()
        {
            this._connection.Window.Query(new JObject().ToString());
            return new ZExplorerTab(this._tabId, this._connection);
        }
        public string Stop()
        {
            var param = new JObject
            {
                {"tabId", _tabId}
            };
           return this._connection.Window.Stop(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        /// <summary>
        /// Returns the Dom channel's GetHtml reply directly, with no PipeResponse conversion,
        /// unlike most methods here.
        /// </summary>
        public string GetDocument()
        {
            var param = new JObject
            {
                {"tabId", _tabId}
            };
           return this._connection.Dom.GetHtml(param.ToString());
        }
        /// <summary>
        /// Rebuilds a selector chain before sending it. Tokens with "where" or "attr", or whose
        /// "node" is "element" or "link", are copied without their where, attr, retName and retname
        /// properties; other tokens are dropped. A final link node is then appended carrying the
        /// last where or attr value seen and, if present, the last retName or retname. Example:
        /// [{"node":"element","tag":"a"},{"node":"link","where":"href","retName":"x"}] becomes
        /// [{"node":"element","tag":"a"},{"node":"link"},{"node":"link","where":"href","retName":"x"}].
        /// </summary>
        public string QueryCssSelector(string selector, int index, string parent)
        {
            BrowserLog.Write("QueryCssSelector", new { selector, index, parent});

            var data = JsonHelper.JsonDesByNewtonJson(selector);
            var cssretname = string.Empty;
            var cssprop = string.Empty;
            JArray jarr = new JArray();

            foreach (JToken jtk in data)
            {

                // Where and attr are tested first, so a token that has either is kept even with no
                // node value.
                if ((jtk.Value<string>("where") != null) || (jtk.Value<string>("attr") != null) || (jtk.Value<string>("node") ).ToString() == "element"  || (jtk.Value<string>("node")).ToString() == "link")
                {
                    var jcfg1 = new JObject
                    {

                    };
                    foreach (JToken tk in jtk)
                    {
                        JProperty jitp = (JProperty)tk;
                        // Where and attr fill the same variable, so whichever comes last across
                        // all tokens wins.
                        if (jitp.Name == "where")
                        {
                            cssretname = jitp.Value.ToString();
                        }
                        else if (jitp.Name == "attr")
                        {
                            cssretname = jitp.Value.ToString();
                        }
                        else if(jitp.Name == "retName")
                        {
                            cssprop = jitp.Value.ToString();
                        }else if (jitp.Name == "retname")
                        {
                            cssprop = jitp.Value.ToString();
                        }
                        else
                        {
                            jcfg1.Add(jitp.Name, jitp.Value);
                        }
                    }
                    jarr.Add(jcfg1);
                }


            }
            // Appended even when no where or attr was found, in which case "where" is the empty
            // string.
            var jcfg = new JObject
                    {
                           { "node", "link" },
                           {"where",cssretname}
                    };
            if (!string.IsNullOrEmpty(cssprop))
            {
                jcfg.Add("retName", cssprop);
            }
            jarr.Add(jcfg);

            // Turns the rebuilt chain into the "selector-data" form before it goes into the
            // request.
            JToken jtkData = SelectorConverter.ToToken(jarr.ToString(), "selector-data");
           
            var param = new JObject
            {
                {"tabId", _tabId},
                {"selector", jtkData},
                {"index", index},
                {"parent", parent}
            };
            var temp = this._connection.Window.QueryCssSlector(param.ToString()).ToPipeResponse();
            BrowserLog.Write("QueryCssSelector result", temp.Result.Content.ToString());
            return temp.Result.Content.ToString();
        }
        /// <summary>
        /// Sends the same request as ExecuteScript: the tab id and the code, through
        /// Dom.ExecuteScript, returning the result text.
        /// </summary>
        public string Executejs(string scriptCode)
        {
            var param = new JObject {
                { "tabId", _tabId }, 
                { "code", scriptCode } 
            };
            return this._connection.Dom.ExecuteScript(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        public string Scroll(string direction, int value)
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "direction", direction }, 
                { "value", value } 
            };
            return this._connection.Window.Scroll(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        public string GetScroll(string direction)
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "direction", direction } 
            };
            return this._connection.Window.GetScroll(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        public string ExecuteScript(string code)
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "code", code } 
            };
            return this._connection.Dom.ExecuteScript(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        /// <summary>
        /// Sends an empty object to the window's Search call; the content is returned only if it is
        /// a JToken, otherwise null.
        /// </summary>
        public JToken DownLoadSearch()
        {
            var param = new JObject
            {

            };
            return this._connection.Window.Search(param.ToString()).ToPipeResponse().Result.Content as JToken;
        }
        /// <summary>
        /// Same as the overload above, but the request carries the given id.
        /// </summary>
        public JToken DownLoadSearch(int id)
        {
            var param = new JObject
            {
                {"id", id }
            };
            return this._connection.Window.Search(param.ToString()).ToPipeResponse().Result.Content as JToken;
        }
        public string DownLoadUrl(string url)
        {
            var param = new JObject
            {
                {"url", url}
            };
            return this._connection.Window.DownloadUrl(param.ToString()).ToPipeResponse().Result.Content.ToString();
        }
        public void ResetTrace()
        {
            _connection.Window.ResetTrace(new JObject().ToString());
        }
        public JToken GetTraceItem()
        {
            var param = new JObject { };
            return _connection.Window.GetTraceItems(param.ToString()).ToPipeResponse().Result.Content as JToken;
        }
        /// <summary>
        /// The value argument must be JSON with "name" and "value". The pair is joined as
        /// name=value and serialized as a JSON string literal, so quotes and backslashes are
        /// escaped, then assigned to document.cookie by script in this tab. Example: name "a",
        /// value "1" sends the code document.cookie="a=1".
        /// </summary>
        public void SetCookie(string url , string value )
        {
            JToken jtk = value.ToJToken();
            string name = jtk.Value<string>("name"); 
            string val = jtk.Value<string>("value");
            string value1 = JsonConvert.SerializeObject(name + "=" + val);
            this._connection.Dom.ExecuteScript(new JObject{ { "tabId", _tabId }, { "code", "document.cookie=" + value1 } }.ToString()).ToPipeResponse();
        }
        /// <summary>
        /// Unlike most calls, the request has no tab id; it carries only url and name, and either
        /// may be null.
        /// </summary>
        public void RemoveCookie(string url = null, string name = null)
        {
            var param = new JObject {
                { "url", url }, 
                { "name", name } 
            };
            this._connection.Window.RemoveCookie(param.ToString());
        }
        public string GetCookies(string url = null, string name = null, string domain = null)
        {
            // Reads cookies by script in this tab rather than through a cookie channel, so only
            // cookies the page script can see are returned. The result is a JSON array of name and
            // value objects.
            var code = "document.cookie";
            // The document.cookie text is split on ';' and then each pair at its first '='. A value
            // that itself contains '=' is kept whole. Names keep any
            // leading space left after the ';'.
            var jdata = this._connection.Dom.ExecuteScript(new JObject { { "tabId", _tabId }, { "code", code } }.ToString()).ToPipeResponse().Result.Content.ToString().Split(';');
            var list = new List<dynamic>();
            foreach (string dita in jdata)
            {
               var kv = dita.Split(new[] { '=' }, 2);
                // Pieces with no '=' are skipped, including the empty piece left by a trailing
                // ';'.
                if (kv.Length < 2)
                {
                    continue;
                }
                list.Add(new { name = kv[0], value = kv[1] });
            }
            return JsonConvert.SerializeObject(list);
        }
        public void Navigate(string url)
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "url", url } 
            };
            this._connection.Window.Navigate(param.ToString());
        }
        /// <summary>
        /// A tabId of 0 means close this tab; any other value closes that tab through this tab's
        /// connection.
        /// </summary>
        public void Close(int tabId = 0)
        {
            if(tabId != 0)
            {
                var param = new JObject { 
                    { "tabId", tabId } 
                };
                this._connection.Window.Close(param.ToString());
            }
            else
            {
                var param = new JObject { 
                    { "tabId", _tabId } 
                };
                this._connection.Window.Close(param.ToString());
            }
        }
        public void GoBack()
        {
            var param = new JObject { 
                { "tabId", _tabId } 
            };
            this._connection.Window.GoBack(param.ToString());
        }
        public void GoForward()
        {
            var param = new JObject { 
                { "tabId", _tabId } 
            };
            this._connection.Window.GoForward(param.ToString());
        }
        /// <summary>
        /// Always asks for a reload that does not bypass the cache.
        /// </summary>
        public void Reload()
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "bypassCahe", false } 
            };
            this._connection.Window.Reload(param.ToString());
        }
       
       
        /// <summary>
        /// Returns the content text for the element at the given point, or null when the call
        /// throws.
        /// </summary>
        public string ElementFromPoint(Point point)
        {
            PipeResponse pr = null;
            try
            {
                var param = new JObject
                {
                    {"tabId", this._tabId },
                    { "x", point.X},
                    { "y", point.Y}
                };

                pr = this._connection.Dom.ElementFromPoint(param.ToString()).ToPipeResponse();
                if (pr != null)
                {
                    return pr.Result.Content.ToString();

                }
                return null;
            }
            catch (Exception e)
            {
                // If the request itself threw, pr is still null and the message passed to the
                // logger is null; the exception is logged either way.
                NLogger.Default.Error(pr?.Result?.Error.Message.ToString(), e);
                return null;
            }
        }
        /// <summary>
        /// Asks the window for the document position and stores x, y, width and height in the
        /// shared static rectangle. An empty reply returns an empty rectangle and leaves the shared
        /// value as it was.
        /// </summary>
        public Rectangle GetMousePosition(string title = "")
        {
            var point = this._connection.Window.GetDocumentPoint();
            NLogger.Default.Info("GetMousePosition"  + point);
            if(!string.IsNullOrEmpty(point))
            {
               var bb =  JToken.Parse(point);
                _mousePosition.X = bb.Value<int>("x");
                _mousePosition.Y = bb.Value<int>("y");
                _mousePosition.Width = bb.Value<int>("width");
                _mousePosition.Height = bb.Value<int>("height");
                return _mousePosition;
            }
            NLogger.Default.Info("GetMousePosition point fail");
            return new Rectangle();
        }
        /// <summary>
        /// Gives the element box relative to the document, taken straight from the content's left,
        /// top, width and height with no offset added. Only PluginException is caught and turns
        /// into an empty rectangle; any other exception reaches the caller.
        /// </summary>
        public Rectangle BuildRelativeElementBounding(string  elementId)
        {
            try
            {

                var param = new JObject
                {
                    {"tabId", _tabId},
                    {"elementId", elementId }
                };
                var jtk = this._connection.Dom.ElementBounding(param.ToString()).ToPipeResponse();
                this._boundingRectangle.X = (jtk.Result.Content as JToken).Value<int>("left");
                this._boundingRectangle.Y = (jtk.Result.Content as JToken).Value<int>("top");
                this._boundingRectangle.Width = (jtk.Result.Content as JToken).Value<int>("width");
                this._boundingRectangle.Height = (jtk.Result.Content as JToken).Value<int>("height");
                return this._boundingRectangle;
            }
            catch (PluginException e)
            {
                NLogger.Default.Error("BuildRelativeElementBounding "+ e.Message.ToString());
                return new Rectangle();
            }
        }
        /// <summary>
        /// Adds the shared document origin to the element's left and top to give its position on
        /// screen. Example: origin x 100, y 80 and element left 20, top 30 give X 120, Y 110, with
        /// width and height unchanged. Call GetMousePosition first, or the offset is whatever was
        /// stored last.
        /// </summary>
        public Rectangle BuildElementBounding(string elementId)
        {
            try
            {
                var param = new JObject { 
                    {"tabId", _tabId}, 
                    {"elementId", elementId } 
                };
                var jtk = JToken.Parse(this._connection.Dom.ElementBounding(param.ToString()).ToPipeResponse().Result.Content.ToString());
                this._boundingRectangle.X = jtk.Value<int>("left") + _mousePosition.X;
                this._boundingRectangle.Y = jtk.Value<int>("top") + _mousePosition.Y;
                this._boundingRectangle.Width = jtk.Value<int>("width");
                this._boundingRectangle.Height = jtk.Value<int>("height");
                return this._boundingRectangle;
            }
            catch (PluginException e)
            {
                NLogger.Default.Error("BuildElementBounding "+ e.Message.ToString());
                return new Rectangle();
            }
        }
        /// <summary>
        /// Delegates to BuildElementBounding with the element id alone.
        /// </summary>
        public Rectangle GetElementBounding(Point point, string elementId)
        {
            return this.BuildElementBounding(elementId);

        }
        /// <summary>
        /// Hands selector building to a ZExplorerElement created for this tab and element id.
        /// </summary>
        public string BuildSelector(string elementId)
        {
            ZExplorerElement element = new ZExplorerElement(this, elementId);
            return element.BuildSelector();
        }
        public bool IsActive()
        {
            var param = new JObject
            {
                {"tabId", _tabId}
            };
            // Converts the raw content to a bool.
            return Convert.ToBoolean(this._connection.Window.Active(param.ToString()).ToPipeResponse().Result.Content);
        }
        /// <summary>
        /// The selector must be a JSON array string; it is sent as given, with no SelectorConverter
        /// step.
        /// </summary>
        public string QuerySelector(string selector, int index = 0, string parentElementId = null)
        {
            var param = new JObject { 
                { "tabId", _tabId }, 
                { "selector", JArray.Parse(selector) }, 
                { "parentElementId", parentElementId }, 
                { "index", index }
            };
            var response = this._connection.Dom.QuerySelector(param.ToString()).ToPipeResponse();
            return response.Result.Content.ToString();
        }
        /// <summary>
        /// Sends the same request as QuerySelector but with a default index of -1, then parses the
        /// reply as a JSON array and reformats it, so a reply that is not an array throws here.
        /// </summary>
        public string QuerySelectorAll(string selector, int index = -1, string parentElementId = null)
        {
            var res =this._connection.Dom.QuerySelector(new JObject
                {
                    {"tabId", _tabId},
                    {"selector", JArray.Parse(selector)},
                    {"parentElementId", parentElementId},
                    {"index", index }
                }.ToString()).ToPipeResponse().Result.Content?.ToString();
            return JArray.Parse(res).ToString();      
        }
        /// <summary>
        /// Tries the "selector-data" conversion first and, only if the reply is an empty array,
        /// repeats the query with the "selector" conversion and returns that reply instead.
        /// </summary>
        public string QuerySelectorAllOld(string selector, int index = -1, string parentElementId = null)
        {
            var jt = SelectorConverter.ToToken(selector, "selector-data");
            var res = this._connection.Dom.QuerySelector(new JObject
                {
                    {"tabId", _tabId},
                    {"selector", jt},
                    {"parentElementId", parentElementId},
                    {"index", index }
                }.ToString()).ToPipeResponse();
            if (JArray.Parse(res.Result.Content.ToString()).Count == 0)
            {
                 jt = SelectorConverter.ToToken(selector, "selector");
                 res = this._connection.Dom.QuerySelector(new JObject
                {
                    {"tabId", _tabId},
                    {"selector", jt},
                    {"parentElementId", parentElementId},
                    {"index", index }
                }.ToString()).ToPipeResponse();
                return res.Result.Content.ToString();
             }
            return res.Result.Content.ToString();

        }
        /// <summary>
        /// Same two-step fallback as QuerySelectorAllOld, but the retry happens when the first
        /// reply's text is empty rather than an empty array.
        /// </summary>
        public string QuerySelectorOld(string selector, int index = 0, string parentElementId = null)
        {
            var jt = SelectorConverter.ToToken(selector, "selector-data");
            var res=  this._connection.Dom.QuerySelector(new JObject
                {
                    {"tabId", _tabId},
                    {"selector", jt},
                    {"parentElementId", parentElementId},
                    {"index", index }
                }.ToString()).ToPipeResponse();
            if (string.IsNullOrEmpty(res.Result.Content.ToString()))
            {
                jt = SelectorConverter.ToToken(selector, "selector");
                res = this._connection.Dom.QuerySelector(new JObject
                {
                    {"tabId", _tabId},
                    {"selector", jt},
                    {"parentElementId", parentElementId},
                    {"index", index }
                }.ToString()).ToPipeResponse();
                return res.Result.Content.ToString();
            }
            return res.Result.Content.ToString();
        }
    }
    
}
