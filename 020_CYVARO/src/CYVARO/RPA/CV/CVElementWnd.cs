/*
 * Shows an image file in a maximized window with each text region from a CVObjs result outlined
 * and numbered on it. The constructor loads the file, has DrawImage mark a copy, save it and set
 * it as the zoomed background, then adds five colored panels to the form. One static
 * DispatcherTimer is shared by all instances: each window hooks its handler on creation and
 * unhooks it on closing.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;

namespace CYVARO.RPA.CV
{
    public class CVElementWnd : Form
    {
        private static DispatcherTimer Timer = new DispatcherTimer();

        private ExtendedPanel _left_top;
        private ExtendedPanel _right_top;
        private ExtendedPanel _right_bottom;
        private ExtendedPanel _left_bottom;
        private ExtendedPanel _cross;
        private CVObjs m_InspectedObjs;
        private string m_InspectedFilePath;
        private System.ComponentModel.IContainer components = null;

        public CVElementWnd(string filePath, CVObjs inspectObjs)
        {
            InitializeComponent();
            m_InspectedFilePath = filePath;

            // Copying into a new Bitmap gives a non-indexed image that Graphics.FromImage can draw
            // on, leaving the loaded image untouched.
            Bitmap img = new Bitmap(Image.FromFile(filePath));
            m_InspectedObjs = inspectObjs;
            DrawImage(img);


            // Removing before adding keeps the handler attached once on the shared timer, even if
            // it was already subscribed.
            Timer.Tick -= Timer_Tick;
            Timer.Tick += Timer_Tick;

            Color color = Color.FromArgb(253, 46, 57);
            Color color1 = Color.FromArgb(126, 167, 255);
            _left_top = createPnl(color);
            _right_top = createPnl(color);
            _right_bottom = createPnl(color);
            _left_bottom = createPnl(color);
            _cross = createPnl(color1);

            FormClosing += CVElementWnd_FormClosing;
        }

        private void DrawImage(Bitmap img)
        {
            Graphics g = Graphics.FromImage(img);
            Pen scrPen = new Pen(new SolidBrush(System.Drawing.Color.Red));
            Pen dstPen = new Pen(new SolidBrush(System.Drawing.Color.Green));
            int cnt = 0;
            Font font = new Font(FontFamily.GenericSansSerif, 8);
            foreach (var item in m_InspectedObjs.TextResults)
            {
                PointF[] points = new PointF[5];
                points[0] = new PointF(item.left_top[0], item.left_top[1]);
                points[1] = new PointF(item.right_top[0], item.right_top[1]);
                points[2] = new PointF(item.right_bottom[0], item.right_bottom[1]);
                points[3] = new PointF(item.left_bottom[0], item.left_bottom[1]);
                // Repeating the first corner closes the outline, so DrawLines draws all four
                // edges.
                points[4] = points[0];

                // The entry's index in TextResults is written at its right-bottom corner.
                g.DrawString(cnt.ToString(), font, new SolidBrush(Color.Blue), points[2]);


                g.DrawLines(scrPen, points);
                cnt++;
            }

            // Only the file name is kept, so a source such as shots/a.png is saved as
            // a_inspect.png in the current working directory.
            img.Save(Path.GetFileNameWithoutExtension(m_InspectedFilePath) + "_inspect.png");
            this.BackgroundImage = img;
        }

        private void CVElementWnd_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Because the timer is static, stopping it here also stops it for any other open
            // window.
            Timer.Tick -= Timer_Tick;
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
        }

        private ExtendedPanel createPnl(Color color)
        {
            // Panels start at zero size, so they show nothing until resized.
            var pnlTimer = new ExtendedPanel
            {
                Size = new Size(0, 0),
                Parent = this,
                BackColor = color
            };
            pnlTimer.Show();
            return pnlTimer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.Zoom;
            this.ClientSize = new Size(800, 450);
            this.Name = "CVElementWnd";
            this.Text = "CVElementWnd";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }
}
