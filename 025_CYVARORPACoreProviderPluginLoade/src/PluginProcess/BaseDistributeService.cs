/*
 * Checks incoming IPC requests and routes them by action name to an abstract handler that
 * subclasses implement. Request rejects a null request or empty Parameters, then requires a
 * RequestActionParams, parses its Parameters as JSON and takes out TerminalType and Data before
 * calling HandleMessage. The handler's string result is wrapped in a ResponseResult. Each rejected
 * case is logged and then thrown as a NullReferenceException.
 */
using CYVARO.RPA.Core.IPCExtension.IPC;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.IPC;
using Newtonsoft.Json;
using System;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    public abstract class BaseDistributeService : IActionService
    {
        /// <summary>
        /// Protected so that subclass handlers log through the same logger that was passed to the
        /// constructor.
        /// </summary>
        protected ILogger logger = null;

        public BaseDistributeService(ILogger logger)
        {
            this.logger = logger;
        }

        public IResponseResult Request(IRequestParams request)
        {
            if (request == null)
            {
                NullReferenceException exception = new NullReferenceException("[ReceiveHandle]参数为空，无法执行空操作！");
                logger.LogError("[ReceiveHandle]请求参数非法！", exception);
                throw exception;
            }
            if (string.IsNullOrEmpty(request.Parameters))
            {
                NullReferenceException exception = new NullReferenceException("[ReceiveHandle]业务执行操作为空，无法执行！");
                logger.LogError("[ReceiveHandle]请求参数非法！", exception);
                throw exception;
            }
            logger.LogTrace($"Params Type:Is RequestActionParams {request is RequestActionParams}");
            // A request that passes the checks above but is some other IRequestParams type gets
            // null here, so it falls to the final else and is rejected.
            var realParams = request as RequestActionParams;
            if (realParams != null)
            {
                if (realParams.Action == "DataCollect")
                {
                    logger.LogDebug("DataCollect Received:" + realParams.Parameters);
                    // Parameters is expected to be JSON carrying TerminalType and Data. For this
                    // action the scalar Value of Data is forwarded to the handler.
                    dynamic data = JsonConvert.DeserializeObject(realParams.Parameters);
                    ///执行//////
                    dynamic result = HandleMessage(realParams.Action, (int)data.TerminalType, data.Data.Value);
                    return new ResponseResult { Result = result };
                }
                else if (realParams.Action == "PluginServicesStatus")
                {
                    logger.LogDebug("PluginServicesStatus Received:" + realParams.Parameters);
                    dynamic data = JsonConvert.DeserializeObject(realParams.Parameters as string);
                    ///执行//////
                    dynamic result = HandleMessage(realParams.Action, (int)data.TerminalType, data.Data.ToString());
                    return new ResponseResult { Result = result };
                }
                else
                {
                    NullReferenceException exception = new NullReferenceException($"[ReceiveHandle]无法处理的业务动作:({realParams.Action})！");
                    logger.LogError("[Request]请求参数非法！", exception);
                    throw exception;
                }
            }
            else
            {
                NullReferenceException exception = new NullReferenceException("[ReceiveHandle]业务执行操作为空，无法执行！");
                logger.LogError("[ReceiveHandle]请求参数非法！", exception);
                throw exception;
            }
        }


        protected abstract string HandleMessage(string action, int terminalType, string data);

    }

}
