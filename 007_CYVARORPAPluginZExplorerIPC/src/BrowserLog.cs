/*
 * Write accepts an action label and a content object; its body is empty.
 */
namespace CYVARO.RPA.Plugin.ZExplorer.IPC
{
    public class BrowserLog
    {
        public static void Write(string action, object content)
        {
        }
    }
}
