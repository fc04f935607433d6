// Stand-in for the Sogou browser and its extension (see Program.cs): the state (windows, tabs with their
// history, pages and scroll offsets, cookies) and the answer to each tabs.*, windows.*, cookies.* and
// elements.* command. An element id is the path of child indexes from the document to the element,
// then its tag, e.g. "0/1/3/INPUT". Pages have no layout, so commands that need one (bounds, element at
// a point) and the data-capture recorder answer with an error, as does a script it cannot answer from
// its state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace SogouExplorer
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

        private readonly List<Tab> tabs = new List<Tab>();
        private readonly Dictionary<int, int> activeTab = new Dictionary<int, int>(); // window id -> tab id
        private readonly Dictionary<int, string> windowState = new Dictionary<int, string>();
        private readonly List<JObject> cookies = new List<JObject>();
        private readonly Dictionary<string, string> scripts = new Dictionary<string, string>();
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

        public JObject Answer(JObject message)
        {
            string command = (string)message["command"];
            var args = message["args"] as JObject ?? new JObject();
            try
            {
                return Reply(0, "success", Run(command, args), null);
            }
            catch (Exception e)
            {
                return Reply(-1, "error", null, new JObject { ["code"] = -1, ["message"] = command + ": " + e.Message });
            }
        }

        private static JObject Reply(int code, string status, JToken content, JObject error) =>
            new JObject { ["code"] = code, ["status"] = status, ["result"] = new JObject { ["content"] = content, ["error"] = error } };

        private JToken Run(string command, JObject a)
        {
            switch (command)
            {
                case "tabs.query":
                    int window = (int?)a["windowId"] ?? -1;
                    return new JArray(tabs.Where(t => (window == -1 || t.WindowId == window) && (a["active"] == null || (bool)a["active"] == (activeTab[t.WindowId] == t.Id))).Select(t => t.Id));
                case "tabs.get":
                case "tabs.getDetail":
                    return Detail(TabOf(a));
                case "tabs.active":
                    var active = TabOf(a);
                    activeTab[active.WindowId] = active.Id;
                    focusedWindow = active.WindowId;
                    return true;
                case "tabs.navigate":
                    var tab = TabOf(a);
                    tab.History.RemoveRange(tab.At + 1, tab.History.Count - tab.At - 1);
                    Load(tab, (string)a["url"]);
                    return Detail(tab);
                case "tabs.goBack":
                case "tabs.goForward":
                    tab = TabOf(a);
                    int to = tab.At + (command == "tabs.goBack" ? -1 : 1);
                    if (to >= 0 && to < tab.History.Count) { tab.At = to; tab.Page = Read(tab.Url); }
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
                case "tabs.getDocument":
                    return TabOf(a).Page.DocumentNode.OuterHtml;
                case "tabs.scroll":
                    tab = TabOf(a);
                    if ((string)a["direction"] == "left") tab.ScrollLeft = (int)a["value"]; else tab.ScrollTop = (int)a["value"];
                    return (int)a["value"];
                case "tabs.getScroll":
                    tab = TabOf(a);
                    return (string)a["direction"] == "left" ? tab.ScrollLeft : tab.ScrollTop;
                case "tabs.executeScript":
                case "elements.executeScript":
                    return Script(TabOf(a), (string)a["code"]);
                case "tabs.querySelector":
                    var found = Query(TabOf(a), a);
                    int index = (int?)a["index"] ?? 0;
                    return index < found.Count ? Id(found[index]) : "";
                case "tabs.querySelectorAll":
                    found = Query(TabOf(a), a);
                    string attribute = (string)a["resultAttrName"];
                    return new JArray(found.Select(n => string.IsNullOrEmpty(attribute) ? Id(n) : Read(n, attribute)));
                case "windows.maximize":
                case "windows.minimized":
                    windowState[focusedWindow] = command == "windows.maximize" ? "maximized" : "minimized";
                    return true;
                case "cookies.set":
                    var cookie = (JObject)a.DeepClone();
                    cookie["domain"] = cookie["domain"] ?? new Uri((string)a["url"]).Host;
                    cookie["path"] = cookie["path"] ?? "/";
                    cookies.RemoveAll(c => Same(c, cookie));
                    cookies.Add(cookie);
                    return cookie;
                case "cookies.getAll":
                    return new JArray(cookies.Where(c => Matches(c, a)).Select(c => { var r = (JObject)c.DeepClone(); r.Remove("url"); return r; }));
                case "cookies.remove":
                    cookies.RemoveAll(c => Matches(c, a));
                    return true;
            }
            if (!command.StartsWith("elements.")) throw new NotSupportedException("not supported by the stand-in");
            var node = Element(TabOf(a), (string)a["elementId"]);
            switch (command)
            {
                case "elements.getText":
                    return Read(node, "text");
                case "elements.getHtml":
                    return node.OuterHtml;
                case "elements.getAttribute":
                    return Read(node, (string)a["name"]);
                case "elements.getAttributes":
                    return new JObject(node.Attributes.Select(x => new JProperty(x.Name, x.Value)));
                case "elements.getProperty":
                    return node.Attributes[(string)a["name"]] != null;
                case "elements.setAttribute":
                    node.SetAttributeValue((string)a["name"], (string)a["value"]);
                    return true;
                case "elements.focus":
                case "elements.scrollIntoViewIfNeeded":
                case "elements.rclick":
                    return true; // no focus ring or layout to change
                case "elements.click":
                case "elements.dblclick":
                    return Click(TabOf(a), node);
                case "elements.input":
                    string value = ((bool?)a["replace"] ?? true ? "" : Read(node, "value")) + (string)a["value"];
                    if (node.Name == "textarea") node.InnerHtml = HtmlDocument.HtmlEncode(value); else node.SetAttributeValue("value", value);
                    return true;
                case "elements.isEditable":
                    return (node.Name == "input" || node.Name == "textarea") && node.Attributes["disabled"] == null && node.Attributes["readonly"] == null;
                case "elements.isDisplayed":
                    return node.AncestorsAndSelf().All(n => n.Attributes["hidden"] == null && !Regex.IsMatch(n.GetAttributeValue("style", ""), @"display\s*:\s*none"));
                case "elements.getCheckStatus":
                    return node.Attributes["checked"] != null;
                case "elements.setCheckStatus":
                    if ((bool)a["isChecked"]) node.SetAttributeValue("checked", "checked"); else node.Attributes.Remove("checked");
                    return true;
                case "elements.getSelectOptions":
                case "elements.getSelectOption":
                    var options = node.SelectNodes(".//option")?.ToList() ?? new List<HtmlNode>();
                    Func<HtmlNode, string> option = o => (string)a["optionType"] == "value" ? o.GetAttributeValue("value", Read(o, "text")) : Read(o, "text");
                    if (command == "elements.getSelectOptions") return new JArray(options.Select(option));
                    var selected = options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? options.FirstOrDefault();
                    return selected == null ? "" : option(selected);
                case "elements.setSelectOptions":
                    var indexes = ((JArray)a["options"]).Select(i => (int)i).ToList(); // the options to select, by index
                    options = node.SelectNodes(".//option")?.ToList() ?? new List<HtmlNode>();
                    for (int i = 0; i < options.Count; i++)
                        if (indexes.Contains(i)) options[i].SetAttributeValue("selected", "selected"); else options[i].Attributes.Remove("selected");
                    return true;
                case "elements.getChildren":
                    return string.Join("|", node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(Id));
                case "elements.buildCssSelector":
                    return new JObject { ["path"] = string.Join(">", node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse().Select(n => n.Name + ":nth-child(" + (Position(n) + 1) + ")")) };
                case "elements.buildSelector":
                    return BuildSelector(TabOf(a), node);
                case "elements.getTableData":
                    return new JArray((node.SelectNodes(".//tr") ?? Enumerable.Empty<HtmlNode>()).Select(tr => new JArray(tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th").Select(c => Read(c, "text")))));
                case "elements.getIsTableName":
                    return node.Name == "table" ? Id(node) : "";
            }
            throw new NotSupportedException("not supported by the stand-in (pages have no layout)");
        }

        private Tab TabOf(JObject a)
        {
            int id = (int)a["tabId"];
            return tabs.FirstOrDefault(t => t.Id == id) ?? throw new ArgumentException("no tab with id " + id);
        }

        private JObject Detail(Tab tab) => new JObject
        {
            ["id"] = tab.Id, ["windowId"] = tab.WindowId, ["active"] = activeTab[tab.WindowId] == tab.Id,
            ["url"] = tab.Url, ["title"] = tab.Title, ["status"] = "complete",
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

        /// <summary>A click follows a link and checks a check box or radio button.</summary>
        private JToken Click(Tab tab, HtmlNode node)
        {
            var link = node.AncestorsAndSelf().FirstOrDefault(n => n.Name == "a" && n.Attributes["href"] != null);
            string type = node.GetAttributeValue("type", "");
            if (node.Name == "input" && (type == "checkbox" || type == "radio"))
            {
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
                    return HtmlEntity.DeEntitize(node.InnerText).Trim();
                case "innerHTML":
                    return node.InnerHtml;
                case "outerHTML":
                    return node.OuterHtml;
                case "value" when node.Name == "textarea":
                    return HtmlEntity.DeEntitize(node.InnerText);
                default:
                    var attribute = node.Attributes[name];
                    return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
            }
        }

        private static int Position(HtmlNode node) => node.ParentNode.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).ToList().IndexOf(node);

        private static string Id(HtmlNode node) =>
            string.Join("/", node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse().Select(n => Position(n).ToString())) + "/" + node.Name.ToUpperInvariant();

        private static HtmlNode Element(Tab tab, string id)
        {
            HtmlNode node = tab.Page.DocumentNode;
            var parts = (id ?? "").Split('/');
            if (parts.Length < 2) return node; // no element: the document
            foreach (string index in parts.Take(parts.Length - 1))
                node = node?.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).ElementAtOrDefault(int.Parse(index));
            return node != null && node.Name.ToUpperInvariant() == parts.Last() ? node : throw new ArgumentException("no element " + id);
        }

        /// <summary>The selector of an element: the tab step with its title and url, then one step per
        /// element from html down, named by its tag, with its id, class and place among its siblings.</summary>
        private static JArray BuildSelector(Tab tab, HtmlNode node)
        {
            JObject Prop(string name, string value) => new JObject { ["name"] = name, ["value"] = value, ["pattern"] = "equal", ["accurate"] = "true" };
            var levels = new JArray(new JObject { ["type"] = "normal", ["name"] = "tab", ["props"] = new JArray(Prop("title", tab.Title), Prop("url", tab.Url)) });
            foreach (var n in node.AncestorsAndSelf().Where(n => n.NodeType == HtmlNodeType.Element).Reverse())
            {
                var props = new JArray();
                if (n.Attributes["id"] != null) props.Add(Prop("id", n.Attributes["id"].Value));
                if (n.Attributes["class"] != null) props.Add(Prop("class", n.Attributes["class"].Value));
                props.Add(Prop("nth-child", (Position(n) + 1).ToString()));
                levels.Add(new JObject { ["type"] = "normal", ["name"] = n.Name, ["props"] = props });
            }
            return levels;
        }

        /// <summary>The elements a query finds: by its cssSelector (or the cssSelector a step of its
        /// selector carries) when it has one, else by the element steps of its selector (named by a tag,
        /// not the "tab", "document" or "common" step), each step a child of the one before.</summary>
        private static List<HtmlNode> Query(Tab tab, JObject a)
        {
            HtmlNode root = string.IsNullOrEmpty((string)a["parent"]) ? tab.Page.DocumentNode : Element(tab, (string)a["parent"]);
            var steps = new List<KeyValuePair<bool, List<Prop>>>(); // (child of the step before?, props)
            var selector = (a["selector"] as JArray ?? new JArray()).OfType<JObject>().Select(level => new
            {
                Name = (string)level.GetValue("name", StringComparison.OrdinalIgnoreCase),
                Type = (string)level.GetValue("type", StringComparison.OrdinalIgnoreCase),
                Props = (level.GetValue("props", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>().Select(p => new Prop(
                    (string)p.GetValue("name", StringComparison.OrdinalIgnoreCase), (string)p.GetValue("value", StringComparison.OrdinalIgnoreCase),
                    (string)p.GetValue("pattern", StringComparison.OrdinalIgnoreCase), (string)p.GetValue("accurate", StringComparison.OrdinalIgnoreCase))).ToList(),
            }).ToList();
            string css = (string)a["cssSelector"];
            if (string.IsNullOrEmpty(css)) css = selector.SelectMany(l => l.Props).FirstOrDefault(p => p.Name == "cssSelector")?.Value;
            if (!string.IsNullOrEmpty(css))
            {
                foreach (Match m in Regex.Matches(css.Trim(), @"(\s*>\s*|\s+)?([^\s>]+)"))
                    steps.Add(new KeyValuePair<bool, List<Prop>>(m.Groups[1].Value.Trim() == ">", CssProps(m.Groups[2].Value)));
            }
            else
            {
                foreach (var level in selector.Where(l => l.Type != "common" && l.Name != "tab" && l.Name != "document" && (!string.IsNullOrEmpty(l.Name) || l.Props.Any(p => p.Name == "tagName"))))
                {
                    var props = level.Props.Where(p => p.Accurate != "false").ToList();
                    if (!props.Any(p => p.Name == "tagName")) props.Add(new Prop("tagName", level.Name));
                    steps.Add(new KeyValuePair<bool, List<Prop>>(steps.Count > 0, props));
                }
            }
            IEnumerable<HtmlNode> found = new[] { root };
            foreach (var step in steps)
                found = found.SelectMany(n => step.Key ? n.ChildNodes.AsEnumerable() : n.Descendants()).Where(n => n.NodeType == HtmlNodeType.Element && step.Value.All(p => p.Matches(n))).Distinct().ToList();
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
                    case "nth-child": return (Position(n) + 1).ToString() == Value;
                    case "class~": return n.GetAttributeValue("class", "").Split(' ').Contains(Value);
                    case "title": case "url": return true; // the tab's level
                }
                string actual = Read(n, Name == "outertext" ? "text" : Name) ?? "";
                switch (Pattern)
                {
                    case "regular": return Regex.IsMatch(actual, Value);
                    case "contains": return actual.Contains(Value);
                    default: return actual == Value;
                }
            }
        }

        /// <summary>Scripts: an assignment `name=function(a,b){return x}` is kept; a call `name(1,'y')` of
        /// a kept function, or a bare expression, is answered when each `+` operand is a literal, a
        /// parameter or one of document.title, document.URL, location.href, document.readyState,
        /// document.cookie. Anything else is an error: the stand-in runs no script.</summary>
        private JToken Script(Tab tab, string code)
        {
            code = code.Trim().TrimEnd(';');
            var assignment = Regex.Match(code, @"^([A-Za-z_$][\w$]*)\s*=\s*(function[\s\S]*)$");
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
                var given = Regex.Matches(call.Groups[2].Value, @"""[^""]*""|'[^']*'|[^,]+").Cast<Match>().Select(m => Value(tab, m.Value.Trim(), values)).ToList();
                for (int i = 0; i < names.Count; i++) values[names[i]] = i < given.Count ? given[i] : "undefined";
                code = body.Groups[2].Value;
            }
            return string.Concat(Regex.Split(code, @"\s*\+\s*").Select(operand => Value(tab, operand.Trim(), values)));
        }

        private string Value(Tab tab, string operand, Dictionary<string, string> values)
        {
            if (Regex.IsMatch(operand, @"^(""[^""]*""|'[^']*')$")) return operand.Substring(1, operand.Length - 2);
            if (Regex.IsMatch(operand, @"^-?\d+(\.\d+)?$")) return operand;
            if (values.TryGetValue(operand, out string value)) return value;
            switch (operand)
            {
                case "document.title": return tab.Title;
                case "document.URL": case "location.href": case "window.location.href": return tab.Url;
                case "document.readyState": return "complete";
                case "document.cookie":
                    string host = Uri.TryCreate(tab.Url, UriKind.Absolute, out Uri uri) ? uri.Host : "";
                    return string.Join("; ", cookies.Where(c => (string)c["domain"] == host).Select(c => c["name"] + "=" + c["value"]));
            }
            throw new NotSupportedException("the stand-in runs no script: " + operand);
        }

        private static bool Same(JObject a, JObject b) => (string)a["domain"] == (string)b["domain"] && (string)a["path"] == (string)b["path"] && (string)a["name"] == (string)b["name"];

        /// <summary>cookies.getAll and cookies.remove filters: the url's host, a name, a domain.</summary>
        private static bool Matches(JObject cookie, JObject filter)
        {
            string url = (string)filter["url"], name = (string)filter["name"], domain = (string)filter["domain"];
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.Host.EndsWith(((string)cookie["domain"]).TrimStart('.'))) return false;
            if (!string.IsNullOrEmpty(name) && (string)cookie["name"] != name) return false;
            return string.IsNullOrEmpty(domain) || ((string)cookie["domain"]).TrimStart('.') == domain.TrimStart('.');
        }
    }
}
