using System;
using System.Windows.Forms;

namespace CYVARO.RPA
{
  public class ExtendedPanel : Panel
  {
    // Swallow background erasing to avoid flicker.
    protected override void WndProc(ref Message message)
    {
      const int WM_ERASEBKGND = 132;
      // Returning early keeps this message from ever reaching the base Panel handler.
      if (message.Msg == WM_ERASEBKGND)
      {
        message.Result = new IntPtr(-1);
        return;
      }
      base.WndProc(ref message);
    }
  }
}
