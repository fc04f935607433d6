/*
 * Shows a borderless, half-transparent, topmost overlay over a screen region and lets the user
 * pick a point in it. StartTracking stores the region, hooks global mouse-up and key-up events and
 * starts a shared 100 ms timer. Each tick shows the cursor offset from the region's origin in a
 * label that follows the cursor. A left mouse-up records the last ticked point in CursorResult and
 * sets DialogResult to OK, while a right mouse-up or Escape sets Cancel. StartTracking must run
 * before the form loads, because the Load handler sizes the form from the stored region.
 */
namespace CYVARO.RPA
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Windows.Threading;
    using System.ComponentModel;
    using Gma.UserActivityMonitor;
    public class CursorPositionForm : Form
    {
        public const int WS_EX_TOOLWINDOW = 0x00000080;

        public const int WS_EX_NOACTIVATE = 0x08000000;

        public const int WS_EX_LAYERED = 0x00080000;

        public const int WS_EX_TRANSPARENT = 0x00000020;

        /// <summary>
        /// Static, so every instance shares one timer; StartTracking removes b_Tick before adding
        /// it, so repeated calls do not stack handlers.
        /// </summary>
        private static DispatcherTimer timer = new DispatcherTimer();

        bool clickThrough;

        private Label labScreenRule;

        private Point point0;

        private bool bDoSelect;

        private string exError;

        private bool isDraw;

        private Point curPoint;

        private Point curPointResult;

        private int _screenNumber;

        private Rectangle _screenRule;

        private System.ComponentModel.IContainer components;

        private bool IsClickThrough
        {
            get
            {
                return clickThrough;
            }
            set
            {
                clickThrough = value;
            }
        }

        public CursorPositionForm()
        {
            InitializeComponent();
            TopMost = true;
            labScreenRule = new System.Windows.Forms.Label();
            labScreenRule.AutoSize = true;
            labScreenRule.ForeColor = System.Drawing.Color.White;
            labScreenRule.BackColor = System.Drawing.Color.Black;
            labScreenRule.Font = new Font(Resources2.StringTable.GetString(140), 8, FontStyle.Regular);
            this.Controls.Add(labScreenRule);
            // Fits the form to _screenRule; if StartTracking has not run yet, the rectangle is
            // empty and the form gets zero size at the origin.
            this.Load += (sender, e) =>
            {
                this.Width = _screenRule.Width;
                this.Height = _screenRule.Height;
                point0 = _screenRule.Location;
                this.Location = point0;
            };
            TopMost = true;
        }

        public bool HasDoSelect
        {
            get
            {
                return bDoSelect;
            }

            private set
            {
                bDoSelect = value;
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Keeps the overlay out of the Alt+Tab list and stops it taking focus from the
                // window being targeted.
                cp.ExStyle |= WS_EX_TOOLWINDOW;
                cp.ExStyle |= WS_EX_NOACTIVATE;
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // After the first tick sets IsClickThrough, this message is answered with -1 and never
            // reaches the base handler.
            if (IsClickThrough && m.Msg == 0x84)
            {
                m.Result = (IntPtr)(-1);
                return;
            }
            base.WndProc(ref m);
        }

        public string ExceptionError
        {
            get
            {
                return exError;
            }

            set
            {
                exError = value;
            }
        }

        public Point CursorResult
        {
            get
            {
                return curPointResult;
            }

            private set
            {
                curPointResult = value;
            }
        }

        internal void StartTracking(int screenNumber, Rectangle screenRule)
        {
            _screenNumber = screenNumber;
            // Clearing isDraw means mouse-ups that arrive before a tick has completed are ignored.
            HasDoSelect = false;
            isDraw = false;
            _screenRule = screenRule;

            HookInputEvents();

            timer.Tick -= b_Tick;
            timer.Tick += b_Tick;
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }

        internal void StopTracking()
        {
            UnhookInputEvents();
            timer.Stop();
            timer.Tick -= b_Tick;
        }

        void b_Tick(object sender, EventArgs e)
        {
            if (HasDoSelect)
            {
                return;
            }
            try
            {
                IsClickThrough = true;
                var position = Cursor.Position;

                // The offset is relative to the region's origin, for example a region at (1920,0)
                // and the cursor at (2000,50) shows 80 and 50.
                labScreenRule.Text = string.Format(Resources2.StringTable.GetString(152), position.X - point0.X, position.Y - point0.Y);

                var p = this.PointToClient(position);

                // curPoint is updated even when the cursor is outside the region. The return below
                // then skips setting isDraw for that tick.
                curPoint = p;
                if (p.X > _screenRule.Width || p.X < 0 || p.Y < 0 || p.Y > _screenRule.Height)
                {
                    return;
                }

                // The label normally sits 5 px right of the cursor and one label height below it.
                // For example, a 60x15 label, an 800x600 region and p=(780,100) give p1x=845>800,
                // so x flips to 780-5-60=715 and y stays 115.
                int p1x = p.X + 5 + labScreenRule.Width;
                int p1y = p.Y + 5 + labScreenRule.Height;
                int point2x = p.X + 5;
                int point2y = p.Y + labScreenRule.Height;
                if (p1x > _screenRule.Width)
                {
                    point2x = p.X - 5 - labScreenRule.Width;
                }

                if (p1y > _screenRule.Height)
                {
                    point2y = p.Y - labScreenRule.Height;
                }

                labScreenRule.Location = new Point(point2x, point2y);
            }
            catch (Exception ex)
            {
                // A failing tick logs the error, keeps its message for callers and ends tracking.
                // isDraw is still set afterwards.
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(ex);
                ExceptionError = ex.Message;
                StopTracking();
            }
            isDraw = true;
        }

        internal void HookInputEvents()
        {
            // Unhooking first keeps each handler subscribed at most once.
            UnhookInputEvents();
            HookManager.MouseUp += onMouseUp;
            HookManager.KeyUp += onKeyUp;
        }

        internal void UnhookInputEvents()
        {
            HookManager.MouseUp -= onMouseUp;
            HookManager.KeyUp -= onKeyUp;
        }

        private void onKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CancelSelection();
            }
        }

        void onMouseUp(object sender, MouseEventArgs e)
        {
            // isDraw stays false until a tick has run with the cursor inside the region.
            if (!isDraw)
            {
                return;
            }
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // Stores the client-space point from the last tick, not the mouse-up location,
                    // so it can lag by up to one 100 ms interval.
                    CursorResult = curPoint;
                    DialogResult = DialogResult.OK;
                    StopTracking();
                    break;

                case MouseButtons.Right:
                    CancelSelection();
                    break;
            }
        }

        private void CancelSelection()
        {
            // Runs the cancel on a worker task that marshals back through Invoke. Any exception
            // from Invoke, such as on a closed form, is swallowed.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.Invoke((Action)(() =>
                    {
                        StopTracking();
                        DialogResult = DialogResult.Cancel;
                    }));
                }
                catch
                {
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The timer outlives the form, so the handler is detached here as well to stop ticks
            // reaching a disposed instance.
            timer.Tick -= b_Tick;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a borderless, half-opacity, light-blue form hidden from the taskbar. Its
        /// design-time size is replaced on Load.
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8.0F, 15.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(126)))), ((int)(((byte)(167)))), ((int)(((byte)(255)))));
            this.ClientSize = new System.Drawing.Size(711, 375);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = Resources2.StringTable.GetString(182);
            this.Opacity = 0.5D;
            this.ShowInTaskbar = false;
            this.Text = Resources2.StringTable.GetString(182);
            this.ResumeLayout(false);
        }
    }
}
