using CYVARO.RPA.WebBrowser.Common;

namespace CYVARO.RPA.Plugin.Chrome
{

    /// <summary>
    /// Interface for chrome Plugin action
    /// </summary>
    public interface IChromeAction : IActionBase
    {
        /// <summary>
        /// Returns a single tab as a string.
        /// </summary>
        string GetTab();
        string[] GetTabs();

        /// <summary>
        /// Both offsets default to 0.
        /// </summary>
        void scrollTopOrLeft(int top = 0, int left = 0);
    }
}
