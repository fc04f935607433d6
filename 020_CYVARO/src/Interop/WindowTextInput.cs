/*
 * Types text into a window with Win32 messages. It focuses the window, sends a left button down
 * and up at the centre of the rectangle, then sends the text one character at a time with a 20 ms
 * pause after each. A character that encodes to one byte in the named encoding goes as a WM_CHAR
 * message, and any other character goes through SendKeys. The first overload finds the window
 * under the rectangle's screen centre and also puts the whole text on the clipboard. The second
 * takes the handle and uses the centre without converting it.
 */
namespace Interop
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    internal class WindowTextInput
    {
        /// <summary>
        /// SendMessageA is the ANSI entry point, so WM_CHAR values go in as single bytes.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, EntryPoint="SendMessageA")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        private static extern IntPtr WindowFromPoint(int x, int y);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern bool GetCursorPos(out CYVARO.RPA.POINT point);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Point point);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetText(Rectangle rect, string strText)
        {
            // The centre uses integer division. For example, a rectangle at (100,200) of size
            // 50×20 gives (125,210).
            Point p = new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
            Clipboard.SetText(strText);
            IntPtr hWnd = WindowFromPoint(p.X, p.Y);
            // Mouse messages expect client coordinates, so the screen point is converted relative
            // to the window found under it.
            ScreenToClient(hWnd, ref p);
            int x = p.X;
            int y = p.Y;
            SetFocus(hWnd);
            // 513 and 514 are WM_LBUTTONDOWN and WM_LBUTTONUP. The lParam packs x into the low
            // word and y into the high word; for example, (25,10) gives 25 + 10×65536 = 655385.
            SendMessage(hWnd, 513, 0, (x + (y * 65536)));
            SendMessage(hWnd, 514, 0, (x + (y * 65536)));
            for (int index = 0; index < strText.Length; index++)
            {
                string s = strText.Substring(index, 1);
                if (Encoding.GetEncoding(".TMjGmUsGkPRSAOdb8w").GetBytes(s).Length == 1)
                {
                    // 258 is WM_CHAR. Only the low byte of the UTF-16 unit is sent, so 'é'
                    // (U+00E9) goes as 0xE9.
                    SendMessage(hWnd, 258, strText[index] & 0xff, 0);
                    Thread.Sleep(20);
                }
                else
                {
                    // SendWait blocks until the keys are processed, and the character is passed to
                    // the format string.
                    SendKeys.SendWait(string.Format("~ERq5I1m1wwKxU27f4", strText[index]));
                    Thread.Sleep(20);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetText(IntPtr hWnd, Rectangle rect, string strText)
        {
            // No ScreenToClient step runs here, so rect must already be in the client coordinates
            // of hWnd for the click to land at its centre.
            Point p = new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
            int x = p.X;
            int y = p.Y;
            SetFocus(hWnd);
            SendMessage(hWnd, 513, 0, (x + (y * 65536)));
            SendMessage(hWnd, 514, 0, (x + (y * 65536)));
            for (int index = 0; index < strText.Length; index++)
            {
                string s = strText.Substring(index, 1);
                if (Encoding.GetEncoding(".TMjGmUsGkPRSAOdb8w").GetBytes(s).Length == 1)
                {
                    SendMessage(hWnd, 258, strText[index] & 0xff, 0);
                    Thread.Sleep(20);
                }
                else
                {
                    SendKeys.SendWait(string.Format("~ERq5I1m1wwKxU27f4", strText[index]));
                    Thread.Sleep(20);
                }
            }
        }
    }
}
