using CYVARO.RPA.Plugin.Edge;

namespace ClientShutdown
{
    /// <summary>
    /// Chrome's element is 005's EdgeElement: the same elements.* commands with the tab's id and the
    /// element's id (the callers use EdgeElement's members); an empty id runs a script in the page.
    /// </summary>
    internal class ElementOperations : EdgeElement
    {
        public ElementOperations(BrowserTab tab, string elementId) : base(tab, elementId)
        {
        }
    }
}
