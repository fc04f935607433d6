using System;

namespace CYVARO.RPA.Plugin.Core.Entities
{
    /// <summary>
    /// Runs Action of the plugin PluginName with JsonParam (parent to plugin process, as JSON).
    /// </summary>
    [Serializable]
    public class PluginIPCRequest
    {
        public string PluginName { get; set; }
        public string Action { get; set; }
        public string JsonParam { get; set; }
    }

    /// <summary>
    /// Loads the packages of PackagesPath in the plugin process.
    /// </summary>
    [Serializable]
    public class PluginIPCInitializeRequest
    {
        public string PackagesPath { get; set; }
        public string InstallDirPath { get; set; }
    }

    /// <summary>
    /// Gives the plugin process the values the plugins share (the signed-in token ...).
    /// </summary>
    [Serializable]
    public class PluginIPCShareValueRequest
    {
        public string JsonParam { get; set; }
    }

    [Serializable]
    public class PluginIPCResult
    {
        public string Result { get; set; }
    }
}
