/*
 * Lets the user drag out a rectangle on a dimmed full-screen copy of a captured bitmap and saves
 * that part as an image file. Mouse down, move and up record the corners and draw a crosshair and
 * the bright selection live. Releasing opens a one-item menu whose Save handler crops the undimmed
 * bitmap and sets DialogResult to OK. A global key-up hook, added in the constructor, sets Cancel
 * on Escape, and both exits remove the hook first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CYVARO.RPA.CV
{
    public class CVScreenWnd : Form
    {
        /// <summary>
        /// Undimmed source image; the crop and the bright inside of the selection are copied from
        /// it.
        /// </summary>
        private Bitmap cutBipmap;
        /// <summary>
        /// Dimmed copy used as the background and to repaint strips the moving crosshair leaves
        /// behind.
        /// </summary>
        private Bitmap bitmap;
        private bool _KeyHook = true;
        /// <summary>
        /// Mouse position from the previous move event, which tells the next move which strips to
        /// repaint.
        /// </summary>
        private int lineX;
        private int lineY;
        private int cutX;
        private int cutY;
        private int CmoveX;
        private int CmoveY;
        private bool _MouseDown = false;
        /// <summary>
        /// Stays true after a release so moves stop drawing until the next press resets it.
        /// </summary>
        private bool _MouseUp = false;
        public string FilePath;
        public Point startPoint;
        public Point endPoint;
        private IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        public CVScreenWnd(Bitmap bitmap, string savePath = null)
        {
            InitializeComponent();
            FilePath = savePath;
            this.cutBipmap = bitmap;
            // The dimmed copy is sized to the primary screen, and black at alpha 100 over the
            // image gives the darkened look the unselected area keeps.
            this.bitmap = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            Graphics g = Graphics.FromImage(this.bitmap);
            g.DrawImage(bitmap, 0, 0);
            g.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(100, 0, 0, 0)), new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
            this.BackgroundImage = this.bitmap;
            HookKeyEvents();
            this.TopMost = true;

        }
        public CVScreenWnd(Rectangle location, Bitmap bitmap, string savepath = null) : this(bitmap, savepath)
        {
            // Replaces the Maximized state set in InitializeComponent so the given rectangle sets
            // size and position.
            this.WindowState = FormWindowState.Normal;
            this.Width = location.Width;
            this.Height = location.Height;
            this.Location = new Point(location.X, location.Y);

        }
        /// <summary>
        /// 注册用于撤销全局键盘钩子
        /// </summary>
        internal void HookKeyEvents()
        {
            // Removing first keeps repeated calls from adding the handler twice.
            UnhookKeyEvents();
            Gma.UserActivityMonitor.HookManager.KeyUp += keyboardHookProc;
        }
        internal void UnhookKeyEvents()
        {
            Gma.UserActivityMonitor.HookManager.KeyUp -= keyboardHookProc;
        }
        private void keyboardHookProc(object e, System.Windows.Forms.KeyEventArgs m)
        {
            if (m.KeyCode == Keys.Escape)
            {
                UnhookKeyEvents();
                // On a form shown with ShowDialog, setting DialogResult closes it and returns
                // Cancel to the caller.
                this.DialogResult = DialogResult.Cancel;
            }
        }
        private void CutScreenWnd_MouseDown(object e, MouseEventArgs m)
        {
            cutX = m.X;
            cutY = m.Y;
            _MouseDown = true;
            _MouseUp = false;
            this.startPoint = new Point(cutX, cutY);
        }


        private void CutScreenWnd_MouseUp(object e, MouseEventArgs m)
        {
            _MouseDown = false;
            _MouseUp = true;
            CmoveX = m.X;
            CmoveY = m.Y;
            this.endPoint = new Point(CmoveX, CmoveY);
            // The menu needs screen coordinates, while the event gives client coordinates.
            Point p = this.PointToScreen(m.Location);
            contextMenuStrip1.Show(p);
        }
        private void CutScreenWnd_MouseMove(object e, MouseEventArgs m)
        {


            if (!_MouseUp)
            {
                Graphics g = this.CreateGraphics();
                // Repaints from the dimmed bitmap the vertical and horizontal strips between the
                // previous and current position, widened by 2 pixels for the 2-pixel pen, which
                // erases the old lines.
                g.DrawImage(bitmap, lineX < m.X ? lineX - 2 : m.X + 2, 0, new Rectangle(lineX < m.X ? lineX - 2 : m.X + 2, 0, Math.Abs(m.X - lineX), Screen.PrimaryScreen.Bounds.Height), GraphicsUnit.Pixel);
                g.DrawImage(bitmap, 0, lineY < m.Y ? lineY - 2 : m.Y + 2, new Rectangle(0, lineY < m.Y ? lineY - 2 : m.Y + 2, Screen.PrimaryScreen.Bounds.Width, Math.Abs(m.Y - lineY)), GraphicsUnit.Pixel);

                if (!_MouseDown)
                {
                    g.DrawLine(new Pen(System.Drawing.Color.FromArgb(126, 167, 255), 2), m.X, 0, m.X, Screen.PrimaryScreen.Bounds.Height);
                    g.DrawLine(new Pen(System.Drawing.Color.FromArgb(126, 167, 255), 2), 0, m.Y, Screen.PrimaryScreen.Bounds.Width, m.Y);
                }
                else
                {

                    // Copies the matching region of the undimmed bitmap so the selection shows
                    // bright over the dimmed background.
                    g.DrawImage(cutBipmap, cutX, cutY, new Rectangle(cutX, cutY, m.X - cutX, m.Y - cutY), GraphicsUnit.Pixel);

                    // Taking the smaller corner lets a drag up or left draw too.
                    g.DrawRectangle(new Pen(System.Drawing.Color.FromArgb(126, 167, 255), 2), new Rectangle(cutX < m.X ? cutX : m.X, cutY < m.Y ? cutY : m.Y, Math.Abs(m.X - cutX), Math.Abs(m.Y - cutY)));
                }


                lineX = m.X;
                lineY = m.Y;

            }
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            if (!string.IsNullOrEmpty(FilePath))
            {
                path = FilePath;
            }
            else
            {
                // Without a path, a unique file name is built in the working directory and kept in
                // FilePath, which the capture flows read after the dialog closes.
                path = FilePath = $@"CYNEVIO_Monitor_{Guid.NewGuid().ToString()}.png";
            }
            // A zero width or height, such as a click without dragging, saves the whole undimmed
            // bitmap instead of a crop.
            if (cutX == CmoveX || cutY == CmoveY)
            {
                cutBipmap.Save(path);
            }
            else
            {

                // Crops the normalized rectangle; for example cutX 300 and CmoveX 100 give width
                // 200 read from source x 100.
                Bitmap images = new Bitmap(Math.Abs(cutX - CmoveX), Math.Abs(cutY - CmoveY));

                Graphics g = Graphics.FromImage(images);
                g.DrawImage(cutBipmap, 0, 0, new Rectangle(cutX < CmoveX ? cutX : CmoveX,
                    cutY < CmoveY ? cutY : CmoveY, Math.Abs(cutX - CmoveX), Math.Abs(cutY - CmoveY)), GraphicsUnit.Pixel);
                images.Save(path);
            }
            this.UnhookKeyEvents();
            this.DialogResult = DialogResult.OK;


        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(181, 48);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem1.Text = "Save";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // CVScreenWnd
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "CVScreenWnd";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "CVScreenWnd";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CutScreenWnd_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CutScreenWnd_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CutScreenWnd_MouseUp);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
