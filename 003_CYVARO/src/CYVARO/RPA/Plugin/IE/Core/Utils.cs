/*
 * Finds, identifies and describes elements in Internet Explorer pages through MSHTML. Selectors
 * are JSON lists of SelectorProps segments. QuerySelector and QuerySelectorArrary send each
 * frame's share of segments to injected script functions through one shared ScriptRunner, step
 * into matched frames, and tag results with a data-uniqueid value that records the frame path;
 * FindIHTMLElement is the native fallback. FromUniqueId and ElementFromUniqueId turn such ids back
 * into elements, while IHTMLBuildSelector and BuildSelector describe an element as a selector.
 * GetMousePosition sets browserBounds, the query and point methods reset and accumulate offsetX
 * and offsetY, and GetElementBounding reads all three.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using MSHTML;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.Core.Commons;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Runtime.CompilerServices;
using CYVARO.RPA.Plugin.GUI;
using CYVARO.RPA.Plugin.Core;

namespace CYVARO.RPA.Plugin.IE.Core
{
    /// <summary>
    /// Every member is static, so the fields below are process-wide state: concurrent callers
    /// overwrite each other's offsets and bounds.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Single runner through which every script call in this class goes, whichever window it
        /// targets.
        /// </summary>
        private static ScriptRunner scriptRunner = new ScriptRunner();

        /// <summary>
        /// Attribute name written by SetUniqueId and searched by FromUniqueId and
        /// ElementFromUniqueId. It is a mutable public field, so changing it at run time makes ids
        /// written under the old name unfindable.
        /// </summary>
        public static string UNIQUE_KEY = "data-uniqueid";

        /// <summary>
        /// Holds the result of the last "GetType" probe in InjectJavaScript; a null or empty value
        /// there is what makes InjectJavaScript run the library scripts.
        /// </summary>
        public static string injectStatus = string.Empty;

        /// <summary>
        /// Sum of the left edges of the frame bounding rectangles crossed so far. QuerySelector,
        /// QuerySelectorArrary and ElementFromPoint reset it to 0 and add to it, and
        /// GetElementBounding adds it to element rectangles.
        /// </summary>
        public static int offsetX = 0;

        /// <summary>
        /// Vertical counterpart of offsetX, summed the same way from the frames' top edges.
        /// </summary>
        public static int offsetY = 0;

        /// <summary>
        /// Screen position of the browser content window, set by either GetMousePosition overload
        /// from GetWindowRect. Width and Height receive the window's right and bottom edges, and
        /// only X and Y are read elsewhere in this class.
        /// </summary>
        private static Rectangle browserBounds = new Rectangle();

        /// <summary>
        /// 注入js
        /// </summary>
        /// <param name="window2"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InjectJavaScript(IHTMLWindow2 window2)
        {
            // The "GetType" probe runs first, and the type-marker and selector scripts are
            // evaluated only when it returns null or empty, so calling this again on a prepared
            // window does not re-inject them. Every failure, including a version string that
            // Convert.ToInt32 cannot parse, is logged and swallowed, so callers get no signal that
            // injection failed.
            try
            {
                ScriptLibrary min = new ScriptLibrary();
                injectStatus = InvokeScript(window2, "GetType", new string[] { });
                if (string.IsNullOrEmpty(injectStatus))
                {
                    InvokeScript(window2, min.TypeMarkerScript(), new string[] { });
                    InvokeScript(window2, min.SelectorScript(), new string[] { });
                    // The value of this second probe is not kept, so injectStatus still holds the
                    // empty result from before injection.
                    InvokeScript(window2, "GetType", new string[] { });
                }
                // Defines the page global openArg on every call, whether or not the library was
                // just injected.
                InvokeScript(window2, "var openArg = true;", new string[] { });

                string ieVersionStr = InvokeScript(window2, "GetIEVersion", new string[] { });
                // Convert.ToInt32 turns a null result into 0, so a window whose script returns
                // nothing counts as below version 9 and also gets the dynamic script. For example
                // "8" gives 8 and the extra script, while "11" gives 11 and none.
                int ieVersion = Convert.ToInt32(ieVersionStr);
                if (ieVersion < 9)
                {
                    InvokeScript(window2, min.DynamicInject(), new string[] { });
                    NLogger.Default.Info("使用Polyfil");
                }
                NLogger.Default.Info("使用IE版本:" + ieVersionStr);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("注入JavaScript异常:" + ex);
            }
        }

        /// <summary>
        /// 通过id查找dom
        /// </summary>
        /// <param name="listeleSelectors"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IElementSelector> ElementSelectorFindByID(List<IElementSelector> listeleSelectors, Props prop)
        {
            // Each root adds at most one element, and results follow root order.
            List<IElementSelector> listeles = new List<IElementSelector>();
            foreach (var ele in listeleSelectors)
            {
                // getElementById searches the whole owning document, not just the subtree of ele;
                // a missing id adds nothing, and roots sharing a document add the same
                // element again.
                IHTMLElement tmpEle = ((ele as IHTMLElement).document as IHTMLDocument3).getElementById(prop.Value);
                if (tmpEle != null)
                {
                    listeles.Add(tmpEle as IElementSelector);
                }
            }
            return listeles;
        }


        /// <summary>
        /// 查找dom的子节点
        /// </summary>
        /// <param name="listeleSelectors"></param>
        /// <param name="cssSelector"></param>
        /// <param name="tagName"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IElementSelector> ElementSelectorFindChildren(List<IElementSelector> listeleSelectors, string cssSelector, string tagName, Props prop)
        {
            // Works in one of two modes per root. With a CSS selector, every querySelectorAll
            // match under the root is a parent whose direct element children are tested; without
            // one, the root's own direct children are tested. A child is kept only when its
            // lowercased tagName equals tagName, so tagName must be passed in lowercase, and when
            // its prop value passes prop.Pattern. Roots that share descendants can add the same
            // element more than once.
            List<IElementSelector> listeles = new List<IElementSelector>();

            foreach (var item in listeleSelectors)
            {
                NLogger.Default.Info("cssSeletor: " + cssSelector);
                IHTMLDOMChildrenCollection nEle = null;

                if (!string.IsNullOrEmpty(cssSelector))
                {
                    nEle = item.querySelectorAll(cssSelector);
                    NLogger.Default.Trace("cssSeletor length: " + nEle.length.ToString());
                    for (int i = 0; i < nEle.length; i++)
                    {
                        //获得每一个节点
                        IHTMLElement simgleEle = nEle.item(i) as IHTMLElement;
                        IHTMLElementCollection eles = simgleEle.children as IHTMLElementCollection;

                        NLogger.Default.Trace(prop.Name + " ele null:" + (simgleEle == null));

                        NLogger.Default.Trace("cssSeletor====:" + cssSelector);

                        for (int j = 0; j < eles.length; j++)
                        {
                            simgleEle = eles.item(j, System.Type.Missing) as IHTMLElement;

                            if (simgleEle != null && simgleEle.tagName.ToLower() == tagName)
                            {
                                string value1 = string.Empty;

                                // The "class" name is read through className, and any other name
                                // through getAttribute with flag 0. A non-string attribute value
                                // becomes null through the as-cast and then fails every pattern.
                                if (prop.Name == "class")
                                {
                                    value1 = simgleEle.className;
                                }
                                else
                                {
                                    value1 = simgleEle.getAttribute(prop.Name, 0) as string;
                                }

                                NLogger.Default.Trace(prop.Name + "===>" + value1);

                                // Pattern rules, shared by all three finder methods. "=" is exact
                                // equality. "~=" is a plain substring test, so "btn" matches
                                // "mybtnx". "^=" and "$=" become regexes by adding ^ or $, so
                                // prop.Value is read as a regex and "a.b" with "^=" also matches
                                // "axb". "regexp" uses prop.Value as is. "!=" keeps differing
                                // values only when prop.Name is "class". Any other pattern, and
                                // any null or empty value, adds nothing, and an invalid regex
                                // makes Regex.IsMatch throw.
                                if (prop.Pattern == "=")
                                {
                                    if (!string.IsNullOrEmpty(value1) && prop.Value == value1)
                                    {
                                        IElementSelector tElement = simgleEle as IElementSelector;
                                        listeles.Add(tElement as IElementSelector);
                                    }
                                }
                                else if (prop.Pattern == "~=")
                                {
                                    if (!string.IsNullOrEmpty(value1) && value1.Contains(prop.Value))
                                    {
                                        IElementSelector tElement = simgleEle as IElementSelector;
                                        listeles.Add(tElement as IElementSelector);
                                    }
                                }
                                else if (prop.Pattern == "^=")
                                {
                                    if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, "^" + prop.Value))
                                    {
                                        IElementSelector tElement = simgleEle as IElementSelector;
                                        listeles.Add(tElement as IElementSelector);
                                    }
                                }
                                else if (prop.Pattern == "$=")
                                {
                                    if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value + "$"))
                                    {
                                        IElementSelector tElement = simgleEle as IElementSelector;
                                        listeles.Add(tElement as IElementSelector);
                                    }
                                }
                                else if (prop.Pattern == "regexp")
                                {
                                    if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value))
                                    {
                                        IElementSelector tElement = simgleEle as IElementSelector;
                                        listeles.Add(tElement as IElementSelector);
                                    }
                                }
                                else if (prop.Pattern == "!=")
                                {
                                    if (prop.Name == "class")
                                    {
                                        if (!string.IsNullOrEmpty(value1))
                                        {
                                            if (value1 != prop.Value)
                                            {
                                                IElementSelector tmpIos = simgleEle as IElementSelector;
                                                listeles.Add(tmpIos);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else//没有CSS选择器
                {
                    // Without a CSS selector, the root itself is the parent whose direct element
                    // children face the same tag and pattern tests as above.
                    IHTMLElementCollection eles = (item as IHTMLElement).children as IHTMLElementCollection;
                    for (int j = 0; j < eles.length; j++)
                    {
                        IHTMLElement simgleEle = eles.item(j, System.Type.Missing) as IHTMLElement;

                        NLogger.Default.Trace(prop.Name + " ele null:" + (simgleEle == null).ToString());

                        if (simgleEle != null && simgleEle.tagName.ToLower() == tagName)
                        {
                            string value1 = string.Empty;

                            if (prop.Name == "class")
                            {
                                value1 = simgleEle.className;
                            }
                            else
                            {
                                value1 = simgleEle.getAttribute(prop.Name, 0) as string;
                            }

                            NLogger.Default.Trace(prop.Name + "===>" + value1);

                            if (prop.Pattern == "=")
                            {
                                if (!string.IsNullOrEmpty(value1) && prop.Value == value1)
                                {
                                    IElementSelector tElement = simgleEle as IElementSelector;
                                    listeles.Add(tElement as IElementSelector);
                                }
                            }
                            else if (prop.Pattern == "~=")
                            {
                                if (!string.IsNullOrEmpty(value1) && value1.Contains(prop.Value))
                                {
                                    IElementSelector tElement = simgleEle as IElementSelector;
                                    listeles.Add(tElement as IElementSelector);
                                }
                            }
                            else if (prop.Pattern == "^=")
                            {
                                if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, "^" + prop.Value))
                                {
                                    IElementSelector tElement = simgleEle as IElementSelector;
                                    listeles.Add(tElement as IElementSelector);
                                }
                            }
                            else if (prop.Pattern == "$=")
                            {
                                if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value + "$"))
                                {
                                    IElementSelector tElement = simgleEle as IElementSelector;
                                    listeles.Add(tElement as IElementSelector);
                                }

                            }
                            else if (prop.Pattern == "regexp")
                            {
                                if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value))
                                {
                                    IElementSelector tElement = simgleEle as IElementSelector;
                                    listeles.Add(tElement as IElementSelector);
                                }
                            }
                            else if (prop.Pattern == "!=")
                            {
                                if (prop.Name == "class")
                                {
                                    if (!string.IsNullOrEmpty(value1))
                                    {
                                        if (value1 != prop.Value)
                                        {
                                            IElementSelector tmpIos = simgleEle as IElementSelector;
                                            listeles.Add(tmpIos);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listeles;
        }



        /// <summary>
        /// 搜索元素的所有匹配的子节点
        /// </summary>
        /// <param name="listeleSelectors"></param>
        /// <param name="cssSelector"></param>
        /// <param name="tagName"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IElementSelector> ElementSelectorFindAll(List<IElementSelector> listeleSelectors, string cssSelector, string tagName, Props prop)
        {
            // Unlike ElementSelectorFindChildren, this tests the querySelectorAll matches
            // themselves rather than their children, and it uses cssSelector without an empty
            // check. The selector usually already encodes the tag and attribute, and the tag and
            // Pattern test here rechecks each match. For example, path "div span#x" with prop id=x
            // keeps only span matches whose id equals "x".
            List<IElementSelector> listeles = new List<IElementSelector>();
            foreach (var item in listeleSelectors)
            {
                NLogger.Default.Info("cssSeletor: " + cssSelector);
                IHTMLDOMChildrenCollection nEle = item.querySelectorAll(cssSelector);
                NLogger.Default.Trace("cssSeletor length: " + nEle.length.ToString());
                for (int i = 0; i < nEle.length; i++)
                {
                    //获得每一个节点
                    IHTMLElement simgleEle = nEle.item(i) as IHTMLElement;
                    NLogger.Default.Trace(prop.Name + " ele null:" + (simgleEle == null).ToString());
                    if (simgleEle != null && simgleEle.tagName.ToLower() == tagName)
                    {
                        string value1 = string.Empty;

                        if (prop.Name == "class")
                        {
                            value1 = simgleEle.className;
                        }
                        else
                        {
                            value1 = simgleEle.getAttribute(prop.Name, 0) as string;
                        }

                        NLogger.Default.Trace(prop.Name + "===>" + value1);

                        if (prop.Pattern == "=")
                        {
                            if (!string.IsNullOrEmpty(value1) && prop.Value == value1)
                            {
                                IElementSelector tElement = simgleEle as IElementSelector;
                                listeles.Add(tElement);
                            }
                        }
                        else if (prop.Pattern == "~=")
                        {
                            if (!string.IsNullOrEmpty(value1) && value1.Contains(prop.Value))
                            {
                                IElementSelector tElement = simgleEle as IElementSelector;
                                listeles.Add(tElement);
                            }
                        }
                        else if (prop.Pattern == "^=")
                        {
                            if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, "^" + prop.Value))
                            {
                                IElementSelector tElement = simgleEle as IElementSelector;
                                listeles.Add(tElement);
                            }
                        }
                        else if (prop.Pattern == "$=")
                        {
                            if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value + "$"))
                            {
                                IElementSelector tElement = simgleEle as IElementSelector;
                                listeles.Add(tElement);
                            }
                        }
                        else if (prop.Pattern == "regexp")
                        {
                            if (!string.IsNullOrEmpty(value1) && Regex.IsMatch(value1, prop.Value))
                            {
                                IElementSelector tElement = simgleEle as IElementSelector;
                                listeles.Add(tElement as IElementSelector);
                            }
                        }
                        else if (prop.Pattern == "!=")
                        {
                            if (prop.Name == "class")
                            {
                                if (!string.IsNullOrEmpty(value1))
                                {
                                    if (value1 != prop.Value)
                                    {
                                        IElementSelector tmpIos = simgleEle as IElementSelector;
                                        listeles.Add(tmpIos);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listeles;
        }


        /// <summary>
        /// 从selector的选择器查询得元素
        /// </summary>
        /// <param name="selector">选择器</param>
        /// <param name="doc2">窗口</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IHTMLElement> FindIHTMLElement(string selector, IHTMLDocument2 doc2)
        {
            // Resolves selector segments natively, one at a time. tempEles2 holds the current
            // roots, and Paths holds the tags of unfiltered segments seen since the last filtered
            // one. A segment with accurate props is matched under the roots with Paths as a
            // descendant prefix; its props' results are intersected, the survivors replace the
            // roots, and Paths is cleared. Leftover Paths are queried under the final roots.
            // Example: [div, span with accurate id=x] from body gives Paths ["div"], then path
            // "div span#x", and the result is that span.
            List<IHTMLElement> elements = new List<IHTMLElement>();
            List<SelectorProps> selectorProps = JsonConvert.DeserializeObject<List<SelectorProps>>(selector.ToString());

            IHTMLElement rootEle = doc2.body;
            IElementSelector simgleEle = null;
            List<string> Paths = new List<string>();
            List<IElementSelector> tempEles = new List<IElementSelector>();
            List<IElementSelector> tempEles2 = new List<IElementSelector>();
            // In a frameset document, body is the frameset element, so the document's top-level
            // element nodes become the roots instead.
            if (rootEle.tagName.ToLower() == "body")
            {
                simgleEle = doc2.body as IElementSelector;
                // The body itself is the single starting root, so the first segment is matched
                // below body, never against body.
                tempEles2.Add(simgleEle);
            }
            else//当根节点不是body时,循环document的子节点
            {
                IHTMLDOMChildrenCollection childNodes = (doc2 as IHTMLDocument3).childNodes as IHTMLDOMChildrenCollection;
                for (int i = 0; i < childNodes.length; i++)
                {
                    simgleEle = childNodes.item(i) as IHTMLElement as IElementSelector;
                    if (simgleEle != null)
                    {
                        tempEles2.Add(simgleEle);
                    }
                }
            }

            //遍历每个节点
            foreach (var selectorItem in selectorProps)
            {
                string index_k = selectorItem.Name;
                // Segments named "#text" are skipped, and they neither filter the roots nor extend
                // Paths.
                if (index_k == "#text")
                {
                    continue;
                }

                //第一层没有过滤条件
                if (!selectorItem.Props.Any(p => p.Accurate.As<bool>()))
                {
                    Paths.Add(index_k);
                }
                // This stays null when the segment has no accurate prop, which later leaves the
                // roots and Paths unchanged.
                List<IElementSelector> segmentEles = null;
                //存在过滤条件
                foreach (var prop in selectorItem.Props)
                {
                    //精确匹配
                    if (prop.Accurate.As<bool>())
                    {
                        // First tries the CSS path "prefix tag#id" under each root. If that finds
                        // nothing, it falls back to getElementById on the roots' documents, which
                        // ignores both the tag and the prefix path.
                        if (prop.Name == "id")
                        {
                            string path = string.Empty;
                            if (Paths.Count > 0)
                            {
                                // Example: Paths [div, ul] with segment li and id x give "div ul
                                // li#x".
                                path = string.Join(" ", Paths) + " " + index_k + "#" + prop.Value;
                            }
                            else
                            {
                                path = index_k + "#" + prop.Value;
                            }
                            tempEles = ElementSelectorFindAll(tempEles2, path, index_k, prop);

                            if (tempEles.Count == 0)
                            {
                                tempEles = ElementSelectorFindByID(tempEles2, prop);
                            }
                        }
                        else if (prop.Name == "class")
                        {
                            // Up to three attempts, stopping at the first that finds something.
                            // With no prefix, it tests children of the roots, then all descendants
                            // with the tag. With a prefix "p", it tests descendants matching "p
                            // tag", then children of descendants matching "p". The className
                            // comparison takes the whole string, so "=" with "btn" misses an
                            // element whose class is "btn primary".
                            string path = string.Empty;
                            if (Paths.Count > 0)
                            {
                                path = string.Join(" ", Paths) + " " + index_k;
                            }

                            // path is empty exactly when no unfiltered segment is pending.
                            if (string.IsNullOrEmpty(path))
                            {
                                tempEles = ElementSelectorFindChildren(tempEles2, path, index_k, prop);
                            }

                            if (tempEles.Count == 0)
                            {
                                tempEles = ElementSelectorFindAll(tempEles2, string.IsNullOrEmpty(path) ? index_k : path, index_k, prop);
                            }

                            if (tempEles.Count == 0)
                            {
                                path = string.Join(" ", Paths);
                                tempEles = ElementSelectorFindChildren(tempEles2, path, index_k, prop);
                            }
                        }
                        else if (prop.Name == "index")
                        {
                            // Index is the only prop restricted to "="; any other pattern makes
                            // the whole lookup throw Invalid_Selector.
                            if (!prop.Pattern.Equals("="))
                            {
                                throw new AutomationException(eErrorMessageType.Invalid_Selector);
                            }
                            int inx = 1;
                            // int.TryParse overwrites inx with 0 on failure. A non-numeric value
                            // therefore compares every position with -1 and this prop yields
                            // nothing.
                            int.TryParse(prop.Value, out inx);

                            foreach (IElementSelector simgleEle2 in tempEles2)
                            {
                                // Index is 1-based over all element children, not per tag, and the
                                // child at that position must also carry the segment's tag. With
                                // inx 3 and tag "li", only a third child that is an li matches,
                                // unlike CSS :nth-of-type.
                                if (Paths.Count == 0)
                                {
                                    IHTMLElement rootEle2 = simgleEle2 as IHTMLElement;
                                    IHTMLElementCollection eles = rootEle2.children as IHTMLElementCollection;
                                    for (int i = 0; i < eles.length; i++)
                                    {
                                        IHTMLElement ele = eles.item(i, System.Type.Missing) as IHTMLElement;
                                        NLogger.Default.Trace(" ele null:" + (ele == null).ToString());
                                        if (ele != null && ele.tagName.ToLower() == index_k && inx - 1 == i)
                                        {
                                            simgleEle = ele as IElementSelector;
                                            NLogger.Default.Trace("1111111111111111111:" + (simgleEle == null).ToString());
                                            tempEles.Add(simgleEle);
                                        }
                                    }
                                }
                                else
                                {
                                    // With a pending prefix, each match of the prefix under the
                                    // root is a parent. The length check skips parents with fewer
                                    // than inx children.
                                    string path = string.Join(" ", Paths);
                                    NLogger.Default.Trace("pppppppppppppppppppppppppppppppppppppppppppp" + path);

                                    IHTMLDOMChildrenCollection item = simgleEle2.querySelectorAll(path);
                                    for (int i = 0; i < item.length; i++)
                                    {

                                        IHTMLElementCollection eles = (item.item(i) as IHTMLElement).children as IHTMLElementCollection;
                                        if (eles.length > inx - 1)
                                        {
                                            for (int j = 0; j < eles.length; j++)
                                            {
                                                IHTMLElement ele = eles.item(j, System.Type.Missing) as IHTMLElement;
                                                NLogger.Default.Trace(index_k + "-----rrrrrrrrrrrrr---------" + " ele null:" + (ele == null).ToString());

                                                NLogger.Default.Trace("cssSeletor====:" + path);

                                                if (ele != null && ele.tagName.ToLower() == index_k && inx - 1 == j)
                                                {
                                                    simgleEle = ele as IElementSelector;
                                                    NLogger.Default.Trace("1111111111111111111:" + (simgleEle == null).ToString());
                                                    tempEles.Add(simgleEle);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other attribute becomes the selector tag[name="value"] behind
                            // the prefix, rechecked by Pattern. If nothing matches, the children
                            // of the prefix matches, or of the roots when there is no prefix, are
                            // tested instead.
                            string path = string.Empty;
                            if (Paths.Count > 0)
                            {
                                path = string.Join(" ", Paths) + " " + index_k + "[" + prop.Name + "=\"" + prop.Value + "\"]";
                            }
                            else
                            {
                                path = index_k + "[" + prop.Name + "=\"" + prop.Value + "\"]";
                            }
                            tempEles = ElementSelectorFindAll(tempEles2, path, index_k, prop);
                            if (tempEles.Count == 0)
                            {
                                path = string.Join(" ", Paths);
                                tempEles = ElementSelectorFindChildren(tempEles2, path, index_k, prop);
                            }
                        }

                        // Each further exact prop narrows the matches of the previous ones.
                        if (segmentEles != null)
                        {
                            tempEles = tempEles.Where(e => segmentEles.Contains(e)).ToList();
                        }
                        // tempEles is replaced by a fresh list so that the next prop's attempts
                        // start empty and their Count checks mean "nothing found yet".
                        segmentEles = tempEles;
                        tempEles = new List<IElementSelector>();
                    }
                }

                // A filtered segment's results become the roots for the next segment and the
                // accumulated prefix is dropped; an unfiltered segment keeps the current roots.
                if (segmentEles != null)
                {
                    tempEles2 = segmentEles;
                    Paths = new List<string>();
                }
                // Every segment, filtered or not, must leave at least one root, or the whole
                // selector is rejected with Invalid_Selector. An unfiltered segment can only fail
                // here if the roots were already empty.
                if (tempEles2.Count == 0)
                {
                    throw new AutomationException(eErrorMessageType.Invalid_Selector);
                }
            }

            // Trailing unfiltered segments still in Paths are applied as one descendant query
            // under each root. With no pending Paths, the roots themselves are the answer, so a
            // selector ending in a filtered segment returns exactly its matches.
            if (tempEles2.Count != 0)
            {
                foreach (var item in tempEles2)
                {
                    if (Paths.Count != 0)
                    {
                        // Example: roots [div#main] with Paths [ul, li] query "ul li" under each
                        // root and return every match; overlapping roots can return an element
                        // twice.
                        IHTMLDOMChildrenCollection tmpEment = item.querySelectorAll(string.Join(" ", Paths));
                        for (int i = 0; i < tmpEment.length; i++)
                        {
                            IHTMLElement ele = tmpEment.item(i) as IHTMLElement;
                            elements.Add(ele);
                        }
                    }
                    else
                    {
                        elements.Add(item as IHTMLElement);
                    }
                }
            }
            else
            {
                foreach (var item in tempEles2)
                {
                    elements.Add(item as IHTMLElement);
                }
            }
            return elements;
        }

        /// <summary>
        /// 从UI元素生成css选择器
        /// </summary>
        /// <param name="selector">传入选择器</param>
        /// <param name="innerText">innerText中文值</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertCssSelector(string selector, out string innerText)
        {
            // Flattens the segments into one descendant CSS selector, using only accurate props.
            // id becomes #v and index becomes :nth-of-type(v); class and other names become
            // [name="v"]. innerText has no CSS form, so it goes out through innerText, and the
            // last one wins. Example: div with id main, then a with index 2, gives "div#main
            // a:nth-of-type(2)".
            innerText = string.Empty;
            NLogger.Default.Trace("selector ->" + selector.ToString());
            List<SelectorProps> selectorProps = JsonConvert.DeserializeObject<List<SelectorProps>>(selector.ToString());
            List<string> Path = new List<string>();

            //遍历每个节点
            foreach (var index_k in selectorProps)
            {
                // Unlike FindIHTMLElement, this does not skip "#text" segments, so they appear as
                // a tag name in the output.
                string index_t = index_k.Name;

                foreach (var prop in index_k.Props)
                {
                    //精确匹配
                    if (prop.Accurate.As<bool>())
                    {
                        if (prop.Name == "id")
                        {
                            index_t = index_t + "#" + prop.Value;
                        }
                        else if (prop.Name == "index")
                        {
                            index_t = index_t + ":nth-of-type(" + prop.Value + ")";
                        }
                        else if (prop.Name == "class")
                        {
                            // Replace makes a single pass, so a run of three spaces shrinks to two
                            // rather than one, and the attribute selector then needs the class
                            // attribute to equal that text exactly.
                            index_t = index_t + "[" + prop.Name + "=\"" + prop.Value.Replace("  ", " ") + "\"]";
                        }
                        else if (prop.Name == "innerText")
                        {
                            innerText = prop.Value;
                        }
                        else
                        {
                            index_t = index_t + "[" + prop.Name + "=\"" + prop.Value + "\"]";
                        }
                    }
                }

                Path.Add(index_t);
            }

            // Joining with spaces makes every step a descendant combinator, not a child
            // combinator.
            return string.Join(" ", Path);
        }

        /// <summary>
        /// 执行查找元素
        /// </summary>
        /// <param name="selector">ui元素</param>
        /// <param name="cssSelector">css选择器</param>
        /// <param name="win">浏览器开启状态</param>
        /// <param name="index">是否全部匹配</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        public static string QuerySelector(string selector, string cssSelector = "", IHTMLWindow2 win = null, int index = 1)
        {
            // Drives a lookup across frames. Each pass takes the unconsumed segments up to and
            // including the first frame or iframe, runs them through __rpa_query in the current
            // window, and collects the matches. If the first match is a frame, its offset is
            // added, win moves to its content window, its index joins frameTree, and the next pass
            // runs there; otherwise the loop ends. The answer is the data-uniqueid path of one
            // match, or a JSON array of all of them when index is -1.
            List<IHTMLElement> foundElements = new List<IHTMLElement>();

            List<string> frameTree = new List<string>();
            // frameTree starts at "document" and gains one entry per frame entered; SetUniqueId
            // writes it into each id.
            frameTree.Add("document");

            var tmpSelector = JsonConvert.DeserializeObject<List<SelectorProps>>(selector.ToString());
            List<SelectorProps> tmpSelectorNoIndex = new List<SelectorProps>();

            // Offsets restart for every lookup, so a later GetElementBounding measures through
            // exactly the frames entered here.
            offsetX = 0;
            offsetY = 0;

            //循环递归执行,frame切换
            bool iscontrol = true;
            while (iscontrol)
            {
                // Drops the segments sent in the previous pass. They are the same instances taken
                // from tmpSelector, so Remove finds them. "#text" segments stay in tmpSelector and
                // are passed over again each time.
                if (tmpSelectorNoIndex.Count > 0)
                {
                    foreach (var item in tmpSelectorNoIndex)
                    {
                        tmpSelector.Remove(item);
                    }
                    tmpSelectorNoIndex.Clear();
                }

                // Collection stops right after a frame or iframe segment, so later segments wait
                // until the loop has switched into that frame.
                foreach (var item in tmpSelector)
                {
                    if (item.Name != "#text")
                    {
                        tmpSelectorNoIndex.Add(item);

                        if (item.Name == "frame")
                        {
                            break;
                        }
                        else if (item.Name == "iframe")
                        {
                            break;
                        }
                    }
                }

                // Only this pass's segments are serialized, so the script sees a selector relative
                // to the current window.
                string ss = JsonConvert.SerializeObject(tmpSelectorNoIndex);
                NLogger.Default.Info("win is null --->" + (win == null).ToString());
                var value = QuerySelector(win, ss, cssSelector);
                NLogger.Default.Info("QuerySelector value --->" + value?.ToString());
                int result = 0;

                // The script answers with a count, null, or something else. A count n above 0
                // fetches matches 0 to n-1 with __rpa_foundAt. A count of 0 or null falls back to
                // FindIHTMLElement on win.document, so win must be set. Any other value is taken
                // as a single element. For example "3" adds three elements, while a null answer
                // leaves result at 0.
                if (int.TryParse(value?.ToString(), out result) || value == null)
                {
                    //0代表全部查询
                    if (result == 0 || value == null)
                    {
                        List<IHTMLElement> allElements = FindIHTMLElement(ss, win.document);
                        if (foundElements.Count > 0)
                        {
                            foundElements.Clear();
                        }
                        foundElements = allElements;
                    }

                    // When result is above 0 the fallback has not run, so only the script's
                    // matches are collected here.
                    for (int i = 0; i < result; i++)
                    {
                        IHTMLElement element = GetElementByIndex(win, ss, i);
                        NLogger.Default.Trace("?????????????????:" + (element == null).ToString());
                        foundElements.Add(element);
                    }
                }
                else
                {
                    if (foundElements.Count > 0)
                    {
                        foundElements.Clear();
                    }
                    foundElements.Add(value as IHTMLElement);
                }

                // foundElements is always a list here, so only an empty result ends the loop
                // through this branch.
                if (foundElements != null)
                {
                    if (foundElements.Count > 0)
                    {
                        //当得到结果为frame时,切换窗体重新执行.
                        var doc = foundElements[0] as IHTMLElement;
                        // Only the first match is checked; when it is a frame, the lookup
                        // continues inside that frame alone.
                        if (!IsFrameElement(doc))
                        {
                            break;
                        }
                        else
                        {
                            var frame = doc as HTMLFrameElement;
                            var rect = frame.getBoundingClientRect();
                            // Offsets add up across nesting levels: an iframe at left 200 inside
                            // one at left 50 leaves offsetX at 250.
                            offsetX += rect.left;
                            offsetY += rect.top;
                            //切換frame内的操作窗口
                            if (DataCollectingManager.dataCollectOverlayWnd == null)
                            {
                                win = FindWebWindow.WebWindow(frame.contentWindow);
                            }
                            else
                            {
                                // With the data-collecting overlay present, the content-window
                                // lookup runs through the overlay's Dispatcher; without it, the
                                // lookup runs on the calling thread.
                                win = DataCollectingManager.dataCollectOverlayWnd.Dispatcher.Invoke(() => { return FindWebWindow.WebWindow(frame.contentWindow); });
                            }

                            // GetFrameIndex gives -1 for a top-level or unmatched window, and that
                            // "-1" is recorded in frameTree like any other index.
                            int filterIndex = GetFrameIndex(win);
                            frameTree.Add(filterIndex.ToString());
                            // The new frame's window gets the script library before the next
                            // __rpa_query pass runs in it.
                            InjectJavaScript(win);
                            foundElements.Clear();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // An index of -1 returns every match as a JSON array of ids. Otherwise index is
            // 0-based, and an index at or past the number of matches gives null. Ids are written
            // through the final window, whichever frame that is.
            if (index == -1)
            {
                JArray elements = new JArray();
                foreach (IHTMLElement element in foundElements)
                {
                    elements.Add(SetUniqueId(win, frameTree, element));
                }
                return JsonConvert.SerializeObject(elements);
            }
            else
            {
                if (index < foundElements.Count)
                {
                    return SetUniqueId(win, frameTree, foundElements[index]);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取当前document的根节点的IHTMLFrameBase2类型的子节点
        /// </summary>
        /// <param name="document"></param>
        /// <param name="index">当前节点的子节点的下标</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLFrameBase2 GetChildFrameByIndex(HTMLDocument document, int index)
        {
            // Counts frame elements first and restarts at 0 for iframes, so index n is the nth
            // frame if there is one and otherwise the nth iframe. With 2 frames and 3 iframes, 1
            // yields the second frame and 2 the third iframe. getElementsByTagName searches the
            // whole document, and the result is null when neither list is long enough.
            int count = 0;
            foreach (IHTMLFrameBase2 frameBase in document.getElementsByTagName("frame"))
            {
                if (count == index) return frameBase;
                count++;
            }

            count = 0;
            foreach (IHTMLFrameBase2 frameBase in document.getElementsByTagName("iframe"))
            {
                if (count == index) return frameBase;
                count++;
            }
            return null;
        }


        /// <summary>
        /// 从元素拥jsonId中找出指定的dom元素
        /// </summary>
        /// <param name="uniqueId">dom元素的json </param>
        /// <param name="document">窗体的dom模型</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLElement FromUniqueId(string uniqueId, HTMLDocument document)
        {
            // Parses ids produced by SetUniqueId, for example "document/0/17/DIV". The last part
            // is the tag. Clearing it to null and rejoining gives "document/0/17/", and dropping
            // the final slash yields "document/0/17", the stored attribute value. Fewer than three
            // parts is rejected with an AutomationException. Only the given document is searched;
            // ElementFromUniqueId is the variant that descends into frames.
            string[] parts = uniqueId.Split(new char[] { '/' });

            if (parts.Length < 3)
            {
                throw new AutomationException();
            }

            string tag = parts[parts.Length - 1];
            Array.Clear(parts, parts.Length - 1, 1);
            string parentpath = string.Join("/", parts);
            string path = parentpath.Remove(parentpath.Length - 1);

            IHTMLWindow2 win = FindWebWindow.WebDocumentWindow(document);
            NLogger.Default.Info("???win:" + (win == null).ToString());
            // With a string as the second argument, this call binds to QuerySelector(IHTMLWindow2,
            // string), so the CSS text is handed to the script runner as the method. Whatever
            // comes back is kept only if it is an IHTMLElement.
            IHTMLElement element = QuerySelector(win, tag + "[" + UNIQUE_KEY + "=\"" + path + "\"]") as IHTMLElement;
            if (element == null)
            {
                IHTMLDocument2 document2 = IeDocumentLocator.IeDocumentFinder.GetDocumentFromWindow(win);

                NLogger.Default.Info(">>>document2:" + (document2 == null).ToString());
                //如果没有指定"data-uniqueid",则直接查找
                IDocumentSelector document1 = document2 as IDocumentSelector;

                NLogger.Default.Info("?document1:" + (document1 == null).ToString());

                IHTMLDOMChildrenCollection root;
                // Native fallback over the same attribute selector; when several elements match,
                // the last non-null one is returned.
                root = document1.querySelectorAll(tag + "[" + UNIQUE_KEY + "=\"" + path + "\"]");

                NLogger.Default.Info("????:" + (root == null).ToString());


                for (int i = 0; i < root.length; i++)
                {
                    NLogger.Default.Info("card.html");

                    IHTMLElement card = root.item(i) as IHTMLElement;
                    if (card != null)
                    {
                        element = card;
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Uses the same id parsing as FromUniqueId, but first descends through the frame indices
        /// recorded in the id. Any failure is logged and returns null instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLElement ElementFromUniqueId(string uniqueId, HTMLDocument document)
        {
            try
            {
                string[] parts = uniqueId.Split(new char[] { '/' });

                if (parts.Length < 3)
                {
                    throw new AutomationException();
                }

                string tag = parts[parts.Length - 1];
                Array.Clear(parts, parts.Length - 1, 1);
                string parentpath = string.Join("/", parts);
                string path = parentpath.Remove(parentpath.Length - 1);
                // Splits again because Array.Clear blanked the tag in parts, and the frame loop
                // needs every original part.
                parts = uniqueId.Split(new char[] { '/' });

                IHTMLWindow2 win = FindWebWindow.WebDocumentWindow(document);
                // The parts between "document" and the last two (counter and tag) are frame
                // indices, walked outermost first: "document/0/2/17/DIV" visits frame 0, then
                // frame 2 inside it. A "-1" part makes GetChildFrameByIndex return null and keeps
                // the current document. A non-numeric part throws inside the inner try and is
                // ignored the same way.
                for (int i = 1; i < parts.Length - 2; i++)
                {
                    try
                    {
                        IHTMLFrameBase2 frame = GetChildFrameByIndex(document, Convert.ToInt32(parts[i]));
                        if (frame != null)
                        {
                            win = FindWebWindow.WebFrameWindow(frame);
                            document = win.document as HTMLDocument;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                NLogger.Default.Info("???win:" + (win == null).ToString());
                // Binds like the call in FromUniqueId: the CSS text goes to the script runner as
                // the method, with a native querySelectorAll in the reached document as the
                // fallback.
                IHTMLElement element = QuerySelector(win, tag + "[" + UNIQUE_KEY + "=\"" + path + "\"]") as IHTMLElement;
                if (element == null)
                {
                    IHTMLDocument2 document2 = IeDocumentLocator.IeDocumentFinder.GetDocumentFromWindow(win);

                    NLogger.Default.Info(">>>document2:" + (document2 == null).ToString());
                    //如果没有指定"data-uniqueid",则直接查找
                    IDocumentSelector document1 = document2 as IDocumentSelector;

                    NLogger.Default.Info("?document1:" + (document1 == null).ToString());

                    IHTMLDOMChildrenCollection root;
                    root = document1.querySelectorAll(tag + "[" + UNIQUE_KEY + "=\"" + path + "\"]");

                    NLogger.Default.Info("????:" + (root == null).ToString());
                    for (int i = 0; i < root.length; i++)
                    {
                        NLogger.Default.Info("card.html");

                        IHTMLElement card = root.item(i) as IHTMLElement;
                        if (card != null)
                        {
                            element = card;
                        }
                    }
                }
                return element;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("操作异常:" + ex);
                return null;
            }
        }

        /// <summary>
        /// 得到dom元素生成json结构
        /// </summary>
        /// <param name="win">界面窗口</param>
        /// <param name="uniqueId">uniqueid</param>
        /// <param name="frameIndex">传入的为frame的id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildCssSelector(IHTMLWindow2 win, string uniqueId, string frameIndex)
        {
            // Delegates to the page's GenerateSelector function with the id and frame index. A
            // null script result and an exception both end as an empty string, since appending a
            // null string adds nothing.
            StringBuilder stringBuilder = new StringBuilder();
            NLogger.Default.Trace("uniqueId:" + uniqueId);

            try
            {
                stringBuilder.Append(InvokeScript(win, "GenerateSelector", new string[] { uniqueId, frameIndex }));
            }
            catch (Exception e)
            {
                NLogger.Default.Error("BuildCssSelector fail:" + e);
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        ///  获得指定元素在父类序列中的位置
        /// </summary>
        /// <param name="element">指定的IHTMlElement元素</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetNthChild(IHTMLElement element)
        {
            // Returns the 0-based position of element among its parent's element children, or -1
            // when there is no parent or no match. A child counts as the element when Equals holds
            // or when their IHTMLUniqueName ids agree.
            IHTMLUniqueName elementUniqueName = element as IHTMLUniqueName;
            IHTMLElement parentNode = element.parentElement;
            if (parentNode == null)
                return -1;

            IHTMLElementCollection nodes = parentNode.children as IHTMLElementCollection;
            for (int i = 0; i < nodes.length; i++)
            {
                IHTMLElement tempNode = nodes.item(i, System.Type.Missing) as IHTMLElement;
                IHTMLUniqueName tempNodeUniqueName = tempNode as IHTMLUniqueName;
                if (tempNode.Equals(element) || elementUniqueName.uniqueID == tempNodeUniqueName.uniqueID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        ///  判断是否为数字
        /// </summary>
        /// <param name="str">字符串数据</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckNumber(string str)
        {
            // The first check rejects null and empty input, and the pattern then needs digits
            // only: "123" is true, while "12a" and "-5" are false. Because $ also matches before a
            // final newline, "12\n" passes too.
            return !string.IsNullOrEmpty(str) && Regex.Matches(str, "^[0-9]*$").Count > 0;
        }

        /// <summary>
        /// 获得元素的基本信息
        /// </summary>
        /// <param name="element">元素句柄</param>
        /// <param name="isNeednthchild">是否生成对应节点在父节点中的顺序</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Props> GetNodeOPtionProps(IHTMLElement element, bool isNeednthchild)
        {
            // Collects the element's identifying values in a fixed order: id, class, innerText,
            // name, index, width, height. Each becomes an accurate "=" prop. index is GetNthChild
            // plus one, so it is 1-based and added only above 1: a first child gets no index prop,
            // and a third child gets "3". The order matters to IHTMLBuildSelector, which stops at
            // the first prop it relaxes. An exception returns the props gathered so far.
            List<Props> list = new List<Props>();
            Props prop = null;
            try
            {
                if (!string.IsNullOrEmpty(element.getAttribute("id", 0) as string))
                {
                    prop = new Props();
                    prop.Name = "id";
                    prop.Value = element.getAttribute("id", 0);
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                if (!string.IsNullOrEmpty(element.className))
                {
                    prop = new Props();
                    prop.Name = "class";
                    prop.Value = element.className as string;
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                // Only texts shorter than 20 characters are used; a 25-character label contributes
                // no innerText prop.
                if (!string.IsNullOrEmpty(element.innerText) && element.innerText.Length < 20)
                {
                    prop = new Props();
                    prop.Name = "innerText";
                    prop.Value = element.innerText as string;
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                if (!string.IsNullOrEmpty(element.getAttribute("name", 0) as string))
                {
                    prop = new Props();
                    prop.Name = "name";
                    prop.Value = element.getAttribute("name", 0);
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                int index = GetNthChild(element) + 1;
                if (index > 1)
                {
                    prop = new Props();
                    prop.Name = "index";
                    prop.Value = index.ToString();
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                if (!string.IsNullOrEmpty(element.getAttribute("width", 0) as string))
                {
                    prop = new Props();
                    prop.Name = "width";
                    prop.Value = element.getAttribute("width", 0);
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }

                if (!string.IsNullOrEmpty(element.getAttribute("height", 0) as string))
                {
                    prop = new Props();
                    prop.Name = "height";
                    prop.Value = element.getAttribute("height", 0);
                    prop.Pattern = "=";
                    prop.Accurate = "true";
                    list.Add(prop);
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("GetNodeOPtionProps:" + ex);
            }
            return list;
        }

        /// <summary>
        /// 构建CCS选择器
        /// </summary>
        /// <param name="win">界面窗口</param>
        /// <param name="uniqueId">uniqueId</param>
        /// <param name="frameIndex">传入的为parent window中存储的index</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string IHTMLBuildSelector(IHTMLWindow2 win, string uniqueId, int frameIndex = -1)
        {
            // Builds a selector by climbing from the element to just below body or html, one
            // SelectorProps per node from GetNodeOPtionProps. In each node it relaxes the first
            // identifying prop, then adjusts accurate flags by position and reverses the list to
            // put the outermost node first. The element comes from the unique id, or from a frame
            // index when no id is given; with neither, the result is "[]".
            IHTMLDocument2 doc2 = IeDocumentLocator.IeDocumentFinder.GetDocumentFromWindow(win);
            IHTMLDocument7 doc7 = doc2 as IHTMLDocument7;
            NLogger.Default.Info("doc null:" + (doc2 == null).ToString());
            IHTMLElement element = null;

            //得到元素句柄
            if (!string.IsNullOrEmpty(uniqueId))
            {
                element = FromUniqueId(uniqueId, doc2 as HTMLDocument);
            }
            else if (frameIndex > -1)
            {
                element = (GetChildFrameByIndex(doc2 as HTMLDocument, frameIndex) as IHTMLElement);
            }
            else
            {
                NLogger.Default.Info("uniqueId===========" + uniqueId + "...........frameIndex ==========" + frameIndex.ToString());
            }

            NLogger.Default.Trace(string.Format("如果是null:{0}", (element == null)));
            IHTMLElement fromElement = element;
            bool end = false;

            List<SelectorProps> Props = new List<SelectorProps>();
            SelectorProps selectorProp = null;

            // Per node, props are scanned in GetNodeOPtionProps order, and the first of these is
            // set to "false" before stopping: a non-numeric id, a class used by exactly one
            // element, name, width, innerText or index. An id that querySelectorAll finds once
            // under body also sets end, so that node is the last one added and climbing stops.
            while ((!end) && (fromElement != null))
            {
                end = false;
                string parentName = fromElement.tagName.ToLower();
                // body and html are never added, so the outermost entry is at most a child of
                // body.
                if (parentName == "body" || parentName == "html")
                {
                    break;
                }
                selectorProp = new SelectorProps();
                selectorProp.Name = parentName;
                selectorProp.Props = GetNodeOPtionProps(fromElement, false);
                selectorProp.Type = "normal";
                foreach (var prop in selectorProp.Props)
                {
                    int count = 0;
                    if (prop.Name == "class")
                    {
                        // getElementsByClassName searches the whole document and requires every
                        // listed class, so a class value "a b" counts elements carrying both.
                        var nodeList = doc7.getElementsByClassName(prop.Value);
                        if (nodeList != null)
                        {
                            count = nodeList.length;
                        }
                    }

                    if (end == false && prop.Name == "id" && (!CheckNumber(prop.Value)))
                    {
                        prop.Accurate = "false";
                        //判断它是否和父节点相等
                        if (((doc2.body as IElementSelector).querySelectorAll("#" + prop.Value)).length == 1)
                        {
                            end = true;
                            break;
                        }
                        break;
                    }
                    else if (prop.Name == "class" && count == 1)
                    {
                        prop.Accurate = "false";
                        break;
                    }
                    else if (prop.Name == "name")
                    {
                        prop.Accurate = "false";
                        break;
                    }
                    else if (prop.Name == "width")
                    {
                        prop.Accurate = "false";
                        break;
                    }
                    else if (prop.Name == "innerText")
                    {
                        prop.Accurate = "false";
                        break;
                    }
                    else if (prop.Name == "index")
                    {
                        prop.Accurate = "false";
                        break;
                    }
                }

                // The node is added after moving up, so the node whose id set end is still
                // included.
                fromElement = fromElement.parentElement;
                NLogger.Default.Trace(string.Format("fromElement.parentElement null:{0}", (fromElement == null)));
                Props.Add(selectorProp);
            }

            // A positional pass over the target-first list. For the target (entry 0), unless end
            // was set, innerText becomes "false", and any later prop already "false" is set back
            // to "true". For the outermost entry, index props become "true". For entries between
            // them, innerText becomes "true". With a single entry, only the target rule applies.
            for (int index = 0; index < Props.Count; index++)
            {
                if (index == 0)
                {
                    if (Props[index].Props.Count > 0)
                    {
                        bool isHaveInnerText = false;
                        foreach (var item3 in Props[index].Props)
                        {
                            if (end == true)
                            {
                                break;
                            }
                            if (item3.Name == "innerText")
                            {
                                isHaveInnerText = true;
                                item3.Accurate = "false";
                            }
                            else
                            {
                                if (item3.Accurate == "false" & isHaveInnerText)
                                {
                                    item3.Accurate = "true";
                                }
                            }
                        }
                    }
                }
                else if (index == Props.Count - 1)
                {
                    foreach (var item3 in Props[index].Props)
                    {
                        if (item3.Name == "index")
                        {
                            item3.Accurate = "true";
                        }
                    }
                }
                else
                {
                    foreach (var item3 in Props[index].Props)
                    {
                        if (item3.Name == "innerText")
                        {
                            item3.Accurate = "true";
                        }
                    }
                }
            }

            // Reversing puts the outermost node first, the order FindIHTMLElement and
            // ConvertCssSelector walk. Example: a span holding "OK" as the second child of a
            // unique div#main yields span [innerText false, index] and div [id false]. end skips
            // the target rule, and the output is [div, span].
            if (Props.Count > 1)
            {
                Props.Reverse();
            }
            return JsonConvert.SerializeObject(Props);
        }


        /// <summary>
        /// 构建选择器方法
        /// </summary>
        /// <param name="win"></param>
        /// <param name="uniqueId"></param>
        /// <param name="frameIndex"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildSelector(IHTMLWindow2 win, string uniqueId, string frameIndex)
        {
            // Asks the page's "Vr_8oz" function for a selector and keeps the answer only if it
            // parses as a JSON array. Otherwise IHTMLBuildSelector rebuilds it natively, from
            // uniqueId when one is given or else from frameIndex, where a non-numeric frameIndex
            // parses to 0. Any other failure leaves an empty string.
            StringBuilder stringBuilder = new StringBuilder();
            NLogger.Default.Trace("uniqueId:" + uniqueId);

            try
            {
                string tempJsonStr = InvokeScript(win, "Vr_8oz", new string[] { uniqueId, frameIndex });
                NLogger.Default.Trace("tempJsonStr:" + tempJsonStr);

                try
                {
                    JArray jarray = JArray.Parse(tempJsonStr);
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error("unrecognize  uniqueId,rebuild! uniqueId ->" + uniqueId);
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        tempJsonStr = IHTMLBuildSelector(win, uniqueId, -1);
                    }
                    else
                    {
                        int findex;
                        int.TryParse(frameIndex, out findex);
                        tempJsonStr = IHTMLBuildSelector(win, "", findex);
                    }
                }
                stringBuilder.Append(tempJsonStr);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("BuildSelector error:" + ex);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// 当前 frame的Document根节点的数组下标元素
        /// </summary>
        /// <param name="window"></param>
        /// <param name="selector"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLElement GetElementByIndex(IHTMLWindow2 window, string selector, int index)
        {
            // Only index reaches the script, not selector. The callers here run it straight after
            // __rpa_query with the same selector in the same window, passing 0 up to the returned
            // count minus one.
            return scriptRunner.Execute(window, "__rpa_foundAt", false, new object[] { index }) as IHTMLElement;
        }


        /// <summary>
        /// 查询元素
        /// </summary>
        /// <param name="window"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object QuerySelector(IHTMLWindow2 window, string method)
        {
            // Because this overload takes a string, two-argument calls with a string second
            // argument bind here rather than to the object overload below, so their text is what
            // the script runner executes.
            return scriptRunner.Execute(window, method, false, new object[0]);
        }

        /// <summary>
        /// 查询元素
        /// </summary>
        /// <param name="window"></param>
        /// <param name="selector"></param>
        /// <param name="cssSelector"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object QuerySelector(IHTMLWindow2 window, object selector, string cssSelector = "")
        {
            // Runs __rpa_query with the serialized segments and a CSS selector, sending "" when it
            // is null. Callers read the result as a match count, null, or an element.
            return scriptRunner.Execute(window, "__rpa_query", false, new object[] { selector, cssSelector ?? "" });
        }

        /// <summary>
        /// Returns the script result as an object, without the string conversion InvokeScript
        /// applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object InvokeScriptObject(IHTMLWindow2 window, string scritp, params string[] args)
        {
            return scriptRunner.Execute(window, scritp, true, args);
        }


        /// <summary>
        /// 获取脚本执行后的值
        /// </summary>
        /// <param name="window"></param>
        /// <param name="scritp"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string InvokeScript(IHTMLWindow2 window, string scritp, params string[] args)
        {
            // A null script result stays null rather than becoming an empty string;
            // InjectJavaScript's IsNullOrEmpty check treats both alike.
            return scriptRunner.Execute(window, scritp, true, args)?.ToString();
        }

        /// <summary>
        /// 设置元素的特定属性值
        /// </summary>
        /// <param name="window"></param>
        /// <param name="frameTree"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SetUniqueId(IHTMLWindow2 window, List<string> frameTree, IHTMLElement element)
        {
            //设置uniqueId值
            if (scriptRunner.Execute(window, "GetUniqueId", true, new object[0]) == null)
            {
                // The page's id counter is initialized only when GetUniqueId returns null, so an
                // existing counter is left alone.
                scriptRunner.Execute(window, "InitUniqueId", true, new object[0]);
            }
            //根据frameTree判断的对象
            string uniqueId = element.getAttribute(UNIQUE_KEY, 2) as string;
            // When the element already carries the attribute, the stored value is reused as its
            // id.
            if (uniqueId != null)
            {
                string[] tempframeTree = uniqueId.Split('/');
                if (frameTree.ToArray().Equals(tempframeTree))
                {
                    uniqueId = null;
                }
            }
            if (uniqueId == null)
            {
                scriptRunner.Execute(window, "SetUniqueId", true, new object[0]);
                // A new id is the frame path plus the page's counter: frameTree ["document","0"]
                // with counter 17 gives "document/0/17", which is written to the element.
                uniqueId = string.Format("{0}/{1}", string.Join("/", frameTree), scriptRunner.Execute(window, "GetUniqueId", true, new object[0]));
                element.setAttribute(UNIQUE_KEY, uniqueId, 1);
            }
            // The tag is appended for later lookups, for example "document/0/17/DIV", which
            // FromUniqueId splits back into tag and attribute value.
            return uniqueId + "/" + element.tagName;
        }

        /// <summary>
        /// 获取当前window对象
        /// </summary>
        /// <param name="win"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFrameIndex(IHTMLWindow2 win)
        {
            //判断当前window决对为最顶层窗体
            if (win.parent == win || win.parent == null)
            {
                // A window that is its own parent, or has none, is the top level and gets -1.
                return -1;
            }
            //通过document所在window获取父window
            IHTMLWindow2 parentWin = FindWebWindow.WebParentWindow(FindWebWindow.WebWindow(win).document as HTMLDocument);
            //获取parent window里面所有的frame
            FramesCollection frames = parentWin.frames;

            // The index is the position in the parent's window.frames collection whose entry is
            // this same window object, compared by reference with ==; it is -1 when no entry
            // matches.
            for (int i = 0; i < frames.length; i++)
            {
                //判断 FramesCollection 面集合的中的元素是不是传入的win对象，免得添加了其他窗口的another_frame元素
                object frameIndex = i;
                if (frames.item(ref frameIndex) as IHTMLWindow2 == win)
                {
                    return i;
                }
            }
            return -1;
        }

        #region store coordinates in data collecting
        /// <summary>
        /// Converts zoomed client pixels to page pixels by dividing by zoom: at 1.25, 500 becomes
        /// 400. Convert.ToInt32 rounds halves to even, and a zoom of 0 makes the conversion
        /// overflow and throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void pointClientToPage(ref Point point, double zoom)
        {
            point.X = Convert.ToInt32(point.X / zoom);
            point.Y = Convert.ToInt32(point.Y / zoom);
        }

        /// <summary>
        /// Hit-tests a screen point through nested frames. The point is made relative to
        /// browserBounds, so GetMousePosition must already have set it. It is then divided by the
        /// page zoom and tested with elementFromPoint. While the hit is a frame, the point is
        /// shifted into that frame, the frame window is injected and returned through win2, its
        /// index is appended to frameList unless -1, and the test repeats. Any failure is logged
        /// and returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLElement ElementFromPoint(HTMLDocument document, Point point, List<string> frameList, ref IHTMLWindow2 win2)
        {

            try
            {
                point.X -= browserBounds.X;
                point.Y -= browserBounds.Y;

                // double.Parse throws on a null or non-numeric GetZoom answer, which ends the
                // method with null.
                double zoom = double.Parse(InvokeScript(win2, "GetZoom"));
                pointClientToPage(ref point, zoom);

                IHTMLElement pElement = null;
                pElement = document.elementFromPoint(point.X, point.Y);
                IHTMLElement2 pElement2 = pElement as IHTMLElement2;

                pElement2.getBoundingClientRect();

                dynamic offLeft = pElement2.currentStyle.paddingLeft;
                dynamic offTop = pElement2.currentStyle.paddingTop;

                // A padding string such as "10px" becomes 10; a value such as "1.5px" throws and
                // ends the method with null.
                dynamic paddingX = Convert.ToInt32(Convert.ToInt32(offLeft == null ? null : offLeft.Replace("px", "")));
                dynamic paddingY = Convert.ToInt32(Convert.ToInt32(offTop == null ? null : offTop.Replace("px", "")));

                offsetX = 0;
                offsetY = 0;
                while (IsFrameElement(pElement))
                {
                    IHTMLElement2 pElement3 = pElement as IHTMLElement2;
                    IHTMLRect rect = pElement3.getBoundingClientRect();

                    offLeft = pElement3.currentStyle.paddingLeft;
                    offTop = pElement3.currentStyle.paddingTop;

                    paddingX += Convert.ToInt32(Convert.ToInt32(offLeft == null ? null : offLeft.Replace("px", "")));
                    paddingY += Convert.ToInt32(Convert.ToInt32(offTop == null ? null : offTop.Replace("px", "")));

                    // The running padding total, which starts with the first hit element's
                    // padding, is subtracted together with the frame's edge at every level. For
                    // example, screen X 400 with browserBounds.X 100 and zoom 1 gives 300, and a
                    // frame at left 200 with no padding leaves 100 inside it.
                    point.X -= rect.left + paddingX;
                    point.Y -= rect.top + paddingY;

                    // Frame offsets accumulate without padding, so GetElementBounding later adds
                    // only the frames' rectangles.
                    offsetX += rect.left;
                    offsetY += rect.top;

                    IHTMLFrameBase2 frameBase = pElement as IHTMLFrameBase2;
                    win2 = FindWebWindow.WebFrameWindow(frameBase);
                    InjectJavaScript(win2);
                    HTMLDocument document1 = win2.document as HTMLDocument;
                    int frameIndex = GetFrameIndex(win2);
                    if (frameIndex >= 0)
                    {
                        // A -1 index is not recorded here, whereas QuerySelector records it.
                        frameList.Add(frameIndex.ToString());
                    }
                    pElement = document1.elementFromPoint(point.X, point.Y);
                }
                return pElement;
            }
            catch (Exception e)
            {
                NLogger.Default.Info(string.Format("GetElementByPoint fail:{0}", e));
                return null;
            }
        }
        #endregion

        #region public method

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFrameElement(object o)
        {
            // Returns true for frame and iframe in any letter case. Null gives false, and a
            // non-element or any other failure is logged and also gives false.
            try
            {
                if (o != null)
                {
                    string tagName = (o as IHTMLElement).tagName.ToLower();
                    return tagName == "iframe" || tagName == "frame";
                }
                return false;
            }
            catch (Exception ex)
            {
                NLogger.Default.Info("IsFrameElement" + ex);
                return false;
            }
        }

        /// <summary>
        /// 获取浏览器的坐标值x.y
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rectangle GetMousePosition(string title)
        {
            // Picks the first IE document whose title equals title exactly, stores its window's
            // screen rectangle in browserBounds, and returns that rectangle. The class name is
            // only logged. Without a match, an empty Rectangle is returned and browserBounds keeps
            // its previous value.
            IntPtr element = IntPtr.Zero;

            #region 寻找窗口
            foreach (KeyValuePair<IntPtr, IHTMLDocument2> element2 in IeDocumentLocator.IeDocumentFinder.GetDocumentsByWindowHandle())
            {
                NLogger.Default.Trace(string.Format("WebDocumentWindow: {0} --->{1} ", element2.Value.title, element2.Key));
                if (element2.Value.title == title)
                {
                    element = element2.Key;
                    break;
                }
            }
            #endregion

            IntPtr hwnd = element;
            if (hwnd != IntPtr.Zero)
            {
                #region 是否是browser
                StringBuilder stringBuilder = new StringBuilder(256);
                NativeMethods.GetClassName(hwnd, stringBuilder, stringBuilder.Capacity);

                NLogger.Default.Info("GetClassName:--->" + stringBuilder.ToString());

                #endregion

                NativeMethods.RECT lpRect = new NativeMethods.RECT();
                NativeMethods.GetWindowRect(hwnd, ref lpRect);
                browserBounds.X = lpRect.Left;
                browserBounds.Y = lpRect.Top;
                browserBounds.Width = lpRect.Right;
                browserBounds.Height = lpRect.Bottom;
                return browserBounds;
            }
            else
            {
                NLogger.Default.Info("handle is empty");
                return new Rectangle();
            }
        }

        /// <summary>
        /// Updates browserBounds from the window under the screen point, but only when that
        /// window's class is "Internet Explorer_Server". Any other window, or none, leaves
        /// browserBounds unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMousePosition(System.Drawing.Point point)
        {
            IntPtr hwnd = NativeMethods.WindowFromPoint(point);
            if (hwnd != IntPtr.Zero)
            {
                StringBuilder stringBuilder = new StringBuilder(256);
                NativeMethods.GetClassName(hwnd, stringBuilder, stringBuilder.Capacity);

                if (stringBuilder.ToString() == "Internet Explorer_Server")
                {
                    NativeMethods.RECT lpRect = new NativeMethods.RECT();
                    NativeMethods.GetWindowRect(hwnd, ref lpRect);
                    NLogger.Default.Trace("IE Window Rect" + JsonHelper.ToJson(lpRect) + "  " + stringBuilder.ToString());
                    browserBounds.X = lpRect.Left;
                    browserBounds.Y = lpRect.Top;
                    browserBounds.Width = lpRect.Right;
                    browserBounds.Height = lpRect.Bottom;
                    return;
                }
            }
            else
            {
                NLogger.Default.Info("handle is empty");
            }
        }

        /// <summary>
        /// 计算元素相对屏幕的位置
        /// </summary>
        /// <param name="element">计算坐标的元素</param>
        /// <param name="zoom">页面缩放比例</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rectangle GetElementBounding(IHTMLElement element, double zoom = 1.0)
        {
            // Screen rectangle = (client rectangle + accumulated frame offset) × zoom + browser
            // origin. For example, left 50, offsetX 200, zoom 1.5 and browserBounds.X 100 give (50
            // + 200) × 1.5 + 100 = 475, and width is (right − left) × zoom. The offsets come from
            // the last QuerySelector, QuerySelectorArrary or ElementFromPoint run, and
            // browserBounds from GetMousePosition. An element without IHTMLElement2 gives an empty
            // Rectangle.
            IHTMLElement2 e = element as IHTMLElement2;
            if (e != null)
            {
                IHTMLRect rect = e.getBoundingClientRect();
                int paddingX = 0;
                int paddingY = 0;
                if (offsetX == 0 || offsetY == 0)
                {
                    if (IsFrameElement(element))
                    {
                        IHTMLRect rect1 = (e as IHTMLFrameBase2 as IHTMLElement2).getBoundingClientRect();
                        paddingX = paddingX + rect1.left;
                        paddingY = paddingY + rect1.top;
                    }
                }
                return new Rectangle(
                        (int)((rect.left + offsetX) * zoom + browserBounds.X),
                        (int)((rect.top + offsetY) * zoom + browserBounds.Y),
                        (int)((rect.right - rect.left) * zoom),
                        (int)((rect.bottom - rect.top) * zoom)
                    );
            }
            return new Rectangle();
        }

        #endregion

        #region support for combin and combinAll accurate selectors
        /// <summary>
        /// Variant of QuerySelector that leaves matching and id assignment to the page scripts.
        /// Segments are consumed in frame-delimited batches, as there. A batch answered with a
        /// count above 0 records that count and descends when its first match is a frame; 0, null
        /// or a non-count answer moves on to the next batch. Ids then come from the
        /// SetUniqueIdArray script.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        public static string QuerySelectorArrary(string selector, string cssSelector = "", IHTMLWindow2 win = null, int index = 1)
        {
            List<IHTMLElement> foundElements = new List<IHTMLElement>();

            List<string> frameTree = new List<string>();
            frameTree.Add("document");

            var tmpSelector = JsonConvert.DeserializeObject<List<SelectorProps>>(selector.ToString());
            List<SelectorProps> tmpSelectorNoIndex = new List<SelectorProps>();

            offsetX = 0;
            offsetY = 0;

            int count = 0;
            //循环递归执行,frame切换
            bool iscontrol = true;
            while (iscontrol)
            {
                if (tmpSelectorNoIndex.Count > 0)
                {
                    foreach (var item in tmpSelectorNoIndex)
                    {
                        tmpSelector.Remove(item);
                    }
                    tmpSelectorNoIndex.Clear();
                }

                foreach (var item in tmpSelector)
                {
                    if (item.Name != "#text")
                    {
                        tmpSelectorNoIndex.Add(item);

                        if (item.Name == "frame")
                        {
                            break;
                        }
                        else if (item.Name == "iframe")
                        {
                            break;
                        }
                    }
                }


                // This is reached once every segment is consumed. frameTree then loses one entry,
                // the first one equal to its last item as chosen by List.Remove, before the loop
                // stops.
                if (tmpSelectorNoIndex.Count <= 0)
                {
                    frameTree.Remove(frameTree[frameTree.Count - 1]);
                    break;
                }

                string ss = JsonConvert.SerializeObject(tmpSelectorNoIndex);

                NLogger.Default.Info("win is null --->" + (win == null).ToString());
                var value = QuerySelector(win, ss, cssSelector);
                int result = 0;

                // A non-count, non-null answer restarts the loop, which consumes this batch
                // without recording anything.
                if (!int.TryParse(value?.ToString(), out result))
                {
                    if (value != null)
                    {
                        continue;
                    }
                }

                if (result > 0)
                {
                    count = result;

                    // Only match 0 is inspected to decide whether to descend.
                    IHTMLElement doc = GetElementByIndex(win, ss, 0);

                    if (!IsFrameElement(doc))
                    {
                        break;
                    }

                    var frame = doc as HTMLFrameElement;
                    var rect = frame.getBoundingClientRect();
                    offsetX += rect.left;
                    offsetY += rect.top;

                    //切換frame内的操作窗口
                    if (DataCollectingManager.dataCollectOverlayWnd == null)
                    {
                        win = FindWebWindow.WebWindow(frame.contentWindow);
                    }
                    else
                    {
                        win = DataCollectingManager.dataCollectOverlayWnd.Dispatcher.Invoke(() => { return FindWebWindow.WebWindow(frame.contentWindow); });
                    }

                    int filterIndex = GetFrameIndex(win);
                    // As in QuerySelector, a -1 frame index is recorded too.
                    frameTree.Add(filterIndex.ToString());
                    InjectJavaScript(win);
                    foundElements.Clear();
                }
            }

            // For -1, the script result is split on commas and only pieces containing "/" are kept
            // as ids in a JSON array. Otherwise the method returns the id at the 0-based index, or
            // null when index reaches the count of the last counted batch.
            if (index == -1)
            {
                string array = SetUniqueIdArray(win, frameTree.ToArray(), index).ToString();
                string[] elementChilds = array.Split(',');


                JArray elements = new JArray();
                foreach (string ele in elementChilds)
                {
                    if (ele.Contains("/"))
                    {
                        elements.Add(ele);
                    }
                }

                return JsonConvert.SerializeObject(elements);
            }
            else
            {
                if (index < count)
                {
                    return SetUniqueIdArray(win, frameTree.ToArray(), index).ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object SetUniqueIdArray(IHTMLWindow2 window, string[] frameArry, int index = -1)
        {
            // The frame path is sent joined with "/", for example "document/0", together with the
            // index, which defaults to -1.
            return scriptRunner.Execute(window, "SetUniqueIdArray", true, new object[] { string.Join("/", frameArry), index });
        }

        /// <summary>
        /// Asks the page's "Vr_8oz_Array" function for the selectors of several ids at once and
        /// splits the answer on '&amp;'. Every piece is returned whether or not it parses as a JSON
        /// array; a failed parse is only logged. A null answer makes Split throw, which is logged
        /// and gives an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> BuildBatchSelector(IHTMLWindow2 win, string uniqueIds, string frameIndex, string attributeName)
        {
            List<string> result = new List<string>();

            NLogger.Default.Trace("uniqueId:" + uniqueIds);

            try
            {
                string text = InvokeScript(win, "Vr_8oz_Array", new string[] { uniqueIds, frameIndex, attributeName });
                NLogger.Default.Trace("tempJsonStr:" + text);
                string[] strArr = text.Split('&');
                foreach (var item in strArr)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    try
                    {
                        JArray jarray = JArray.Parse(item);
                    }
                    catch (Exception ex)
                    {
                        NLogger.Default.Error("unrecognize  uniqueId,rebuild! uniqueId ->" + uniqueIds);
                    }
                    stringBuilder.Append(item);
                    result.Add(stringBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("BuildSelector error:" + ex);
            }

            return result;
        }
        #endregion

    }
}
