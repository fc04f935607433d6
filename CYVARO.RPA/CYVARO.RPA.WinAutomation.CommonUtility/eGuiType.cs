namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>The kind of GUI (browser, Java, SAP ...) an RPAException comes from.</summary>
    public enum eGuiType
    {
        DefaultErrro,
        BROWSER,
        Browser,
        CEFSHARPBRWOSER,
        ChromeBrowser,
        EDGE,
        Edge,
        FireFox,
        Firefox,
        GUI360se,
        GuiFirefox,
        IE,
        JAVAOBJ,
        SAP,
        Sogou,
        UIEleSogouBrowser,
        WEB,
        WebBrowser,
        WebGui,
        ZEXPLORER,
        java,
    }
}
