/*
 * Wraps one SAP GUI scripting component as an IGuiNode and pairs it with a Windows UI Automation
 * element from the window that hosts it. A node comes from a screen point, when GetComponents is
 * followed by TryCreateNode, or from a selector string through FindAll or FindFirstAndForeground.
 * The selector route finds the desktop window through UI Automation and the component through the
 * session's FindById, using the selector's "id" value. All instances share one static GuiSession,
 * which GetApplication replaces before most operations. Reads and actions look the component up
 * again by UserDefinedID and hand it to the control adapters from ElementLocator2, then wrap any
 * failure in VmWindowsOperationException or HidPipeException.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using CYVARO.RPA;
using CYVARO.RPA.SAP;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Windows;
using CYVARO.RPA.WindowsApi;
using Newtonsoft.Json.Linq;
using PipeExceptions;
using Sap.Controls;
using SapButtonHandlers;
using SapCheckBoxHandlers;
using SapGui.RadioButtons;
using sapfewse;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace SapAutomation
{
    class SapGuiNode : Selector, IGuiNode
    {
        /// <summary>
        /// Name passed to GetROTEntry to fetch the scripting engine object from the running object
        /// table.
        /// </summary>
        private const string SapRotEntryName = "<sap-rot-entry-name>";

        /// <summary>
        /// Shared by every instance. Each GetApplication call overwrites it, so a node works with
        /// whichever session was fetched last by any instance. SetElementCheck and SetElementSelect
        /// fetch it only while it is null.
        /// </summary>
        static GuiSession session;
        /// <summary>
        /// UI Automation element that supplies the process name and path, the window handle, the
        /// top-level test and the window item of a built selector. The string constructor leaves it
        /// null.
        /// </summary>
        private AutomationElement nodeAE = null;
        /// <summary>
        /// Scripting component set by the first constructor, or on the searching instance by
        /// FindAll. ControlType, Name, Parent, SetElementCheck and SetElementSelect read it
        /// directly instead of calling FindById.
        /// </summary>
        private GuiComponent curNode = null;

        /// <summary>
        /// Scripting id handed to session.FindById by most operations. TryCreateNode and FindAll
        /// set it. Neither constructor does.
        /// </summary>
        string userId;
        string idxPath;
        /// <summary>
        /// Null means not looked up yet. A failed lookup stores "", so a failure is not retried.
        /// </summary>
        string mProcessName;
        string mProcessFullPath;
        /// <summary>
        /// Screen rectangle of the component. Rectangle.Empty means unknown, and GetClickablePoint
        /// then fetches it through GetRegion.
        /// </summary>
        Rectangle _region = Rectangle.Empty;
        /// <summary>
        /// Selector text, taken from the string constructor or built lazily by NodeSelector.
        /// </summary>
        string _nodeSelectorString;

        /// <summary>
        /// Wraps an existing component and element without setting userId or the region. Parent
        /// uses this constructor, so a parent node has a null UserDefinedID.
        /// </summary>
        public SapGuiNode(GuiComponent e, FlaUI.Core.AutomationElements.AutomationElement m)
        {
            this.curNode = e;
            nodeAE = m;
        }

        /// <summary>
        /// Hands the selector text to the Selector base, whose items FindWinAutomationNode and
        /// FindAll read. The text is kept so that NodeSelector returns it unchanged. No component
        /// or window is attached yet.
        /// </summary>
        public SapGuiNode(string nodeStr) : base(nodeStr)
        {
            _nodeSelectorString = nodeStr;
        }

        /// <summary>
        /// These members throw NotSupportedException for SAP components.
        /// </summary>
        public void MouseConterClick(int x, int y, UiElementClickParams clickParams = null)
        {
            throw new NotSupportedException();
        }

        public void MouseConterDoubleClick(int x, int y, UiElementClickParams clickParams = null)
        {
            throw new NotSupportedException();
        }

        public string GetSubElements()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the ROT wrapper COM object from its CLSID and asks it for the entry by name. It
        /// then invokes a member on that entry by reflection to obtain the GuiApplication. Callers
        /// other than SetForeground paths run it inside try blocks.
        /// </summary>
        static void GetApplication()
        {
            object SapGuiAuto = ((Interop.SapROTWr.CSapROTWrapper)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(NativeFunction.GETROTENTRY)))).GetROTEntry(SapRotEntryName);
            object SAPGUI = SapGuiAuto.GetType().InvokeMember(NativeFunction.TWO_STR, System.Reflection.BindingFlags.InvokeMethod, null, SapGuiAuto, null);
            GuiApplication application = (GuiApplication)SAPGUI;
            GuiConnection connection = (GuiConnection)application.Connections.ElementAt(0);
            // Takes the last session of the first connection. With three sessions this is Item(2),
            // and with one session it is Item(0).
            session = (GuiSession)connection.Sessions.Item(connection.Sessions.Count - 1);
        }

        /// <summary>
        /// Refreshes the session, then asks it for the components at the screen point. On any error
        /// the failure is logged and null is returned, which TryCreateNode then turns into false.
        /// </summary>
        public static GuiCollection GetComponents(System.Drawing.Point point)
        {
            GuiCollection collections = null;
            try
            {
                GetApplication();
                collections = session.FindByPosition(point.X, point.Y, false);

                return collections;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                return collections;
            }
        }

        /// <summary>
        /// Uses the static session, so GetComponents or another GetApplication call must run first.
        /// The first collection entry is read as the component id. An empty collection leaves the
        /// id as "", and a null collection throws, which is caught and gives false.
        /// </summary>
        public static bool TryCreateNode(AutomationElement aeNode, GuiCollection collections, out IGuiNode matchnode)
        {
            matchnode = null;
            try
            {
                string userId = string.Empty;
                if (collections.Count > 0)
                {
                    userId = (string)collections.ElementAt(0);
                }
                GuiComponent myNode = session.FindById(userId);
                Rectangle bound = ElementLocator2.GetRegion(myNode);
                // Rejects only an all-zero rectangle. For example, (0,0,0,0) gives false, while
                // (10,20,0,0) still builds a node.
                if (bound.X == 0 && bound.Y == 0 && bound.Width == 0 && bound.Height == 0)
                {
                    return false;
                }
                else
                {
                    SapGuiNode foundElem = new SapGuiNode(myNode,aeNode);
                    foundElem.userId = userId;                   
                    foundElem.nodeAE = aeNode;
                    // Copies the bounds so that BoundingRectangle and GetClickablePoint can answer
                    // without another session lookup.
                    foundElem._region.X = bound.X;
                    foundElem._region.Y = bound.Y;
                    foundElem._region.Width = bound.Width;
                    foundElem._region.Height = bound.Height;
                    matchnode = foundElem;
                    return true;
                }
               
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                return false;
            }
        }

        public string UserDefinedID {
          get { return userId; }
          set { userId = value; }
        }
        public string Idx
        {
            get { return idxPath; }
            set { 
                
                idxPath = value; 
            
            }
        }
        /// <summary>
        /// These four always return empty strings.
        /// </summary>
        public string AutomationId { get { return ""; } }
        public string ClassName { get { return ""; } }
        /// <summary>
        /// ControlType and Name read curNode, so they throw on a selector-string instance until
        /// FindAll has set it.
        /// </summary>
        public string ControlType { get { return curNode.Type; } }

        public string Name
        {
            get
            {
                return curNode.Name;
            }
        }
        public string Role { get { return ""; } }
        public string Description { get { return "" ; } }

        /// <summary>
        /// Resolved lazily from nodeAE's process id. Any failure, including a null nodeAE, caches
        /// "".
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (mProcessName == null)
                {
                    try
                    {
                       string processbane = UiCommon.GetProcessName(nodeAE.Properties.ProcessId);
                        mProcessName = processbane;
                    }
                    catch (Exception ex)
                    {
                        mProcessName = "";
                    }
                }

                return mProcessName;
            }
        }

        /// <summary>
        /// Cached in the same way as ProcessName: null means unresolved, and "" after a failure.
        /// </summary>
        public string ProcessFullPath
        {
            get
            {
                if (mProcessFullPath == null)
                {
                    try
                    {
                        string fullPath = UiCommon.GetProcessFullPath(nodeAE.Properties.ProcessId);
                        mProcessFullPath = fullPath;
                    }
                    catch (Exception ex)
                    {
                        mProcessFullPath = "";
                    }
                }

                return mProcessFullPath;
            }
        }

        /// <summary>
        /// Handle of nodeAE when UI Automation supports the property. Otherwise, or on any error,
        /// the result is IntPtr.Zero.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                try
                {
                    if (nodeAE.Properties.NativeWindowHandle.IsSupported)
                    {
                        return (IntPtr)this.nodeAE.Properties.NativeWindowHandle;
                    }
                    return IntPtr.Zero;
                }
                catch (Exception)
                {
                    return IntPtr.Zero;
                }
            }
        }

        public IGuiNode Parent
        {
            get
            {              
                // The parent component, in the same window.
                return new SapGuiNode((GuiComponent)curNode.Parent, nodeAE); 
            }
        }

        public IGuiNode AutomationElementParent { 
            get 
            {
                throw new NotSupportedException(); 
            } 
        }
        /// <summary>
        /// Returns the cached region only. It stays Rectangle.Empty until TryCreateNode or
        /// GetClickablePoint fills it.
        /// </summary>
        public Rectangle BoundingRectangle 
        {
            get
            {
                return _region;
            }
        }
        public List<IGuiNode> Children 
        {
            get 
            {
                throw new NotSupportedException();
            }
        } 
        /// <summary>
        /// True when nodeAE's parent itself has no parent, meaning nodeAE sits directly under the
        /// tree root. Errors give false.
        /// </summary>
        public bool IsTopLevelWindow
        {
            get {
                try
                {
                    if (nodeAE.Parent != null && nodeAE.Parent.Parent == null)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A failed build returns "", which stays empty, so the next call builds again.
        /// </summary>
        public string NodeSelector
        {
            get
            {
                if (string.IsNullOrEmpty(_nodeSelectorString))
                {
                    _nodeSelectorString = BuildSelectorString();
                }
                return _nodeSelectorString;
            }
        }

        /// <summary>
        /// Appends two enabled items to this Selector and serializes them with ToString. The window
        /// item comes first and the scripting-id item second. That order matters because
        /// FindWinAutomationNode reads First() for "name" and "classname", and FindAll looks for
        /// the enabled item that has an "id" property. Errors are logged and "" is returned.
        /// </summary>
        private string BuildSelectorString()
        {
            string uiSelector = string.Empty;
            try
            {              
                SAPSelectorItem selectorAE = new SAPSelectorItem(this.nodeAE);
               
                selectorAE.Enabled = true;
                Add(selectorAE);
    
                SAPSelectorItem selectorId = new SAPSelectorItem(this.UserDefinedID);

                selectorId.Enabled = true;
                Add(selectorId);

                uiSelector = this.ToString();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }

            return uiSelector;
        }


        /// <summary>
        /// Brings the selector's window to the front before searching. The result is null when
        /// FindAll returns an empty list. Window lookup errors from SetForeground propagate to the
        /// caller.
        /// </summary>
        public static SapGuiNode FindFirstAndForeground(string selector)
        {
            SapGuiNode framesAccessor = new SapGuiNode(selector);

            framesAccessor.SetForeground();


            return framesAccessor.FindAll().FirstOrDefault() as SapGuiNode;
        }
        /// <summary>
        /// windows ui automation
        /// </summary>
        private AutomationElement FindWinAutomationNode()
        {
            // Stays null when no desktop child matches, and that null is returned.
            AutomationElement ae = null;
            try
            {
                // Takes the first selector item (the window's, as SAPSelectorItem writes it). It
                // throws if that item has no "name" or no "classname" property.
                string selectId = this.First().Properties.Where(x => x.Name == "name").First().Value;
                string id = selectId;
                string selectClassName = this.First().Properties.Where(x => x.Name == "classname").First().Value;
                string classname = selectClassName;

                FlaUI.Core.AutomationBase automation = UIANode.UIAAutomation;
                List<ConditionBase> ll = new List<ConditionBase>();

                ll.Add(new PropertyCondition(automation.PropertyLibrary.Element.ClassName, classname));

                AndCondition condition = new AndCondition(ll);
                // Takes the first top-level desktop child whose Name contains the "name" value and
                // whose ClassName contains the "classname" value. Both are substring matches, so
                // more than one window can qualify and the first one found wins. The condition
                // built above is not passed to this search.
                ae = UIANode.UIAAutomation.GetDesktop().FindAllChildren().Where(p => p.Name.Contains(id) && p.ClassName.Contains(classname)).FirstOrDefault();
            }
            catch (Exception)
            {
                // Rethrows unchanged, so FindAll's retry loop sees the original exception.
                throw;
            }

            return ae;
        }

        /// <summary>
        /// Each pass refreshes the session, finds the host window and looks up the component by the
        /// selector's "id" value. There is no pause between passes. For example, with 3000 ms a
        /// pass failing at 1.2 s is retried, and a pass failing at 3.1 s rethrows. A pass that
        /// fails just before the timeout can end the loop with an empty list. The list holds at
        /// most one node.
        /// </summary>
        public List<IGuiNode> FindAll(IGuiNode parentNode = null, int searchType = 1, int searchTimeout = 3000)
        {
            List<IGuiNode> listNode = new List<IGuiNode>();
         
            TimeSpan TimeOut = TimeSpan.FromMilliseconds(searchTimeout);
            Stopwatch ST = new Stopwatch();
            ST.Start();

            // The loop repeats only while nothing has been added. A failed pass is retried until
            // the timeout, after which the last error is rethrown.
            do
            {
                try
                {                
                    GetApplication();

                    // A window that isn't found gives null rather than an exception, so the node
                    // can carry a null element.
                    var nodeae = FindWinAutomationNode();

                    //sap
                    string selectIndex = this.Where(x => x.Enabled && x.Selector == null && x.Properties.Any(p => p.Name == "id")).ToList().First().Properties.Where(x => x.Name == "id").First().Value;
                    string index = selectIndex;

                    var element = session.FindById(index);

                    // Also stores the component on the searching instance, so curNode-based
                    // members work on it afterwards.
                    curNode = element;

                    SapGuiNode node = new SapGuiNode(element, nodeae);
                    node.userId = index;
                    listNode.Add(node);
                }
                catch (Exception)
                {
                    if (ST.Elapsed >= TimeOut)
                    {
                        throw;
                    }
                }

            } while (listNode.Count == 0 && ST.Elapsed < TimeOut);
      
            return listNode;
        }

        public IGuiNode FindRelativeNode(int x, int y, int searchTimeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Focus does nothing for SAP components.
        /// </summary>
        public void Focus()
        {

        }

        public IGuiNode GetChildByIdx(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Centre of the region, using integer division. A region at (100,200) of size 51×30 gives
        /// (125,215). An empty region is first fetched through GetRegion, which looks the component
        /// up by UserDefinedID.
        /// </summary>
        public Point GetClickablePoint()
        {
            if (_region == Rectangle.Empty)
            {
                _region = GetRegion(3);
            }

            return new Point(BoundingRectangle.Left + BoundingRectangle.Width / 2, BoundingRectangle.Top + BoundingRectangle.Height / 2);
        }

        /// <summary>
        /// Radio buttons are tested before check boxes. The result is NativeFunction.ONE_STR when
        /// selected and ZERO_STR otherwise. The outer catch replaces every error, including the
        /// FAILED_CONTROL_TYPE and PATH_NOT_MATCH thrown inside, with GET_CHECK_STATUS_FAILED and
        /// no inner exception.
        /// </summary>
        public string GetElementCheck()
        {
            GuiComponent element;
            try
            {
                GetApplication();
                element = session.FindById(UserDefinedID);

                if (element != null)
                {
                    ControlAdapterBase componentNode = ElementLocator2.GetUiElement(element);

                    if (componentNode is RadioButtonAdapter)
                    {
                        ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                        bool checkResult = (componentNode as RadioButtonAdapter).IsSelected(app);
                        return checkResult ? NativeFunction.ONE_STR : NativeFunction.ZERO_STR;
                    }

                    if (componentNode is CheckBoxHandler)
                    {
                        ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                        bool checkResult = (componentNode as CheckBoxHandler).IsSelected(app);
                        return checkResult ? NativeFunction.ONE_STR : NativeFunction.ZERO_STR;
                    }

                    throw new VmWindowsOperationException(eErrorMessageType.FAILED_CONTROL_TYPE);
                }
                else
                {
                    throw new VmWindowsOperationException(eErrorMessageType.PATH_NOT_MATCH);
                }
            }
            catch (Exception)
            {
                throw new VmWindowsOperationException(eErrorMessageType.GET_CHECK_STATUS_FAILED);
            }
        }

        /// <summary>
        /// Accepts only a GuiComboBox component and returns its displayed Text.
        /// </summary>
        public string GetElementSelect(int selectType = 1)
        {
            try
            {
                GetApplication();
                GuiComponent element = session.FindById(UserDefinedID);

                if (element != null)
                {
                    if (!(element is GuiComboBox))
                    {
                        throw new VmWindowsOperationException(eErrorMessageType.FAILED_CONTROL_TYPE);
                    }
                    return (element as GuiComboBox).Text;
                }
                else
                {
                    throw new VmWindowsOperationException(eErrorMessageType.PATH_NOT_MATCH);
                }
            }
            catch (Exception)
            {
                // After a failure the method reports GET_SELECT_FAILED.
                throw new VmWindowsOperationException(eErrorMessageType.GET_SELECT_FAILED);                
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks ElementLocator2 for the component's rectangle. Errors are wrapped as
        /// GET_ELEMENT_INFO_FAILED with the cause as inner exception.
        /// </summary>
        public Rectangle GetRegion(int positionType)
        {          
            Rectangle rectangle = Rectangle.Empty;

            try
            {
                GetApplication();             
                var node = session.FindById(UserDefinedID);

                rectangle = ElementLocator2.GetRegion(node);
            }
            catch (Exception ex)
            {
                throw new VmWindowsOperationException(eErrorMessageType.GET_ELEMENT_INFO_FAILED, ex);
            }

            return rectangle;
        }

        /// <summary>
        /// When ElementLocator2 yields no adapter, "" is returned. Otherwise the adapter reads the
        /// text through the session and path.
        /// </summary>
        public string GetText()
        {
            string text = string.Empty;
            try
            {
                GetApplication();
               

                var node =  ElementLocator2.GetUiElement(session.FindById(UserDefinedID));
                if (node != null)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                    text = node.GetText(app);
                }
            }
            catch (Exception ex)
            {
                throw new VmWindowsOperationException(eErrorMessageType.GET_TEXT_FAILED, ex);
            }

            return text;
        }

        /// <summary>
        /// 模拟左键 单击元素的功能。
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                GetApplication();
                ButtonHandler node =  ElementLocator2.GetUiElement(session.FindById(UserDefinedID)) as ButtonHandler;
                if (node != null)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                    node.Perform(app);
                }
                else
                {
                    throw new VmWindowsOperationException(eErrorMessageType.PATH_NOT_MATCH);
                }
            }
            catch (Exception ex)
            {
                throw new VmWindowsOperationException(eErrorMessageType.CLICK_FAILED, ex);
            }
        }

        /// <summary>
        /// 模拟左键 双击元素的功能。
        /// </summary>
        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            try
            {
                GetApplication();
                ButtonHandler node = ElementLocator2.GetUiElement(session.FindById(UserDefinedID)) as ButtonHandler;
                if (node != null)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };

                    node.Perform(app);
                    node.Perform(app);
                }
                else
                {
                    throw new VmWindowsOperationException(eErrorMessageType.PATH_NOT_MATCH);
                }
            }
            catch (Exception ex)
            {
                throw new VmWindowsOperationException(eErrorMessageType.UNKNOWN, ex);
            }
        }
        /// <summary>
        /// Moves the real cursor to the component's centre, which can trigger a region lookup
        /// first.
        /// </summary>
        public void MouseHover(UiElementHoverParams hoverParams = null)
        {
            if (hoverParams == null)
            {
                hoverParams = new UiElementHoverParams();
            }
            System.Drawing.Point point = GetClickablePoint();

            if (hoverParams.moveMouse == true)
            {
                FlaUI.Core.Input.Mouse.Position = point;
            }
            else
            {
                FlaUI.Core.Input.Mouse.Position = point;
            }
        }

        /// <summary>
        /// Unlike the left clicks, this sends real mouse input: the cursor moves to the centre and
        /// a right click is sent there.
        /// </summary>
        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            var point = GetClickablePoint();
            FlaUI.Core.Input.Mouse.Position = point;
            FlaUI.Core.Input.Mouse.RightClick();
        }
        /// <summary>
        /// Same as MouseRightClick, but sends a right double click.
        /// </summary>
        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            if (clickParams == null)
            {
                clickParams = new UiElementClickParams();
            }
            var point = GetClickablePoint();
            FlaUI.Core.Input.Mouse.Position = point;
            FlaUI.Core.Input.Mouse.RightDoubleClick();
        }

        /// <summary>
        /// Works on curNode, not on a fresh lookup, so the node must have come from TryCreateNode,
        /// FindAll or the component constructor. Any check above zero selects and zero or below
        /// clears, so check=2 selects. Check boxes are tested before radio buttons.
        /// </summary>
        public void SetElementCheck(int check)
        {
            try
            {
                if (session == null)
                {
                    GetApplication();
                }
                ControlAdapterBase element = ElementLocator2.GetUiElement(curNode);
                if (element is CheckBoxHandler)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                    (element as CheckBoxHandler).SetSelected(app, check > 0);
                }
                else if (element is RadioButtonAdapter)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                    (element as RadioButtonAdapter).SetSelected(app, check > 0);
                }
                else
                {
                    throw new VmWindowsOperationException(eErrorMessageType.FAILED_CONTROL_TYPE);
                }
            }
            catch (Exception)
            {
                // Failures here are reported as SET_CHECK_STATUS_FAIELD.
                throw new VmWindowsOperationException(eErrorMessageType.SET_CHECK_STATUS_FAIELD);
            }
        }

        /// <summary>
        /// 设置选框网格中选中内容。
        /// </summary>
        public void SetElementSelect(int selectType, string setValue)
        {
          
            try
            {
                if (session == null)
                {
                    GetApplication();
                }
                GuiComboBox comboBox = curNode as GuiComboBox;
            
                if (comboBox == null)
                {
                    throw new VmWindowsOperationException(eErrorMessageType.FAILED_CONTROL_TYPE);
                }

                // Index mode: "2" on a box with five entries sets Value to entry 2's Value. Text
                // that is not a number raises OUT_OF_INDEX_RANGE, and 5 or more raises
                // INDEX_IS_NOT_EXIST.
                if (selectType == 0)
                {
                    int index;
                    if (!int.TryParse(setValue, out index))
                    {
                        throw new VmWindowsOperationException(eErrorMessageType.OUT_OF_INDEX_RANGE);
                    }
                    if (index >= comboBox.Entries.Count)
                    {
                        throw new VmWindowsOperationException(eErrorMessageType.INDEX_IS_NOT_EXIST);
                    }

                    string strSetValue = null ;
                   
                    for (int i = 0; i < comboBox.Entries.Count; i++)
                    {
                        if (i == index)
                        {
                            strSetValue = (comboBox.Entries.ElementAt(i) as GuiComboBoxEntry).Value;
                            break;
                        }
                    }
                    comboBox.Value = strSetValue;
                }

                else
                {
                    // Value mode: setValue must equal an entry's Value exactly, by ordinal string
                    // comparison, before it is assigned.
                    bool isClicked = false;

                    for (int i = 0; i < comboBox.Entries.Count; i++)
                    {
                        string strSetValue = (comboBox.Entries.ElementAt(i) as GuiComboBoxEntry).Value;

                        if (strSetValue == setValue)
                        {
                            isClicked = true;
                            break;
                        }
                    }

                    if (!isClicked)
                    {
                        throw new HidPipeException(eErrorMessageType.INVALID_ITEM);
                    }

                    comboBox.Value = setValue;
                  
                }
            }
            catch (Exception ex)
            {
                throw new HidPipeException(eErrorMessageType.INVALID_ITEM, ex);
            }
        }
        /// <summary>
        /// Has no try block, so UI Automation errors and missing "name" or "classname" items reach
        /// the caller. A missing window or an unsupported handle leaves the window unchanged.
        /// </summary>
        public void SetForeground()
        {
            //only window support this!
            var nodeae = FindWinAutomationNode();

            if (nodeae != null)
            {
                if (nodeae.Properties.NativeWindowHandle.IsSupported)
                {
                    UiCommon.ForceShow((IntPtr)nodeae.Properties.NativeWindowHandle);
                }
            }
        }
        /// <summary>
        /// 设置文本框或下拉框组件上的值。
        /// </summary>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            try
            {
                GetApplication();
                ControlAdapterBase node =  ElementLocator2.GetUiElement(session.FindById(UserDefinedID));
                if (node != null)
                {
                    ApplicationContext app = new ApplicationContext { session = session, path = UserDefinedID };
                    node.SetText(app, text);
                }
            }
            catch (Exception ex)
            {
                throw new VmWindowsOperationException(eErrorMessageType.SET_TEXT_FAIELD, ex);
            }
        }

        /// <summary>
        /// These members are fixed: GetEnableClick and GetTableData throw NotSupportedException,
        /// and the setters do nothing.
        /// </summary>
        public string GetEnableClick()
        {
            throw new NotSupportedException();
        }

        public void SetElementAttribute(string key, string value)
        {            
        }

        public string GetElementAttribute(string key)
        {           
            return string.Empty;
        }

        /// <summary>
        /// Returns NativeFunction.ONE_STR whatever path is given.
        /// </summary>
        public string FindElementWithPicPath(string strPicPath)
        {
            return NativeFunction.ONE_STR;
        }
        /// <summary>
        /// Always "". The built selector is available through NodeSelector.
        /// </summary>
        public string GetSelectorString()
        {          
            return "";
        }

        /// <summary>
        /// Returns "" and leaves context unchanged.
        /// </summary>
        public string FindRelativeElementsInfo(string strRelativeSelector,ref JArray context)
        {
          
            return "";
        }

        public void SetElementMultipleSelect(int selectType, string setResultEleidx)
        {
        }

        public string GetTableData(string jsonEntity)
        {
            throw new NotSupportedException();
        }
    }
}
