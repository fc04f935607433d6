namespace CYVARO.RPA.ActionLab
{
    /// <summary>The browsers 020's Browser.Automation.BrowserController picks a driver for.</summary>
    public enum BrowserType
    {
        Chrome,
        IE
    }
}
