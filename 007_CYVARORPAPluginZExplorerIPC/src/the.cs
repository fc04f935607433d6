namespace CYVARO.RPA.Plugin.ZExplorer.IPC
{
    /// <summary>
    /// The names of the two remoting objects the browser (BrowserIPC.Init) registers on its
    /// "ipc://&lt;pid&gt;/" channel, as the plugin asks for them.
    /// </summary>
    public static class the
    {
        public const string name = "browser";

        public const string dom = "dom";
    }
}
