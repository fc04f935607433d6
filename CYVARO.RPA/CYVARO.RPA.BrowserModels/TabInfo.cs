namespace CYVARO.RPA.BrowserModels
{
    /// <summary>
    /// A browser tab as a driver reports it: {"id", "title", "url"}.
    /// </summary>
    public class TabInfo
    {
        public string id { get; set; }

        public string title { get; set; }

        public string url { get; set; }
    }
}
