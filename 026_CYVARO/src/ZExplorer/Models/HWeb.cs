namespace CYVARO.ZExplorer.Models
{
    /// <summary>
    /// 标签页信息: the tab detail the IPC side returns as JSON (GetTabDetail, GetTab, GetAllTab).
    /// </summary>
    public class HWeb
    {
        public int id { get; set; }

        public string title { get; set; }

        public string url { get; set; }

        /// <summary>"loading" while the page loads, then "complete".</summary>
        public string documentReadyState { get; set; }
    }
}
