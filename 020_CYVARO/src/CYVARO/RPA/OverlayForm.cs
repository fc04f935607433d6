using System;
using System.Drawing;
using System.Windows.Forms;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Windows;
using FlaUI.Core.AutomationElements;
using Gma.UserActivityMonitor;
using ImageNode = RpaGuiAutomation.AutomationGuiNode;

namespace CYVARO.RPA
{
    /// <summary>
    /// GuiElement's overlay: a borderless top-most box laid over the highlighted rectangle. As the
    /// inspector it follows the element under the mouse (clicks pass through it to the global
    /// hook): a left click picks, a right click or Escape cancels, F2 (InspectorStatusForm) pauses.
    /// The outcome is left in ExceptionError, FindError or IsPause, or given to GuiElement.OnSelected.
    /// </summary>
    public class OverlayForm : Form
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private bool inspecting;
        private bool paused;
        private string filePath;
        private bool isCVCapture;
        private string cvServer;
        private IGuiNode current;
        private ImageNode cvWindow;

        public OverlayForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.Red;
            TopMost = true;
            Bounds = Rectangle.Empty;
            timer.Tick += (sender, e) => Track();
        }

        /// <summary>The inspector's status panel (coordinates, F2 pause).</summary>
        public InspectorStatusForm inspectorStatus { get; private set; }

        /// <summary>The error that ended the last inspection.</summary>
        public string ExceptionError { get; private set; }

        /// <summary>Set when the click found no element.</summary>
        public string FindError { get; private set; }

        /// <summary>Set when the inspection was closed while paused.</summary>
        public string IsPause { get; private set; }

        public void Highlight(Rectangle rect)
        {
            Bounds = rect;
        }

        public void StartInspect(string filepath, bool isCV, string server, int inspectStatus)
        {
            ExceptionError = FindError = IsPause = null;
            filePath = filepath;
            isCVCapture = isCV;
            cvServer = server;
            current = null;
            cvWindow = null;
            paused = false;
            inspecting = true;
            Opacity = 0.5D;
            Highlight(Rectangle.Empty);
            inspectorStatus = new InspectorStatusForm();
        }

        /// <summary>The name of the process whose window is under the mouse.</summary>
        public string GetProcessName()
        {
            return UiCommon.GetProcessName(UiCommon.GetRootWindow(Cursor.Position));
        }

        public void PauseHighlight()
        {
            paused = true;
            Highlight(Rectangle.Empty);
        }

        public void ReStartHighlight()
        {
            paused = false;
        }

        public void KeyCancel()
        {
            if (paused)
            {
                IsPause = "拾取已暂停";
            }
            else
            {
                GuiElement.OnCanceled?.Invoke();
            }
            EndInspect();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (inspecting)
            {
                HookManager.MouseUp += OnMouseUp;
                timer.Start();
            }
        }

        /// <summary>
        /// A highlight is shown while its caller waits (SDK.Highlighting sleeps between flashes),
        /// so the box paints itself as it appears instead of waiting for a message loop.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value && !Modal)
            {
                Application.DoEvents();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // WM_NCHITTEST answered HTTRANSPARENT: while inspecting, the mouse reaches the window below.
            if (inspecting && m.Msg == 0x84)
            {
                m.Result = (IntPtr)(-1);
                return;
            }
            base.WndProc(ref m);
        }

        private void Track()
        {
            if (paused)
            {
                return;
            }
            try
            {
                Point point = Cursor.Position;
                IGuiNode node;
                AutomationElement window = UIANode.UIAAutomation.FromHandle(UiCommon.GetRootWindow(point));
                if (isCVCapture)
                {
                    if (cvWindow == null || !cvWindow.automationElement.Equals(window))
                    {
                        cvWindow = new ImageNode(window) { Url = cvServer };
                        cvWindow.rectangle = window.BoundingRectangle;
                        cvWindow.DoWithWaitingWindow(cvWindow.CaptureScreenShot());
                    }
                    ImageNode.FindCVObjByPoint(point, cvWindow, out node);
                    current = node ?? cvWindow;
                }
                else
                {
                    UIANode.InspectNode(point, window, out node);
                    current = node;
                }
                inspectorStatus?.MoveFromLocation(point);
                inspectorStatus?.WindowType(isCVCapture ? "image" : "uia");
                Highlight(current == null ? Rectangle.Empty : current.GetRegion(3));
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                ExceptionError = ex.Message;
                EndInspect();
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                KeyCancel();
                return;
            }
            if (e.Button != MouseButtons.Left || paused)
            {
                return;
            }
            try
            {
                if (current == null)
                {
                    FindError = "未找到元素";
                }
                else
                {
                    Rectangle region = current.GetRegion(3);
                    GuiElement element = new GuiElement(current, GuiElement.WithKind(isCVCapture ? "image" : "uia", current.NodeSelector));
                    element.rpaBitmap = GuiElement.GetSreenShot(region);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        element.rpaBitmap.Save(filePath);
                        element.Bitmappath = filePath;
                    }
                    GuiElement.OnSelected?.Invoke(element);
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                ExceptionError = ex.Message;
            }
            EndInspect();
        }

        private void EndInspect()
        {
            timer.Stop();
            HookManager.MouseUp -= OnMouseUp;
            inspectorStatus?.UnhookKeyboard();
            inspecting = false;
            Highlight(Rectangle.Empty);
            if (Modal)
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                Hide();
            }
        }
    }
}
