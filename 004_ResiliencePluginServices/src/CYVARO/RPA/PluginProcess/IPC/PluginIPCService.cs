using System;
using System.ServiceModel;
using CYVARO.RPA.IPC;
using CYVARO.RPA.Plugin.Core.Entities;
using Newtonsoft.Json;

namespace CYVARO.RPA.PluginProcess.IPC
{
    /// <summary>
    /// The plugin process's pipe service: each request's Action names the IExecuteMessageable
    /// member it runs, with the request entity as JSON in Parameters; the answer is the member's
    /// result (PluginIPCResult as JSON).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single
                 , UseSynchronizationContext = false
                 , IncludeExceptionDetailInFaults = true
                 , ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class PluginIPCService : IMessageExchange, IActionService
    {
        private readonly IExecuteMessageable executor;

        public PluginIPCService(IExecuteMessageable executor)
        {
            this.executor = executor;
        }

        public void Pending()
        {
        }

        public IResponseResult Request(IRequestParams request)
        {
            return Request(executor, request);
        }

        public IResponseResult Request(IExecuteMessageable executor, IRequestParams request)
        {
            var action = (request as RequestActionParams)?.Action;
            switch (action)
            {
                case nameof(IExecuteMessageable.InitializePlugin):
                    var init = JsonConvert.DeserializeObject<PluginIPCInitializeRequest>(request.Parameters);
                    return new ResponseResult { Result = executor.InitializePlugin(init.PackagesPath, init.InstallDirPath) };
                case nameof(IExecuteMessageable.ConfigShareValue):
                    return Result(executor.ConfigShareValue(JsonConvert.DeserializeObject<PluginIPCShareValueRequest>(request.Parameters)));
                case nameof(IExecuteMessageable.ExecuteReceiveMessage):
                    return Result(executor.ExecuteReceiveMessage(JsonConvert.DeserializeObject<PluginIPCRequest>(request.Parameters)));
                case nameof(IExecuteMessageable.MTAExecuteReceiveMessage):
                    return Result(executor.MTAExecuteReceiveMessage(JsonConvert.DeserializeObject<PluginIPCRequest>(request.Parameters)));
                case nameof(IExecuteMessageable.IsLoadSuccessed):
                    return new ResponseResult { Result = executor.IsLoadSuccessed().ToString() };
                default:
                    throw new NotSupportedException($"[Request]无法处理的业务动作:({action})！");
            }
        }

        private static IResponseResult Result(PluginIPCResult result)
        {
            return new ResponseResult { Result = JsonConvert.SerializeObject(result) };
        }
    }
}
