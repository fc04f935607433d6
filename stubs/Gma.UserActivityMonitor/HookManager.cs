// Stand-in for Gma.UserActivityMonitor.dll's HookManager. The real one installs a global low-level
// keyboard and mouse hook (SetWindowsHookEx) when the first handler is added and removes it with the
// last. The hook belongs to the keyboard and mouse of the Windows desktop; here the events come from
// this process's own window messages instead: a message filter is added to the WinForms message loop
// with the first handler and removed with the last, and it raises KeyUp for each key release and
// MouseUp (screen coordinates) for each button release any window of the process receives. The
// messages go on to their window, as the real hook passes them on.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    public static class HookManager
    {
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONUP = 0x0208;

        private static readonly object sync = new object();
        private static readonly Filter filter = new Filter();
        private static KeyEventHandler keyUp;
        private static MouseEventHandler mouseUp;
        private static bool installed;

        public static event KeyEventHandler KeyUp
        {
            add { lock (sync) { keyUp += value; Update(); } }
            remove { lock (sync) { keyUp -= value; Update(); } }
        }

        public static event MouseEventHandler MouseUp
        {
            add { lock (sync) { mouseUp += value; Update(); } }
            remove { lock (sync) { mouseUp -= value; Update(); } }
        }

        private static void Update()
        {
            bool wanted = keyUp != null || mouseUp != null;
            if (wanted && !installed)
            {
                Application.AddMessageFilter(filter);
            }
            else if (!wanted && installed)
            {
                Application.RemoveMessageFilter(filter);
            }
            installed = wanted;
        }

        private sealed class Filter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                switch (m.Msg)
                {
                    case WM_KEYUP:
                    case WM_SYSKEYUP:
                        keyUp?.Invoke(null, new KeyEventArgs((Keys)(int)m.WParam.ToInt64() | Control.ModifierKeys));
                        break;
                    case WM_LBUTTONUP:
                        RaiseMouseUp(m, MouseButtons.Left);
                        break;
                    case WM_RBUTTONUP:
                        RaiseMouseUp(m, MouseButtons.Right);
                        break;
                    case WM_MBUTTONUP:
                        RaiseMouseUp(m, MouseButtons.Middle);
                        break;
                }
                return false;
            }

            private static void RaiseMouseUp(Message m, MouseButtons button)
            {
                long lParam = m.LParam.ToInt64();
                var point = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
                Control control = Control.FromHandle(m.HWnd);
                point = control != null ? control.PointToScreen(point) : Control.MousePosition;
                mouseUp?.Invoke(null, new MouseEventArgs(button, 1, point.X, point.Y, 0));
            }
        }
    }
}
