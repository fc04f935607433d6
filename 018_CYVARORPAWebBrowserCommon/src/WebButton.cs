namespace CYVARO.RPA.WebBrowser.Common
{
    /// <summary>
    /// 网页按钮. BrowserAction imports its members with "using static"; no file uses one, so it holds
    /// none.
    /// </summary>
    public static class WebButton
    {
    }
}
