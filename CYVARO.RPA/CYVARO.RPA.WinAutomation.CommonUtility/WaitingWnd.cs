using System;
using System.Drawing;
using System.Windows.Forms;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The modal "please wait" window the CV calls show while a worker thread waits for the vision
    /// service; the worker closes it through its Dispatcher. A WinForms window (the classes holding
    /// it must load where WPF is absent, as under Mono), whose Dispatcher runs an action on the
    /// window's own thread as a WPF window's does.
    /// </summary>
    public class WaitingWnd : Form
    {
        public WaitingWnd()
        {
            Text = "WaitingWnd";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(240, 80);
            TopMost = true;
            ShowInTaskbar = false;
            Controls.Add(new Label { Text = "正在识别，请稍候...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // The handle exists from the start, so a worker may hand over its action even before
            // ShowDialog; the action runs once the dialog's message loop does.
            CreateHandle();
            Dispatcher = new WindowDispatcher(this);
        }

        public WindowDispatcher Dispatcher { get; }

        public sealed class WindowDispatcher
        {
            private readonly Control window;

            internal WindowDispatcher(Control window)
            {
                this.window = window;
            }

            /// <summary>Runs the action on the window's thread and waits for it.</summary>
            public void Invoke(Action action)
            {
                window.Invoke(action);
            }
        }
    }
}
