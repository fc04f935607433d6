using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Windows;
using Newtonsoft.Json.Linq;
using ImageNode = RpaGuiAutomation.AutomationGuiNode;
using WebNode = UiAutomation.Nodes.AutomationGuiNode;
using InternetExplorerAutomation;

namespace CYVARO.RPA
{
    /// <summary>
    /// The element the SDK acts on. A selector is a JSON array whose first step names the kind of
    /// element, <c>{"type":"uia"}</c> (uia, uia2, java, sap, image, chrome, ie); the steps after it
    /// are the path of that kind's node. FromSelector hands the path to that node's lookup, and each
    /// instance member hands its call to the node found (NativeElement). The statics drive the
    /// overlay window the inspector and the highlights show.
    /// </summary>
    public partial class GuiElement
    {
        private static OverlayForm overlay;

        /// <summary>The overlay window (highlight box, element inspector), made again once closed.</summary>
        public static OverlayForm overlayForm => overlay == null || overlay.IsDisposed ? (overlay = new OverlayForm()) : overlay;

        /// <summary>多屏休眠的设置: whether the overlay takes all screens.</summary>
        public static bool occupyScreen;

        /// <summary>Called with the element the inspector picked.</summary>
        public static Action<GuiElement> OnSelected;

        /// <summary>Called when the inspector is cancelled (Escape or a right click).</summary>
        public static Action OnCanceled;

        public GuiElement(IGuiNode node, string selector)
        {
            NativeElement = node;
            Selector = selector;
        }

        /// <summary>The node that answers for this element.</summary>
        public IGuiNode NativeElement { get; }

        /// <summary>The element's selector, its kind step first.</summary>
        public string Selector { get; }

        /// <summary>The image of the element the inspector saved (CV capture), or null.</summary>
        public string Bitmappath { get; set; }

        /// <summary>The element's image when it was picked.</summary>
        public Bitmap rpaBitmap { get; set; }

        public Rectangle BoundingRectangle => NativeElement.BoundingRectangle;

        /// <summary>
        /// Splits the kind step off the selector: firstSelector gets its "type" ("" when the first
        /// step names none, or the text is no JSON array) and selector keeps the steps after it.
        /// </summary>
        public static void ParseSelector(ref string selector, out string firstSelector)
        {
            firstSelector = string.Empty;
            try
            {
                JArray steps = JArray.Parse(selector);
                if (steps.Count > 0 && steps[0] is JObject first && first["type"] != null)
                {
                    firstSelector = first.Value<string>("type") ?? string.Empty;
                    steps.RemoveAt(0);
                    selector = steps.ToString();
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }
        }

        /// <summary>
        /// Finds the element the path names with the node of its kind; null when the node finds
        /// nothing or the kind is none the SDK knows. findOnce makes one pass (UIANode), cvUrl is
        /// the vision service an image node asks.
        /// </summary>
        public static GuiElement FromSelector(string selector, string type, bool findOnce, string cvUrl)
        {
            IGuiNode node = null;
            switch (type.ToLower())
            {
                case "uia":
                case "uia2":
                    Configurations.UIAMode = type.ToLower() == "uia2" ? UIAModeType.UIA2 : default(UIAModeType);
                    node = UIANode.GetElementFromSelector(selector, findOnce);
                    break;
                case "image":
                    node = ImageNode.ConstructCVNode(selector, cvUrl);
                    break;
                case "chrome":
                    node = WebNode.FindNode(selector, findOnce);
                    break;
                case "ie":
                    node = BrowserElementNode.FindNode(selector);
                    break;
                case "java":
                    FindJavaNode(selector, ref node);
                    break;
                case "sap":
                    FindSapNode(selector, ref node);
                    break;
            }
            if (node == null)
            {
                return null;
            }
            return new GuiElement(node, WithKind(type, selector));
        }

        /// <summary>The selector of a node's path with the kind step put back in front.</summary>
        internal static string WithKind(string type, string nodeSelector)
        {
            JArray steps = JArray.Parse(nodeSelector);
            steps.Insert(0, new JObject { ["type"] = type });
            return steps.ToString();
        }

        /// <summary>JavaNode's lookup (GuiElement.Java.cs, built with JavaNode).</summary>
        static partial void FindJavaNode(string selector, ref IGuiNode node);

        /// <summary>The SAP node's lookup (GuiElement.Sap.cs, built with SapGuiNode).</summary>
        static partial void FindSapNode(string selector, ref IGuiNode node);

        /// <summary>
        /// Prepares the inspector: the overlay follows the element under the mouse (a CV capture:
        /// the recognised item of the window under it) until a left click picks it (OnSelected)
        /// or Escape or a right click cancels (OnCanceled). ShowDialog then runs it.
        /// </summary>
        public static void StartElementHighlight(string filepath, bool isCVCapture, string cvServer, int inspectStatus)
        {
            overlayForm.StartInspect(filepath, isCVCapture, cvServer, inspectStatus);
        }

        /// <summary>The inspector for a CV region: it picks a window, whose image CaptureByRegion then crops.</summary>
        public static void StartCVRegionHighlight(string filepath)
        {
            overlayForm.StartInspect(filepath, true, null, 0);
        }

        /// <summary>Runs the inspector and answers with the picked element's selector ("" when cancelled).</summary>
        public static string Inspector()
        {
            string selector = string.Empty;
            Action<GuiElement> selected = OnSelected;
            Action canceled = OnCanceled;
            OnSelected = element => selector = element.Selector;
            OnCanceled = null;
            try
            {
                StartElementHighlight(null, false, null, 0);
                overlayForm.ShowDialog();
            }
            finally
            {
                OnSelected = selected;
                OnCanceled = canceled;
            }
            return selector;
        }

        /// <summary>Puts the overlay's highlight box on rect (an empty rect takes it away).</summary>
        public static void Highlighting(Rectangle rect)
        {
            overlayForm.Highlight(rect);
        }

        /// <summary>The screen's image inside rect.</summary>
        public static Bitmap GetSreenShot(Rectangle rect)
        {
            Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size);
            }
            return bitmap;
        }

        /// <summary>The image of every screen together (the virtual screen), for a CV region drawn anywhere.</summary>
        public static Bitmap zintersectPoint()
        {
            return GetSreenShot(SystemInformation.VirtualScreen);
        }

        public Rectangle GetRegion(int positionType) => NativeElement.GetRegion(positionType);

        /// <summary>Saves the screen inside rect to path (PNG).</summary>
        public void Screenshot(Rectangle rect, string path)
        {
            using (Bitmap bitmap = GetSreenShot(rect))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>Saves the element's own region (position type 3) to path.</summary>
        public void CaptureInformativeScreenshotToFile(string path)
        {
            Screenshot(GetRegion(3), path);
        }

        public void MouseHover(UiElementHoverParams hoverParams) => NativeElement.MouseHover(hoverParams);

        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseClick(offsetX, offsetY, clickParams);

        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseRightClick(offsetX, offsetY, clickParams);

        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseConterClick(offsetX, offsetY, clickParams);

        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseDoubleClick(offsetX, offsetY, clickParams);

        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseRightDoubleClick(offsetX, offsetY, clickParams);

        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams) => NativeElement.MouseConterDoubleClick(offsetX, offsetY, clickParams);

        public void SetText(string text, int isReplace, bool isSimulate) => NativeElement.SetText(text, isReplace, isSimulate);

        public string GetText() => NativeElement.GetText();

        public string GetEnableClick() => NativeElement.GetEnableClick();

        public string GetElementSelect(int selectType) => NativeElement.GetElementSelect(selectType);

        public void SetElementSelect(int selectType, string setValue) => NativeElement.SetElementSelect(selectType, setValue);

        public void SetElementMultipleSelect(int selectType, string setValue) => NativeElement.SetElementMultipleSelect(selectType, setValue);

        public string GetElementCheck() => NativeElement.GetElementCheck();

        public void SetElementCheck(int check) => NativeElement.SetElementCheck(check);

        public string FindElementWithPicPath(string strPicPath) => NativeElement.FindElementWithPicPath(strPicPath);

        public string GetSubElements() => NativeElement.GetSubElements();

        public string FindRelativeElementsInfo(string strSelector, ref JArray context) => NativeElement.FindRelativeElementsInfo(strSelector, ref context);

        public void SetAttribute(string name, string value) => NativeElement.SetElementAttribute(name, value);

        public string GetAttribute(string name) => NativeElement.GetElementAttribute(name);
    }
}
