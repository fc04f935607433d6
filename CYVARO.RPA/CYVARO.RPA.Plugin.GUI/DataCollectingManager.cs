using System.Windows;

namespace CYVARO.RPA.Plugin.GUI
{
    /// <summary>
    /// The data-collecting overlay window while one is open; the IE selector engine reaches frame windows
    /// through its dispatcher then. No overlay is opened in this repository, so it stays null.
    /// </summary>
    public static class DataCollectingManager
    {
        public static Window dataCollectOverlayWnd;
    }
}
