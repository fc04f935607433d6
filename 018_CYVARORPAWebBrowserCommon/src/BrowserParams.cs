namespace CYVARO.RPA.WebBrowser.Common
{
    /// <summary>
    /// 浏览器参数 a call carries: which browser (the name of a driver's GuiType, any case), the
    /// page data the driver attaches by (ZExplorer reads "processId" from it) and whether the
    /// browser runs in the background.
    /// </summary>
    public class BrowserParams
    {
        public string browserType { get; set; }
        public string webData { get; set; }
        public bool isBackend { get; set; }
    }
}
