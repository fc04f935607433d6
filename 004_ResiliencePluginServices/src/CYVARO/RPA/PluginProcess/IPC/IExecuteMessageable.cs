/*
 * Operations the IPC side forwards to the plugin host: setting a shared value, running a plugin
 * action (plus an MTA-named variant), initializing a plugin from a package and install directory,
 * and asking whether loading succeeded.
 */
using CYVARO.RPA.IPC;

namespace CYVARO.RPA.PluginProcess.IPC
{
    public interface IExecuteMessageable
    {
        Plugin.Core.Entities.PluginIPCResult ConfigShareValue(Plugin.Core.Entities.PluginIPCShareValueRequest message);

        Plugin.Core.Entities.PluginIPCResult ExecuteReceiveMessage(Plugin.Core.Entities.PluginIPCRequest message);

        string InitializePlugin(string packagePath, string installDirPath);

        Plugin.Core.Entities.PluginIPCResult MTAExecuteReceiveMessage(Plugin.Core.Entities.PluginIPCRequest message);

        bool IsLoadSuccessed();
    }
}
