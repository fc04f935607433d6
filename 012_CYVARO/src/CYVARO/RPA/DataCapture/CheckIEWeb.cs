/*
 * Starts a background task that checks, every 500 ms, whether the window at a fixed screen point
 * has an IEFrame window in its parent chain, and keeps checking while PublicConfig.gbExecJS is
 * true. After six misses in a row, configuration mode with rules fetched shows a warning and keeps
 * watching. Otherwise it reports error 19 through ReturnErrorInfo and stops. CheckExistIETab
 * returns at once without awaiting the task.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CYVARO.RPA.DataCapture
{
    class CheckIEWeb
    {
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

        // 根据窗体句柄，获取父窗体句柄
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        // 根据窗体句柄，获取窗体类名称
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder strText, int nMaxCount);

        public void CheckExistIETab()
        {
            int nScreenX = GetSystemMetrics(0);
            int nScreenY = GetSystemMetrics(1);

            int nPointx = nScreenX / 2;
            // On 1920x1080 the probe point is (960, 270): centre width, quarter height.
            int nPointy = Convert.ToInt32(nScreenY * 0.25);

            Task.Run(() =>
            {
                int nCount = 0;
                do
                {
                    bool bFind = false;
                    IntPtr nParent = WindowFromPoint(nPointx, nPointy);
                    // Climbs at most 101 levels from the window under the point, comparing class
                    // names case-insensitively.
                    for (int i = 0; i <= 100; i++)
                    {
                        StringBuilder strClassName = new StringBuilder(255);
                        GetClassName(nParent, strClassName, 255);
                        //获得窗体调用链的类名
                        if (strClassName.ToString().ToLower() == "ieframe")
                        {
                            bFind = true;
                            // A hit resets the miss counter, so only consecutive misses count.
                            nCount = 0;
                            break;
                        }
                        nParent = GetParent(nParent);
                    }

                    if (bFind == false)
                    {
                        nCount = nCount + 1;
                        // Six misses at 500 ms each is about 3 seconds.
                        if (nCount >= 6)
                        {
                            if ((PublicConfig.gformCapture._typeOperation == 1) && PublicConfig.gbRulesGet == true)
                            {
                                // Resetting the count makes the warning repeat after every further
                                // six misses.
                                nCount = 0;
                                PublicConfig.LogTrace(string.Format("{0}", "请将采集页置于屏幕上,并且点击配置页的保存配置按钮!"));
                                MessageBox.Show(string.Format("{0}", "请将采集页置于屏幕上,并且点击配置页的保存配置按钮!"),
                                    string.Format("警告"), MessageBoxButtons.OK, MessageBoxIcon.None,
                                    MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                            }
                            else
                            {
                                PublicConfig.ReturnErrorInfo(string.Format("{0}", "采集页加载显示有误，请确保目标采集页为当前屏幕窗体!"), 19);
                                break;
                            }
                        }
                    }

                    // As a do-while, the loop checks at least once even if gbExecJS is already
                    // false.
                    System.Threading.Thread.Sleep(500);
                } while (PublicConfig.gbExecJS == true);

                PublicConfig.LogTrace(string.Format("{0}", "CheckExistIETab Exist"));
                return;
            });
        }
    }
}
