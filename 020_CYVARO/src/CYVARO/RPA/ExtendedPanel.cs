using System;
using System.Windows.Forms;

namespace CYVARO.RPA
{
  public class ExtendedPanel : Panel
  {
    // Hit-tests are answered HTTRANSPARENT (-1), so the marker panels let the mouse through to
    // the window below.
    protected override void WndProc(ref Message message)
    {
      const int WM_NCHITTEST = 132;
      // Returning early keeps this message from ever reaching the base Panel handler.
      if (message.Msg == WM_NCHITTEST)
      {
        message.Result = new IntPtr(-1);
        return;
      }
      base.WndProc(ref message);
    }
  }
}
