/*
 * Wraps a FlaUI automation element as an IGuiNode and also acts as a Selector, a list of selector
 * items that describe the path from a top-level window down to that element. GetSelector walks up
 * the tree to fill those items and serialize them. GetElementFromSelector goes the other way:
 * FindAll matches the enabled items level by level from the desktop, FindAllInProcesses retries
 * per process, and ScanMatchesElement with DoFindElement scans sibling subtrees in parallel when a
 * level stops matching. InspectNode, ScanSmallerElement and FilterSurround pick the innermost
 * element under a screen point, optionally through caches that ScanWeChat and ScanDingding fill by
 * a recursive walk. The remaining members drive mouse, text, combo box and check operations on the
 * wrapped element, with the automation instance, tree walker and CachedElement switches shared as
 * statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Definitions;
using System.Drawing;
using System.Diagnostics;
using FlaUI.UIA2;
using App.Input;
using ElementCache;
using ElementRegistry;
using PipeExceptions;
using UiaControlType = FlaUI.Core.Definitions.ControlType;

namespace CYVARO.RPA.Windows
{
    /// <summary>
    /// Nodes made from a selector string have no Element until a search resolves them into new
    /// nodes; nodes made from an element build their selector text only when it is first asked for.
    /// </summary>
    public class UIANode : Selector, IGuiNode
    {
        /// <summary>
        /// Each mode keeps its own walker, each made from that mode's automation instance.
        /// </summary>
        private static ITreeWalker walkerIntance;
        private static ITreeWalker walkerIntance2;
        public static ITreeWalker TreeWalker
        {
            get
            {
                // The mode is read on every access, so changing Configurations.UIAMode switches to
                // the other cached walker without discarding either.
                if(Configurations.UIAMode== UIAModeType.UIA2)
                {
                    if (walkerIntance2 == null)
                    {
                        // GetParent, GetFirstChild and GetNextSibling through this walker follow
                        // the control view, while some members of this class use Element.Parent or
                        // FindAllChildren instead.
                        walkerIntance2 = UIAAutomation.TreeWalkerFactory.GetControlViewWalker();
                    }
                    return walkerIntance2;
                }
                if (walkerIntance == null)
                {
                    walkerIntance = UIAAutomation.TreeWalkerFactory.GetControlViewWalker();
                }
                return walkerIntance;
            }
        }

        internal static AutomationBase Uia3Automation;
        internal static AutomationBase Uia2Automation;

        /// <summary>
        /// One UIA2Automation and one UIA3Automation are created on first use and never replaced in
        /// this class; UIA2 is returned only when the mode is UIA2, and any other mode gets UIA3.
        /// </summary>
        public static AutomationBase UIAAutomation
        {
            get
            {
                if (Configurations.UIAMode == UIAModeType.UIA2)
                {
                    if (Uia2Automation == null)
                    {
                        Uia2Automation = new FlaUI.UIA2.UIA2Automation();
                    }
                    return Uia2Automation;
                }
                if (Uia3Automation == null)
                {
                    Uia3Automation = new FlaUI.UIA3.UIA3Automation();
                }
                return Uia3Automation;
            }
        }


        /// <summary>
        /// The wrapped element; FindRelativeNode overwrites it in place.
        /// </summary>
        internal AutomationElement Element;

        private string _processName;
        private string _processFullPath;
        /// <summary>
        /// Parent node, either handed in by the creator (Children, GetChildByIdx) or filled on the
        /// first read of Parent; once set it is not refreshed.
        /// </summary>
        private UIANode _parent;
        /// <summary>
        /// Rebuilt on every read of AutomationElementParent.
        /// </summary>
        private UIANode AutomationElementParentNode;
        /// <summary>
        /// JSON selector text, either the string the node was built from or the GetSelector result
        /// cached by NodeSelector.
        /// </summary>
        private string _selectorString;
        /// <summary>
        /// Counts BinaryGetEndIndex calls; FilterSurround resets it at the start of each filtering
        /// run.
        /// </summary>
        public static int bt_count = 0;
        /// <summary>
        /// Both are replaced on each ScanMatchesElement call that has a parent; DoFindElement
        /// workers poll the token, and the semaphore throttles them.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private Semaphore _semaphoreSlim;
        /// <summary>
        /// The text is also kept in _selectorString, so NodeSelector and Title return it without
        /// rebuilding from an element.
        /// </summary>
        public UIANode(string json) : base(json)
        {
            _selectorString = json;
        }

        public UIANode(AutomationElement element, UIANode parent = null)
        {
            this.Element = element;
            this._parent = parent;
        }

        /// <summary>
        /// Builds the selector right away and hands it back through strRet; as a side effect this
        /// node's selector items are replaced by the freshly built ones.
        /// </summary>
        public UIANode(AutomationElement element,ref string strRet, UIANode parent = null)
        {
            this.Element = element;
            this._parent = parent;
            strRet =GetSelector();
        }

        /// <summary>
        /// Parses NodeSelector as a JSON array, which may first run GetSelector, and returns the
        /// value of the first entry whose "name" is "caption". No match gives null, and so does a
        /// parse failure, which is also logged. Example: [{"name":"caption","value":"Editor"}]
        /// yields "Editor".
        /// </summary>
        public string Title
        {
            get
            {
                try
                {
                    dynamic json = JArray.Parse(NodeSelector);
                    foreach (JObject item in json)
                    {

                        if (item.ContainsKey("name") && item.Value<string>("name").ToString() == "caption")
                        {
                            return item.Value<string>("value").ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(ex);
                }
                return null;
            }
        }

        private bool _findOnce;

        /// <summary>
        /// Like ClassName, ControlType and Name below, any exception while reading the property,
        /// such as from an element that has gone away, becomes an empty string instead of
        /// propagating.
        /// </summary>
        public string AutomationId
        {
            get
            {
                try
                {
                    return Element.AutomationId;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Unlike the neighbouring getters this one is not guarded, so a null or vanished Element
        /// throws here; MouseMove, GetClickablePoint and GetRegion all rely on it.
        /// </summary>
        public Rectangle BoundingRectangle => Element.BoundingRectangle;

        public string ClassName
        {
            get
            {
                try
                {
                    return Element.ClassName;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string ControlType
        {
            get
            {
                try
                {
                    return Element.ControlType.ToString();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }


        public string Name
        {
            get
            {
                try
                {
                    return Element.Name;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// IntPtr.Zero covers both an element without a native window and a failed read.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                try
                {
                    if (Element.Properties.NativeWindowHandle.IsSupported)
                    {
                        return Element.Properties.NativeWindowHandle.ValueOrDefault;
                    }

                    return IntPtr.Zero;
                }
                catch (Exception)
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Every upward walk in this class goes through this control-view step, except
        /// AutomationElementParent and IsTopLevelWindow.
        /// </summary>
        private AutomationElement getParent(AutomationElement e)
        {
            return TreeWalker.GetParent(e);
        }

        /// <summary>
        /// Null only when the walker reports no parent, as for the desktop root.
        /// </summary>
        public IGuiNode Parent
        {
            get
            {
                if(this._parent==null)
                {
                    var parent = getParent(Element);
                    if (parent != null)
                    {
                        this._parent = new UIANode(parent);
                    }
                }
                return _parent;
            }
        }

        public IGuiNode AutomationElementParent
        {
            get
            {
                // Uses the element's own Parent rather than the walker.
                this.AutomationElementParentNode = new UIANode(Element.Parent);
                return AutomationElementParentNode;
            }
        }

        public string Role => "";

        /// <summary>
        /// A failed lookup stores "", which is not null, so it is not retried on later reads;
        /// ProcessFullPath caches the same way.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (_processName == null)
                {
                    try
                    {
                        var pname = UiCommon.GetProcessName((int)Element.Properties.ProcessId.Value);
                        _processName = pname;
                    }
                    catch (Exception)
                    {
                        _processName = "";
                    }
                }

                return _processName;
            }
        }

        public string ProcessFullPath
        {
            get
            {
                if (_processFullPath == null)
                {
                    try
                    {
                        var pname = UiCommon.GetProcessFullPath((int)Element.Properties.ProcessId.Value);
                        _processFullPath = pname;
                    }
                    catch (Exception)
                    {
                        _processFullPath = "";
                    }
                }

                return _processFullPath;
            }
        }


        /// <summary>
        /// Queries UI Automation again on every read and wraps each child with this node as its
        /// parent, so callers that index it inside a loop repeat the query each time.
        /// </summary>
        public List<IGuiNode> Children
        {
            get
            {
                var nodes = new List<IGuiNode>();
                foreach (var e in Element.FindAllChildren())
                {
                    nodes.Add(new UIANode(e, this));
                }

                return nodes;
            }
        }

        /// <summary>
        /// True when the element's parent has no parent of its own, that is, when the element is a
        /// direct child of the root; any failure reads as false.
        /// </summary>
        public bool IsTopLevelWindow
        {
            get
            {
                try
                {
                    return Element.Parent != null && Element.Parent.Parent == null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public string UserDefinedID => "";

        /// <summary>
        /// Read through the LegacyIAccessible pattern; an unsupported or failing read gives "".
        /// </summary>
        public string Description
        {
            get
            {
                try
                {
                    if (Element.Patterns.LegacyIAccessible.Pattern.Description.IsSupported)
                    {
                        return Element.Patterns.LegacyIAccessible.Pattern.Description.ValueOrDefault;
                    }

                    return "";
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Position of the element among its walker parent's children, found by equality; "" when
        /// the element is not among them. Example: the third child gives "2".
        /// </summary>
        public string Idx
        {
            get
            {
                var parent = getParent(Element);
                var elements = parent.FindAllChildren();
                var index = 0;
                foreach (var ele in elements)
                {
                    if (ele.Equals(Element))
                    {
                        return index.ToString();
                    }
                    index++;
                }

                return "";
            }
        }

        public string NodeSelector {
            get
            {
                // An empty GetSelector result is not cached, so the next read tries again.
                if (string.IsNullOrEmpty(_selectorString))
                {
                    _selectorString =GetSelector();
                }
                return _selectorString;
            }

            set
            {
                _selectorString = value;
            }
        }

        /// <summary>
        /// Moves the pointer through MouseMove and presses the middle button wherever the pointer
        /// ends up; the double-click variant below does the same with a double press.
        /// </summary>
        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.Click(MouseButton.Middle);
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            MouseMove(clickParams.cursorPos, offsetX, offsetY);
            Mouse.DoubleClick(MouseButton.Middle);
        }
        /// <summary>
        /// cursorPos 0 targets the clickable point, and 1 to 4 target the top-left, top-right,
        /// bottom-left and bottom-right corners of the element's own rectangle, each shifted by the
        /// offsets; any other value leaves the pointer where it is. Example: rectangle
        /// (100,50,200,40), cursorPos 4 and offsets (-5,-5) give (295,85).
        /// </summary>
        public void MouseMove(int cursorPos, int offsetX = 0, int offsetY = 0)
        {
            // GetRegion(3) runs for every cursorPos, so an element whose width and height are both
            // zero or less throws here even for case 0.
            Rectangle rectangle = GetRegion(3);
            switch (cursorPos)
            {
                case 0:
                    {
                        // Falls back to the rectangle centre when no clickable point is available.
                        Point clickPoint = GetClickablePoint();
                        Mouse.Position = new Point(clickPoint.X + offsetX, clickPoint.Y + offsetY);
                        break;
                    }
                case 1:
                    Mouse.Position = new Point(rectangle.X + offsetX, rectangle.Y + offsetY);
                    break;
                case 2:
                    Mouse.Position = new Point(rectangle.X + rectangle.Width + offsetX, rectangle.Y + offsetY);
                    break;
                case 3:
                    Mouse.Position = new Point(rectangle.X + offsetX, rectangle.Y + rectangle.Height + offsetY);
                    break;
                case 4:
                    Mouse.Position = new Point(rectangle.X + rectangle.Width + offsetX, rectangle.Y + rectangle.Height + offsetY);
                    break;
            }
        }


        /// <summary>
        /// Produces a brace-wrapped text with one bracketed group of AutomationId, Name, ClassName,
        /// ControlType and Idx per child, groups separated by commas and Idx written unquoted. Each
        /// use of Children in the loop re-reads the child list.
        /// </summary>
        public string GetSubElements()
        {
            StringBuilder elementStr = new StringBuilder();
            elementStr.Append("{");
            for (int i = 0; i < Children.Count; i++)
            {
                IGuiNode uiANode = Children[i];
                elementStr.Append("[");
                elementStr.Append($"\"AutomationId\":\"{uiANode.AutomationId}\"");
                elementStr.Append($"\"Name\":\"{uiANode.Name}\"");
                elementStr.Append($"\"ClassName\":\"{uiANode.ClassName}\"");
                elementStr.Append($"\"ControlType\":\"{uiANode.ControlType}\"");
                elementStr.Append($"\"Idx\":{uiANode.Idx}");
                elementStr.Append("]");
                if (Children.Count - 1 != i)
                {
                    elementStr.Append(",");
                }
            }
            elementStr.Append("}");
            return elementStr.ToString();
        }

        /// <summary>
        /// Rebuilds this node's selector items from its element and returns their string form. The
        /// walk collects every ancestor-or-self that still has a walker parent, so the root is left
        /// out. The list is then reversed so that index 0 is the top-level window and the last
        /// entry is the element itself. Example: root &gt; window W &gt; pane P &gt; button B gives
        /// [W, P, B], which becomes a root item for W followed by items for W, P and B.
        /// </summary>
        public string GetSelector()
        {
            var parsedElements = new List<AutomationElement>();
            var e = Element;
            var parent = e as AutomationElement;
            var lastParent = parent;

            // Ends once getParent returns null.
            while (parent != null)
            {
                try
                {
                    lastParent = getParent(parent);
                    if (lastParent != null)
                    {
                        parsedElements.Add(parent);
                    }
                }
                catch (Exception) { }
                try
                {
                    parent = lastParent;
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(ex);
                }
            }

            // The index lookups below need top-down order, because each element's index is taken
            // within the entry before it.
            parsedElements.Reverse();

            // Empty when Element is null or is the root itself; NodeSelector then returns an empty
            // string.
            if (parsedElements.Count == 0)
            {
                NLogger.Default.Info("GetSelector 解析失败！");
                return string.Empty;
            }

            var rootParent = parsedElements.First();
            var selectedElement = parsedElements.Last();

            // Discards any items the node already held, so the result describes only this element.
            this.Clear();

            // The top-level window appears twice: once here as the enabled root item and again as
            // the first path item in the loop.
            var rootItem = new WindowsSelectorItem(rootParent, true)
            {
                Enabled = true
            };
            Add(rootItem);

            bool _focuWindow = false;

            for (int i = 0; i < parsedElements.Count(); i++)
            {
                var current = parsedElements[i];
                AutomationElement parentEle = null;
                // -1 marks the top-level window, which has no parent inside the path; the other
                // entries get their position among siblings of the same class and type.
                int currentIndex = -1;
                if (i != 0)
                {
                    parentEle = parsedElements[i - 1];
                }
                if (parentEle != null && i > 0)
                {
                    currentIndex = GetElementIndexInParent(parentEle, current);
                }
                var item = new WindowsSelectorItem(current, false, currentIndex);

                // A non-negative index is enabled; a negative one is disabled, and an item whose
                // only property is that index is switched off entirely.
                var index = item.Properties.Where(p => p.Name == "index").FirstOrDefault();
                if (index != null)
                {
                    if (int.Parse(index.Value) >= 0)
                    {
                        index.Enabled = true;
                    }
                    else
                    {
                        if (item.Properties.Count == 1)
                        {
                            item.Enabled = false;
                        }
                        index.Enabled = false;
                    }
                }
                //第一个和最后一个不可删除
                if (i == 0 || i == parsedElements.Count() - 1)
                {
                    item.CanDisable = false;
                }

                foreach (var itemSubItem in item.Properties)
                {
                    //如果是是耳机窗口唯一标识【标题+@NativeWindowHandle（随机生成刷新时会变）】过滤，仅支持 标题
                    int indexof = itemSubItem.Value.IndexOf("@");
                    // Example: a title "Main@17@42" has a second '@' after the first and is
                    // disabled, while "a@b" with a single '@' stays enabled.
                    if (itemSubItem.Name == "title" && indexof > -1 && itemSubItem.Value.IndexOf("@", indexof + 1) > indexof)
                    {
                        itemSubItem.Enabled = false;
                    }
                    //通过标题url访问后过滤掉
                    if (itemSubItem.Name == "title" && itemSubItem.Value.StartsWith("从旧版本 Internet Explorer 启动"))
                    {
                        // Titles with this fixed prefix are rewritten to a fixed replacement value
                        // rather than disabled.
                        itemSubItem.Value = "Chrome_R";
                    }
                    //过滤空标题
                    if (itemSubItem.Name == "title" && itemSubItem.Value.ToLower() == "title:")
                    {
                        // A bare "title:" value disables the whole item, not just the property.
                        item.Enabled = false;
                    }
                    if (itemSubItem.Name == "title")
                    {
                        if (itemSubItem.Value.ToLower() == "location" || itemSubItem.Value.ToLower() == "URL出于安全原因")
                        {
                            // _focuWindow stays set for the rest of the loop, so the name rule
                            // below applies to this item and every later one in the path, never to
                            // earlier items.
                            _focuWindow = true;
                        }
                    }
                    if (itemSubItem.Name == "name" && itemSubItem.Value.ToLower() == "控制台根目录" && _focuWindow)
                    {
                        // Only name properties equal to the fixed value are disabled, and only
                        // after a matching title has been seen.
                        itemSubItem.Enabled = false;
                    }
                }

                //当存在同级别标签需要部分禁用时
                if (item.Properties.Where(p=>p.Name=="title" && p.Value.ToLower()=="<title-value>").ToList().Count>0)
                {
                    // When a title equals the fixed value, the first name property of that same
                    // item is disabled.
                    var im = item.Properties.Where(p => p.Name == "name").ToList();
                    if (im.Count>0)
                    {
                        im[0].Enabled = false;
                    }
                }
                Add(item);
            }

            // Drops any item, the root included, whose single property is a name equal to "0".
            RemoveAll(s => s.Properties.Count == 1 && s.Properties.First().Name == "name" && s.Properties.First().Value.ToString().ToLower() == "0");
            // Returns the string form of the items kept above.
            if (this.Last().Properties.Count ==1)
            {
                return ToString();
            }
            return ToString();
        }
        /// <summary>
        /// Returns the element's position among the parent's children that share its class name
        /// (when non-empty) and its control type, minus the ToolTip siblings counted before it; -1
        /// when it is absent. Example: matching children [A, B, element] give 2.
        /// </summary>
        public int GetElementIndexInParent(AutomationElement parent, AutomationElement element)
        {
            int retVal = -1;
            int offsetNum = 0;
            try
            {
                List<ConditionBase> cbList = new List<ConditionBase>();
                if (element.Properties.ClassName.IsSupported && !string.IsNullOrEmpty(element.Properties.ClassName))
                {
                    // An empty or unsupported class name adds no condition, so only the control
                    // type narrows the list.
                    cbList.Add(new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ClassName, element.Properties.ClassName.Value));
                }
                if (element.Properties.ControlType.IsSupported)
                {
                    if (!string.IsNullOrEmpty(element.Properties.ControlType.Value.ToString()))
                    {
                        cbList.Add(new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ControlType, element.Properties.ControlType.Value));
                    }
                }
                AndCondition andCondition = new AndCondition(cbList);
                var findlist = parent.FindAllChildren(andCondition);
                var count = findlist.Count();
                for (var i = 0; i < count; i++)
                {
                    var item = findlist[i];
                    if (element.Equals(item))
                    {
                        retVal = i;
                        break;
                    }
                    if (item.Properties.ControlType.IsSupported)
                    {
                        // The filter already includes the element's control type, so ToolTips are
                        // counted here only when the element is itself a ToolTip or its control
                        // type is unsupported; a ToolTip element that is found always gets 0.
                        if (item.ControlType == UiaControlType.ToolTip)
                        {
                            offsetNum = offsetNum + 1;
                        }
                    }                   
                }
                // When the element is not found, retVal stays -1 and any counted ToolTips push it
                // lower; GetSelector treats any negative result as no index.
                retVal = retVal - offsetNum;
                return retVal;
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Picks a point on the element's rectangle: 0 and unknown positions give the centre, and 1
        /// to 4 give the corners in the same order as MouseMove. It shifts the point by the offsets
        /// and replaces this node's Element with whatever lies there. Example: rectangle
        /// (10,20,100,50), position 0 and offsets (5,0) give (65,45). The returned node is new, but
        /// this node now wraps the found element while keeping its cached parent, selector and
        /// process fields.
        /// </summary>
        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
        {
            var rectangle = Element.BoundingRectangle;
            Int32 xPoint;
            Int32 yPoint;
            Point point;
            switch (position)
            {
                case 0:
                    xPoint = rectangle.Location.X + (rectangle.Width / 2);
                    yPoint = rectangle.Location.Y + (rectangle.Height / 2);
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
                case 1:
                    xPoint = rectangle.Location.X;
                    yPoint = rectangle.Location.Y;
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
                case 2:
                    xPoint = rectangle.Location.X + rectangle.Width;
                    yPoint = rectangle.Location.Y;
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
                case 3:
                    xPoint = rectangle.Location.X;
                    yPoint = rectangle.Location.Y + rectangle.Height;
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
                case 4:
                    xPoint = rectangle.Location.X + rectangle.Width;
                    yPoint = rectangle.Location.Y + rectangle.Height;
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
                default:
                    xPoint = rectangle.Location.X + (rectangle.Width / 2);
                    yPoint = rectangle.Location.Y + (rectangle.Height / 2);
                    point = new Point(xPoint + offsetX, yPoint + offsetY);
                    break;
            }
            try
            {
                // FromPoint returns the topmost element at that screen point, which may belong to
                // another window.
                Element = UIAAutomation.FromPoint(point);
            }
            catch (Exception)
            {
                if (Element == null){
                    IntPtr windowsHander = UiCommon.WindowFromPoint(point);
                    if (windowsHander != IntPtr.Zero)
                    {
                        Element = UIAAutomation.FromHandle(windowsHander);
                    }
                }
            }
            return new UIANode(Element);
        }

        /// <summary>
        /// FlaUI's FindChildAt decides which child is returned; the new node records this node as
        /// its parent.
        /// </summary>
        public IGuiNode GetChildByIdx(int idx)
        {
            var child = Element.FindChildAt(idx);

            return new UIANode(child, this);
        }

        /// <summary>
        /// Uses the element's own Click, forwarding moveMouse, only when both offsets are 0,
        /// cursorPos is 0 and operateType is 0. Every other combination positions the pointer with
        /// MouseMove and sends a left click. If the first attempt throws, it retries once through
        /// MouseMove, and a second failure propagates.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                if(offsetX==0 && offsetY==0 && clickParams.cursorPos==0)
                {
                    if (clickParams.operateType == 0)
                    {
                        Element.Click(clickParams.moveMouse);
                    }
                    else
                    {
						MouseMove(clickParams.cursorPos, offsetX, offsetY);
						Mouse.LeftClick();
					}
                }
                else
                {
					MouseMove(clickParams.cursorPos, offsetX, offsetY);
					Mouse.LeftClick();
				}
            }
            catch (Exception)
            {
                try
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.LeftClick();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike MouseClick, cursorPos is not part of the test, so zero offsets with operateType 0
        /// use the element's DoubleClick whatever cursorPos says; MouseRightClick below follows the
        /// same rule.
        /// </summary>
        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                if (offsetX==0 && offsetY==0)
                {
                    if (clickParams.operateType == 0)
                    {
                        Element.DoubleClick(clickParams.moveMouse);
                    }
                    else
                    {
                        MouseMove(clickParams.cursorPos, offsetX, offsetY);
                        Mouse.LeftDoubleClick();
                    }
                }
                else
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.LeftDoubleClick();
                }
            }
            catch (Exception)
            {
                try
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.LeftDoubleClick();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                if (offsetX==0 && offsetY==0)
                {
                    if (clickParams.operateType == 0)
                    {
                        Element.RightClick(clickParams.moveMouse);
                    }
                    else
                    {
                        MouseMove(clickParams.cursorPos, offsetX, offsetY);
                        Mouse.RightClick();
                    }
                }
                else
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.RightClick();
                }
            }
            catch (Exception)
            {
                try
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.RightClick();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Chooses between the element's method and MouseMove the same way MouseRightClick does,
        /// but a failure is rethrown without the pointer-based retry.
        /// </summary>
        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                if (offsetX==0 && offsetY==0)
                {
                    if (clickParams.operateType == 0)
                    {
                        Element.RightDoubleClick(clickParams.moveMouse);
                    }
                    else
                    {
                        MouseMove(clickParams.cursorPos, offsetX, offsetY);
                        Mouse.RightDoubleClick();
                    }
                }
                else
                {
                    MouseMove(clickParams.cursorPos, offsetX, offsetY);
                    Mouse.RightDoubleClick();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resolves the first enabled item without a nested Selector against the desktop and forces
        /// the first matching window to the front through its native handle. At least one such item
        /// must exist, since the filtered list is indexed at 0.
        /// </summary>
        public void SetForeground()
        {
            var lastNode = new WindowsSelectorItem(this.Where(l => l.Enabled && l.Selector==null).ToList()[0]);
            var desktop = UIAAutomation.GetDesktop();
            // No match, or a match without a native handle, leaves the foreground unchanged.
            var topElement = lastNode.Matches(desktop, true, true)?.FirstOrDefault();
            if (topElement != null && topElement.Properties.NativeWindowHandle.IsSupported)
            {
                UiCommon.ForceShow(topElement.Properties.NativeWindowHandle.Value);
            }
        }

        /// <summary>
        /// The same forcing step for a window that was already found, used by FindAllInProcesses.
        /// </summary>
        public void SetForeground(AutomationElement topElement)
        {
            if (topElement != null && topElement.Properties.NativeWindowHandle.IsSupported)
            {
                UiCommon.ForceShow(topElement.Properties.NativeWindowHandle.Value);
            }
        }

        /// <summary>
        /// Only moves the pointer; no click is sent.
        /// </summary>
        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
            {
                hoverParams = new UiElementHoverParams();
            }
            try
            {
                MouseMove(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The fallback uses the rectangle centre. Example: rectangle (100,50,200,40) gives
        /// (200,70).
        /// </summary>
        public Point GetClickablePoint()
        {
            try
            {
                return Element.GetClickablePoint();
            }
            catch (Exception)
            {
                return new Point(BoundingRectangle.Left + BoundingRectangle.Width / 2, BoundingRectangle.Top + BoundingRectangle.Height / 2);
            }
        }

        public void Focus()
        {
            Element.Focus();
        }

        /// <summary>
        /// Clears CachedElement once, then searches the desktop's direct children for three fixed
        /// pairs of name and class name. Each match's whole subtree is registered under that pair's
        /// name and the window's process id. All three groups add to the same cache, so the later
        /// groups keep the first one's entries. Errors are logged and end the scan early.
        /// </summary>
        public static void ScanWeChat()
        {
            try
            {
                NLogger.Default.Trace("扫描微信小木偶分身");
                var desktop = UIAAutomation.GetDesktop();
                if (desktop == null)
                {
                    NLogger.Default.Info("桌面扫描失败！");
                    return;
                }
                var cf = new AndCondition(new List<ConditionBase> {
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.Name, "微信"),
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ClassName, "Chrome_WindowFrame")
                    });
                var aes = desktop.FindAll(FlaUI.Core.Definitions.TreeScope.Children, cf);
                CachedElement.Clear();
                int _cu = 0;
                foreach (var ae in aes)
                {
                    // Windows that report no process id are skipped, since the cache is keyed by
                    // it.
                    if (ae.Properties.ProcessId.IsSupported){
                        _cu = (int)ae.Properties.ProcessId;
                        if(ae !=null)
                        {
                            GetSubElementInfo("微信", ae, 0,0, _cu);
                        }
                    }
                }
                var cf2 = new AndCondition(new List<ConditionBase> {
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.Name, "Sogou微信输入法"),
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ClassName, "STInputWnd")});

                var aes2 = desktop.FindAll(FlaUI.Core.Definitions.TreeScope.Children, cf2);
                foreach (var ae in aes2)
                {
                    if (ae.Properties.ProcessId.IsSupported)
                    {
                        _cu = (int)ae.Properties.ProcessId;
                        if (ae != null)
                        {
                            GetSubElementInfo("Sogou微信输入法", ae, 0, 0, _cu);
                        }
                    }
                }
                var cf3 = new AndCondition(new List<ConditionBase> {
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.Name, "微信小木偶分身"),
                        new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ClassName, "UIWnd")});

                var aes3 = desktop.FindAll(FlaUI.Core.Definitions.TreeScope.Children, cf3);
                foreach (var ae in aes3)
                {
                    if (ae.Properties.ProcessId.IsSupported)
                    {
                        _cu = (int)ae.Properties.ProcessId;
                        if (ae != null)
                        {
                            GetSubElementInfo("微信小木偶分身", ae, 0, 0, _cu);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }

        }

        /// <summary>
        /// Clears NamedElement and registers only the first desktop child that matches the fixed
        /// name and class name pair, as ProcessType 1, so no process id is involved. Failures are
        /// swallowed, and the final message is logged either way.
        /// </summary>
        public static void ScanDingding()
        {
            try
            {
                var desktop = UIAAutomation.GetDesktop();
                var cf2 = new AndCondition(new List<ConditionBase>
            {
                new PropertyCondition(UIAAutomation.PropertyLibrary.Element.Name, "通知栏"),
                new PropertyCondition(UIAAutomation.PropertyLibrary.Element.ClassName, "#32771")
            });
                var aec = desktop.FindAll(FlaUI.Core.Definitions.TreeScope.Children, cf2);
                var s = aec.FirstOrDefault();
                NamedElement.Clear();
                if (s != null)
                {
                    GetSubElementInfo("通知栏", s, 0, 1);
                }
            }
            catch (Exception)
            {
            }
            NLogger.Default.Info("钉钉扫描成功！");
        }

        /// <summary>
        ///  递归子标签
        /// </summary>
        /// <param name="keyName">标签keyname</param>
        /// <param name="ele">标签</param>
        /// <param name="ix">节点深度</param>
        /// <param name="ProcessType">0:微信及衍化程序，1：钉钉（及衍化程序）</param>
        /// <param name="pId">进程ID</param>
        private static void GetSubElementInfo(string keyName, AutomationElement ele, int ix, int ProcessType,int pId=0)
        {
            // Registers ele at depth ix, then recurses through its walker children at depth ix+1,
            // so a whole subtree is stored in pre-order. Example: the window gets depth 0, its
            // children 1 and their children 2. ProcessType 0 stores into CachedElement under pId
            // and keyName; any other value stores into NamedElement under keyName only. Recursion
            // depth equals tree depth.
            if (ProcessType == 0){
                CachedElement info = new CachedElement(ele, ix);
                CachedElement.Register(pId, keyName, info);
            }
            else{
                NamedElement info = new NamedElement(ele, ix);
                NamedElement.Register(keyName, info);
            }
            // Incremented once before the loop, so all siblings share the same depth.
            ix++;
            for (AutomationElement cChild = TreeWalker.GetFirstChild(ele); cChild != null; cChild = TreeWalker.GetNextSibling(cChild))
            {
                GetSubElementInfo(keyName, cChild, ix, ProcessType,pId);
            }
        }

        /// <summary>
        /// Returns the leaf elements under parentElement whose rectangles contain point, descending
        /// at most SeekDepth levels; null when nothing matches or the depth limit is reached.
        /// Example: with SeekDepth 3, levels 0, 1 and 2 are scanned and a call at level 3 returns
        /// null, so level-2 hits come back as leaves.
        /// </summary>
        public static List<AutomationElement> ScanSmallerElement(Point point, AutomationElement parentElement,int scanLevel)
        {
            // A SeekDepth of zero or less disables the scan entirely.
            if (Configurations.Configs.SeekDepth <= 0 || scanLevel >= Configurations.Configs.SeekDepth)
            {
                return null;
            }
            List<AutomationElement> matchElements = new List<AutomationElement>();
            for (AutomationElement item = TreeWalker.GetFirstChild(parentElement); item != null; item = TreeWalker.GetNextSibling(item))
            {
                if (item.BoundingRectangle.Contains(point))
                {
                    matchElements.Add(item);
                }
            }
            List<AutomationElement> retElements = null;
            // Only at the first level, when no child contains the point and MatchSiblings is on,
            // the siblings of parentElement whose rectangles enclose parentElement's rectangle
            // become the candidates instead.
            if (scanLevel == 0 && matchElements.Count == 0 && Configurations.Configs.MatchSiblings)
            {
                AutomationElement parent = TreeWalker.GetParent(parentElement);
                if (parent != null)
                {
                    matchElements = (from e in parent.FindAllChildren()
                                     where !e.Equals(parentElement) && e.BoundingRectangle.Contains(parentElement.BoundingRectangle)
                                     select e).ToList();
                }
            }
            if (matchElements.Count > 0)
            {
                // Sibling candidates are filtered by the point again here; ordering by X and then
                // Y fixes the output order.
                List<AutomationElement> orderElements = (from e in matchElements.Where(m => m.BoundingRectangle.Contains(point))
                                                         orderby e.BoundingRectangle.X, e.BoundingRectangle.Y
                                                         select e).ToList();
                if (orderElements.Count() > 0)
                {
                    retElements = new List<AutomationElement>();
                    foreach (AutomationElement item2 in orderElements)
                    {
                        // Records the level at which each element was found.
                        item2.ScanLevel = scanLevel;
                        List<AutomationElement> curElements = ScanSmallerElement(point, item2, scanLevel + 1);
                        // An element with matching descendants is replaced by them; one without
                        // any is itself a leaf result.
                        if (curElements != null && curElements.Count() > 0)
                        {
                            retElements.AddRange(curElements);
                        }
                        else
                        {
                            retElements.Add(item2);
                        }
                    }
                }
            }
            return retElements;
        }
        /// <summary>
        /// 二分查找
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static int BinaryGetEndIndex(List<AutomationElement> elements, int start, int end, int x)
        {
            // Within [start, end] of a list sorted by ascending X, returns the last index whose X
            // is at most x, or start-1 when every X is larger; each call, recursive ones included,
            // bumps bt_count. Example: Xs [0,10,10,30] with x 10 gives 2. With x 20, mid 2 holds
            // 10, then mid 3 holds 30, the range empties and end 2 is returned.
            bt_count++;
            // Rounding up on start 0 and end 3 gives mid 2; mid is computed before the empty-range
            // check but used for indexing only after it.
            int mid = (int)Math.Ceiling(((double)(start + end) / 2.0));
            if (start > end)
            {
                return end;
            }
            if (elements[mid].BoundingRectangle.X < x)
            {
                return BinaryGetEndIndex(elements, mid + 1, end, x);
            }
            if (elements[mid].BoundingRectangle.X > x)
            {
                return BinaryGetEndIndex(elements, start, mid - 1, x);
            }
            int count = elements.Count();
            // Equal X values may repeat, so the walk moves past all of them to the last one.
            while (mid < count - 1 && elements[mid + 1].BoundingRectangle.X == x)
            {
                mid++;
            }
            return mid;
        }

        /// <summary>
        /// Expects a non-empty list sorted by X ascending and then width descending, as InspectNode
        /// prepares it. Removes every element whose rectangle contains a later candidate, leaving
        /// the innermost ones. Example: for A(0,0,100,100) and B(10,10,20,20), A's right edge 100
        /// gives end index 1; A contains B, so A is removed and [B] remains.
        /// </summary>
        public static void FilterSurround(List<AutomationElement> elements)
        {
            bt_count = 0;
            // When the first and last rectangles are identical, only the first element is kept and
            // no further filtering happens.
            if (elements[0].BoundingRectangle.X == elements[elements.Count - 1].BoundingRectangle.X
                && elements[0].BoundingRectangle.Y == elements[elements.Count - 1].BoundingRectangle.Y
                && elements[0].BoundingRectangle.Width == elements[elements.Count - 1].BoundingRectangle.Width
                && elements[0].BoundingRectangle.Height == elements[elements.Count - 1].BoundingRectangle.Height
                )
            {
                elements.RemoveRange(1, elements.Count - 1);
                return;
            }
            
            for (int i = 0; i < elements.Count - 1; i++)
            {
                // Only elements whose left edge is at most this element's right edge can lie
                // inside it, so the binary search bounds the inner loop.
                int endIndex = BinaryGetEndIndex(elements, i, elements.Count - 1, elements[i].BoundingRectangle.X + elements[i].BoundingRectangle.Width);
                for (int j = i + 1; j <= endIndex; j++)
                {
                    if (elements[i].BoundingRectangle.Contains(elements[j].BoundingRectangle))
                    {
                        elements.RemoveAt(i);
                        // After a removal the same index holds the next element, so the index
                        // steps back before the loop advances.
                        i--;
                        break;
                    }
                }
            }
        }
        public static double GetDistance(double x1, double y1, double x2, double y2)
        {
            //pow(x1-x2,2) + pow(y1-y2,2)又要开方
            double dX = Math.Abs(x1 - x2);
            // Example: (0,0) to (3,4) gives 5.
            double dY = Math.Abs(y1 - y2);
            return Math.Sqrt(dX * dX + dY * dY);
        }

        /// <summary>
        /// Visits children from smallest to largest area and descends into each one that contains
        /// the point; the first child with a deeper hit returns that hit at once. If no containing
        /// child has one, the last and so largest containing child is returned, and null when none
        /// contains the point. Example: children of area 50 and 500 that both contain the point and
        /// have no deeper hits yield the area-500 child.
        /// </summary>
        private static AutomationElement ScanElementBoundingRectangle(AutomationElement parentElement, Point point)
        {
            AutomationElement retElement = null;
            AutomationElement[] childEleArray = parentElement.FindAllChildren();
            if (childEleArray.Length != 0)
            {
                IEnumerable<AutomationElement> childEleList = from c1 in childEleArray
                                        orderby c1.BoundingRectangle.Width * c1.BoundingRectangle.Height ascending
                                        select c1;
                foreach (AutomationElement childEle in childEleList)
                {
                    if (childEle.BoundingRectangle.Contains(point))
                    {
                        AutomationElement curEle = ScanElementBoundingRectangle(childEle, point);
                        if (curEle == null)
                        {
                            retElement = childEle;
                        }
                        else
                        {
                            return curEle;
                        }
                    }
                }
            }
            return retElement;
        }

        /// <summary>
        /// 通过标识点确定元素，并获取IGuiNode对象
        /// </summary>
        /// <param name="point"></param>
        /// <param name="rootNode"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool InspectMessageNode(Point point, AutomationElement rootNode, out IGuiNode node)
        {
            // When the element under the point exposes both ClassName and Name, the answer comes
            // from a rectangle descent below rootNode and is false if that finds nothing;
            // otherwise the point element itself is returned. Any exception gives false with a
            // null node.
            try
            {
                AutomationElement uIAPointElement = UIAAutomation.FromPoint(point);
                if (uIAPointElement.Properties.ClassName.IsSupported && uIAPointElement.Properties.Name.IsSupported)
                {
                    AutomationElement uIAElement = rootNode;
                    AutomationElement ae = ScanElementBoundingRectangle(uIAElement, point);
                    if (ae != null)
                    {
                        node = new UIANode(ae);
                        return true;
                    }
                }
                else
                {
                    node = new UIANode(uIAPointElement);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            node = null;
            return false;
        }

        /// <summary>
        /// 通过标识点确定元素，并获取IGuiNode对象
        /// </summary>
        /// <param name="point"></param>
        /// <param name="rootNode"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool InspectNode(Point point, AutomationElement rootNode, out IGuiNode node)
        {
            // Finds the element under point, first through the prebuilt caches for a few fixed
            // windows. Otherwise it scans down from the point element, or from rootNode when the
            // point element encloses it, for the smallest element that contains the point. Returns
            // true with a node unless an exception occurs, in which case the node stays null.
            node = null;
            try
            {
                AutomationElement uIAPointElement = UIAAutomation.FromPoint(point);
                if (uIAPointElement.Properties.ClassName.IsSupported && uIAPointElement.Properties.Name.IsSupported)
                {
                    var classname = uIAPointElement.ClassName?.ToLower();
                    var nametype = uIAPointElement.Name?.ToLower();
                    // Lowercase pairs of class name and name select the windows that have cached
                    // subtrees; for one class name the name is not checked.
                    if((classname == "chrome_widgetwin_1" && nametype == "微信")|| (classname == "mozillawindowclass" && nametype == "Sogou微信输入法")
                        || classname == "ie_framewindowclass" || (classname == "internetexplorer_server" && nametype == "微信小木偶分身"))
                    {
                        if (uIAPointElement.Properties.ProcessId.IsSupported)
                        {
                            int pid = (int)uIAPointElement.Properties.ProcessId;
                            var name = uIAPointElement.Name;
                            if (classname == "ie_framewindowclass")
                            {
                                // That class name is looked up under the same key ScanWeChat uses
                                // for its first window group.
                                name = "微信";
                            }
                            // A null result falls through to the tree scan below with the original
                            // point element.
                            var targetEle = CachedElement.FindElementAt(pid, name, point);
                            if (targetEle != null)
                            {
                                uIAPointElement = targetEle;
                                node = new UIANode(uIAPointElement);
                                return true;
                            }
                        }
                    }
                }
                if (uIAPointElement != null)
                {
                    //宿主概念的包裹层UIA判定
                    Rectangle bound1 = rootNode.BoundingRectangle;
                    Rectangle bound2 = uIAPointElement.BoundingRectangle;
                    // True when the point element's rectangle contains rootNode's. Example:
                    // rootNode (100,100,300,200) inside a point element at (0,0,1920,1080) makes
                    // the scan start from rootNode.
                    if (bound1.Left>=bound2.Left && bound1.Right<=bound2.Right
                        && bound1.Top>=bound2.Top && bound1.Bottom<=bound2.Bottom)
                    {
                        uIAPointElement = rootNode;
                    }
                }

                // A null or empty result keeps the starting element as the answer.
                List<AutomationElement> matchedElements = ScanSmallerElement(point, uIAPointElement, 0);
                if (matchedElements?.Count > 0)
                {
                    // FilterSurround and BinaryGetEndIndex require this order.
                    matchedElements = matchedElements.OrderBy(e => e.BoundingRectangle.X).ThenByDescending(e => e.BoundingRectangle.Width).ToList();
                    FilterSurround(matchedElements);
                    if (matchedElements.Count > 1)
                    {
                        // With several inner elements left, the one with the smallest area wins.
                        // Example: areas 400 and 100 pick the 100 one.
                        uIAPointElement = matchedElements.OrderBy(e => e.BoundingRectangle.Width * e.BoundingRectangle.Height).First();
                    }
                    else
                    {
                        uIAPointElement = matchedElements.First();
                    }
                }

                
                node = new UIANode(uIAPointElement);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a selector node from the JSON and resolves it to the first matching element, or
        /// null. If the first item has a title equal to the fixed literal, caching is switched on
        /// and the search goes through FindAllInProcesses. Otherwise the window is brought to the
        /// front first and FindAll runs. CacheEnabled is global, so this choice also changes how
        /// later FindAll calls loop until the next call here resets it.
        /// </summary>
        public static UIANode GetElementFromSelector(string selector, bool findOnce = false)
        {
            UIANode rootNode = new UIANode(selector);
            rootNode.FindOnce = findOnce;
            var isBrowerNode = rootNode[0].Properties.Any(m => m.Name == "title" && m.Value == "Google Chrome");
            CachedElement.CacheEnabled = isBrowerNode;
            if (isBrowerNode)
            {
                return rootNode.FindAllInProcesses().FirstOrDefault() as UIANode;
            }
            else
            {
                rootNode.SetForeground();
                return rootNode.FindAll().FirstOrDefault() as UIANode;
            }
            
        }

        /// <summary>
        /// When true, FindAll stops after its first pass without a match instead of retrying until
        /// the timeout.
        /// </summary>
        public bool FindOnce
        {
            get
            {
                return _findOnce;
            }
            set
            {
                _findOnce = value;
            }
        }

        /*
         * 按进程逐个匹配顶层窗口，命中后将其置前并记录进程
         */
        private List<IGuiNode> FindAllInProcesses(IGuiNode fromElement = null, int maxResult = 1, int milliseconds = 3000)
        {
            // Only enabled items without a nested Selector take part, and the first of them
            // describes the top-level window. The first plain FindAll keeps its usual loop, which
            // CacheEnabled, set by GetElementFromSelector before this call, limits to one pass.
            var enabledSelectors = this.Where(s => s.Enabled && s.Selector == null).ToList();
            // The retry over processes happens only when that first item carries a property named
            // "<name>".
            bool hasNamedRoot = enabledSelectors[0].Properties.Any(p => p.Name == "<name>");
            List<IGuiNode> nodes = FindAll(fromElement, maxResult, milliseconds);
            if (nodes.Count() == 0)
            {
                if (!hasNamedRoot)
                {
                    return nodes;
                }
                var desktop = UIAAutomation.GetDesktop();
                var rootItem = new WindowsSelectorItem(enabledSelectors[0]);
                AndCondition condition = rootItem.BuildCondition();
                foreach (var window in desktop.FindAll(FlaUI.Core.Definitions.TreeScope.Children, condition))
                {
                    // Windows whose process id already equals CachedElement.Generation are
                    // skipped. For the others, Generation is set to that id before FindAll reruns,
                    // and the first successful rerun brings that window to the front.
                    if (window.Properties.ProcessId.IsSupported && (int)window.Properties.ProcessId != CachedElement.Generation)
                    {
                        CachedElement.Generation = Convert.ToInt32(window.Properties.ProcessId.ToString());
                        nodes = FindAll(fromElement, maxResult, milliseconds);
                        if (nodes.Count() > 0)
                        {
                            SetForeground(window);
                            break;
                        }
                    }
                }
            }
            else if (hasNamedRoot)
            {
                try
                {
                    // On a direct hit the ancestor chain is collected up to the root, so its
                    // second-to-last entry is the top-level window that is brought forward and
                    // whose process id is stored in Generation.
                    AutomationElement current = ((UIANode)nodes[0]).Element;
                    List<AutomationElement> ancestors = new List<AutomationElement>();
                    ancestors.Add(current);
                    while (current != null)
                    {
                        current = getParent(current);
                        if (current != null)
                        {
                            ancestors.Add(current);
                        }
                    }
                    // A chain of one means the match is the root itself, and nothing is brought
                    // forward.
                    if (ancestors.Count > 1)
                    {
                        SetForeground(ancestors[ancestors.Count - 2]);
                        int processId = Convert.ToInt32(((UIANode)nodes[0]).Element.Properties.ProcessId.ToString());
                        if (CachedElement.Generation != processId)
                        {
                            CachedElement.Generation = processId;
                        }
                    }
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(string.Format("设置前台窗口失败：{0}", ex));
                }
            }
            return nodes;
        }

        /*
         * 获取元素
         * 匹配未超时则返回，匹配超时则遍历桌面所有窗口进行匹配，直至命中返回
         */
        public List<IGuiNode> FindAll(IGuiNode fromElement = null, int maxResult = 1, int milliseconds = 3000)
        {
            // Each pass starts from fromElement's element, or from the desktop when none is given,
            // and narrows a candidate list one enabled item at a time. Each item is matched under
            // every candidate, and the matches become the next candidates. A pass that ends with
            // none sleeps 500 ms and repeats while elapsed time is under the timeout; FindOnce or
            // CacheEnabled end it after one pass. Example: with the default 3000 ms, passes start
            // about every half second plus matching time until 3 s have passed.
            TimeSpan timeout = TimeSpan.FromMilliseconds(milliseconds);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<AutomationElement> nodeList = new List<AutomationElement>();
            do
            {
                try
                {
                    var target = fromElement as UIANode;
                    // Disabled items are left out, so the chain goes straight from one kept item
                    // to the next.
                    var totalList = this.Where(s => s.Enabled && s.Selector == null).ToList();
                    AutomationElement nodeElement = null;
                    bool isFindFromDesktop = false;
                    if (target != null)
                    {
                        nodeElement = target.Element;
                    }

                    /*
                     * 首次逻辑：
                     * 试探性指派桌面
                     * 
                     */
                    if (nodeElement == null)
                    {
                        nodeElement = UIAAutomation.GetDesktop();
                        isFindFromDesktop = true;
                    }
                    nodeList.Add(nodeElement);
                    for (int i = 0; i < totalList.Count; i++)
                    {
                        var s = new WindowsSelectorItem(totalList[i]);
                        // Duplicates reached through different candidates are merged before the
                        // next item is matched.
                        var distinctList = nodeList.Distinct().ToList();
                        nodeList.Clear();
                        foreach (var item in distinctList)
                        {
                            // The flag is true only for the first item, and only when the pass
                            // started at the desktop.
                            var res = s.Matches(item, isFindFromDesktop, true);
                            if (res != null && res.Length > 0)
                            {
                                nodeList.AddRange(res);
                            }
                        }
                        //解决节点发生变化的问题：失败广度优先算法
                        if (nodeList.Count == 0 && Configurations.Configs.ErrorScan && !CachedElement.CacheEnabled)
                        {
                            // When a level fails while ErrorScan is on and caching is off, the
                            // whole search is handed to ScanMatchesElement. It starts under the
                            // parent of the first candidate from the previous level, at the same
                            // item index, and its result is returned without further passes. The
                            // call blocks on the task's Result.
                            var rText = ScanMatchesElement(distinctList.FirstOrDefault()?.Parent, null, totalList, i).Result;
                            sw.Stop();
                            if (rText==null || rText.Count()==0)
                            {
                                NLogger.Default.Info("匹配节点失败：");
                                return new List<IGuiNode>();
                            }
                            return rText.Select(e => (IGuiNode)new UIANode(e)).ToList();
                        }

                        isFindFromDesktop = false; //仅从桌面第一层级开始匹配，此后遍历相对父节点
                    }

                    // FindOnce ends the search here only when nothing was found.
                    if (FindOnce && nodeList.Count == 0)
                    {
                        return new List<IGuiNode>();
                    }
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error("匹配节点出现异常：", ex);
                }

                if (nodeList.Count == 0)
                {
                    Thread.Sleep(500);
                }

            } while (nodeList.Count == 0 && sw.Elapsed < timeout && !CachedElement.CacheEnabled);
            if (nodeList.Count>0)
            {
                var res = new List<IGuiNode>();
                foreach (var item in nodeList)
                {
                    res.Add(new UIANode(item));
                }
                sw.Stop();
                return res;
            }
            else
            {
                return new List<IGuiNode>();
            }
        }
        /// <summary>
        /// 异步扫描元素
        /// </summary>
        /// <param name="parentElement"></param>
        /// <param name="currentElements">已经匹配的父级数据</param>
        /// <param name="selectors">元素对象条件集合</param>
        /// <param name="selectorIndex"></param>
        /// <returns></returns>
        public async Task<List<AutomationElement>> ScanMatchesElement(AutomationElement parentElement, List<AutomationElement> currentElements, List<SelectorItem> selectors, int selectorIndex)
        {
            // For each child of parentElement outside currentElements, a task runs DoFindElement
            // from selectorIndex onward, up to eight at a time; the first non-empty result in
            // child order wins. If none matches and selectorIndex exceeds 0, parentElement's
            // siblings are scanned against the previous item. Example: a failure at item 2 below P
            // tries P's children against items 2 onward, then P's siblings against items 1 onward,
            // then one level higher against items 0 onward; after that an empty list ends the
            // search.
            try
            {
                if (parentElement != null)
                {
                    cancellationTokenSource = new CancellationTokenSource();
                    // Allows eight concurrent DoFindElement workers for this scan.
                    _semaphoreSlim = new Semaphore(8, 8);
                    //过滤掉父节点为数据源的数据
                    List<AutomationElement> pfiltrateElement = parentElement.FindAllChildren().ToList();
                    if (currentElements != null && currentElements.Count > 0)
                    {
                        // Subtrees already searched at the level below are skipped.
                        pfiltrateElement.RemoveAll(e => currentElements.FindIndex(a => a.Equals(e)) >= 0);
                    }
                    List<Task<List<AutomationElement>>> tasks = new List<Task<List<AutomationElement>>>();
                    for (int i = 0; i < pfiltrateElement.Count(); i++)
                    {

                        // The child, the item list and the start index travel to the task as its
                        // state object.
                        var currentChlid = new
                        {
                            m_child = pfiltrateElement[i],
                            itemCondition = selectors,
                            selectIndex = selectorIndex
                        };
                        tasks.Add(Task.Factory.StartNew(o =>
                        {
                            // Each worker waits for a semaphore slot before matching and releases
                            // it afterwards.
                            this._semaphoreSlim.WaitOne();
                            var childTag = o as dynamic;
                            List<AutomationElement> resAtuomations = DoFindElement(childTag.itemCondition, childTag.selectIndex, childTag.m_child);
                            this._semaphoreSlim.Release();
                            return resAtuomations;
                        }, currentChlid, cancellationTokenSource.Token));
                    }
                    List<AutomationElement> results = new List<AutomationElement>();
                    var task1 = new TaskFactory();
                    // The continuation runs once every task has finished, however it finished.
                    var t = await task1.ContinueWhenAll(tasks.ToArray(), res =>
                    {
                        List<AutomationElement> retAuto = null;
                        try
                        {
                            var validTask = res.Where(i =>
                            {
                                return i != null && i.Result != null
                                && i.Result.Count() > 0;
                            });

                            // The first non-empty result in task order, which is child order, is
                            // kept; the other results are dropped.
                            retAuto = validTask.Select(i => i.Result).FirstOrDefault()?.ToList();
                            if (retAuto == null || retAuto.Count() == 0)
                            {
                                return (selectorIndex == 0) ? new List<AutomationElement>() : ScanMatchesElement(parentElement.Parent, new List<AutomationElement>() { parentElement }, selectors, selectorIndex - 1).Result;
                            }
                        }
                        catch (Exception)
                        {
                            // Failures inside the continuation are logged at Info level and leave
                            // retAuto as it was.
                            NLogger.Default.Info("匹配节点失败：此为正常现象不用管");
                        }
                        return retAuto;
                    }).ConfigureAwait(false);
                    return t;
                }
                return new List<AutomationElement>();
            }
            catch (Exception)
            {
                NLogger.Default.Info("匹配节点失败：此为正常现象不用管");
                return new List<AutomationElement>();
            }
        }
        /// <summary>
        /// 扫描匹配元素
        /// </summary>
        /// <param name="selectors">搜索元素条件集合</param>
        /// <param name="selectorIndex">集合索引</param>
        /// <param name="parentAE">父节点TAG</param>
        /// <returns></returns>
        private List<AutomationElement> DoFindElement(List<SelectorItem> selectors, int selectorIndex, AutomationElement parentAE)
        {
            // Matches items selectorIndex through the last one, starting from parentAE; at each
            // level the parent list is replaced by the matches found under it. Returns the final
            // matches, or null when a level matches nothing, the index is out of range or the
            // shared token is cancelled. Reaching the end cancels the token, which makes sibling
            // workers started by ScanMatchesElement stop.
            if (selectorIndex == -1 || selectorIndex >= selectors.Count())
            {
                return null;
            }
            List<AutomationElement> parentList = new List<AutomationElement>();
            parentList.Add(parentAE);
            try
            {
                List<AutomationElement> nodeList = new List<AutomationElement>();
                for (int i = selectorIndex; i < selectors.Count(); i++)
                {
                    if (this.cancellationTokenSource.IsCancellationRequested)
                    {
                        return null;
                    }
                    var s = new WindowsSelectorItem(selectors[i]);
                    foreach (var p in parentList)
                    {
                        if (this.cancellationTokenSource.IsCancellationRequested)
                        {
                            return null;
                        }
                        var res = s.Matches(p, false, false);
                        if (res != null && res.Length > 0)
                        {
                            // Several matches for the last item are narrowed by its enabled index
                            // property; a non-numeric index keeps them all.
                            if (i == selectors.Count() - 1 && res.Length > 1)
                            {
                                var indexes = s.Properties.Where(e => e.Enabled && e.Value != null && e.Name == "index");
                                if (indexes.Count() > 0)
                                {
                                    if (!int.TryParse(indexes.First().Value, out int index))
                                    {
                                        nodeList.AddRange(res);
                                        continue;
                                    }
                                    // Index 0 keeps the first match and leaves the parent loop.
                                    if (index == 0)
                                    {
                                        nodeList.Add(res[0]);
                                        break;
                                    }
                                    // Other indexes count through all walker siblings of the first
                                    // match, not only the matching ones, and each ToolTip passed
                                    // moves the target one further. Example: index 2 with siblings
                                    // [Button, ToolTip, Button, Button] becomes 3 at the ToolTip
                                    // and picks the fourth sibling.
                                    var cParent = getParent(res[0]);
                                    var child = TreeWalker.GetFirstChild(cParent);
                                    //standard 标准实现会遍历筛选元素，跳过不匹配元素进行出结果
                                    var tmpIndex = 0;
                                    for (; child != null; child = TreeWalker.GetNextSibling(child))
                                    {
                                        if (child.Properties.ControlType.IsSupported && child.Properties.ControlType.Value == UiaControlType.ToolTip)
                                        {
                                            index++;
                                        }
                                        if (tmpIndex == index)
                                        {
                                            nodeList.Add(child);
                                            break;
                                        }
                                        tmpIndex++;
                                    }

                                    // If the siblings run out before the index is reached, every
                                    // match is kept instead.
                                    if (tmpIndex != index)
                                    {
                                        nodeList.AddRange(res);
                                    }
                                }
                                else
                                {
                                    nodeList.AddRange(res);
                                }
                            }
                            else
                            {
                                nodeList.AddRange(res);
                            }
                        }
                    }
                    // This level's matches become the parents for the next item.
                    if (nodeList.Count > 0)
                    {
                        parentList.Clear();
                        parentList.AddRange(nodeList);
                        nodeList.Clear();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                // The log records the selector items as JSON together with the start index.
                NLogger.Default.Info($"执行进度信息：传入节点表达式{JsonHelper.ToJson(selectors)}，传入节点表达式索引:{selectorIndex}");
            }
            this.cancellationTokenSource.Cancel();
            return parentList;
        }

        /// <summary>
        /// Treats the element as a text box and focuses it. Simulated input clears any existing
        /// text, pauses 200 ms, then types either text (isReplace 0) or the old text followed by it
        /// through KeyboardSender. Direct input sets Text: isReplace 0 replaces, 1 appends, and any
        /// other value writes an empty string. Example: existing "ab" with text "cd" and isReplace
        /// 1 gives "abcd" in both modes. Every failure is wrapped as a HidPipeException.
        /// </summary>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            TextBox textBox = null;
            String inputValue = string.Empty;
            try
            {
                textBox = Element.AsTextBox();
                textBox.Focus();
                if (isSimulate)
                {
                    textBox.Focus();
                    // The old text is read before clearing so the append mode can retype it.
                    inputValue = textBox.Text;
                    if (!string.IsNullOrEmpty(textBox.Text))
                    {
                        textBox.Text = "";
                        // The pause lets the control take the cleared value before keystrokes
                        // arrive.
                        Thread.Sleep(200);
                    }

                    if (isReplace == 0)
                    {
                        KeyboardSender.SendKeys(text);
                    }
                    else
                    {
                        KeyboardSender.SendKeys(inputValue + text);
                    }
                }
                else
                {
                    if (isReplace == 0)
                    {
                        inputValue = text;
                    }
                    else if (isReplace == 1)
                    {
                        inputValue = textBox.Text + text;
                    }
                    textBox.Text = inputValue;
                }
            }
            catch (Exception ex)
            {
                throw new HidPipeException(eErrorMessageType.DataTypeIsNull, ex);
            }
        }

        /// <summary>
        /// Chooses the text source by control type: Name for buttons, radio buttons and tab items,
        /// Title for windows, the selected item for combo boxes, and Text for the others, with any
        /// unlisted type read as a text box. If that throws, the error is logged and a fallback
        /// runs. With empty HelpText the Name is returned. With HelpText containing "Value" and a
        /// supported LegacyIAccessible value, that value is returned. Otherwise the result is
        /// empty, and a failure inside the fallback is thrown as a HidPipeException.
        /// </summary>
        public string GetText()
        {
            string text = string.Empty;
            try
            {
                switch (Element.ControlType)
                {
                    case UiaControlType.Button:
                        Button e2 = Element.AsButton();
                        if (e2 != null)
                        {
                            text = e2.Name;
                            return text;
                        }
                        break;
                    case UiaControlType.CheckBox:
                        CheckBox cb = Element.AsCheckBox();
                        if (cb != null)
                        {
                            text = cb.Text;
                            return text;
                        }
                        break;
                    case UiaControlType.ComboBox:
                        ComboBox cob = Element.AsComboBox();
                        if (cob != null)
                        {
                            text = cob.SelectedItem.ToString();
                            return text;
                        }
                        break;
                    case UiaControlType.RadioButton:
                        RadioButton rb = Element.AsRadioButton();
                        if (rb != null)
                        {
                            text = rb.Name;
                            return text;
                        }
                        break;
                    case UiaControlType.TreeItem:
                        TreeItem ti = Element.AsTreeItem();
                        if (ti != null)
                        {
                            text = ti.Text;
                            return text;
                        }
                        break;
                    case UiaControlType.Window:
                        Window wi = Element.AsWindow();
                        if (wi != null)
                        {
                            text = wi.Title;
                            return text;
                        }
                        break;
                    case UiaControlType.Text:
                        TextBox textBox = Element.AsTextBox();
                        if (textBox != null)
                        {
                            text = textBox.Text;
                            return text;
                        }
                        break;
                    case UiaControlType.ListItem:
                        ListBoxItem listBoxItem = Element.AsListBoxItem();
                        if (listBoxItem != null)
                        {
                            text = listBoxItem.Text;
                            return text;
                        }
                        break;
                    case UiaControlType.MenuItem:
                        var menuItem = Element.AsMenuItem();
                        if (menuItem != null)
                        {
                            text = menuItem.Text;
                            return text;
                        }
                        break;
                    case UiaControlType.TabItem:
                        TabItem tab = Element.AsTabItem();
                        if (tab != null)
                        {
                            text = tab.Name;
                            return text;
                        }
                        break;
                    case UiaControlType.HeaderItem:
                        GridHeaderItem header = Element.AsGridHeaderItem();
                        if (header != null)
                        {
                            text = header.Text;
                            return text;
                        }
                        break;
                    default:
                        // 例外，如果输入框上没有实际内容，getText 取出来文字是上面提示的文字
                        TextBox commonControl = Element.AsTextBox();
                        if (commonControl != null)
                        {
                            text = commonControl.Text;
                            return text;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("获取元素文本信息失败：", ex);
                try
                {
                    if (!string.IsNullOrEmpty(Element.HelpText))
                    {
                        if (Element.HelpText.Contains("Value") && Element.Patterns.LegacyIAccessible.Pattern.Value.IsSupported)
                        {
                            text = Element.Patterns.LegacyIAccessible.Pattern.Value.ValueOrDefault;
                            return text;
                        }
                    }
                    else
                    {
                        text = Element.Name;
                        return text;
                    }
                }
                catch (Exception e)
                {
                    throw new HidPipeException(eErrorMessageType.GetElementTextFailed, e);
                }
            }
            return text;
        }

        /// <summary>
        /// Only control types whose name contains "combobox" are accepted; the
        /// TargetIsNotSelectType check sits outside the try, so that exception is not rewrapped.
        /// The result is the selected item's Text.
        /// </summary>
        public string GetElementSelect(int selectType = 1)
        {
            string retVal = string.Empty;
            if (!Element.ControlType.ToString().ToLower().Contains("combobox"))
            {
                throw new HidPipeException(eErrorMessageType.TargetIsNotSelectType);
            }
            try
            {
                ComboBox cb = Element.AsComboBox();
                if (cb != null)
                {
                    retVal = cb.SelectedItem.Text;
                }
            }
            catch (Exception e)
            {
                throw new HidPipeException(eErrorMessageType.GetElementSelectFailed, e);
            }
            return retVal;
        }

        /// <summary>
        /// selectType 0 treats setValue as an index and 1 treats it as item text; other values do
        /// nothing. Exceptions inside the try, including the index checks' own HidPipeExceptions,
        /// come out wrapped as SetElementSelectIndexNotFoundSetValue with the original as inner
        /// exception.
        /// </summary>
        public void SetElementSelect(int selectType, string setValue)
        {
            if (!Element.ControlType.ToString().ToLower().Contains("combobox"))
            {
                throw new HidPipeException(eErrorMessageType.TargetIsNotSelectType);
            }
            try
            {
                ComboBox cb = Element.AsComboBox();
                if (cb != null)
                {
                    if (selectType == 0)
                    {
                        if (!Int32.TryParse(setValue, out int index))
                        {
                            throw new HidPipeException(eErrorMessageType.SetElementSelectIndexFailedParsered);
                        }
                        // Example: with 3 items, "3" is rejected and "2" selects the last item.
                        if (index >= cb.Items.Count())
                        {
                            throw new HidPipeException(eErrorMessageType.SetElementSelectIndexOutOfRange);
                        }
                        // The index is applied twice: through the combo box's Select, then by
                        // selecting and clicking the item itself.
                        cb.Select(index);
                        for (int i = 0; i < cb.Items.Count(); i++)
                        {
                            if (i == index)
                            {
                                cb.Items[i].Select();
                                cb.Items[i].Click(false);
                                break;
                            }
                        }
                    }
                    else if (selectType == 1)
                    {
                        bool isFindIndex = false;
                        String cbText = String.Empty;
                        // The first item whose Text equals setValue exactly is selected and
                        // clicked; no match throws.
                        foreach (var item in cb.Items)
                        {
                            if (item.Text == setValue)
                            {
                                isFindIndex = true;
                                cbText = item.Name;
                                item.Select();
                                item.Click(false);
                                break;
                            }
                        }
                        if (!isFindIndex)
                        {
                            throw new HidPipeException(eErrorMessageType.SetElementSelectIndexNotFoundSetValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new HidPipeException(eErrorMessageType.SetElementSelectIndexNotFoundSetValue, e);
            }
        }

        /// <summary>
        /// Returns IsChecked as text, such as "True" or "False", for radio buttons and check boxes
        /// identified by control type name. Any other type, and any failure, ends in
        /// GetElementCheckEntireProcessFailed.
        /// </summary>
        public string GetElementCheck()
        {
            string retVal = string.Empty;
            try
            {
                if (Element.ControlType.ToString().ToLower().Contains("radiobutton"))
                {
                    RadioButton rb = Element.AsRadioButton();
                    if (rb != null)
                    {
                        retVal = rb.IsChecked.ToString();
                    }
                }
                else if (Element.ControlType.ToString().ToLower().Contains("checkbox"))
                {
                    CheckBox cb = Element.AsCheckBox();
                    if (cb != null)
                    {
                        retVal = cb.IsChecked.ToString();
                    }
                }
                else
                {
                    throw new HidPipeException(eErrorMessageType.TargetIsNotSelectType);
                }
            }
            catch (Exception e)
            {
                throw new HidPipeException(eErrorMessageType.GetElementCheckEntireProcessFailed, e);
            }
            return retVal;
        }



        /// <summary>
        /// Any positive check value checks the control, and zero or a negative value clears it;
        /// other control types and failures surface as SetElementSelectIndexNotFoundSetValue.
        /// </summary>
        public void SetElementCheck(int check)
        {
            try
            {
                if (Element.ControlType.ToString().ToLower().Contains("radiobutton"))
                {
                    RadioButton rb = Element.AsRadioButton();
                    if (rb != null)
                    {
                        rb.IsChecked = check > 0 ? true : false;
                    }
                }
                else if (Element.ControlType.ToString().ToLower().Contains("checkbox"))
                {
                    CheckBox cb = Element.AsCheckBox();
                    if (cb != null)
                    {
                        cb.IsChecked = check > 0 ? true : false;
                    }
                }
                else
                {
                    throw new HidPipeException(eErrorMessageType.TargetIsNotSelectType);
                }
            }
            catch (Exception e)
            {
                throw new HidPipeException(eErrorMessageType.SetElementSelectIndexNotFoundSetValue, e);
            }
        }

        /// <summary>
        /// Filled by getTopNode and read by GetRegion(2) right afterwards.
        /// </summary>
        private Rectangle windowRectantgle;

        /// <summary>
        /// Climbs Parent from nodeChild until a node's Name equals this node's Title, then records
        /// that node's rectangle; the climb has no other stop, so such a node must exist on the way
        /// up.
        /// </summary>
        private void getTopNode(IGuiNode nodeChild)
        {
            if (nodeChild.Name == Title)
            {
                this.windowRectantgle = nodeChild.BoundingRectangle;
                return;
            }
            this.getTopNode(nodeChild.Parent);
        }

        /// <summary>
        /// Example for positionType 2: an element at (300,200,80,20) inside a window at (100,50)
        /// gives (200,150,80,20). positionType 1 returns an empty rectangle, and 3 returns the
        /// screen rectangle but throws when width and height are both zero or less. 0 or any other
        /// value returns the screen rectangle without that check.
        /// </summary>
        public Rectangle GetRegion(int positionType)
        {
            //"0":"前台窗体","1":"目标应用程序","2":"目标窗体","3":"目标自身"
            if (positionType == 1)
            {
                return new Rectangle();
            }
            //目标窗体（2），根据getTopNode方法得到目标窗体范围，并计算相对位置
            else if (positionType == 2)
            {
                // Title comes from the selector's caption entry, so it must equal the window's
                // Name for the climb to stop.
                getTopNode(this);
                return new Rectangle(BoundingRectangle.X - windowRectantgle.X, BoundingRectangle.Y - windowRectantgle.Y, this.BoundingRectangle.Width, BoundingRectangle.Height);
            }//3则本身坐标
            else if (positionType == 3)
            {
                Rectangle rectangle = this.BoundingRectangle;
                //按照原有测量长宽区域返回
                if (rectangle.Width <= 0 && rectangle.Height <= 0)
                {
                    throw new HidPipeException(eErrorMessageType.RelativeCoordinatesOfItems);
                }
                return rectangle;
            }
            else return this.BoundingRectangle;
        }

        /// <summary>
        /// Returns "True" or "False"; a failed read is wrapped as GetEnableClickFailed.
        /// </summary>
        public string GetEnableClick()
        {
            try
            {
                return Element.IsEnabled.ToString();
            }
            catch (Exception e)
            {
                throw new HidPipeException(eErrorMessageType.GetEnableClickFailed, e);
            }

        }

        public void SetElementAttribute(string name, string value)
        {
        }

        public string GetElementAttribute(string name)
        {
            return string.Empty;
        }

        public string FindElementWithPicPath(string strPicPath)
        {
            return "";
        }

        public string GetHTML()
        {
            return "";
        }

        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
        {
            return "";
        }

        public void SetElementMultipleSelect(int selectType, string setValue)
        {

        }

        public string GetTableData(string input)
        {
            throw new NotSupportedException();
        }
    }
}
