// Stand-in for htmlayout.dll, the HTMLayout engine inside the HTMLayout application whose windows TelleBex
// (034) serves: the engine's exports that TelleBex's Htmlayout calls, under their names, with HWND and
// HELEMENT handles as IntPtr and the HLDOM_RESULT codes. The application's windows are element trees read
// from HTML files (HtmlAgilityPack); it draws nothing, so there is no layout (locations fail) and no
// behaviour handles an event. An element's handle is also its UID: its number in the order handles are given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace HTMLayout
{
    public struct RECT
    {
        public int left, top, right, bottom;
    }

    public static class HTMLayoutApi
    {
        public const int HLDOM_OK = 0, HLDOM_INVALID_HWND = 1, HLDOM_INVALID_HANDLE = 2,
            HLDOM_INVALID_PARAMETER = 4, HLDOM_OPERATION_FAILED = 5;
        public const uint STATE_CHECKED = 0x40, STATE_DISABLED = 0x80, STATE_READONLY = 0x100, STATE_POPUP = 0x8000000;

        private static readonly object Sync = new object();
        private static readonly Dictionary<IntPtr, HtmlNode> Windows = new Dictionary<IntPtr, HtmlNode>();
        private static readonly List<HtmlNode> Elements = new List<HtmlNode>();
        private static readonly HashSet<HtmlNode> Popups = new HashSet<HtmlNode>();

        /// <summary>The application opens the window hwnd on an HTML file.</summary>
        public static bool HTMLayoutLoadFile(IntPtr hwnd, string filename)
        {
            var doc = new HtmlDocument();
            // A file that cannot be read throws here. HTMLayout's HTMLayoutLoadFile returns false
            // instead.
            doc.Load(filename, Encoding.UTF8);
            lock (Sync) Windows[hwnd] = doc.DocumentNode.ChildNodes.First(n => n.NodeType == HtmlNodeType.Element);
            return true;
        }

        public static int HTMLayoutGetRootElement(IntPtr hwnd, out IntPtr phe)
        {
            lock (Sync)
            {
                phe = Windows.TryGetValue(hwnd, out var root) ? Handle(root) : IntPtr.Zero;
                return phe == IntPtr.Zero ? HLDOM_INVALID_HWND : HLDOM_OK;
            }
        }

        public static int HTMLayoutGetElementByUID(IntPtr hwnd, uint uid, out IntPtr phe)
        {
            lock (Sync)
            {
                phe = IntPtr.Zero;
                if (!Windows.TryGetValue(hwnd, out var root)) return HLDOM_INVALID_HWND;
                if (uid >= 1 && uid <= Elements.Count && Elements[(int)uid - 1].AncestorsAndSelf().Contains(root)) phe = (IntPtr)uid;
                return HLDOM_OK;
            }
        }

        public static int HTMLayoutGetChildrenCount(IntPtr he, out uint count)
        {
            uint n = 0;
            var r = On(he, e => { n = (uint)Children(e).Count; return HLDOM_OK; });
            count = n;
            return r;
        }

        public static int HTMLayoutGetNthChild(IntPtr he, uint n, out IntPtr phe)
        {
            var child = IntPtr.Zero;
            var r = On(he, e =>
            {
                var children = Children(e);
                if (n >= children.Count) return HLDOM_INVALID_PARAMETER;
                child = Handle(children[(int)n]);
                return HLDOM_OK;
            });
            phe = child;
            return r;
        }

        /// <summary>The root element's parent is no element (0).</summary>
        public static int HTMLayoutGetParentElement(IntPtr he, out IntPtr p_parent_he)
        {
            var parent = IntPtr.Zero;
            var r = On(he, e =>
            {
                if (!Windows.ContainsValue(e)) parent = Handle(e.ParentNode);
                return HLDOM_OK;
            });
            p_parent_he = parent;
            return r;
        }

        public static int HTMLayoutGetAttributeCount(IntPtr he, out uint p_count)
        {
            uint n = 0;
            var r = On(he, e => { n = (uint)e.Attributes.Count; return HLDOM_OK; });
            p_count = n;
            return r;
        }

        public static int HTMLayoutGetNthAttribute(IntPtr he, uint n, out string p_name, out string p_value)
        {
            string name = null, value = null;
            var r = On(he, e =>
            {
                if (n >= e.Attributes.Count) return HLDOM_INVALID_PARAMETER;
                name = e.Attributes[(int)n].Name;
                value = e.Attributes[(int)n].DeEntitizeValue;
                return HLDOM_OK;
            });
            p_name = name;
            p_value = value;
            return r;
        }

        /// <summary>A missing attribute gives null.</summary>
        public static int HTMLayoutGetAttributeByName(IntPtr he, string name, out string p_value)
        {
            string value = null;
            var r = On(he, e => { value = e.Attributes[name]?.DeEntitizeValue; return HLDOM_OK; });
            p_value = value;
            return r;
        }

        /// <summary>A null value removes the attribute.</summary>
        public static int HTMLayoutSetAttributeByName(IntPtr he, string name, string value)
        {
            return On(he, e =>
            {
                if (value == null) e.Attributes.Remove(name);
                else e.SetAttributeValue(name, Escape(value));
                return HLDOM_OK;
            });
        }

        public static int HTMLayoutGetElementHtml(IntPtr he, out byte[] utf8bytes, bool outer)
        {
            byte[] html = null;
            var r = On(he, e => { html = Encoding.UTF8.GetBytes(outer ? e.OuterHtml : e.InnerHtml); return HLDOM_OK; });
            utf8bytes = html;
            return r;
        }

        public static int HTMLayoutGetElementInnerText(IntPtr he, out byte[] utf8bytes)
        {
            var r = HTMLayoutGetElementInnerText16(he, out var text);
            utf8bytes = text == null ? null : Encoding.UTF8.GetBytes(text);
            return r;
        }

        public static int HTMLayoutGetElementInnerText16(IntPtr he, out string utf16words)
        {
            string text = null;
            var r = On(he, e => { text = HtmlEntity.DeEntitize(e.InnerText); return HLDOM_OK; });
            utf16words = text;
            return r;
        }

        /// <summary>The element's content becomes the one text.</summary>
        public static int HTMLayoutSetElementInnerText(IntPtr he, byte[] utf8bytes)
        {
            return On(he, e =>
            {
                e.RemoveAllChildren();
                e.AppendChild(e.OwnerDocument.CreateTextNode(Escape(Encoding.UTF8.GetString(utf8bytes))));
                return HLDOM_OK;
            });
        }

        /// <summary>Nothing is drawn, so no element has a location.</summary>
        public static int HTMLayoutGetElementLocation(IntPtr he, out RECT p_location, uint areas)
        {
            p_location = new RECT();
            return On(he, e => HLDOM_OPERATION_FAILED);
        }

        /// <summary>The state bits the element's attributes and popups give.</summary>
        public static int HTMLayoutGetElementState(IntPtr he, out uint pstateBits)
        {
            // Only attributes and shown popups set bits here. Runtime states that HTMLayout
            // tracks, such as focus or hover, are never reported.
            uint bits = 0;
            var r = On(he, e =>
            {
                if (e.Attributes.Contains("checked")) bits |= STATE_CHECKED;
                if (e.Attributes.Contains("disabled")) bits |= STATE_DISABLED;
                if (e.Attributes.Contains("readonly")) bits |= STATE_READONLY;
                if (Popups.Contains(e)) bits |= STATE_POPUP;
                return HLDOM_OK;
            });
            pstateBits = bits;
            return r;
        }

        public static int HTMLayoutGetElementType(IntPtr he, out string p_type)
        {
            string type = null;
            var r = On(he, e => { type = e.Name; return HLDOM_OK; });
            p_type = type;
            return r;
        }

        public static int HTMLayoutGetElementUID(IntPtr he, out uint puid)
        {
            puid = 0;
            var r = On(he, e => HLDOM_OK);
            if (r == HLDOM_OK) puid = (uint)he;
            return r;
        }

        public static int HTMLayoutShowPopup(IntPtr hePopup, IntPtr heAnchor, uint placement)
        {
            // The placement argument is ignored, and the anchor is only checked for a valid
            // handle. In HTMLayout, placement decides where the popup appears relative to the
            // anchor.
            return On(heAnchor, a => On(hePopup, p => { Popups.Add(p); return HLDOM_OK; }));
        }

        public static int HTMLayoutHidePopup(IntPtr he)
        {
            return On(he, e => { Popups.Remove(e); return HLDOM_OK; });
        }

        /// <summary>Queued for the element's behaviours; the stand-in's elements have none.</summary>
        public static int HTMLayoutPostEvent(IntPtr he, uint evt, IntPtr heSource, uint reason)
        {
            return On(he, e => HLDOM_OK);
        }

        /// <summary>No behaviour handles it.</summary>
        public static int HTMLayoutSendEvent(IntPtr he, uint evt, IntPtr heSource, uint reason, out bool handled)
        {
            handled = false;
            return On(he, e => HLDOM_OK);
        }

        /// <summary>A form control's value: its value attribute, else its text.</summary>
        public static int HTMLayoutControlGetValue(IntPtr he, out string pVal)
        {
            string value = null;
            var r = On(he, e => { value = e.Attributes["value"]?.DeEntitizeValue ?? HtmlEntity.DeEntitize(e.InnerText); return HLDOM_OK; });
            pVal = value;
            return r;
        }

        /// <summary>Calls back each element under he (not he itself) that the CSS selectors match, in
        /// document order, until the callback answers true. Selectors: tag, *, #id, .class, [attr],
        /// [attr=value], :nth-child(n), joined by space or &gt;, and comma lists.</summary>
        public static int HTMLayoutSelectElements(IntPtr he, string CSS_selectors, Func<IntPtr, bool> callback)
        {
            List<IntPtr> found = null;
            var r = On(he, e =>
            {
                var xpath = XPath(CSS_selectors);
                if (xpath == null) return HLDOM_INVALID_PARAMETER;
                found = (e.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>()).Select(Handle).ToList();
                return HLDOM_OK;
            });
            found?.Any(callback);
            return r;
        }

        /// <summary>Calls back each element under he, down to depth levels (0: all), whose tag, attribute
        /// and attribute value are the given ones (null: any), until the callback answers true.</summary>
        public static int HTMLayoutVisitElements(IntPtr he, string tagName, string attributeName, string attributeValue, Func<IntPtr, bool> callback, uint depth)
        {
            List<IntPtr> found = null;
            var r = On(he, e =>
            {
                found = e.Descendants().Where(d => d.NodeType == HtmlNodeType.Element
                        && (depth == 0 || d.Ancestors().TakeWhile(a => a != e).Count() < depth)
                        && (tagName == null || d.Name == tagName)
                        && (attributeName == null || d.Attributes.Contains(attributeName))
                        && (attributeValue == null || d.Attributes[attributeName]?.DeEntitizeValue == attributeValue))
                    .Select(Handle).ToList();
                return HLDOM_OK;
            });
            found?.Any(callback);
            return r;
        }

        private static int On(IntPtr he, Func<HtmlNode, int> action)
        {
            lock (Sync)
            {
                var i = (long)he;
                return i >= 1 && i <= Elements.Count ? action(Elements[(int)i - 1]) : HLDOM_INVALID_HANDLE;
            }
        }

        private static IntPtr Handle(HtmlNode e)
        {
            var i = Elements.IndexOf(e);
            if (i < 0) { Elements.Add(e); i = Elements.Count - 1; }
            return (IntPtr)(i + 1);
        }

        private static string Escape(string text) => text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

        private static List<HtmlNode> Children(HtmlNode e) => e.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Element).ToList();

        private static string XPath(string css)
        {
            var paths = new List<string>();
            foreach (var selector in css.Split(','))
            {
                var path = new StringBuilder(".");
                var axis = "//";
                foreach (Match step in Regex.Matches(selector.Trim(), @"(>)|[^\s>]+"))
                {
                    if (step.Groups[1].Success) { axis = "/"; continue; }
                    var compound = Regex.Match(step.Value, @"^([\w-]+|\*)?((?:#[\w-]+|\.[\w-]+|\[[\w-]+(?:=[^\]]*)?\]|:nth-child\(\d+\))*)$");
                    if (!compound.Success) return null;
                    path.Append(axis).Append(compound.Groups[1].Success ? compound.Groups[1].Value : "*");
                    foreach (Match p in Regex.Matches(compound.Groups[2].Value, @"#([\w-]+)|\.([\w-]+)|\[([\w-]+)(?:=[""']?([^\]""']*)[""']?)?\]|:nth-child\((\d+)\)"))
                        path.Append(p.Groups[1].Success ? $"[@id='{p.Groups[1].Value}']"
                            : p.Groups[2].Success ? $"[contains(concat(' ',normalize-space(@class),' '),' {p.Groups[2].Value} ')]"
                            : p.Groups[5].Success ? $"[count(preceding-sibling::*)={int.Parse(p.Groups[5].Value) - 1}]"
                            : p.Groups[4].Success ? $"[@{p.Groups[3].Value}='{p.Groups[4].Value}']" : $"[@{p.Groups[3].Value}]");
                    axis = "//";
                }
                if (path.Length == 1) return null;
                paths.Add(path.ToString());
            }
            return string.Join(" | ", paths);
        }
    }
}
