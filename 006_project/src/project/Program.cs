/*
 * Command-line front end: the first argument picks an action, and the remaining arguments are
 * parsed into window handles, coordinates or a path before the call is passed to the window,
 * screen or certificate helpers. Window handles are read as hexadecimal text, and sizes and
 * coordinates as decimal. A command name that matches no branch does nothing.
 */
using System;
using winutils.system;
using winutils.window;


namespace project;
using System.Runtime.InteropServices;


internal class Program
{
    /// <summary>
    /// Imported here so the ForceMinimize command can call the Win32 function directly instead of
    /// going through WindowUtils.
    /// </summary>
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Command names are compared with exact, case-sensitive string equality, so "focus" does not
    /// match "Focus".
    /// </summary>
    static void Main(string[] args)
    {
        //C:\projects\win-utils\project\bin\Debug\project.exe GetWindowInProc 17308
        if ("GetWindowInProc".Equals(args[0]))
        {
            // The process id must be decimal text, and uint.Parse throws on a negative or
            // non-numeric value.
            window.ZOrder.printWindowCreatedByProcess(uint.Parse(args[1]));
        }
        else if ("Focus".Equals(args[0]))
        {
            // Parsed in base 16, so the handle "555145c" becomes 0x555145C, the same hex form that
            // GetWindowInProc prints.
            long hWnd = Convert.ToInt64(args[1], 16);
            winutils.window.WindowUtils.Focus(new IntPtr(hWnd));
        }
        else if ("Show".Equals(args[0]))
        {
            //./project.exe Show 555145c
            long hWnd = Convert.ToInt64(args[1], 16);
            winutils.window.WindowUtils.Show(new IntPtr(hWnd));
        }
        else if ("Minimize".Equals(args[0]))
        {
            //./project.exe Minimize 555145c
            long hWnd = Convert.ToInt64(args[1], 16);
            winutils.window.WindowUtils.Minimize(new IntPtr(hWnd));
        }
        else if ("RestoreAndActive".Equals(args[0]))
        {
            //./project.exe RestoreAndActive 555145c
            long hWnd = Convert.ToInt64(args[1], 16);
            winutils.window.WindowUtils.RestoreAndActive(new IntPtr(hWnd));
        }
        else if ("ScreenShot".Equals(args[0]))
        {
            int x = Convert.ToInt32(args[1], 10);
            int y = Convert.ToInt32(args[2], 10);
            int w = Convert.ToInt32(args[3], 10);
            int h = Convert.ToInt32(args[4], 10);
            // Unlike the other commands, this handle is parsed as a base-10 Int32.
            long pHwnd = Convert.ToInt32(args[5], 10);
            // args[6] is passed through unchanged as the last argument.
            ScreenUtils.ScreenShotArea(x, y, w, h, pHwnd, args[6]);
        }
        else if ("SaveCurrentUserRootCertsToFile".Equals(args[0]))
        {
            Certificate.SaveCurrentUserRootCertsToFile(args[1]);
        }
        else if ("ForceMinimize".Equals(args[0]))
        {
            // nCmdShow 11 is passed straight to user32 ShowWindow on the hex-parsed handle.
            ShowWindow(new IntPtr(Convert.ToInt64(args[1], 16)), 11 /*MINIMIZE*/);
        }
        else if ("EnableHorizontalResize".Equals(args[0]))
        {
            // The check has to come before the parsing below, because indexing args[1] to args[3]
            // on a shorter array would throw.
            if (args.Length < 4)
            {
                throw new ArgumentException("EnableHorizontalResize requires hwnd, minWidth and edgeWidth.");
            }
            IntPtr hWnd = new IntPtr(Convert.ToInt64(args[1], 16));
            int minWidth = Convert.ToInt32(args[2], 10);
            int edgeWidth = Convert.ToInt32(args[3], 10);
            // An optional fifth argument sets scale, and it is 8 when that argument is absent.
            int scale = args.Length > 4 ? Convert.ToInt32(args[4], 10) : 8;
            // A scale of zero is accepted, but width and edge must be at least 1. For example,
            // "EnableHorizontalResize 1a2b 300 6" gets scale 8 and passes.
            if (minWidth <= 0 || edgeWidth <= 0 || scale < 0)
            {
                throw new ArgumentException("EnableHorizontalResize received invalid dimensions.");
            }
            winutils.window.WindowUtils.EnableHorizontalResize(hWnd, minWidth, edgeWidth, scale);
        }
        else if ("DisableHorizontalResize".Equals(args[0]))
        {
            if (args.Length < 2)
            {
                throw new ArgumentException("DisableHorizontalResize requires hwnd.");
            }
            winutils.window.WindowUtils.DisableHorizontalResize(new IntPtr(Convert.ToInt64(args[1], 16)));
        }
    }
}
