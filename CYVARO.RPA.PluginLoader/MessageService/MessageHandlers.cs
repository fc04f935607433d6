using System;
using CYVARO.RPA.Plugin.Core.Messager;

namespace CYVARO.RPA.PluginLoader.MessageService
{
    /// <summary>
    /// Sends a plugin's message to the engine or the object factory and returns the answer.
    /// </summary>
    public delegate string SendMessageDelegate(TerminalType aTerminalType, string anAction, object aParam);

    /// <summary>
    /// Posts a plugin's message; the answer comes later through aResultAction.
    /// </summary>
    public delegate bool PostMessageDelegate(TerminalType aTerminalType, string anAction, object aParam, Action<object> aResultAction);
}
