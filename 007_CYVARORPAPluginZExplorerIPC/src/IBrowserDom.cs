/*
 * Element-level contract for a page's DOM: locate elements by point or selector, read and set
 * attributes, properties, HTML, text and select or checkbox state, and drive focus, input, clicks
 * and scrolling. Every member but Ping and IsEditable takes one string argument, and the focus,
 * input, click and scroll members return void.
 */
namespace CYVARO.RPA.Plugin.ZExplorer.IPC
{
    public interface IBrowserDom
    {
        string Ping();

        string ElementFromPoint(string param);

        string ElementBounding(string param);

        string GetHtml(string param);

        string SetAttribute(string param);

        string GetProperty(string param);

        string ExecuteScript(string param);

        string IsDisplayed(string param);

        string GetAttribute(string param);

        string SetSelectOptions(string param);

        string GetSelectOption(string param);

        string GetSelectOptions(string param);

        string GetChildren(string param);

        string GetCheckStatus(string param);

        string SetCheckStatus(string param);

        void Focus(string param);

        /// <summary>
        /// Unlike every other member, this one takes two string arguments.
        /// </summary>
        string IsEditable(string v, string param);

        string BuildSelector(string param);

        void Input(string param);

        void RightClick(string param);

        void ScrollIntoViewIfNeeded(string param);

        void Click(string param);

        void DoubleClick(string param);

        string GetText(string param);

        string QuerySelector(string param);
    }
}
