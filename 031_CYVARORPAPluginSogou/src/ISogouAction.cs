/*
 * Adds Sogou tab queries to IActionBase, plus a scroll call whose offsets default to zero.
 */
using CYVARO.RPA.WebBrowser.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.Sogou
{
    public interface ISogouAction : IActionBase
    {
        string GetTab();
        string[] GetTabs();
        void scrollTopOrLeft(int top = 0, int left = 0);
    }
}
