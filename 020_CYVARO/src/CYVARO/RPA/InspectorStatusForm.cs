/*
 * Shows a small borderless black status panel during element inspection, reporting cursor
 * coordinates and a window description and letting global keys control the highlight overlay. A
 * global key-up hook is installed in the constructor and removed on close. It routes Escape to the
 * overlay's cancel and F2 to a pause/resume toggle that flips isPause, recolors and relabels the
 * CANCEL/START label, and pauses or restarts the overlay. Callers pass cursor positions to
 * MoveFromLocation, which hops the panel between the top-left and bottom-right corners so it does
 * not sit under the cursor, and push text through WindowType. On load, every label's font except
 * the divider line is rescaled from the horizontal screen scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gma.UserActivityMonitor;

using System.Runtime.CompilerServices;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.Core;


namespace CYVARO.RPA
{
    public class InspectorStatusForm : Form
    {
        /// <summary>
        /// Starts false with the label "CANCEL": the inspector is highlighting, so the first F2
        /// pauses it.
        /// </summary>
        bool isPause = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbHWND;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lbLine;
        private System.Windows.Forms.Label lbCoordinate;
        private System.Windows.Forms.Label lbRuntimeParentSname;
        private System.Windows.Forms.Label lbType;
        private System.Windows.Forms.Label lbRuntimeSname;
        private System.Windows.Forms.Label bCancelInspect;

        public bool IsPause
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isPause; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { isPause = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorStatusForm()
        {
            // The controls must exist before the location and coordinate text below are set; the
            // panel starts at the screen's top-left corner and shows the cursor position at
            // creation time.
            InitializeComponent();

            this.Location = new Point(0, 0);

            lbCoordinate.Text = "X=" + Cursor.Position.X + " Y=" + Cursor.Position.Y;


            // Hooking here means the keys work as soon as the form exists, even before it is
            // shown.
            HookKeyboard();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InspectStatusChange()
        {
            // Pausing also forces TopMost so the panel stays visible while the highlight is
            // stopped; resuming leaves TopMost unchanged.
            if (!isPause)
            {
                GuiElement.overlayForm.PauseHighlight();
                isPause = true;
                bCancelInspect.ForeColor = System.Drawing.Color.FromArgb(0, 190, 90);
                bCancelInspect.Text = "START";
                TopMost = true;
            } else
            {
                GuiElement.overlayForm.ReStartHighlight();
                isPause = false;
                bCancelInspect.ForeColor = System.Drawing.Color.FromArgb(238, 66, 3);
                bCancelInspect.Text = "CANCEL";
            }
            
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Hook_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys are read on key-up from the global hook, so they act whichever window has
            // focus; all other keys are ignored.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    GuiElement.overlayForm.KeyCancel();
                    break;
                case Keys.F2:
                    InspectStatusChange();
                    break;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void HookKeyboard()
        {
            // Removing first keeps the handler from being attached twice if HookKeyboard runs
            // again: delegates to the same method on the same instance compare equal, so the
            // removal matches, and removing one that is not attached does nothing.
            UnhookKeyboard();
            HookManager.KeyUp += new KeyEventHandler(Hook_KeyUp);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UnhookKeyboard()
        {
            HookManager.KeyUp -= new KeyEventHandler(Hook_KeyUp);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InspectorStatusForm_Load(object sender, EventArgs e)
        {
            // Converts a 12-unit size through the horizontal scale into points. If
            // GetHorizontalScale returns 96, rate = 12 / 96 * 72 = 9, the designer size; a return
            // of 120 gives 7.2.
            float rate = (12.0f / NativeMethods.GetHorizontalScale()) * 72.0f;
            lbCoordinate.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbHWND.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bCancelInspect.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbRuntimeSname.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbType.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbRuntimeParentSname.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbCoordinate.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Font = new System.Drawing.Font("微软雅黑", rate, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveFromLocation(Point point)
        {
            Size workingSize = new Size(System.Windows.Forms.SystemInformation.WorkingArea.Width, SystemInformation.WorkingArea.Height);
            Size screenSize = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            // Width works out to the working-area width and is not used. Height is the screen
            // height minus the working-area height, the reserved strip such as a taskbar, e.g.
            // 1080 - 1040 = 40.
            Size screenSizeDif = new Size(screenSize.Width - (screenSize.Width - workingSize.Width), screenSize.Height - workingSize.Height);

            Rectangle screenRect = Screen.GetBounds(this);
            // Take a 230x122 panel on a 1920x1080 screen with a 40-pixel strip. A cursor at (100,
            // 50) lies within the panel plus 5 pixels, so the panel moves to (1690, 918). A cursor
            // beyond (1685, 913) sends it back to (0, 0), and anywhere else it stays put.
            if (point.X < this.Width + 5 && point.Y < this.Height + 5)
            {
                int x = screenRect.Width - this.Width;
                int y = screenRect.Height - this.Height - screenSizeDif.Height;
                this.Location = new Point(x, y);
            }
            else if (point.X > screenRect.Width - this.Width - 5 && point.Y > screenRect.Height - this.Height - screenSizeDif.Height - 5)
            {
                this.Location = new Point(0, 0);
            }

            // The coordinate text is refreshed on every call, whether or not the panel moved.
            lbCoordinate.Text = "X=" + point.X.ToString() + " Y=" + point.Y.ToString();
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WindowType(string value)
        {
            try
            {
                // Each update reasserts TopMost, which pausing also sets, so the panel stays above
                // the inspected windows.
                if (!this.TopMost)
                {
                    TopMost = true;
                }

                lbRuntimeParentSname.Text = value;
            }
            catch (Exception e)
            {
                // On any failure the label falls back to its designer prompt, and the exception is
                // logged rather than rethrown.
                lbRuntimeParentSname.Text = "Click Mouse Left Button";
                NLogger.Default.Error(e);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InspectorStatusForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaching on close stops the static HookManager.KeyUp event from calling into, and
            // keeping alive, a closed form.
            UnhookKeyboard();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on Dispose(true) when one exists; the base call
            // always runs so the window handle and child labels are released.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds ten labels with a fixed 9-point font and sizes the panel to 230x122 client pixels
        /// with no border, icon or taskbar entry. It also wires the Load and FormClosed handlers;
        /// Load later replaces those fonts with the scaled size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.lbHWND = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lbLine = new System.Windows.Forms.Label();
            this.lbCoordinate = new System.Windows.Forms.Label();
            this.lbRuntimeParentSname = new System.Windows.Forms.Label();
            this.lbType = new System.Windows.Forms.Label();
            this.lbRuntimeSname = new System.Windows.Forms.Label();
            this.bCancelInspect = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbHWND
            // 
            this.lbHWND.AutoSize = true;
            this.lbHWND.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbHWND.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.lbHWND.Location = new System.Drawing.Point(16, 12);
            this.lbHWND.Name = "lbHWND";
            this.lbHWND.Size = new System.Drawing.Size(56, 17);
            this.lbHWND.TabIndex = 0;
            this.lbHWND.Text = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.label1.Location = new System.Drawing.Point(16, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.label2.Location = new System.Drawing.Point(16, 70);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.label3.Location = new System.Drawing.Point(16, 93);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(21, 17);
            this.label3.TabIndex = 3;
            this.label3.Text = "";
            // 
            // lbLine
            // 
            this.lbLine.BackColor = System.Drawing.Color.FromArgb(30, 38, 44);
            this.lbLine.ForeColor = System.Drawing.Color.White;
            this.lbLine.Location = new System.Drawing.Point(18, 63);
            this.lbLine.Name = "lbLine";
            this.lbLine.Size = new System.Drawing.Size(198, 1);
            this.lbLine.TabIndex = 4;
            // 
            // lbCoordinate
            // 
            this.lbCoordinate.AutoSize = true;
            this.lbCoordinate.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCoordinate.ForeColor = System.Drawing.Color.FromArgb(195, 195, 195);
            this.lbCoordinate.Location = new System.Drawing.Point(128, 12);
            this.lbCoordinate.Name = "lbCoordinate";
            this.lbCoordinate.Size = new System.Drawing.Size(37, 17);
            this.lbCoordinate.TabIndex = 6;
            this.lbCoordinate.Text = "";
            // 
            // lbRuntimeParentSname
            // 
            this.lbRuntimeParentSname.AutoSize = true;
            this.lbRuntimeParentSname.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbRuntimeParentSname.ForeColor = System.Drawing.Color.FromArgb(195, 195, 195);
            this.lbRuntimeParentSname.Location = new System.Drawing.Point(99, 35);
            this.lbRuntimeParentSname.Name = "lbRuntimeParentSname";
            this.lbRuntimeParentSname.Size = new System.Drawing.Size(55, 17);
            this.lbRuntimeParentSname.TabIndex = 10;
            this.lbRuntimeParentSname.Text = "Click Mouse Left Button";
            // 
            // lbType
            // 
            this.lbType.AutoSize = true;
            this.lbType.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbType.ForeColor = System.Drawing.Color.FromArgb(195, 195, 195);
            this.lbType.Location = new System.Drawing.Point(99, 12);
            this.lbType.Name = "lbType";
            this.lbType.Size = new System.Drawing.Size(26, 17);
            this.lbType.TabIndex = 11;
            this.lbType.Text = "";
            // 
            // lbRuntimeSname
            // 
            this.lbRuntimeSname.AutoSize = true;
            this.lbRuntimeSname.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbRuntimeSname.ForeColor = System.Drawing.Color.FromArgb(195, 195, 195);
            this.lbRuntimeSname.Location = new System.Drawing.Point(99, 70);
            this.lbRuntimeSname.Name = "lbRuntimeSname";
            this.lbRuntimeSname.Size = new System.Drawing.Size(56, 17);
            this.lbRuntimeSname.TabIndex = 12;
            this.lbRuntimeSname.Text = "";
            // 
            // bCancelInspect
            // 
            this.bCancelInspect.AutoSize = true;
            this.bCancelInspect.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCancelInspect.ForeColor = System.Drawing.Color.FromArgb(238, 66, 3);
            this.bCancelInspect.Location = new System.Drawing.Point(99, 93);
            this.bCancelInspect.Name = "bCancelInspect";
            this.bCancelInspect.Size = new System.Drawing.Size(56, 17);
            this.bCancelInspect.TabIndex = 13;
            this.bCancelInspect.Text = "CANCEL";
            // 
            // InspectorStatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(230, 122);
            this.Controls.Add(this.bCancelInspect);
            this.Controls.Add(this.lbRuntimeSname);
            this.Controls.Add(this.lbType);
            this.Controls.Add(this.lbRuntimeParentSname);
            this.Controls.Add(this.lbCoordinate);
            this.Controls.Add(this.lbLine);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbHWND);
            this.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "InspectorStatusForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "InspectorStatusForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.InspectorStatusForm_FormClosed);
            this.Load += new System.EventHandler(this.InspectorStatusForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
