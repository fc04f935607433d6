// Stand-in for the browser side of the product's extension (see Program.cs): the state (windows, tabs
// with their history, pages and scroll offsets, cookies, downloads, the extension scripts it was given)
// and the answer to each getCodeId, init, initContentScript, ping, tabs.*, windows.*, cookies.*,
// downloads.*, elements.* and (Chrome's) debugger.* command; the debugger answers the CDP Page commands
// a page capture sends, with pictures it draws of its layout (Cdp, Picture). An element id is the path of child indexes from the document to
// the element, then its tag, e.g. "0/1/3/INPUT" (the plugins read the control type from its last part).
// Pages get a plain block layout (Layout): each element a box below the one before, 20 px a line of its
// own text, indented 10 px a level, so bounds and the element at a point agree. Scripts are answered
// only as far as the state can (Script); the data-capture recorder is not there.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CYVARO.RPA.Plugin.Core;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace BrowserExtensionHost
{
    internal class Browser
    {
        private class Tab
        {
            public int Id, WindowId;
            public readonly List<string> History = new List<string>();
            public int At = -1;
            public HtmlDocument Page;
            public int ScrollTop, ScrollLeft;
            public bool Debugged;        // Chrome's debugger attached (CDP)
            public double? DeviceScale;  // the device metrics a CDP override set
            public string Url => History[At];
            public string Title
            {
                get
                {
                    var title = Page.DocumentNode.SelectSingleNode("//title");
                    return title != null ? HtmlEntity.DeEntitize(title.InnerText).Trim() : Url;
                }
            }
        }

        private const int ViewWidth = 1000, ViewHeight = 700, Line = 20, Indent = 10;
        private readonly List<Tab> tabs = new List<Tab>();
        private readonly Dictionary<int, int> activeTab = new Dictionary<int, int>(); // window -> tab
        private readonly Dictionary<int, string> windowState = new Dictionary<int, string>();
        private readonly List<JObject> cookies = new List<JObject>();
        private readonly List<JObject> downloads = new List<JObject>();
        private readonly Dictionary<string, string> scripts = new Dictionary<string, string>();
        private string codeId, offeredCodeId, backgroundCode, contentCode;
        private int focusedWindow = 1;

        public event Action LastTabClosed;

        public Browser(string[] urls)
        {
            windowState[1] = "normal";
            foreach (string url in urls.DefaultIfEmpty("about:blank"))
            {
                var tab = new Tab { Id = tabs.Count + 1, WindowId = 1 };
                tabs.Add(tab);
                Load(tab, url);
                activeTab[1] = tab.Id;
            }
        }

        public string Describe() => string.Join(", ", tabs.Select(t => t.Id + " " + t.Url + " \"" + t.Title + "\""));

        public PipeResponse Answer(string method, JObject a)
        {
            var response = new PipeResponse { Code = 0, Status = "success" };
            try
            {
                response.Result.Content = Run(method, a ?? new JObject());
                response.Result.Error = null;
            }
            catch (Exception e)
            {
                response.Code = -1;
                response.Status = "error";
                response.Result.Content = null;
                response.Result.Error.Code = e is ArgumentException ? 1 : -1;
                response.Result.Error.Message = method + ": " + e.Message;
            }
            return response;
        }

        private JToken Run(string method, JObject a)
        {
            Tab tab;
            switch (method)
            {
                case "ping":
                    return "pong";
                case "getCodeId":
                    // The id of the scripts it runs; the offered id is theirs once init brings them.
                    offeredCodeId = (string)a["codeId"];
                    return codeId;
                case "init":
                    backgroundCode = (string)a["code"];
                    codeId = offeredCodeId;
                    return true;
                case "initContentScript":
                    contentCode = (string)a["code"];
                    return true;
                case "tabs.query":
                    int window = (int?)a["windowId"] ?? -1;
                    return new JArray(tabs.Where(t => (window == -1 || t.WindowId == window) && (a["active"] == null || (bool)a["active"] == (activeTab[t.WindowId] == t.Id))).Select(t => t.Id));
                case "tabs.get":
                case "tabs.getDetail":
                    return Detail(TabOf(a));
                case "tabs.active":
                    tab = TabOf(a);
                    activeTab[tab.WindowId] = tab.Id;
                    focusedWindow = tab.WindowId;
                    return true;
                case "tabs.navigate":
                    tab = TabOf(a);
                    tab.History.RemoveRange(tab.At + 1, tab.History.Count - tab.At - 1);
                    Load(tab, (string)a["url"]);
                    return Detail(tab);
                case "tabs.goBack":
                case "tabs.goForward":
                    tab = TabOf(a);
                    int to = tab.At + (method == "tabs.goBack" ? -1 : 1);
                    if (to >= 0 && to < tab.History.Count) { tab.At = to; tab.Page = Read(tab.Url); tab.ScrollTop = tab.ScrollLeft = 0; }
                    return Detail(tab);
                case "tabs.reload":
                    tab = TabOf(a);
                    tab.Page = Read(tab.Url);
                    return Detail(tab);
                case "tabs.stop":
                    return Detail(TabOf(a)); // pages load at once: nothing is loading to stop
                case "tabs.close":
                    Close(TabOf(a));
                    return true;
                case "tabs.closeAll":
                    foreach (var t in tabs.ToList()) Close(t);
                    return true;
                case "tabs.getDocument":
                    return TabOf(a).Page.DocumentNode.OuterHtml;
                case "tabs.scroll":
                    tab = TabOf(a);
                    // Top is capped at the page height less the view, but a negative top and any
                    // left are kept as given, unlike a browser, which holds both offsets between 0
                    // and the scrollable range.
                    if ((string)a["direction"] == "left") tab.ScrollLeft = (int)a["value"]; else tab.ScrollTop = Math.Min((int)a["value"], Math.Max(0, PageHeight(tab) - ViewHeight));
                    return (string)a["direction"] == "left" ? tab.ScrollLeft : tab.ScrollTop;
                case "tabs.getScroll":
                    tab = TabOf(a);
                    return (string)a["direction"] == "left" ? tab.ScrollLeft : tab.ScrollTop;
                case "tabs.executeScript":
                    return Script(TabOf(a), null, (string)a["code"]);
                case "tabs.querySelector":
                case "tabs.queryCSSSelector":
                    var found = Query(TabOf(a), a["selector"], (string)a["cssSelector"], (string)a["parent"]);
                    int index = (int?)a["index"] ?? 0;
                    return index >= 0 && index < found.Count ? Id(found[index]) : "";
                case "tabs.querySelectorAll":
                    found = Query(TabOf(a), a["selector"], (string)a["cssSelector"], (string)a["parent"]);
                    string attribute = (string)a["resultAttrName"];
                    return new JArray(found.Select(n => string.IsNullOrEmpty(attribute) ? Id(n) : Read(n, attribute)));
                case "tabs.elementFromPoint":
                    tab = TabOf(a);
                    var at = new Point((int)a["x"] + tab.ScrollLeft, (int)a["y"] + tab.ScrollTop);
                    var hit = Layout(tab).Where(b => b.Value.Contains(at)).OrderByDescending(b => b.Key.Ancestors().Count()).Select(b => b.Key).FirstOrDefault();
                    return hit == null ? "" : Id(hit);
                case "tabs.captureVisibleTab":
                    tab = TabOf(a);
                    return "data:image/png;base64," + Picture(tab, new Rectangle(tab.ScrollLeft, tab.ScrollTop, ViewWidth, ViewHeight), 1);
                case "debugger.attach":
                case "debugger.detach":
                case "debugger.sendCommand":
                    tab = TabOf(a);
                    if (tab.Debugged == (method == "debugger.attach"))
                        throw new InvalidOperationException((tab.Debugged ? "Another debugger is already attached" : "Debugger is not attached") + " to the tab with id: " + tab.Id + ".");
                    if (method == "debugger.sendCommand") return Cdp(tab, (string)a["method"], a["commandParams"] as JObject ?? new JObject());
                    tab.Debugged = method == "debugger.attach";
                    if (!tab.Debugged) tab.DeviceScale = null;
                    return true;
                case "tabs.queryCollectionData":
                    return CollectData(TabOf(a), (JArray)a["selectorDataList"]);
                case "windows.maximize":
                case "windows.minimized":
                    windowState[focusedWindow] = method == "windows.maximize" ? "maximized" : "minimized";
                    return true;
                case "cookies.set":
                    var cookie = (JObject)a.DeepClone();
                    cookie["domain"] = cookie["domain"] ?? new Uri((string)a["url"]).Host;
                    cookie["path"] = cookie["path"] ?? "/";
                    cookie.Remove("url");
                    cookies.RemoveAll(c => Same(c, cookie));
                    cookies.Add(cookie);
                    return cookie;
                case "cookies.getAll":
                    return new JArray(cookies.Where(c => Matches(c, a)));
                case "cookies.remove":
                    cookies.RemoveAll(c => Matches(c, a));
                    return true;
                case "downloads.downloadUrl":
                    return Download((string)a["url"]);
                case "downloads.search":
                    return new JArray(downloads.Where(d => (a["id"] == null || (string)d["id"] == (string)a["id"]) && (a["state"] == null || (string)d["state"] == (string)a["state"])));
            }
            if (!method.StartsWith("elements.")) throw new NotSupportedException("not supported by the stand-in");
            tab = TabOf(a);
            if (method == "elements.executeScript" && string.IsNullOrEmpty((string)a["elementId"]))
                return Script(tab, null, (string)a["code"]); // no element: the page's script
            var node = Element(tab, (string)a["elementId"]);
            switch (method)
            {
                case "elements.getText":
                    return Read(node, "text");
                case "elements.getHtml":
                    return node.OuterHtml;
                case "elements.getAttribute":
                    return Read(node, (string)a["name"]);
                case "elements.getProperty":
                    return node.Attributes[(string)a["name"]] != null;
                case "elements.setAttribute":
                    node.SetAttributeValue((string)a["name"], (string)a["value"]);
                    return true;
                case "elements.getControlType":
                    return node.Name.ToUpperInvariant();
                case "elements.executeScript":
                    return Script(tab, node, (string)a["code"]);
                case "elements.focus":
                case "elements.rclick":
                    return true; // no focus ring or menu to show
                case "elements.scrollIntoViewIfNeeded":
                    var box = Layout(tab)[node];
                    // The element's top is brought to the top of the view, unlike Chrome's
                    // scrollIntoViewIfNeeded, which by default centres an element that is out of
                    // view.
                    if (box.Top < tab.ScrollTop || box.Bottom > tab.ScrollTop + ViewHeight) tab.ScrollTop = Math.Max(0, Math.Min(box.Top, PageHeight(tab) - ViewHeight));
                    return true;
                case "elements.getBounding":
                    box = Layout(tab)[node];
                    return new JObject { ["left"] = box.Left - tab.ScrollLeft, ["top"] = box.Top - tab.ScrollTop, ["width"] = box.Width, ["height"] = box.Height };
                case "elements.click":
                case "elements.dblclick":
                    return Click(tab, node);
                case "elements.input":
                    string value = ((bool?)a["replace"] ?? true ? "" : Read(node, "value")) + (string)a["value"];
                    if (node.Name == "textarea") node.InnerHtml = HtmlDocument.HtmlEncode(value); else node.SetAttributeValue("value", value);
                    return true;
                case "elements.isEditable":
                    return (node.Name == "input" || node.Name == "textarea") && node.Attributes["disabled"] == null && node.Attributes["readonly"] == null;
                case "elements.isDisplayed":
                    return Layout(tab)[node].Height > 0;
                case "elements.getCheckStatus":
                    return node.Attributes["checked"] != null;
                case "elements.setCheckStatus":
                    if ((bool)a["isChecked"]) node.SetAttributeValue("checked", "checked"); else node.Attributes.Remove("checked");
                    return true;
                case "elements.getSelectOptions":
                case "elements.getSelectOption":
                    var options = node.SelectNodes(".//option")?.ToList() ?? new List<HtmlNode>();
                    string optionType = (string)a["optionType"]; // "text", "value", else read as any other property
                    Func<HtmlNode, string> option = o => optionType == "value" ? o.GetAttributeValue("value", Read(o, "text")) : Read(o, optionType);
                    if (method == "elements.getSelectOptions") return new JArray(options.Select(option));
                    var selected = options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? options.FirstOrDefault();
                    return selected == null ? "" : option(selected);
                case "elements.setSelectOptions":
                    var indexes = ((JArray)a["options"]).Select(i => (int)i).ToList(); // by index
                    options = node.SelectNodes(".//option")?.ToList() ?? new List<HtmlNode>();
                    if (indexes.Any(i => i >= options.Count)) throw new ArgumentException("no option " + indexes.Max());
                    for (int i = 0; i < options.Count; i++)
                        if (indexes.Contains(i)) options[i].SetAttributeValue("selected", "selected"); else options[i].Attributes.Remove("selected");
                    return true;
                case "elements.getChildren":
                    return string.Join("|", node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(Id));
                case "elements.buildCssSelector":
                    return new JObject { ["path"] = string.Join(">", node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse().Select(n => n.Name + ":nth-child(" + (Position(n) + 1) + ")")) };
                case "elements.buildSelector":
                    return BuildSelector(tab, node);
                case "elements.getTableData":
                    return new JArray((node.SelectNodes(".//tr") ?? Enumerable.Empty<HtmlNode>()).Select(tr => new JArray(tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th").Select(c => Read(c, "text"))))).ToString(Newtonsoft.Json.Formatting.None);
                case "elements.getIsTableName":
                    var table = node.AncestorsAndSelf().FirstOrDefault(n => n.Name == "table");
                    return table == null ? "" : Id(table);
            }
            throw new NotSupportedException("not supported by the stand-in");
        }

        private Tab TabOf(JObject a)
        {
            int id = (int?)a["tabId"] ?? 0;
            return tabs.FirstOrDefault(t => t.Id == id) ?? throw new ArgumentException("No tab with id: " + id + ".");
        }

        private JObject Detail(Tab tab) => new JObject
        {
            ["id"] = tab.Id, ["index"] = tabs.Where(t => t.WindowId == tab.WindowId).ToList().IndexOf(tab), ["windowId"] = tab.WindowId,
            ["active"] = activeTab[tab.WindowId] == tab.Id, ["url"] = tab.Url, ["title"] = tab.Title, ["status"] = "complete",
            ["windowdetail"] = new JObject { ["id"] = tab.WindowId, ["focused"] = focusedWindow == tab.WindowId, ["type"] = "normal", ["state"] = windowState[tab.WindowId] },
        };

        private void Load(Tab tab, string url)
        {
            tab.History.Add(url);
            tab.At = tab.History.Count - 1;
            tab.Page = Read(url);
            tab.ScrollTop = tab.ScrollLeft = 0;
        }

        /// <summary>A file url or path gives that file's page; anything else an empty page.</summary>
        private static HtmlDocument Read(string url)
        {
            var page = new HtmlDocument();
            string path = url.StartsWith("file:") ? new Uri(url).LocalPath : url;
            if (File.Exists(path)) page.Load(path); else page.LoadHtml("<html><head></head><body></body></html>");
            return page;
        }

        private void Close(Tab tab)
        {
            tabs.Remove(tab);
            var left = tabs.Where(t => t.WindowId == tab.WindowId).ToList();
            if (left.Count > 0 && activeTab[tab.WindowId] == tab.Id) activeTab[tab.WindowId] = left.Last().Id;
            if (tabs.Count == 0) LastTabClosed?.Invoke();
        }

        /// <summary>A download is the file the url names (file: or a path), copied into the download folder.</summary>
        private JToken Download(string url)
        {
            string source = url.StartsWith("file:") ? new Uri(url).LocalPath : url;
            if (!File.Exists(source)) throw new ArgumentException("cannot download " + url);
            string folder = Path.Combine(Path.GetTempPath(), "BrowserExtensionHost-downloads");
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(source));
            File.Copy(source, target, true);
            string id = (downloads.Count + 1).ToString();
            downloads.Add(new JObject { ["id"] = id, ["url"] = url, ["filename"] = target, ["state"] = "complete", ["fileSize"] = new FileInfo(target).Length });
            return id;
        }

        /// <summary>A click follows a link and checks a check box or radio button.</summary>
        private JToken Click(Tab tab, HtmlNode node)
        {
            var link = node.AncestorsAndSelf().FirstOrDefault(n => n.Name == "a" && n.Attributes["href"] != null);
            string type = node.GetAttributeValue("type", "");
            if (node.Name == "input" && (type == "checkbox" || type == "radio"))
            {
                // The other radio buttons of the same name stay checked in this stub, unlike a
                // browser, which unchecks them.
                if (type == "radio" || node.Attributes["checked"] == null) node.SetAttributeValue("checked", "checked"); else node.Attributes.Remove("checked");
            }
            else if (link != null)
            {
                string href = HtmlEntity.DeEntitize(link.GetAttributeValue("href", ""));
                tab.History.RemoveRange(tab.At + 1, tab.History.Count - tab.At - 1);
                var from = tab.Url.Contains(":") ? new Uri(tab.Url) : new Uri(Path.GetFullPath(tab.Url));
                Load(tab, new Uri(from, href).AbsoluteUri);
            }
            return true;
        }

        private static string Read(HtmlNode node, string name)
        {
            switch (name)
            {
                case "text":
                case "innerText":
                case "outertext":
                case "innertext":
                    return node.Name == "input" ? node.GetAttributeValue("value", "") : HtmlEntity.DeEntitize(node.InnerText).Trim();
                case "innerHTML":
                    return node.InnerHtml;
                case "outerHTML":
                    return node.OuterHtml;
                case "value" when node.Name == "textarea":
                    return HtmlEntity.DeEntitize(node.InnerText);
                case "tagName":
                    return node.Name;
                default:
                    var attribute = node.Attributes[name ?? ""];
                    return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
            }
        }

        private static IEnumerable<HtmlNode> Children(HtmlNode node) => node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element);

        private static int Position(HtmlNode node) => Children(node.ParentNode).ToList().IndexOf(node);

        private static string Id(HtmlNode node) =>
            string.Join("/", node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse().Select(n => Position(n).ToString())) + "/" + node.Name.ToUpperInvariant();

        private static HtmlNode Element(Tab tab, string id)
        {
            HtmlNode node = tab.Page.DocumentNode;
            var parts = (id ?? "").Split('/');
            if (parts.Length < 2) throw new ArgumentException("no element " + id);
            foreach (string index in parts.Take(parts.Length - 1))
                node = node == null ? null : Children(node).ElementAtOrDefault(int.Parse(index));
            return node != null && node.Name.ToUpperInvariant() == parts.Last() ? node : throw new ArgumentException("no element " + id);
        }

        /// <summary>The block layout of the page's body: element -> box in page coordinates (hidden ones 0 high).</summary>
        private static Dictionary<HtmlNode, Rectangle> Layout(Tab tab)
        {
            var boxes = new Dictionary<HtmlNode, Rectangle>();
            int Place(HtmlNode node, int depth, int top)
            {
                // Only the hidden attribute, an inline display:none and a few tags hide an element
                // here, unlike a browser, which also applies style sheets and other CSS such as
                // visibility.
                bool hidden = node.Name == "head" || node.Name == "script" || node.Name == "style" || node.Name == "option" || node.Attributes["hidden"] != null
                    || Regex.IsMatch(node.GetAttributeValue("style", ""), @"display\s*:\s*none") || (node.Name == "input" && node.GetAttributeValue("type", "") == "hidden");
                int height = 0;
                if (!hidden)
                {
                    bool ownText = node.ChildNodes.Any(c => c.NodeType == HtmlNodeType.Text && c.InnerText.Trim() != "");
                    height = ownText || node.Name == "input" || node.Name == "select" || node.Name == "textarea" || node.Name == "img" ? Line : 0;
                    foreach (var child in Children(node)) height += Place(child, depth + 1, top + height);
                }
                else
                {
                    foreach (var child in node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element)) boxes[child] = new Rectangle(depth * Indent, top, 0, 0);
                }
                boxes[node] = new Rectangle(depth * Indent, top, hidden ? 0 : ViewWidth - 2 * depth * Indent, height);
                return height;
            }
            foreach (var root in Children(tab.Page.DocumentNode)) Place(root, 0, 0);
            return boxes;
        }

        private static int PageHeight(Tab tab) => Layout(tab).Values.Select(b => b.Bottom).DefaultIfEmpty(0).Max();

        /// <summary>The CDP commands a capture sends: the page's layout size, device metrics and a PNG of
        /// a clip of the page (Picture), scaled by the device scale and the clip's scale.</summary>
        private static JToken Cdp(Tab tab, string method, JObject p)
        {
            switch (method)
            {
                case "Page.enable":
                case "Page.stopLoading":
                    return new JObject();
                case "Page.getLayoutMetrics":
                    return new JObject
                    {
                        ["layoutViewport"] = new JObject { ["pageX"] = tab.ScrollLeft, ["pageY"] = tab.ScrollTop, ["clientWidth"] = ViewWidth, ["clientHeight"] = ViewHeight },
                        ["contentSize"] = new JObject { ["x"] = 0, ["y"] = 0, ["width"] = ViewWidth, ["height"] = PageHeight(tab) },
                    };
                case "Page.setDeviceMetricsOverride":
                    // A deviceScaleFactor of 0 gives a scale of 0 here, so pictures come out 1 px
                    // square, unlike CDP, where 0 turns the override off. A command without width
                    // clears the override in this stub.
                    tab.DeviceScale = p["width"] == null ? (double?)null : (double?)p["deviceScaleFactor"] ?? 1;
                    return new JObject();
                case "Page.captureScreenshot":
                    var clip = p["clip"] as JObject ?? new JObject { ["x"] = tab.ScrollLeft, ["y"] = tab.ScrollTop, ["width"] = ViewWidth, ["height"] = ViewHeight, ["scale"] = 1 };
                    return new JObject { ["data"] = Picture(tab, new Rectangle((int)clip["x"], (int)clip["y"], (int)clip["width"], (int)clip["height"]), ((double?)clip["scale"] ?? 1) * (tab.DeviceScale ?? 1)) };
            }
            throw new NotSupportedException("not supported by the stand-in");
        }

        /// <summary>A clip of the page as a base64 PNG: white, each element's box outlined and its own
        /// text written in it, as the block layout places them.</summary>
        private static string Picture(Tab tab, Rectangle clip, double scale)
        {
            using (var image = new Bitmap(Math.Max(1, (int)Math.Ceiling(clip.Width * scale)), Math.Max(1, (int)Math.Ceiling(clip.Height * scale))))
            using (var g = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.White);
                g.ScaleTransform((float)scale, (float)scale);
                g.TranslateTransform(-clip.X, -clip.Y);
                foreach (var box in Layout(tab).Where(b => b.Value.Height > 0 && b.Value.IntersectsWith(clip)))
                {
                    g.DrawRectangle(Pens.LightGray, box.Value);
                    string text = string.Concat(box.Key.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Text).Select(c => HtmlEntity.DeEntitize(c.InnerText))).Trim();
                    if (text != "") g.DrawString(text, font, Brushes.Black, box.Value.X + 2, box.Value.Y + 3);
                }
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>The selector of an element: the tab step with its title and url, then one step per
        /// element from html down, named by its tag, with its id, class and place among its siblings.</summary>
        private static JArray BuildSelector(Tab tab, HtmlNode node)
        {
            JObject Prop(string name, string value) => new JObject { ["name"] = name, ["value"] = value, ["pattern"] = "equal", ["accurate"] = "true" };
            var steps = new JArray(new JObject { ["type"] = "normal", ["name"] = "tab", ["props"] = new JArray(Prop("title", tab.Title), Prop("url", tab.Url)) });
            foreach (var n in node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse())
            {
                var props = new JArray();
                if (n.Attributes["id"] != null) props.Add(Prop("id", n.Attributes["id"].Value));
                if (n.Attributes["class"] != null) props.Add(Prop("class", n.Attributes["class"].Value));
                props.Add(Prop("nth-child", (Position(n) + 1).ToString()));
                steps.Add(new JObject { ["type"] = "normal", ["name"] = n.Name, ["props"] = props });
            }
            return steps;
        }

        /// <summary>The elements a query finds: by its cssSelector (or the one a step of its selector
        /// carries) when it has one, else by the selector's element steps (not the "tab", "document" or
        /// "common" steps), the first anywhere below the parent, each next one a child of the one before.
        /// A step's props must all match, but those marked accurate "false".</summary>
        private static List<HtmlNode> Query(Tab tab, JToken selector, string css, string parent)
        {
            HtmlNode root = string.IsNullOrEmpty(parent) ? tab.Page.DocumentNode : Element(tab, parent);
            var steps = new List<KeyValuePair<bool, List<Prop>>>(); // (child of the step before?, props)
            string Get(JObject o, string key) => (string)o.GetValue(key, StringComparison.OrdinalIgnoreCase);
            var levels = (selector as JArray ?? new JArray()).OfType<JObject>().Select(level => new
            {
                Name = Get(level, "name"),
                Type = Get(level, "type"),
                Props = (level.GetValue("props", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>()
                    .Select(p => new Prop(Get(p, "name"), Get(p, "value"), Get(p, "pattern"), Get(p, "accurate"))).ToList(),
            }).ToList();
            if (string.IsNullOrEmpty(css)) css = levels.SelectMany(l => l.Props).FirstOrDefault(p => p.Name == "cssSelector")?.Value;
            if (!string.IsNullOrEmpty(css))
            {
                foreach (Match m in Regex.Matches(css.Trim(), @"(\s*>\s*|\s+)?([^\s>]+)"))
                    steps.Add(new KeyValuePair<bool, List<Prop>>(m.Groups[1].Value.Trim() == ">", CssProps(m.Groups[2].Value)));
                var text = levels.SelectMany(l => l.Props).FirstOrDefault(p => p.Name == "outertext");
                if (text != null && steps.Count > 0) steps.Last().Value.Add(text);
            }
            else
            {
                foreach (var level in levels.Where(l => l.Type != "common" && l.Name != "tab" && l.Name != "document" && !string.IsNullOrEmpty(l.Name)))
                {
                    var props = level.Props.Where(p => p.Accurate != "false" && p.Name != "title" && p.Name != "url").ToList();
                    props.Add(new Prop("tagName", level.Name));
                    steps.Add(new KeyValuePair<bool, List<Prop>>(steps.Count > 0, props));
                }
            }
            IEnumerable<HtmlNode> found = new[] { root };
            foreach (var step in steps)
                found = found.SelectMany(n => step.Key ? Children(n) : n.Descendants().Where(d => d.NodeType == HtmlNodeType.Element)).Where(n => step.Value.All(p => p.Matches(n))).Distinct().ToList();
            return steps.Count == 0 ? new List<HtmlNode>() : found.ToList();
        }

        private static List<Prop> CssProps(string compound)
        {
            var props = new List<Prop>();
            foreach (Match m in Regex.Matches(compound, @"^[\w-]+|#[\w-]+|\.[\w-]+|:nth-child\((\d+)\)|\[([\w-]+)=""?([^""\]]*)""?\]"))
            {
                string v = m.Value;
                if (v[0] == '#') props.Add(new Prop("id", v.Substring(1)));
                else if (v[0] == '.') props.Add(new Prop("class~", v.Substring(1)));
                else if (v[0] == ':') props.Add(new Prop("nth-child", m.Groups[1].Value));
                else if (v[0] == '[') props.Add(new Prop(m.Groups[2].Value, m.Groups[3].Value));
                else props.Add(new Prop("tagName", v));
            }
            return props;
        }

        /// <summary>Collected data: per column (a selector and the attribute read, text by default) the
        /// values of the elements it finds, the n-th of each column making the n-th row.</summary>
        private static JToken CollectData(Tab tab, JArray columns)
        {
            var values = columns.OfType<JObject>().Select(c => Query(tab, c.GetValue("Selector", StringComparison.OrdinalIgnoreCase), null, null)
                .Select(n => Read(n, (string)c.GetValue("CollectAttrName", StringComparison.OrdinalIgnoreCase) is string name && name != "" ? name : "text") ?? "").ToList()).ToList();
            int rows = values.Select(v => v.Count).DefaultIfEmpty(0).Max();
            return new JArray(Enumerable.Range(0, rows).Select(r => new JArray(values.Select(v => r < v.Count ? v[r] : ""))));
        }

        private class Prop
        {
            public readonly string Name, Value, Pattern, Accurate;

            public Prop(string name, string value, string pattern = "equal", string accurate = "true")
            {
                Name = name; Value = value ?? ""; Pattern = pattern; Accurate = accurate;
            }

            public bool Matches(HtmlNode n)
            {
                switch (Name)
                {
                    case "tagName": return Value == "*" || string.Equals(n.Name, Value, StringComparison.OrdinalIgnoreCase);
                    case "nth-child": case "@index": return (Position(n) + 1).ToString() == Value;
                    case "class~": return n.GetAttributeValue("class", "").Split(' ').Contains(Value);
                }
                string actual = Read(n, Name) ?? "";
                switch (Pattern)
                {
                    case "regular": return Regex.IsMatch(actual, Value);
                    case "contains": return actual.Contains(Value);
                    default: return actual == Value;
                }
            }
        }

        /// <summary>Scripts: an assignment `name=function(a,b){return x}` (or `window.name=...`) is kept; a call `name(1,'y')` of
        /// a kept function, or a bare expression, is answered when each `+` operand is a literal, a
        /// parameter, one of document.title, document.URL, location.href, document.readyState,
        /// document.cookie or, on an element, a property of `element` (its attributes, innerText,
        /// value, tagName). Anything else is an error: the stand-in runs no script.</summary>
        private JToken Script(Tab tab, HtmlNode element, string code)
        {
            code = code.Trim().TrimEnd(';');
            var assignment = Regex.Match(code, @"^(?:window\.)?([A-Za-z_$][\w$]*)\s*=\s*(function[\s\S]*)$");
            if (assignment.Success)
            {
                scripts[assignment.Groups[1].Value] = assignment.Groups[2].Value;
                return "";
            }
            var values = new Dictionary<string, string>();
            var call = Regex.Match(code, @"^([A-Za-z_$][\w$]*)\((.*)\)$");
            if (call.Success && scripts.TryGetValue(call.Groups[1].Value, out string function))
            {
                var body = Regex.Match(function, @"^function\s*\(([^)]*)\)\s*\{\s*return\s+([^;{}]*);?\s*\}$");
                if (!body.Success) throw new NotSupportedException("the stand-in runs no script");
                var names = body.Groups[1].Value.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
                var given = Regex.Matches(call.Groups[2].Value, @"""[^""]*""|'[^']*'|[^,]+").Cast<Match>().Select(m => Value(tab, element, m.Value.Trim(), values)).ToList();
                for (int i = 0; i < names.Count; i++) values[names[i]] = i < given.Count ? given[i] : "undefined";
                code = body.Groups[2].Value;
            }
            return string.Concat(Regex.Split(code, @"\s*\+\s*").Select(operand => Value(tab, element, operand.Trim(), values)));
        }

        private string Value(Tab tab, HtmlNode element, string operand, Dictionary<string, string> values)
        {
            if (Regex.IsMatch(operand, @"^(""[^""]*""|'[^']*')$")) return operand.Substring(1, operand.Length - 2);
            if (Regex.IsMatch(operand, @"^-?\d+(\.\d+)?$")) return operand;
            if (values.TryGetValue(operand, out string value)) return value;
            if (element != null && operand.StartsWith("element.")) return Read(element, operand.Substring(8)) ?? "undefined";
            switch (operand)
            {
                case "document.title": return tab.Title;
                case "document.URL": case "location.href": case "window.location.href": return tab.Url;
                case "document.readyState": return "complete";
                case "window.devicePixelRatio": return (tab.DeviceScale ?? 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                case "document.cookie":
                    string host = Uri.TryCreate(tab.Url, UriKind.Absolute, out Uri uri) ? uri.Host : "";
                    // Only cookies whose domain is exactly the page's host are given here, unlike
                    // a browser, which also sends cookies of parent domains and checks each
                    // cookie's path.
                    return string.Join("; ", cookies.Where(c => (string)c["domain"] == host).Select(c => c["name"] + "=" + c["value"]));
            }
            throw new NotSupportedException("the stand-in runs no script: " + operand);
        }

        private static bool Same(JObject a, JObject b) => (string)a["domain"] == (string)b["domain"] && (string)a["path"] == (string)b["path"] && (string)a["name"] == (string)b["name"];

        /// <summary>cookies.getAll and cookies.remove filters: the url's host, a name, a domain.</summary>
        private static bool Matches(JObject cookie, JObject filter)
        {
            string url = (string)filter["url"], name = (string)filter["name"], domain = (string)filter["domain"];
            // A url filter is checked by host alone in this stub, unlike Chrome's cookies.getAll,
            // which also matches the url's path and scheme against each cookie.
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.Host.EndsWith(((string)cookie["domain"]).TrimStart('.'))) return false;
            if (!string.IsNullOrEmpty(name) && (string)cookie["name"] != name) return false;
            return string.IsNullOrEmpty(domain) || ((string)cookie["domain"]).TrimStart('.') == domain.TrimStart('.');
        }
    }
}
