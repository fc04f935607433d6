/*
 * Contract for handling one IPC request against an executor and returning its response.
 */
using CYVARO.RPA.IPC;

namespace CYVARO.RPA.PluginProcess.IPC
{
    internal interface IActionService
    {
        IResponseResult Request(IExecuteMessageable executor, IRequestParams request);
    }
}
