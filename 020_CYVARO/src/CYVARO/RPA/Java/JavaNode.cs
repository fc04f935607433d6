/*
 * Wraps a Java Access Bridge accessibility node as an IGuiNode, and is also its own Selector, so
 * Java UI can be inspected, found by selector and driven like other GUI elements. Static members
 * own one shared AccessBridge, initialise it lazily, and cache the list of accessible JVMs that
 * FindAll and SetForeground search. A node built from an AccessibleNode fills a flattened
 * attribute dictionary in Reload, and Name, Role, Id and the window handle come from that
 * dictionary. A node built from JSON is a selector: FindFromJava applies its enabled steps level
 * by level, starting at each JVM's root, until a match appears or the timeout ends.
 * BuildJavaNodeSelector works in the other direction, walking Parent links upward to rebuild the
 * steps for an inspected node. Text, selection and check-state members call the bridge directly
 * with the node's JVM id and context handle, while clicks move the real mouse to the element's
 * centre.
 */
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Windows;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using Accessibility.Bridge;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FlaUI.Core.AutomationElements;
using Point = System.Drawing.Point;
using System.Windows;
using System.Text;
using System.Diagnostics;
using System.Threading;
using WindowsAccessBridgeInterop;

namespace CYVARO.RPA.Java
{
    public partial class JavaNode: Selector, IGuiNode
    {
        /// <summary>
        /// The single bridge instance shared by every JavaNode; the static constructor creates it,
        /// CheckInitilized initialises it, and every Functions call in this class goes through it.
        /// </summary>
        public static AccessBridge accessBridge;

        /// <summary>
        /// Starts true and is set to false only by IsJavaWnd, when the bridge call throws; nothing
        /// shown sets it back to true.
        /// </summary>
        public static bool isHasJavaEnv = true;

        /// <summary>
        /// Cached list of JVMs reachable through the bridge, shared by all instances. EnumJvmS
        /// fills it when it is null or empty, and RefreshJvms empties and refills it. FindAll and
        /// SetForeground iterate it, so it must be filled before they run; the JSON constructor
        /// fills it.
        /// </summary>
        private static List<AccessibleJvm> _jvms;

        /// <summary>
        /// Option set passed to GetProperties in Reload; it chooses which properties the bridge
        /// returns for a node.
        /// </summary>
        private const PropertyOptions NodePropertyOptions = (PropertyOptions)524222;

        internal AccessibleNode RootNode;//绑定的原始windowaccessbridge的api节点
        private AccessibleContextNode _contextNode;//绑定的windowaccessbridge的api上下文
        private AutomationElement _element;//绑定的元素
        /// <summary>
        /// Maps flattened, lower-cased property names to their text values and is rebuilt by each
        /// Reload. Nested group entries carry their group name as a prefix, joined by symSplitF5.
        /// Name, Role, Description, WindowHandle and UserDefinedID read from it, and the first
        /// value stored for a name wins.
        /// </summary>
        private Dictionary<string, string> attr = new Dictionary<string, string>();
        private Dictionary<string, Object> _attr = new Dictionary<string, Object>();
        /// <summary>
        /// Context details read in Reload when RootNode is a context node; GetText uses its
        /// accessibleText, accessibleSelection and name fields.
        /// </summary>
        public AccessibleContextInfo info;
        /// <summary>
        /// Cache for the Parent property, filled on the first lookup that succeeds.
        /// </summary>
        private IGuiNode _parent = null;

        /// <summary>
        /// Holds the handlers added through EventCallback; EnableJavaNode invokes them once, before
        /// it shows its install prompt.
        /// </summary>
        private static Callback _callback;

        public delegate void Callback();

        /// <summary>
        /// Exposes the static callback; handlers are combined into _callback and stay there until
        /// removed, whichever instance added them.
        /// </summary>
        public static event Callback EventCallback
        {
            add { _callback += value; }
            remove { _callback -= value; }
        }

        /// <summary>
        /// Runs once per process before JavaNode is first used. It creates the shared bridge and
        /// tries to initialise it. A failure here is only logged, and later CheckInitilized calls
        /// retry.
        /// </summary>
        static JavaNode()
        {
            accessBridge = new AccessBridge();
            CheckInitilized();
        }

        /// <summary>
        /// Set only by the bridge's Initilized handler and cleared by Dispose; while it is false,
        /// every CheckInitilized call runs Initialize again.
        /// </summary>
        static private bool _isAccessBridgeInitilized = false;

        /// <summary>
        /// Initialises the shared bridge unless its Initilized event has already fired. Any
        /// exception is logged with the resource message and swallowed, so callers continue with a
        /// bridge that may not have finished initialising.
        /// </summary>
        static private void CheckInitilized()
        {
            try
            {
                //一旦_isAccessBridgeInitilized = true, 则不再尝试重新初始化.
                if (!_isAccessBridgeInitilized)
                {
                    // !!!! 防止同进程多次Initialize导致不可预期的问题。
                    accessBridge.Initilized -= AccessBridge_Initilized;

                    // Together with the removal just above, this leaves exactly one subscription
                    // of the handler, however many times this block has run.
                    accessBridge.Initilized += AccessBridge_Initilized;
                    accessBridge.Initialize();
                    // A fixed 200 ms pause follows each Initialize call; every caller of
                    // CheckInitilized, including RefreshJvms and GetFromJava, waits this long
                    // while the flag is still false.
                    System.Threading.Thread.Sleep(200);
                }
            }
            catch (Exception)
            {
                NLogger.Default.Error(Resources.AccessBridgeInitFailed);
            }
        }

        /// <summary>
        /// This member and the two below always throw NotSupportedException for Java nodes.
        /// </summary>
        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            throw new NotSupportedException();
        }

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            throw new NotSupportedException();
        }

        public string GetSubElements()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Releases the shared bridge only if it finished initialising, and logs either success or
        /// the exception. The flag is cleared in every case, so the next CheckInitilized call, for
        /// example from RefreshJvms, runs Initialize on the same bridge object again.
        /// </summary>
        static public void Dispose()
        {
            try
            {
                if (_isAccessBridgeInitilized)
                {
                    accessBridge.Dispose();
                    NLogger.Default.Info(Resources.AccessBridgeDisposed);
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(Resources.AccessBridgeDisposeFailed + e);
            }
            _isAccessBridgeInitilized = false;
        }

        /// <summary>
        /// Handler for the bridge's Initilized event and the only place where the initialised flag
        /// becomes true.
        /// </summary>
        static private void AccessBridge_Initilized(object sender, EventArgs e)
        {
            _isAccessBridgeInitilized = true;
            NLogger.Default.Info(Resources.AccessBridgeInitialized);
        }

        /// <summary>
        /// Builds a node that acts as a selector: the base Selector parses the JSON into steps, and
        /// the JVM cache is refreshed so FindAll and SetForeground have JVMs to search. RootNode is
        /// not set on this path.
        /// </summary>
        public JavaNode(string json) : base(json)
        {
            
            attr = new Dictionary<string, string>();
            _attr = new Dictionary<string, Object>();
            _selections = new List<AccessibleContextEntry>();
            //init the jvms.
            RefreshJvms();
        }

        /// <summary>
        /// Wraps a live bridge node. The element is the UI Automation element used for process
        /// lookups and is passed on to the Parent and Children wrappers. Reload fills attr, Id,
        /// Title, Idx and info immediately.
        /// </summary>
        public JavaNode(AccessibleNode accessibleNode, AutomationElement element)
        {
            
            attr = new Dictionary<string, string>();
            _attr = new Dictionary<string, Object>();
            _selections = new List<AccessibleContextEntry>();
            RootNode = accessibleNode;
            _element = element;
            Reload();
        }

        /// <summary>
        /// 更新Jvms
        /// </summary>
        static public List<AccessibleJvm> RefreshJvms()
        {
            CheckInitilized();
            // Emptying the cached list makes EnumJvmS see a count of 0 and enumerate again; any
            // caller still holding the earlier list also sees it emptied.
            if (_jvms != null)
            {
                _jvms.Clear();
            }
            _jvms = EnumJvmS();
            return _jvms;
        }

        /// <summary>
        /// Looks up the screen rectangle of one accessible context, given a JVM id and a raw
        /// context handle. A failed window lookup is only logged and does not stop the call. The
        /// JVM cache is refreshed before the context is wrapped and queried, and its role is
        /// logged.
        /// </summary>
        static public Rectangle GetFromJava(int vmid, int ac)
        {
            var window = accessBridge.CreateAccessibleWindow(new IntPtr(0x30694));
            if (window == null)
            {
                NLogger.Default.Info(Resources.AccessibleWindowNotFound);
            }
            RefreshJvms();
            // The JVM id and the raw handle are wrapped as a 64-bit object reference to form the
            // context node.
            var vmObj = new AccessibleContextNode(accessBridge, new JavaObjectHandle(vmid, new JOBJECT64(ac)));
            var accontextInfo = vmObj.GetInfo();
            NLogger.Default.Info(Resources.ContextRoleLogPrefix + accontextInfo.role);
            return new Rectangle(accontextInfo.x, accontextInfo.y, accontextInfo.width, accontextInfo.height);
        }

        /// <summary>
        /// Reload Node Attrs
        /// </summary>
        public void Reload()

        {
            // A fresh attr dictionary is built from the top-level properties; because
            // showChildrenNode is true here, group properties are skipped rather than expanded.
            // Failures are logged, and the Id logic below still runs on whatever was collected.
            try
            {
                attr = new Dictionary<string, string>();
                var list = RootNode.GetProperties(NodePropertyOptions);
                RetrieveProperties(list, null, 0, true);
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }
            // Id preference: role alone, replaced by role plus name when a name exists, otherwise
            // role plus index in parent when that index is not -1. For example, role "push button"
            // named "OK" gives push button[@name="OK"]; with no name and index 3 it gives push
            // button[@idx=3].
            if (attr.ContainsKey("role"))
            {
                Id = Role;
            }
            if (attr.ContainsKey("name"))
            {

                Id = string.Format("{0}[@name=\"{1}\"]", Role, Name);
            }
            else
            {
                int idx = RootNode.GetIndexInParent();
                if (idx > -1)
                {
                    Id = string.Format("{0}[@idx={1}]", Role, idx);
                }
            }
            try
            {
                // Title, Idx and info are read after the Id. The node is refreshed before info is
                // fetched. info is set only when RootNode is an AccessibleContextNode; otherwise
                // it keeps its previous value.
                Title = RootNode.GetTitle();
                Idx = RootNode.GetIndexInParent().ToString();
                RootNode?.Refresh();
                _contextNode = RootNode as AccessibleContextNode;
                if (_contextNode != null)
                {
                    info = _contextNode.GetInfo();
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }

        }

        /// <summary>
        /// 递归遍历所有属性, 过滤掉不是所需要的data
        /// </summary>
        /// <param name="nodeLevel">当前节点等级</param>
        /// <param name="showChildrenNode">为true时不展开group型的节点</param>
        private void RetrieveProperties(PropertyList properties, string parentName, int nodeLevel, bool showChildrenNode)
        {
            // Walks one level of the property list and lower-cases each name; "help" and "bounds"
            // entries are never stored. A scalar value goes into attr under its name, with any
            // prefix, if its text is non-empty and the name is new. With showChildrenNode false,
            // groups are loaded and recursed into while nodeLevel is 2 or less, so values from up
            // to four nesting levels are flattened into prefixed keys.
            foreach (var item in properties)
            {
                string attrName = item.Name.ToLower();
                //参数过滤
                if (attrName == "help" ) continue;
                //出於效能考量, 略過
                if (attrName == "children" && !showChildrenNode)
                {
                    // When groups are not expanded, the "children" group still has its children
                    // loaded and each value read, but nothing from it is stored in attr.
                    PropertyGroup propertyGroup = item as PropertyGroup;
                    if (propertyGroup != null)
                    {
                        propertyGroup.LoadChildren();
                        foreach (var child in propertyGroup.Children)
                        {
                            var childValue = child.Value;
                        }
                    }
                    continue;
                }
                //過濾bounds node
                if (attrName == "bounds") continue;

                // 若 parentName != "", 則當前是group的子屬性, 在其名稱前添加parentName作為前綴
                if (!string.IsNullOrEmpty(parentName)) attrName = parentName + symSplitF5 + attrName;

                // With showChildrenNode true, which is what Reload passes, group items fall
                // through this branch untouched, so only top-level scalar properties are kept.
                if (item is PropertyGroup)
                {
                    if (!showChildrenNode)                        // Option.showChildrenNode = false
                    {
                        try
                        {
                            PropertyGroup propertyGroup = item as PropertyGroup;
                            if(propertyGroup == null)
                            {
                                continue;
                            }
                            propertyGroup.LoadChildren();
                            {
                                if (nodeLevel <= 2)
                                {
                                    RetrieveProperties(propertyGroup.Children, attrName, nodeLevel + 1, false);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            // A group that fails to load is logged by name and skipped, and the
                            // remaining properties are still processed.
                            Log.Error(attrName);
                            Log.Error(e.ToString());
                        }
                    }
                }
                else
                {

                    // 若節點屬性未經處理 且 節點屬性值不為空, 則添加其屬性名和值到attr字典中

                    if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) && !attr.ContainsKey(attrName))
                    {
                        attr.Add(attrName, item.Value.ToString());


                    }

                }

            }
        }
        //自定义属性node 增加区分,主要用于同类型区分
        public string UserDefinedID
        {
            //自定义属性id,用于java区分
            get { return attr["role"] + '-' + attr["x"] + '-' + attr["y"]; }
        }


        string _id;
        /// <summary>
        /// Selector-style identifier set by Reload; the Id rules are there.
        /// </summary>
        public string Id { get { return _id; } set { _id = value; } }

        string _title;
        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }
        //表格型结构才有用x
        string _column;
        /// <summary>
        /// Cell position for table children: this column and the row below are written by
        /// BuildJavaNodeSelector as decimal text, and both are -1 when the table reports no rows.
        /// </summary>
        public string column
        {
            get
            {
                return _column;
            }

            set
            {
                _column = value;
            }
        }

        string _row;
        public string row
        {
            get
            {
                return _row;
            }

            set
            {
                _row = value;
            }
        }


        string _idx;
        /// <summary>
        /// Index in parent as text, taken in Reload; it can be -1 when the bridge reports no index.
        /// </summary>
        public string Idx
        {
            get
            {
                return _idx;
            }
            set
            {
                _idx = value;
            }
        }

        /// <summary>
        /// Always returns null; no index lookup is done for Java nodes.
        /// </summary>
        public IGuiNode GetChildByIdx(int idx)
        {
            return null;
        }

        /// <summary>
        /// AutomationId and ClassName are always empty, and ControlType is the same fixed label for
        /// every Java node.
        /// </summary>
        public string AutomationId
        {
            get
            {
                return "";
            }
        }

        public string ClassName
        {
            get
            {
                return "";
            }
        }

        public string ControlType
        {
            get
            {
                return "Java Element";
            }
        }

        /// <summary>
        /// Name, Role and Description read attr and return "" when the key is absent, so the
        /// Role.Contains checks further down never receive null.
        /// </summary>
        public string Name
        {
            get
            {
                if (attr.ContainsKey("name"))
                {
                    return attr["name"];
                }
                return "";
            }
        }

        public string Role
        {
            get
            {
                if (attr.ContainsKey("role"))
                {
                    return attr["role"];
                }
                return "";
            }
        }

        public string Description
        {
            get
            {
                if (attr.ContainsKey("description"))
                {
                    return attr["description"];
                }
                return "";
            }
        }

        string _processName;
        /// <summary>
        /// Resolved on first read from the UI Automation element's process id and then cached. Any
        /// failure, including a node built without an element, caches "" and is not retried.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (_processName == null)
                {
                    try
                    {
                        var processName = UiCommon.GetProcessName(_element.Properties.ProcessId);
                        _processName = processName;
                    }
                    catch (Exception)
                    {
                        _processName = "";
                    }
                }
                return _processName;
            }
        }

        string _processFullPath;
        /// <summary>
        /// Uses the same lazy caching as ProcessName, but for the executable's full path.
        /// </summary>
        public string ProcessFullPath
        {
            get
            {
                if (_processFullPath == null)
                {
                    try
                    {
                        var processName = UiCommon.GetProcessFullPath(_element.Properties.ProcessId);
                        _processFullPath = processName;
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
        /// Reads the hwnd property as a 32-bit integer. Nodes without that property report
        /// IntPtr.Zero, which also makes IsTopLevelWindow false.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                //HWND --> MY TOP WINDOW HANDLE.
                if (attr.ContainsKey("hwnd"))
                {
                    return (IntPtr)Convert.ToInt32(attr["hwnd"]);
                }
                return IntPtr.Zero;
            }
        }

        [JsonIgnore]
        public IGuiNode Parent
        {
            // Wraps the bridge parent on first use, sharing this node's UI Automation element. A
            // top node whose GetParent returns null keeps returning null and repeats the lookup on
            // each read.
            get
            {
                if (_parent == null)
                {
                    var idnode = RootNode.GetParent();
                    if (idnode != null)
                    {
                        _parent = new JavaNode(idnode, this._element);

                    }
                }
                return _parent;
            }
        }


        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public IGuiNode AutomationElementParent { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Returns the cached JVM list, enumerating through the bridge only when forced or when the
        /// list is unset or empty. During enumeration, each JVM's windows are wrapped by
        /// CreateAccessibleWindow.
        /// </summary>
        static internal List<AccessibleJvm> EnumJvmS(bool forceRefresh = false)
        {
            if (forceRefresh)
            {
                _jvms = null;//强制刷新
            }
            if (_jvms == null || _jvms.Count == 0)
            {
                _jvms = accessBridge.EnumJvms(hwnd => accessBridge.CreateAccessibleWindow(hwnd));
            }
            return _jvms;
        }



        /// <summary>
        /// Screen rectangle from the bridge, or Rectangle.Empty when it has none; GetClickablePoint
        /// and GetRegion build on it.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                return RootNode.GetScreenRectangle() ?? Rectangle.Empty;

            }
        }

        /// <summary>
        /// Wraps each non-null bridge child in a new JavaNode on every read, so each child runs
        /// Reload and repeated reads return distinct objects.
        /// </summary>
        public List<IGuiNode> Children
        {
            get
            {
                List<IGuiNode> nodes = new List<IGuiNode>();
                foreach (var node in RootNode.GetChildren())
                {
                    if (node != null)
                    {
                        nodes.Add(new JavaNode(node, this._element));
                    }
                }
                return nodes;
            }
        }

        public bool IsTopLevelWindow => WindowHandle != IntPtr.Zero;

        string _nodeSelector;
        /// <summary>
        /// Built once and cached. Building replaces this object's own selector steps, because
        /// JavaNode is itself the Selector whose text it returns.
        /// </summary>
        public string NodeSelector
        {
            get
            {
                if (string.IsNullOrEmpty(_nodeSelector))
                {
                    _nodeSelector = BuildJavaNodeSelector();
                }

                return _nodeSelector;
            }
        }

        /// <summary>
        /// Climbs Parent links from this node to the top, collecting every node that has a parent
        /// and keeping the parentless one as the top window. It then rebuilds this selector from
        /// the top down: a fixed top-window step, then one step per collected node, with the first
        /// and last path steps marked as not disableable.
        /// </summary>
        private string BuildJavaNodeSelector()
        {
            var jPaths = new List<JavaNode>();
            JavaNode topWindow = null;
            var current = this;
            while (current != null)
            {
                // Stops the climb if a node already collected comes up again.
                if (jPaths.Contains(current))
                    break;

                if (current.Parent != null)
                {
                    if (current.Parent.Role == "table")
                    {
                        // For a table cell, the flat child index is split into row and column
                        // using the table's reported sizes. For example, with 4 columns and index
                        // 9: row 0 gives column 9, row 1 gives 5, and row 2 gives 1, which is
                        // below 4, so the cell is row 2, column 1. When the index exceeds the
                        // table, the last row is kept with a column at or beyond the column count.
                        int indexInTable = ((AccessibleNode)current._contextNode).GetIndexInParent();
                        var tableNode = (current.Parent as JavaNode).RootNode as AccessibleContextNode;
                        var rowCount = 0;
                        var colCount = 0;
                        AccessibleTableInfo tableInfo = new AccessibleTableInfo();

                        // If the table query fails, rowCount and colCount stay 0, the loop never
                        // runs, and the cell gets -1 for both row and column.
                        if (accessBridge.Functions.GetAccessibleTableInfo(((AccessibleNode)tableNode).JvmId, tableNode.AccessibleContextHandle, out tableInfo))
                        {
                            rowCount = tableInfo.rowCount;
                            colCount = tableInfo.columnCount;
                        }

                        var rowIndex = -1;
                        var colIndex = -1;
                        for (var i = 0; i < rowCount; i++)
                        {
                            rowIndex = i;
                            colIndex = indexInTable - (rowIndex * colCount);
                            if (colIndex < colCount)
                                break;
                        }
                        current.column = colIndex.ToString();
                        current.row = rowIndex.ToString();
                    }
                    jPaths.Add(current);
                }
                else
                {
                    topWindow = current;
                }

                try
                {
                    current = current.Parent as JavaNode;
                }
                catch (Exception e)
                {
                    NLogger.Default.Error(e);

                }
            }

            // The path is reversed so steps are added from the top window down; the top-window
            // step is always enabled and cannot be disabled.
            jPaths.Reverse();

            Clear();
            var topItem = new SelectorStep(topWindow, true);
            topItem.Enabled = true;
            topItem.CanDisable = false;
            this.Add(topItem);

            for (int i = 0; i < jPaths.Count(); i++)
            {
                var selectorItem = new SelectorStep(jPaths[i], false);

                if (i == 0 || i == jPaths.Count() - 1)
                    selectorItem.CanDisable = false;

                // Each step is specified against its own node and that node's parent.
                selectorItem.BuildBySpec(jPaths[i], (JavaNode)jPaths[i].Parent);
                this.Add(selectorItem);
            }
            jPaths.Reverse();
            return this.ToString();
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses the selector JSON, which also refreshes the JVM list, and brings the matching top
        /// Java window to the front. It then searches with FindAll's defaults of one result and a
        /// 3000 ms wait, and returns null when nothing matches.
        /// </summary>
        public static JavaNode GetElementFromSelector(string selector)
        {
            var selectorNode = new JavaNode(selector);

            selectorNode.SetForeground();
            return selectorNode.FindAll().FirstOrDefault() as JavaNode;

        }

        /// <summary>
        /// Does nothing for Java nodes.
        /// </summary>
        public void Focus()
        {

        }

        /// <summary>
        /// 获得native唯一xy 用于java node
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Point GetClickablePoint()
        {
            // Centre of the bounding rectangle, using integer halves; for example, Left 100 and
            // Width 51 give X 125. An empty rectangle gives (0, 0).
            return new Point(this.BoundingRectangle.Left + this.BoundingRectangle.Width / 2, this.BoundingRectangle.Top + this.BoundingRectangle.Height / 2);
        }

        /// <summary>
        /// Reads the element's accessible actions into a table keyed by name, keeping the first
        /// action of each non-empty name, up to actionsCount. It then performs a physical left
        /// click at the centre plus the offsets. An RPAException passes through unchanged; any
        /// other exception is logged and rethrown.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            AccessibleActions aActions = new AccessibleActions();

            try
            {
                Dictionary<string, Object> actionsKV = new Dictionary<string, object>();
                if (accessBridge.Functions.GetAccessibleActions(_contextNode.JvmId, _contextNode.AccessibleContextHandle, out aActions))
                {

                    if (aActions.actionsCount > 0)
                    {
                        foreach (var actionInfo in aActions.actionInfo)
                        {
                            if (actionsKV.Count < aActions.actionsCount && !string.IsNullOrEmpty(actionInfo.name) && !actionsKV.ContainsKey(actionInfo.name))
                                actionsKV.Add(actionInfo.name, actionInfo);
                        }
                    }
                }
                var point = GetClickablePoint();
                Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
                Mouse.LeftClick();
            }
            catch (RPAException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Double click, right click and right double click follow the same pattern: default the
        /// params when null, move to the centre plus the offsets, and press the button through
        /// FlaUI's Mouse.
        /// </summary>
        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            Point point = GetClickablePoint();
            Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
            Mouse.LeftDoubleClick();
        }

        /// <summary>
        /// Moves the cursor to the element's centre, with no offset, and presses nothing.
        /// </summary>
        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
                hoverParams = new UiElementHoverParams();
            // Set cursor in screen.
            Point point = GetClickablePoint();
            Mouse.Position = point;

        }

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            Point point = GetClickablePoint();
            Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
            Mouse.RightClick();
        }

        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
                clickParams = new UiElementClickParams();
            Point point = GetClickablePoint();
            Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
            Mouse.RightDoubleClick();
        }

        public void SetForeground()
        {
            // Takes the first enabled step that has no nested Selector as the top Java element and
            // matches it against a root wrapper of each cached JVM. Each matched window is forced
            // to the front through its HWND. This throws when no such step exists, because the
            // list is indexed at 0; a failure to show one window is logged and the loop continues.
            var item = new SelectorStep(this.Where(selectorItem => selectorItem.Enabled && selectorItem.Selector == null).ToList()[0]); //获取最顶层java元素
            foreach (var _javaJVM in _jvms)
            {
                // Each JVM root is wrapped with the desktop UI Automation element before the step
                // filters it.
                JavaNode node = new JavaNode(_javaJVM, UIANode.UIAAutomation.GetDesktop());
                var nodes = item.Filter(node);

                var _javaNode = nodes.FirstOrDefault();
                if (_javaNode != null)
                {
                    try
                    {
                        UiCommon.ForceShow(_javaNode.RootNode.AccessBridge.Functions.GetHWNDFromAccessibleContext(_javaNode.RootNode.JvmId, _javaNode._contextNode.AccessibleContextHandle));
                    }
                    catch (Exception e) { NLogger.Default.Error(e); }
                }
            }

        }

        /// <summary>
        /// Reports whether the handle belongs to a Java window. If the bridge call throws, it
        /// returns false and marks the process as having no Java environment.
        /// </summary>
        public static bool IsJavaWnd(IntPtr ptr)
        {
            bool flag = false;
            try
            {
                flag = accessBridge.Functions.IsJavaWindow(ptr);
            }
            catch (Exception e)
            {
                isHasJavaEnv = false;
            }
            return flag;
        }

        /// <summary>
        /// Returns normally only when some value under the configured current-user accessibility
        /// key equals the configured Access Bridge value. A missing key or no matching value throws
        /// JavaUiElementControlSet.
        /// </summary>
        static public void IsExecution()
        {
            RegistryKey key = Registry.CurrentUser;
            RegistryKey folderKey = key.OpenSubKey(Resources.AccessibilityRegistryKey);
            if (folderKey != null)
            {
                //获取该注册表下所有的键名
                String[] valueNames = folderKey.GetValueNames();
                //遍历这些键名，比较该键名对应的值
                foreach (String valueName in valueNames)
                {
                    if (folderKey.GetValue(valueName).Equals(Resources.AccessBridgeRegistryValue))
                    {
                        key.Close();
                        return;
                    }
                }
            }
            throw new AutomationException(eErrorMessageType.JavaUiElementControlSet);
        }
        /// <summary>
        /// 检验节点
        /// </summary>
        /// <param name="element"></param>
        /// <param name="screenPoint"></param>
        /// <param name="currentHighlightElement"></param>
        /// <returns></returns>
        static public bool InspectJavaUiNode(AutomationElement element, Point screenPoint, out IGuiNode currentHighlightElement)
        {
            // Resolves the Java node under screenPoint. It checks the registry setting first; that
            // exception is not caught here. It then wraps the element to get its window handle
            // and, only for Java windows, asks each cached JVM for a node path at the point and
            // takes the first non-null path's leaf. Returns true with the new node on success.
            // Returns false when the element is null, the window is not Java, no node is found, or
            // an exception is logged.
            currentHighlightElement = null;
            IsExecution();
            if (element != null)
            {
                var uAparent = new UIANode(element, null);
                try
                {
                    NLogger.Default.Info(Resources.WindowHandleLogPrefix + uAparent.WindowHandle.ToInt32());
                    if (accessBridge.Functions.IsJavaWindow(uAparent.WindowHandle))
                    {
                        List<AccessibleJvm> accessibleJvms = EnumJvmS(false);

                        NLogger.Default.Info(Resources.JvmCountLogPrefix + accessibleJvms.Count);
                        Path<AccessibleNode> javaNodePath = null;
                        try
                        {
                            // Paths are tried in JVM order and evaluation stops at the first
                            // non-null one; a throw from any JVM ends the search and leaves the
                            // path null.
                            javaNodePath = accessibleJvms.Select(e => ((AccessibleNode)e).GetNodePathAt(screenPoint)).
                            Where(e => e != null).FirstOrDefault();
                        }
                        catch (Exception e)
                        {
                            NLogger.Default.Error("GetNodePathAt ", e);

                        }
                        var referenceNode = javaNodePath == null ? null : javaNodePath.Leaf;
                        if (referenceNode == null)
                        {
                            NLogger.Default.Info(Resources.NodeNotFoundAtPoint + screenPoint);
                            return false;
                        }

                        // The element passed in is kept on the new node for process lookups.
                        currentHighlightElement = new JavaNode(referenceNode, element);

                        return true;
                    }
                    else
                    {
                        NLogger.Default.Info(Resources.NotJavaWindowLogPrefix + uAparent.WindowHandle);
                    }
                }
                catch (Exception e)
                {
                    NLogger.Default.Info(e.Message);
                }
            }//end if( element!=null)
            return false;
        }

        static public bool EnableJavaNode(IGuiNode node)
        {
            try
            {
                // Handles a node whose window handle is set but is not a Java window. It notifies
                // EventCallback subscribers and asks the user whether to install Access Bridge
                // support. On Yes, it copies support files, runs the installer and shows a
                // completion message. Returns true whenever this case applies, even if the user
                // answers No. Returns false when the handle is zero, the window is already Java,
                // or an exception is logged.
                if (node.WindowHandle != IntPtr.Zero && !accessBridge.Functions.IsJavaWindow(node.WindowHandle))
                {
                    if (_callback != null)
                    {
                        _callback();
                    }
                    // 提示安装Java的辅助功能支持包
                    if (System.Windows.MessageBox.Show(
                        Resources.InstallAccessBridgePrompt,
                        Resources.InstallAccessBridgeCaption,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        // The application path comes from an environment variable; an empty value
                        // throws, the outer catch logs it, and the method returns false.
                        var appPath = Environment.GetEnvironmentVariable(Resources.AppPathVariableName);
                        if (string.IsNullOrEmpty(appPath))
                        {
                            throw new AutomationException(eErrorMessageType.EmptyEnvironmentVariableError);
                        }
                        var executePath = appPath + Resources.AccessBridgeInstallerPath;
                        var exeuteFullpath = appPath + Resources.AppExecutablePath;
                        var windowpath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                        // Support files are copied before the installer runs; which files are
                        // copied depends on the OS bitness and on the bitness of the app
                        // executable.
                        setDoOperation(Environment.Is64BitOperatingSystem, UiCommon.IsExe64Bit(exeuteFullpath), windowpath, appPath);

                        UiCommon.RunProcess(executePath, Resources.AccessBridgeInstallerArguments, true);
                        System.Windows.MessageBox.Show(Resources.InstallAccessBridgeFinished,
                            Resources.InstallAccessBridgeFinishedCaption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Copies Java support files from a folder under the current working directory, so the
        /// source depends on the process's working directory. On a 64-bit OS, two system files go
        /// under the Windows folder and three app files come from the 64-bit or 32-bit set,
        /// depending on app bitness. A 32-bit OS copies one system file and its own three app
        /// files. Both branches end with the same two common files.
        /// </summary>
        static private void setDoOperation(bool is_64_os, bool is_64_app, string windowpath, string appPath)
        {
            var javapath = Environment.CurrentDirectory + Resources.JavaSupportFolder;
            if (is_64_os)
            {
                UiCommon.CopyFileToDir(javapath + Resources.Win64SystemFile1, windowpath + Resources.SystemTargetFolder1, false);
                UiCommon.CopyFileToDir(javapath + Resources.Win64SystemFile2, windowpath + Resources.SystemTargetFolder2, false);                
                if (is_64_app)
                {
                    UiCommon.CopyFileToDir(javapath + Resources.App64File1, appPath + Resources.AppTargetFolder1, false);
                    UiCommon.CopyFileToDir(javapath + Resources.App64File2, appPath + Resources.AppTargetFolder1, false);
                    UiCommon.CopyFileToDir(javapath + Resources.App64File3, appPath + Resources.AppTargetFolder2, false);
                }
                else
                {
                    UiCommon.CopyFileToDir(javapath + Resources.App32File1, appPath + Resources.AppTargetFolder1, false);
                    UiCommon.CopyFileToDir(javapath + Resources.App32File2, appPath + Resources.AppTargetFolder1, false);
                    UiCommon.CopyFileToDir(javapath + Resources.App32File3, appPath + Resources.AppTargetFolder2, false);
                }
                UiCommon.CopyFileToDir(javapath + Resources.CommonFile1, appPath + Resources.AppTargetFolder3, false);
                UiCommon.CopyFileToDir(javapath + Resources.CommonFile2, appPath + Resources.AppTargetFolder2, false);
            }
            else
            {
                UiCommon.CopyFileToDir(javapath + Resources.Win32SystemFile, windowpath + Resources.SystemTargetFolder1, false);
                UiCommon.CopyFileToDir(javapath + Resources.Win32AppFile1, appPath + Resources.AppTargetFolder1, false);
                UiCommon.CopyFileToDir(javapath + Resources.Win32AppFile2, appPath + Resources.AppTargetFolder1, false);
                UiCommon.CopyFileToDir(javapath + Resources.Win32AppFile3, appPath + Resources.AppTargetFolder2, false);
                UiCommon.CopyFileToDir(javapath + Resources.CommonFile1, appPath + Resources.AppTargetFolder3, false);
                UiCommon.CopyFileToDir(javapath + Resources.CommonFile2, appPath + Resources.AppTargetFolder2, false);
            }
        }


        /// <summary>
        /// Polls the cached JVMs in order and returns the first non-empty FindFromJava result as
        /// IGuiNode items. The do-while makes at least one full pass even when milliseconds is 0.
        /// Passes repeat back to back until something is found or the wait expires, and then an
        /// empty list is returned.
        /// </summary>
        public List<IGuiNode> FindAll(IGuiNode fromElement = null,int maxResult=1, int milliseconds=3000)
        {
            List<JavaNode> list=null;
            var sw = new Stopwatch();
            sw.Start();
            var waitTime = TimeSpan.FromMilliseconds(milliseconds);
            do
            {
                foreach (var jvm in _jvms)
                {
                    list = FindFromJava(jvm, fromElement, maxResult);
                    if (list != null && list.Count() > 0)
                    {
                        List<IGuiNode> listx = new List<IGuiNode>();
                        foreach (var nodex in list)
                        {
                            listx.Add(nodex);
                        }
                        return listx;
                    }
                }
            } while ((list == null || list.Count == 0) && sw.Elapsed < waitTime);
            return new List<IGuiNode>();
        }
        /// <summary>
        /// Applies this selector's enabled steps that have no nested Selector, one level at a time.
        /// It starts from fromElement when that is a JavaNode, otherwise from a wrapper around the
        /// JVM root. Each step's Filter results become the next level's inputs; when a step filters
        /// nothing, the inputs that Match the step themselves are kept instead. The survivors of
        /// the last step are returned, and with no such steps the result is empty.
        /// </summary>
        private List<JavaNode> FindFromJava(AccessibleJvm jvm, IGuiNode fromElement, int maxResult)
        {
            JavaNode[] nodeResult =null;
            List<JavaNode> fromElements = new List<JavaNode>();
            var parent = fromElement as JavaNode;
            var theLeftJavaSelectItems = this.Where(item => item.Enabled == true && item.Selector == null).ToList();//获取本对象左边进一步匹配的条件
            JavaNode javaNode = null;
            if (parent != null)
            {
                javaNode = parent;
            }
            if (javaNode == null)
            {
                // A JVM wrapped with no UI Automation element leaves ProcessName and
                // ProcessFullPath empty on that node.
                javaNode = new JavaNode(jvm, null);
            }
            fromElements.Add(javaNode);
            for (int i = 0; i < theLeftJavaSelectItems.Count; i++)
            {
                var javaSelectItem = new SelectorStep(theLeftJavaSelectItems[i]);
                var nextLoadElements = new List<JavaNode>();
                nextLoadElements.AddRange(fromElements);
                fromElements.Clear();
                foreach (var _element in nextLoadElements)
                {
                    nodeResult = javaSelectItem.Filter(_element);
                    fromElements.AddRange(nodeResult);
                }
                if (fromElements.Count == 0) //如果数据为空，则进行匹配，进行匹配后再循环
                {
                    foreach (var _element in nextLoadElements)
                    {
                        if (javaSelectItem.Match(_element))
                            fromElements.Add(_element);
                    }
                }
                if (i == theLeftJavaSelectItems.Count - 1)
                {
                    nodeResult = fromElements.ToArray();
                }
            }
            if (nodeResult == null)
            {
                return new List<JavaNode>();
            }
            else
            {
                return new List<JavaNode>(nodeResult);
            }
        }

        /// <summary>
        /// Writes text only when the node exposes text items; otherwise it returns without any
        /// change. Every failure, including a false return from SetTextContents, surfaces as
        /// setTextContentsFailed.
        /// </summary>
        public void SetText(string text, int isReplace,bool isSimulate)
        {
            AccessibleTextItemsInfo textItems;
            var ret = false;
            try
            {
                ret = accessBridge.Functions.GetAccessibleTextItems(RootNode.JvmId, _contextNode.AccessibleContextHandle, out textItems, 0);
                if (ret)
                {
                    // isReplace 0 replaces the text; any other value appends to it.
                    if (!accessBridge.Functions.SetTextContents(RootNode.JvmId, _contextNode.AccessibleContextHandle, isReplace == 0 ? text : GetText() + text))
                        throw new AutomationException(eErrorMessageType.setTextContentsFailed);
                }
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.setTextContentsFailed, e);
            }
        }

        /// <summary>
        /// Chooses the text in this order. For text-capable nodes, it reads the full character
        /// range, falling back to the sentence at index 0, with one trailing NUL removed. Then, for
        /// selectable nodes, it returns the name of selection 0 for list roles or the selected text
        /// for other roles. Otherwise it returns info.name. Any exception becomes
        /// getTextByAccessibilityFailed.
        /// </summary>
        public string GetText()
        {
            AccessibleTextItemsInfo textItems;
            try
            {
                if (info.accessibleText != 0 && accessBridge.Functions.GetAccessibleTextItems(RootNode.JvmId, _contextNode.AccessibleContextHandle, out textItems, 0))
                {
                    var sentence = textItems.sentence;
                    AccessibleTextInfo textInfo;
                    if (accessBridge.Functions.GetAccessibleTextInfo(RootNode.JvmId, _contextNode.AccessibleContextHandle, out textInfo, 0, 0) && textInfo.charCount > 0)
                    {
                        // The buffer has one slot beyond charCount, and the request covers 0 to
                        // charCount-1; for example, 5 characters give a 6-char buffer and the
                        // range 0..4. The length argument is capped at short.MaxValue, and
                        // trailing NULs are trimmed.
                        var buffer = new char[textInfo.charCount + 1];
                        if (accessBridge.Functions.GetAccessibleTextRange(RootNode.JvmId, _contextNode.AccessibleContextHandle, 0, textInfo.charCount - 1, buffer, (short)Math.Min(buffer.Length, short.MaxValue)))
                        {
                            sentence = new string(buffer).TrimEnd('\0');
                        }
                    }
                    if (sentence.EndsWith("\0"))
                    {
                        sentence = sentence.Substring(0, sentence.Length - 1);
                    }
                    return sentence;
                }
                // Reached when the node has no text interface or the text query failed.
                if (info.accessibleSelection != 0)
                {
                    // The role match is a substring test, so any role containing "list" takes this
                    // path.
                    if (Role.Contains("list"))
                    {
                        var selectionHandle = accessBridge.Functions.GetAccessibleSelectionFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, 0);
                        var contx = new AccessibleContextNode(accessBridge, selectionHandle);
                        return contx.GetInfo().name;
                    }
                    else if (accessBridge.Functions.GetAccessibleTextSelectionInfo(RootNode.JvmId, _contextNode.AccessibleContextHandle, out AccessibleTextSelectionInfo selectionInfo))
                    {
                        var sentence = selectionInfo.selectedText;
                        if (sentence.EndsWith("\0"))
                        {
                            sentence = sentence.Substring(0, sentence.Length - 1);
                        }
                        return sentence;
                    }
                }
                // The fallback is the accessible name in info, which is whatever Reload last
                // stored.
                return info.name;
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.getTextByAccessibilityFailed, e);
            }
        }

        /// <summary>
        /// 获取列表框当前选中的项
        /// </summary>
        /// <param name="selectType"></param>
        public string GetElementSelect(int selectType = 1)
        {
            try
            {
                // Only roles containing "list" are handled, and the name of selection 0 is
                // returned. Other roles throw ElementTypeMismatch, which the catch rewraps as
                // getAccessibleSelectionFailed.
                if (Role.Contains("list"))
                {
                    var selectionHandle = accessBridge.Functions.GetAccessibleSelectionFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, 0);
                    var contx = new AccessibleContextNode(accessBridge, selectionHandle);
                    return contx.GetInfo().name;
                }
                else
                {
                    throw new AutomationException(eErrorMessageType.ElementTypeMismatch);
                }
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.getAccessibleSelectionFailed, e);
            }
         }

        /// <summary>
        /// Rebuilds _selections from the whole subtree under this node and keeps the entries that
        /// share the largest GetIndex value. It picks a position among them by parsed index when
        /// selectType is 0, or by exact name for any other value, and adds that position to the
        /// node's selection. Every error, including a role mismatch, is rethrown as
        /// specificSelectItemFailed.
        /// </summary>
        public void SetElementSelect(int selectType, string setValue)
        {
            try
            {
                if (Role.Contains("list"))// selectType 0=index, 1=value
                {
                    _selections.Clear();
                    RetrieveChildren(_contextNode, 0);
                    // OrderBy followed by LastOrDefault finds the entry with the largest GetIndex;
                    // items then holds every entry with that same value, in depth-first order.
                    var selector = _selections.OrderBy(item => item.GetIndex()).LastOrDefault();
                    if (selector != null)
                    {
                        var listIdx = selector.GetIndex();
                        var items = _selections.Where(item => item.GetIndex() == listIdx).ToList();
                        if (selectType == 0)
                        {
                            int idx;
                            if (!int.TryParse(setValue, out idx))
                            {
                                throw new AutomationException(eErrorMessageType.ParseIndexFailed);
                            }
                            else
                            {
                                // The index must be below the number of matching entries; for
                                // example, 3 entries accept 0 to 2.
                                if (idx >= items.Count)
                                {
                                    throw new AutomationException(eErrorMessageType.InputIDXOutOfRange);
                                }
                                accessBridge.Functions.AddAccessibleSelectionFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, idx);
                            }
                        }
                        else
                        {
                            var pos = -1;
                            for (int i = 0; i < items.Count; i++)
                            {
                                var item = items[i];
                                var info = item.GetContextNode().GetInfo();
                                // The name match is exact and case-sensitive, and the first
                                // matching entry's position is used.
                                if (setValue == info.name)
                                {
                                    pos = i;
                                    break;
                                }
                            }
                            if (pos == -1)
                            {
                                throw new AutomationException(eErrorMessageType.specificSelectItemFailed);
                            }

                            accessBridge.Functions.AddAccessibleSelectionFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, pos);
                        }

                    }
                }
                else
                {
                    throw new AutomationException(eErrorMessageType.ElementTypeMismatch);
                }
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.specificSelectItemFailed, e);
            }
        }

        /// <summary>
        /// Scratch list filled by RetrieveChildren and read by SetElementSelect, which clears it
        /// before each fill.
        /// </summary>
        List<AccessibleContextEntry> _selections = new List<AccessibleContextEntry>();
        /// <summary>
        /// Depth-first, pre-order walk that records each context node with its depth: the starting
        /// node at the given level and each child one level deeper.
        /// </summary>
        private void RetrieveChildren(AccessibleContextNode pObj, int nodeLevel)
        {
            var item = new AccessibleContextEntry(pObj, nodeLevel);
            _selections.Add(item);
            nodeLevel += 1;
            foreach (AccessibleNode childObj in ((AccessibleNode)pObj).GetChildren())
            {
                AccessibleContextNode _childObj = childObj as AccessibleContextNode;
                RetrieveChildren(_childObj, nodeLevel);

            }
        }

        /// <summary>
        /// 获取复选框对象的选中状态
        /// 
        /// 支持Role.Contains("check box") state 是 checkable
        /// 支持Role.Contains("radio button")  state 是 checkable
        /// </summary>
        /// <returns></returns>
        public string GetElementCheck()
        {

            // Reads the current accessible value as text: an integer above 0 returns "✓", and 0 or
            // below returns "X". If the value cannot be read or parsed, the empty string is
            // returned. Roles other than check box or radio button throw ElementTypeMismatch. An
            // RPAException passes through unchanged; other exceptions become
            // getCurrentAccessibleValueFailed.
            string strRet = string.Empty;
            try
            {
                // The role match is case-sensitive and checks for "check box".
                if (Role.Contains("check box") || Role.Contains("radio button"))
                {
                    // The buffer capacity comes from the bridge's text limit and is passed to the
                    // bridge as a short.
                    var reta = new StringBuilder(accessBridge.TextBufferLengthLimit);
                    if (accessBridge.Functions.GetCurrentAccessibleValueFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, reta, (short)reta.Capacity))
                    {
                        var ret = -1;
                        if (int.TryParse(reta.ToString(), out ret))
                        {
                            strRet = ret > 0 ? "✓" : "X";
                            return strRet;
                        }
                    }
                }
                else
                {
                    throw new AutomationException(eErrorMessageType.ElementTypeMismatch);
                }
            }
            catch (RPAException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.getCurrentAccessibleValueFailed, e);
            }
            return strRet;
        }

        /// <summary>
        /// Toggles by clicking the element's centre only when the current value disagrees with the
        /// request: value 0 with check above 0, or value 1 with check below 1. Any other value, or
        /// a value that cannot be read, causes no click. Every error, including a role mismatch,
        /// becomes SetUiElementSelectCheckFailed.
        /// </summary>
        public void SetElementCheck(int check)
        {
            try
            {
                if (Role.Contains("check box") || Role.Contains("radio button"))
                {
                    var reta = new StringBuilder(accessBridge.TextBufferLengthLimit);
                    if (accessBridge.Functions.GetCurrentAccessibleValueFromContext(RootNode.JvmId, _contextNode.AccessibleContextHandle, reta, (short)reta.Capacity))
                    {
                        var x = -1;
                        if (int.TryParse(reta.ToString(), out x))
                        {
                            if (x == 0 && check > 0)
                            {
                                this.MouseClick(0, 0);
                            }
                            if (x == 1 && check < 1)
                            {
                                this.MouseClick(0, 0);
                            }
                        }

                    }
                }
                else
                {
                    throw new AutomationException(eErrorMessageType.ElementTypeMismatch);
                }
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.SetUiElementSelectCheckFailed, e);
            }
        }

        /// <summary>
        /// positionType is ignored, and the bounding rectangle is returned as it is.
        /// </summary>
        public Rectangle GetRegion(int positionType)
        {
            return BoundingRectangle;
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public string GetEnableClick()
        {
            throw new NotSupportedException();

        }

        /// <summary>
        /// SetElementAttribute and SetElementMultipleSelect do nothing, and GetElementAttribute,
        /// GetHTML and FindRelativeElementsInfo return empty strings for Java nodes.
        /// </summary>
        public void SetElementAttribute(string name, string value)
        {

        }

        public string GetElementAttribute(string name)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns "✓" whatever path is given.
        /// </summary>
        public string FindElementWithPicPath(string strPicPath)
        {
            return "✓";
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



        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public string GetTableData(string input)
        {
            throw new NotSupportedException();
        }
    }
}
