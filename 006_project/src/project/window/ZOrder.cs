/*
 * Lists the top-level windows owned by one process. EnumWindows visits each top-level window, and
 * the callback keeps those whose owning process id matches, recording the handle, title and
 * visibility. The print method then writes one line per match. The list is filled synchronously
 * inside the EnumWindows call, so it is complete when that call returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace project.window;

/// <summary>
/// Snapshot of one window taken during enumeration, where title is null when the window has no
/// text.
/// </summary>
public struct WindowSimpleInfo
{
    public IntPtr hWnd;
    public string title;
    public bool isVisible;

    public WindowSimpleInfo(IntPtr hWnd, string title, bool isVisible)
    {
        this.hWnd = hWnd;
        this.title = title;
        this.isVisible = isVisible;
    }
}

public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

internal class ZOrder
{
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

    public static string GetWindowTitle(IntPtr hWnd)
    {
        var sb = new StringBuilder(256);
        // Titles are read into a 256-character buffer, so longer text is cut. A zero return, for
        // no text or a failure, gives null rather than an empty string.
        return GetWindowText(hWnd, sb, 256) > 0 ? sb.ToString() : null;
    }

    public static List<WindowSimpleInfo> getWindowCreatedByProcess(uint processId)
    {
      List<WindowSimpleInfo> windows = new List<WindowSimpleInfo>();
        // The lambda captures the list and the target id, and returning true each time keeps the
        // enumeration going over every window.
        EnumWindows((hWnd, lParam) =>
        {
            uint pid;
            // The returned thread id is ignored, and only the out process id is compared.
            GetWindowThreadProcessId(hWnd, out pid);
            if (pid == processId)
            {
                var title = GetWindowTitle(hWnd);
                var isVisible = IsWindowVisible(hWnd);
                windows.Add(new WindowSimpleInfo(hWnd,title,isVisible));
            }
            return true;
        }, IntPtr.Zero);

        return windows;
    }

    public static void printWindowCreatedByProcess(uint processId)
    {
        var windows = getWindowCreatedByProcess(processId);
        foreach (var window in windows)
        {
            // Each line holds the handle in uppercase hex, then visibility, then the title, for
            // example "555145C True Notepad". A null title prints as nothing.
            Console.WriteLine( string.Format("{0} {1} {2}",window.hWnd.ToString("X"),window.isVisible,window.title));
        }
    }
}
