using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace winutils.window;

internal class ScreenUtils
{
    private const int SRCCOPY = 0x00CC0020;

    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateCompatibleDC(IntPtr hDC);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

    [DllImport("gdi32.dll")]
    private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

    [DllImport("gdi32.dll")]
    private static extern bool BitBlt(IntPtr hDest, int xDest, int yDest, int width, int height, IntPtr hSrc, int xSrc, int ySrc, int rop);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(IntPtr hDC);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X, Y;
    }

    /// <summary>
    /// Copies the w x h area at (x, y) of the screen into a PNG at savePath. With a parent window
    /// handle other than 0, x and y are read in that window's client coordinates.
    /// </summary>
    public static void ScreenShotArea(int x, int y, int w, int h, long parentHwnd, string savePath)
    {
        var origin = new POINT { X = x, Y = y };
        if (parentHwnd != 0)
        {
            ClientToScreen(new IntPtr(parentHwnd), ref origin);
        }
        IntPtr screenDC = GetDC(IntPtr.Zero);
        IntPtr memDC = CreateCompatibleDC(screenDC);
        IntPtr hBitmap = CreateCompatibleBitmap(screenDC, w, h);
        IntPtr old = SelectObject(memDC, hBitmap);
        try
        {
            BitBlt(memDC, 0, 0, w, h, screenDC, origin.X, origin.Y, SRCCOPY);
            SelectObject(memDC, old);
            using (Bitmap bitmap = Image.FromHbitmap(hBitmap))
            {
                bitmap.Save(savePath, ImageFormat.Png);
            }
        }
        finally
        {
            DeleteObject(hBitmap);
            DeleteDC(memDC);
            ReleaseDC(IntPtr.Zero, screenDC);
        }
    }
}
