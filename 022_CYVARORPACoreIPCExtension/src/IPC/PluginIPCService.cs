/*
 * Server-side IMessageExchange implementation that checks each incoming request and forwards it to
 * an IActionService supplied by the host. The service behavior keeps a single instance and lets
 * calls arrive concurrently, while a lock makes the wrapped action service handle one request at a
 * time.
 */
using CYVARO.RPA.IPC;
using System;
using System.ServiceModel;

namespace CYVARO.RPA.Core.IPCExtension.IPC
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single
                 , UseSynchronizationContext = false
                 , IncludeExceptionDetailInFaults = true
                 , ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class PluginIPCService : IMessageExchange, IDisposable
    {
        private IActionService actionService;
        private object lockObj = new object();
        public PluginIPCService(IActionService actionService)
        {
            this.actionService = actionService;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// IPCClient.Pending calls this only to check that the pipe answers, so it needs no body.
        /// </summary>
        public void Pending()
        {
           
        }

        public IResponseResult Request(IRequestParams request)
        {
            if(request == null)
                throw new NullReferenceException("[Request]参数为空，无法执行空操作！");
            if (string.IsNullOrEmpty(request.Parameters))
                throw new NullReferenceException("[Request]业务执行操作为空，无法执行！");
            //单线程操作
            lock (lockObj)
            {
                return actionService.Request(request);
            }
        }
    }

    public interface IActionService
    {
        IResponseResult Request(IRequestParams request);
    }
}
