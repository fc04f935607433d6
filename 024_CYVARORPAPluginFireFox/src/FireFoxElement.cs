using CYVARO.RPA.Plugin.Edge;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// FireFox's element is 005's EdgeElement, which holds every member FireFox calls (its
    /// similar-element selector already names "FireFox"): the same element commands, sent with the
    /// FireFox tab's id over the FireFox tab's connection. Its errors are EdgeElement's.
    /// </summary>
    public class FireFoxElement : EdgeElement
    {
        internal FireFoxElement(FireFoxTab tab, string elementId)
            : base(new EdgeTab(tab.TabId, tab.Connection), elementId)
        {
        }
    }
}
