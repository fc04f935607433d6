namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    /// <summary>
    /// Where the plugin process is: Started is the status 3 it reports once its pipe is served.
    /// </summary>
    public enum PluginProcessStatus
    {
        None = 0,
        Starting = 1,
        Started = 3,
        Initialize = 4,
        Ready = 5
    }

    /// <summary>
    /// A package's plugin.json, with the folder it was read from.
    /// </summary>
    public class PluginInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string PluginDirectoryPath { get; set; }
    }
}
