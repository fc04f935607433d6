/*
 * Represents a region inside a UI Automation element that a computer-vision service recognised in
 * a screenshot, and drives the mouse and keyboard against that region. The string constructor
 * parses a selector and immediately finds its top-level window. ConstructCVNode then reads the
 * stored region from the third selector item, either as fixed coordinates or by asking the CV
 * server to locate start and end templates in a fresh capture. During inspection,
 * DoWithWaitingWindow posts a screenshot to Url and refills the static cvFindElementList.
 * FindCVObjByPoint searches that shared list by point, and InParent later reads it for the anchor.
 * Server calls run on a worker thread while a modal waiting window blocks the caller, and the
 * input methods add the region's offset to the element's screen bounds.
 */
using CYVARO.RPA;
using CYVARO.RPA.CV;
using static CYVARO.RPA.GuiElement;
using CYVARO.RPA.UiCmd;
using CYVARO.RPA.Windows;
using static CYVARO.RPA.Windows.UIANode;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using ElementErrors;
using RpaSelectors;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using Keyboard = FlaUI.Core.Input.Keyboard;
using Rectangle = System.Drawing.Rectangle;

namespace RpaGuiAutomation
{
    internal class AutomationGuiNode : Selector, IGuiNode
    {
        /// <summary>
        /// Origin for every region: rectangle is relative to this element's bounding box. It is set
        /// by GetParent, SetForeground or the element constructor, and the mouse, text and region
        /// methods dereference it.
        /// </summary>
        internal AutomationElement automationElement;
        /// <summary>
        /// Set only by the copy constructor; NodeSelector checks it for null to choose between
        /// building a root selector and appending a child item.
        /// </summary>
        AutomationGuiNode parent;

        Bitmap bitmap;
        string url;
        string serverUrl;
        CVItem element;
        /// <summary>
        /// Static, so it is shared by every node: SetCVTreeList replaces its contents after each
        /// inspection request, and GetCVObjByLocation and InParent read whatever the last request
        /// left there.
        /// </summary>
        static List<CVItem> cvFindElementList = new List<CVItem>();
        /// <summary>
        /// Static and replaced on each DoWithUiaTimeout call; the worker thread closes whichever
        /// window the current call created.
        /// </summary>
        static WaitingWnd waitingWnd;

        /// <summary>
        /// Region in coordinates relative to automationElement, which GetRegion and the mouse
        /// methods add to the element's screen origin.
        /// </summary>
        public Rectangle rectangle;
        /// <summary>
        /// Cache for NodeSelector, so the selector items are appended to this list only once.
        /// </summary>
        private string mySelector;

        /// <summary>
        /// The base constructor parses the selector string into items; GetParent then needs at
        /// least one enabled item with a null Selector, or its indexer throws.
        /// </summary>
        public AutomationGuiNode(string selector) : base(selector)
        {
            GetParent();
        }

        public AutomationGuiNode(AutomationElement automationElement)
        {
            this.automationElement = automationElement;
        }

        /// <summary>
        /// Builds a child node that starts with a copy of the parent's selector items; the child's
        /// own item is appended later by InParent.
        /// </summary>
        public AutomationGuiNode(AutomationGuiNode parentNode)
        {
            parent = parentNode;
            Clear();
            // Reading NodeSelector makes the parent build and cache its selector, which appends
            // its items to the parent's list; without this, a parent never serialized would give
            // the loop below nothing to copy.
            _ = parentNode.NodeSelector;
            foreach (SelectorItem selectorItem in parentNode)
            {
                Add(selectorItem);
            }
        }

        public Bitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }

        /// <summary>
        /// CVTree识别到的组件
        /// </summary>
        public CVItem ElementObj
        {
            get { return element; }
            set { element = value; }
        }

        /// <summary>
        /// The caller owns the returned bitmap; GetPointsFromRPAString disposes it after encoding.
        /// </summary>
        public Bitmap CaptureScreenShot()
        {
            Bitmap bitmap = automationElement.Capture();
            return bitmap;
        }

        /// <summary>
        /// Sends the bitmap for recognition and loads the parsed components into the shared list
        /// while a modal wait window is shown; failures from either step are rethrown to the
        /// caller.
        /// </summary>
        public bool DoWithWaitingWindow(Bitmap bitmap)
        {
            bool result = DoWithUiaTimeout(() =>
            {
                string httpResult = GetScreenShotTree(bitmap);
                SetCVTreeList(httpResult);
            });

            return result;
        }

        /// <summary>
        /// Runs the action on a worker thread while this thread sits in ShowDialog. The exception
        /// and flag are captured by the closure, written on the worker and read after the dialog
        /// returns, so the method either returns true or rethrows the worker's exception.
        /// </summary>
        private bool DoWithUiaTimeout(Action toExecute)
        {
            var waitFinished = false;
            Exception exception = null;
            waitingWnd = new WaitingWnd();
            Thread worker = new Thread(() =>
            {
                try
                {
                    toExecute?.Invoke();
                    waitFinished = true;
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(ex);
                    waitFinished = false;
                    exception = ex;
                }
                finally
                {
                    // The window belongs to the calling thread, so it must be closed through its
                    // Dispatcher; doing this in finally ensures ShowDialog returns even when the
                    // action throws.
                    waitingWnd.Dispatcher.Invoke(() => { waitingWnd.Close(); });
                }
            });
            worker.Start();

            // ShowDialog runs a nested message loop, so the UI stays responsive while this thread
            // waits for the worker.
            waitingWnd.ShowDialog();
            if (exception != null)
            {
                // Rethrows the worker's failure on the caller's thread, so callers see
                // ElementException and other types as the action threw them.
                throw exception;
            }
            return waitFinished;
        }

        /// <summary>
        /// Encodes the bitmap as base64 and posts it as JSON to Url with the process name,
        /// returning the raw body only on HTTP 200. Any other status is logged and raised as
        /// Get_Element_Error, and non-ElementException failures are wrapped in the same error type.
        /// </summary>
        private string GetScreenShotTree(Bitmap bitmap)
        {
            try
            {
                var image = ImageHelper.Bitmap2Base64(bitmap);

                HttpItem item = new HttpItem();
                item.URL = Url;
                item.Method = "POST";

                // The app field carries the process name that overlayForm reports alongside the
                // image.
                Payload payload = new Payload { image = image, app = overlayForm.GetProcessName() };
                string paramData = JsonHelper.JsonByNewtonJson(payload);
                item.Postdata = paramData;
                HttpResult response = new HttpHelper().GetHtml(item);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Html;
                }

                NLogger.Default.Error(Messages.ServerConnectErrorMessage + response?.Html);
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Get_Element_Error, eComponentType.COMPONENT_GUI_ENGINE);
            }
            catch (ElementException)
            {
                throw;
            }
            catch (Exception ex)

            {
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Get_Element_Error, eComponentType.COMPONENT_GUI_ENGINE, ex);
            }
        }

        /// <summary>
        /// Clears the shared list before parsing, so a failed or non-success response leaves it
        /// empty or partly filled. A status other than "success", or a result that is not an array,
        /// yields an empty list without error.
        /// </summary>
        private void SetCVTreeList(string screenShotTree)
        {
            cvFindElementList.Clear();
            try
            {
                var data = JsonHelper.JsonDesByNewtonJson<CVMessage>(screenShotTree);
                if (data.status == "success")
                {
                    JArray jarray = data.result as JArray;
                    if (jarray != null)
                    {
                        foreach (JToken jitem in jarray.Children())
                        {
                            // Each array entry is turned back into a string and deserialized
                            // separately into a CVItem.
                            CVItem ci = JsonHelper.JsonDesByNewtonJson<CVItem>(jitem.ToString());
                            cvFindElementList.Add(ci);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The raw response is logged so a parse failure can be matched with what the
                // server actually sent.
                NLogger.Default.Info("GetScreenShotTreeResultJson=" + screenShotTree);
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Parse_Element_Error, eComponentType.COMPONENT_GUI_ENGINE, ex);
            }
        }

        /// <summary>
        /// 从CVTree集合中匹配坐标
        /// </summary>
        /// <param name="pointPosition"></param>
        /// <param name="findNode">CVTree识别到的组件</param>
        /// <returns></returns>
        public static bool FindCVObjByPoint(Point pointPosition, AutomationGuiNode findNode, out IGuiNode matchCVNode)
        {
            matchCVNode = null;

            var rect = GetCVObjByLocation(pointPosition, findNode.BoundingRectangle, out CVItem element);
            if (rect == Rectangle.Empty)
                return false;
            matchCVNode = new AutomationGuiNode(findNode);
            ((AutomationGuiNode)matchCVNode).rectangle = rect;
            ((AutomationGuiNode)matchCVNode).ElementObj = element;

            return true;
        }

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
        /// Matches items whose left_top and right_bottom corners enclose the point, with edges
        /// inclusive, and returns Rectangle.Empty when none match or when any exception occurs,
        /// such as a short corner array.
        /// </summary>
        public static Rectangle GetCVObjByLocation(Point position, Rectangle bounds, out CVItem findCVItem)
        {
            findCVItem = null;
            try
            {
                var findOneElements = from CVItem in cvFindElementList
                                      where CVItem.left_top[0] <= position.X - bounds.X &&
                                            CVItem.left_top[1] <= position.Y - bounds.Y &&
                                            CVItem.right_bottom[0] >= position.X - bounds.X &&
                                            CVItem.right_bottom[1] >= position.Y - bounds.Y
                                      select CVItem;

                if (findOneElements.Count() == 0)
                    return Rectangle.Empty;

                // When several items contain the point, the one with the smallest area wins, so a
                // component nested inside a larger one is chosen. The area uses the min and max of
                // all four corners.
                var findOne = findOneElements.OrderBy(CVItem => (Math.Max(CVItem.right_top[0], CVItem.right_bottom[0]) - Math.Min(CVItem.left_top[0], CVItem.left_bottom[0])) * (Math.Max(CVItem.right_bottom[1], CVItem.left_bottom[1]) - Math.Min(CVItem.left_top[1], CVItem.right_top[1]))).First();

                // The bounds use the outermost corners, and each coordinate is rounded up. For
                // example, left 10.2, right 40, top 20 and bottom 45.5 give
                // Rectangle(11,20,30,26), because ceil(29.8)=30 and ceil(25.5)=26.
                var lx = Math.Min(findOne.left_top[0], findOne.left_bottom[0]);
                var rx = Math.Max(findOne.right_top[0], findOne.right_bottom[0]);

                var uy = Math.Min(findOne.left_top[1], findOne.right_top[1]);
                var dy = Math.Max(findOne.left_bottom[1], findOne.right_bottom[1]);
                findCVItem = findOne;
                return new System.Drawing.Rectangle(
                    (int)Math.Ceiling(lx), (int)Math.Ceiling(uy),
                    (int)Math.Ceiling(rx - lx),
                    (int)Math.Ceiling(dy - uy));
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }
            return Rectangle.Empty;
        }

        public string UserDefinedID => throw new NotSupportedException();

        public string Idx => throw new NotSupportedException();

        public string AutomationId => throw new NotSupportedException();

        public string ClassName => throw new NotSupportedException();

        public string ControlType => throw new NotSupportedException();

        public string Name => throw new NotSupportedException();

        public string Role => throw new NotSupportedException();

        public string Description => throw new NotSupportedException();

        public string ProcessName => throw new NotSupportedException();

        public string ProcessFullPath => throw new NotSupportedException();

        /// <summary>
        /// Built lazily and cached. A node without a parent gets a window item plus an element
        /// item, while a child appends one item describing its CV region. If InParent returns
        /// empty, nothing is cached and the next read tries again.
        /// </summary>
        public string NodeSelector
        {
            get
            {
                if (String.IsNullOrEmpty(this.mySelector))
                {
                    if (this.Parent == null)
                    {
                        this.mySelector = this.Root2CVNode();
                    }
                    else
                    {
                        this.mySelector = this.InParent();
                    }
                }

                return this.mySelector;
            }
        }

        /// <summary>
        /// Works only when the rectangle is non-empty and needs ElementObj set, as FindCVObjByPoint
        /// does. It serializes the CVItem and looks up its anchor by result_id in the shared list,
        /// so that list must still hold the same inspection's results. It then appends an item at
        /// the rectangle and returns the whole selector as a string.
        /// </summary>
        public string InParent()
        {
            if (BoundingRectangle != Rectangle.Empty)
            {
                string ximage = JsonHelper.JsonByNewtonJson(ElementObj);
                var foundCVItem = cvFindElementList.Where(item => item.result_id == ElementObj.result_value.anchor).FirstOrDefault();
                // A missing anchor is stored as an empty string instead of failing.
                string anchorImage = foundCVItem == null ? "" : JsonHelper.JsonByNewtonJson(foundCVItem);
                SelectorItemView item = new SelectorItemView(automationElement, false, BoundingRectangle.X, BoundingRectangle.Y, BoundingRectangle.Width, BoundingRectangle.Height, -1, ximage, anchorImage);

                item.Enabled = true;
                this.Add(item);

                return ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends two items with zero-size rectangles: first the element's parent, with the flag
        /// set to true, then the element itself.
        /// </summary>
        private string Root2CVNode()
        {
            {
                SelectorItemView item = new SelectorItemView(automationElement.Parent, true, 0, 0, 0, 0, -1, "", "");
                item.Enabled = true;
                this.Add(item);
            }

            {
                SelectorItemView item = new SelectorItemView(automationElement, false, 0, 0, 0, 0, -1, "", "");
                item.Enabled = true;
                this.Add(item);
            }

            return ToString();
        }

        /// <summary>
        /// 解析CVNode选择器   
        /// </summary>
        /// <param name="selectorItem">节点选择器</param>
        /// <param name="url"> CVTree图片识别组件服务端地址</param>
        /// <returns></returns>
        public static AutomationGuiNode ConstructCVNode(string selectorItem, string url)
        {
            try
            {
                AutomationGuiNode oCVNode = new AutomationGuiNode(selectorItem);
                oCVNode.ServerUrl = url;

                if (oCVNode.Count >= 3)
                {
                    // Item index 2 stores the region either as LocationX, LocationY, Width and
                    // Height, or as StartPoint and EndPoint template strings. A missing property
                    // makes First throw, and a non-integer makes int.Parse throw; both are wrapped
                    // as Comparison_Error.
                    if (!oCVNode[2].Properties.Any(p => p.Name == "StartPoint"))
                    {
                        int x = int.Parse(oCVNode[2].Properties.Where(p => p.Name == "LocationX").First().Value.ToString());
                        int y = int.Parse(oCVNode[2].Properties.Where(p => p.Name == "LocationY").First().Value.ToString());
                        int width = int.Parse(oCVNode[2].Properties.Where(p => p.Name == "Width").First().Value.ToString());
                        int height = int.Parse(oCVNode[2].Properties.Where(p => p.Name == "Height").First().Value.ToString());

                        oCVNode.rectangle = new Rectangle(x, y, width, height);
                    }
                    else
                    { 
                        var ptStart = oCVNode[2].Properties.Where(p => p.Name == "StartPoint").First().Value.ToString();
                        var ptEnd = oCVNode[2].Properties.Where(p => p.Name == "EndPoint").First().Value.ToString();
                        var lstPt = oCVNode.GetPointsFromRPAString(ptStart, ptEnd);
                        // The server must return exactly four points. Width is point 1 x minus
                        // point 0 x, and height is point 2 y minus point 1 y. For example,
                        // [[10,20],[110,20],[110,60],[10,60]] gives Rectangle(10,20,100,40), and
                        // any other count raises Point_Error.
                        if (lstPt.Count() == 4)
                        {
                            int x = lstPt[0][0];
                            int y = lstPt[0][1];
                            int width = lstPt[1][0] - lstPt[0][0];
                            int height = lstPt[2][1] - lstPt[1][1];

                            oCVNode.rectangle = new Rectangle(x, y, width, height);
                        }
                        else
                        {
                            throw new ElementException(eErrorMessageType.CV_GuiInsp_Point_Error);
                        }
                    }
                }

                return oCVNode;
            }
            catch (ElementException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Comparison_Error, default(eComponentType), ex);
            }
        }

        /// <summary>
        /// 从给定的起止坐标字符串。计算得到四个角的坐标
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        private List<int[]> GetPointsFromRPAString(string startPoint, string endPoint)
        {
            try
            {
                List<int[]> result = new List<int[]>();

                string httpResult = string.Empty;
                string image = string.Empty;
                using (var buff = this.CaptureScreenShot())
                {
                    image = ImageHelper.Bitmap2Base64(buff);
                }
                DoWithUiaTimeout(() =>
                  {
                      httpResult = GetTemplatePoints(image, startPoint, endPoint);
                  });

                var data = JsonHelper.JsonDesByNewtonJson<CVMessage>(httpResult);
                if (data.status == "success")
                {
                    result = JsonHelper.JsonDesByNewtonJson<List<int[]>>(data.result.ToString());
                }
                return result;
            }
            catch (ElementException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts the image with the start and end templates to ServerUrl, rather than to the
        /// inspection Url. Each non-empty point string is deserialized into a CVItem, so it is
        /// embedded as an object instead of a quoted string. A non-200 status raises Points_Error.
        /// </summary>
        private string GetTemplatePoints(string image,
          string startPoint, string endPoint)
        {
            try
            {
                HttpItem item = new HttpItem();
                item.URL = ServerUrl;
                item.Method = "POST";

                Dictionary<string, object> payload = new Dictionary<string, object>();
                payload["image"] = image;
                if (string.IsNullOrEmpty(startPoint))
                {
                    payload["start_point"] = "";
                }
                else
                {
                    payload["start_point"] = JsonHelper.JsonDesByNewtonJson<CVItem>(startPoint);
                }
                if (string.IsNullOrEmpty(endPoint))
                {
                    payload["end_point"] = "";
                }
                else
                {
                    payload["end_point"] = JsonHelper.JsonDesByNewtonJson<CVItem>(endPoint);
                }

                string paramData = JsonHelper.JsonByNewtonJson(payload);
                item.Postdata = paramData;
                HttpResult response = new HttpHelper().GetHtml(item);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Html;
                }

                NLogger.Default.Error(Messages.ServerConnectErrorMessage + response?.Html);
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Points_Error);
            }
            catch (ElementException ex)
            {
                throw ex;
            }
            catch (Exception ex)

            {
                throw new ElementException(eErrorMessageType.CV_GuiInsp_Points_Error, ex);
            }
        }

        public nint WindowHandle
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IGuiNode Parent
        {
            get
            {
                return parent;
            }
        }

        public IGuiNode AutomationElementParent => throw new NotSupportedException();

        /// <summary>
        /// 图标坐标和大小
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                return this.rectangle;
            }
        }
        public List<IGuiNode> Children
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        public bool IsTopLevelWindow
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public List<IGuiNode> FindAll(IGuiNode parent = null, int delay = 1, int time = 3000)
        {
            throw new NotSupportedException();
        }
        public IGuiNode FindRelativeNode(int justValue, int PosedUiNodeType, int direction)
        {
            throw new NotSupportedException();
        }
        public void Focus()
        {
            throw new NotSupportedException();
        }
        public IGuiNode GetChildByIdx(int index)
        {
            throw new NotSupportedException();
        }
        public Point GetClickablePoint()
        {
            throw new NotSupportedException();
        }

        public string GetElementCheck()
        {
            throw new NotSupportedException();
        }
        public string GetElementSelect(int selectType = 1)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Converts the region to screen coordinates by adding the element's origin; positionType
        /// does not affect the result. For example, an element at (300,200) with a region at
        /// (10,20,100,40) gives (310,220,100,40).
        /// </summary>
        public Rectangle GetRegion(int positionType)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X;
            var recY = initY + this.BoundingRectangle.Y;
            return new Rectangle(recX, recY, this.BoundingRectangle.Width, this.BoundingRectangle.Height);
        }
        public string GetText()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Captures the whole element and sends the region's four corners, in element-relative
        /// coordinates, clockwise from the top-left. For example, (10,20,100,40) gives [10,20],
        /// [110,20], [110,60], [10,60]. The text is returned only when the status is "success", and
        /// every failure, including a non-200 status, ends in an empty string.
        /// </summary>
        public string GetText(string cvServer)
        {
            try
            {
                // 截图
                string img = ImageHelper.Bitmap2Base64(this.automationElement.Capture());

                // 发送请求给图片识别组件
                HttpItem item = new HttpItem();
                item.URL = cvServer;
                item.Method = "POST";

                PayloadGetText payload = new PayloadGetText { image = img, points = new List<List<int>>() };

                List<int> item1 = new List<int>();
                item1.Add(BoundingRectangle.X);
                item1.Add(BoundingRectangle.Y);

                List<int> item2 = new List<int>();
                item2.Add(BoundingRectangle.X + BoundingRectangle.Width);
                item2.Add(BoundingRectangle.Y);

                List<int> item3 = new List<int>();
                item3.Add(BoundingRectangle.X + BoundingRectangle.Width);
                item3.Add(BoundingRectangle.Y + BoundingRectangle.Height);

                List<int> item4 = new List<int>();
                item4.Add(BoundingRectangle.X);
                item4.Add(BoundingRectangle.Y + BoundingRectangle.Height);

                payload.points.Add(item1);
                payload.points.Add(item2);
                payload.points.Add(item3);
                payload.points.Add(item4);

                string paramData = JsonHelper.JsonByNewtonJson(payload);
                item.Postdata = paramData;
                HttpResult response = new HttpHelper().GetHtml(item);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new ElementException(eErrorMessageType.CV_GetText_Error);
                }

                var serverResult = JsonHelper.JsonDesByNewtonJson<CVMessage>(response.Html);
                string text = string.Empty;
                if (serverResult != null && serverResult.status == "success")
                {
                    text = serverResult.result.ToString();
                }

                return text;
            }
            catch (Exception ex)
            {
                new ElementException(eErrorMessageType.CV_GetText_Error_NoComponent, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Clicks the region's centre, using integer halves, plus the offset. For example, an
        /// element at (300,200), a region (10,20,100,41) and offset (5,0) give x=300+10+50+5=365
        /// and y=200+20+20=240; clickParams does not affect the result.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2 + offsetX;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2 + offsetY;

            Mouse.Position = new Point(recX, recY);
            Mouse.LeftClick();
        }

        /// <summary>
        /// Only moves the pointer, using the same centre formula as MouseClick; the offsets come
        /// from clickParams and default to zero when it is null.
        /// </summary>
        public void MouseHover(UiElementHoverParams clickParams = null)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            int offsetX = 0, offsetY = 0;
            if (clickParams != null)
            {
                offsetX = clickParams.offsetX;
                offsetY = clickParams.offsetY;
            }
            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2 + offsetX;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2 + offsetY;

            Mouse.Position = new Point(recX, recY);
        }

        /// <summary>
        /// Same centre and offset calculation as MouseClick, followed by a left double click.
        /// </summary>
        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2 + offsetX;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2 + offsetY;

            Mouse.Position = new Point(recX, recY);
            Mouse.LeftDoubleClick();
        }

        /// <summary>
        /// Same centre and offset calculation as MouseClick, followed by a right click.
        /// </summary>
        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2 + offsetX;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2 + offsetY;

            Mouse.Position = new Point(recX, recY);
            Mouse.RightClick();
        }

        /// <summary>
        /// Same centre and offset calculation as MouseClick, followed by a right double click.
        /// </summary>
        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2 + offsetX;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2 + offsetY;

            Mouse.Position = new Point(recX, recY);
            Mouse.RightDoubleClick();
        }

        public void SetElementCheck(int check)
        {
            throw new NotSupportedException();
        }

        public void SetElementSelect(int selectType, string setValue)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the first enabled item with a null Selector as the window description, matches it
        /// from the desktop, keeps the first match and forces that window into view when a native
        /// handle is available. With no match, automationElement keeps its previous value, which is
        /// null for a freshly parsed node.
        /// </summary>
        private void GetParent()
        {
            WindowsSelectorItem windowsSelectorItem = new WindowsSelectorItem(this.Where(s => s.Enabled && s.Selector == null).ToList<SelectorItem>()[0]);
            var foundElement = windowsSelectorItem.Matches(UIAAutomation.GetDesktop(), true, true).FirstOrDefault();
            if (foundElement != null)
            {
                this.automationElement = foundElement;
                if (foundElement.Properties.NativeWindowHandle.IsSupported)
                {
                    UiCommon.ForceShow(foundElement.Properties.NativeWindowHandle);
                }
            }
        }

        /// <summary>
        /// Repeats GetParent's window lookup on demand, refreshing automationElement and bringing
        /// the window forward again.
        /// </summary>
        public void SetForeground()
        {
            WindowsSelectorItem windowsSelectorItem = new WindowsSelectorItem(this.Where(s => s.Enabled && s.Selector == null).ToList<SelectorItem>()[0]);
            var foundElement = windowsSelectorItem.Matches(UIAAutomation.GetDesktop(), true, true).FirstOrDefault();
            if (foundElement != null)
            {
                this.automationElement = foundElement;
                if (foundElement.Properties.NativeWindowHandle.IsSupported)
                {
                    UiCommon.ForceShow(foundElement.Properties.NativeWindowHandle);
                }
            }
        }
        /// <summary>
        /// Clicks the region's centre, clears its contents when isReplace is 0 (replace), then
        /// types; any other isReplace keeps the text.
        /// </summary>
        public void SetText(string text, int isReplace, bool isSimulate)
        {
            var initX = automationElement.BoundingRectangle.X;
            var initY = automationElement.BoundingRectangle.Y;

            var recX = initX + this.BoundingRectangle.X + this.BoundingRectangle.Width / 2;
            var recY = initY + this.BoundingRectangle.Y + this.BoundingRectangle.Height / 2;

            Mouse.Position = new Point(recX, recY);
            Mouse.LeftClick();
            // The short pause lets the click take focus before the keystrokes arrive.
            Thread.Sleep(10);

            if (isReplace == 0)
            {
                // Ctrl stays held while A and then Delete are pressed, selecting all and deleting
                // it. The keys are released in reverse order so no modifier is left down.
                Keyboard.Press(VirtualKeyShort.CONTROL);
                Keyboard.Press(VirtualKeyShort.KEY_A);
                Keyboard.Press(VirtualKeyShort.DELETE);
                Keyboard.Release(VirtualKeyShort.DELETE);
                Keyboard.Release(VirtualKeyShort.KEY_A);
                Keyboard.Release(VirtualKeyShort.CONTROL);
            }
            Keyboard.Type(text);
        }

        public string GetEnableClick()
        {
            throw new NotSupportedException();
        }

        public void SetElementAttribute(string attributeName, string attributeValue)
        {
        }

        public string GetElementAttribute(string attributeName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Whatever path is given, the answer is a JSON object whose status is "failed".
        /// </summary>
        public string FindElementWithPicPath(string strPicPath)
        {
            return "{\"status\":\"failed\"}";
        }

        public string GetElementXpath()
        {
            return "";
        }

        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
        {
            return "";
        }

        public void SetElementMultipleSelect(int startType, string setValue)
        {
        }

        public string GetTableData(string getTableDataContentWithType)
        {
            throw new NotSupportedException();
        }
    }
}
