using CYVARO.RPA.Plugin.Edge;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// FireFox's extension scripts are 005's EdgeExtensionProvider: the same script resources
    /// (CYVARO.RPA.WebBrowser.Common.ExtensionScripts.*), so the same code id; FireFox's files name
    /// no code id of their own. Scripts are read from this plugin's assembly when no
    /// CYVARO.RPA.WebBrowser.Common assembly is loaded.
    /// </summary>
    internal class FireFoxExtensionProvider : EdgeExtensionProvider
    {
        public FireFoxExtensionProvider()
        {
        }

        public FireFoxExtensionProvider(string file)
            : base(file)
        {
        }
    }
}
