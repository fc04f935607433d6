/*
 * Concrete handler for the distributed requests. Plugin-service status updates are relayed through
 * the injected publisher under the same topic name. Any other action is logged and answered with a
 * timestamped greeting.
 */
using CYVARO.RPA.Core.IPCExtension.IPC;
using CYVARO.RPA.Core.IPCExtension.Message;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.IPC;
using Newtonsoft.Json;
using System;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    public class IPCService : BaseDistributeService
    {
        private IPublisher publisher;
        public IPCService(ILogger aLogger, IPublisher publisher) : base(aLogger)
        {
            this.publisher = publisher;
        }

        protected override string HandleMessage(string action, int terminalType, string data)
        {
            // The status payload is published unchanged, and only a fixed acknowledgement goes
            // back to the caller.
            if (action == "PluginServicesStatus")
            {
                publisher.Publish("PluginServicesStatus", data);
                return "Updated!";
            }
            else
            {

                logger.LogDebug($"TestService Received :{terminalType},{data}");
                string feedback = "TestService Send:" + DateTime.Now.ToString("yyyy-dd-MM hh:mm:ss") + " Welcome!";
                logger.LogDebug($"TestService Sending :({feedback})");
                return feedback;
            }
        }
    }
}
