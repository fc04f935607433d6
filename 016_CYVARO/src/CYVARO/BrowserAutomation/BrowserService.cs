/*
 * Starts the OWIN self-hosted web server for the relay at an address taken from the ServerUrl app
 * setting, and logs start, stop and any startup failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Configuration;
using Microsoft.Owin.Hosting;
using Logging;
namespace CYVARO.BrowserAutomation
{
    public class BrowserService : IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserService()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStart(string[] args)
        {
            try
            {
                // GetValues returns null when the key is absent, so the index below then throws;
                // that exception is logged and rethrown like any other.
                string[] configValues = ConfigurationManager.AppSettings.GetValues("ServerUrl");
                Logger.Write("从配置文件后去的地址是:" + configValues[0]);
                string address = "http://" + configValues[0];
                Logger.Write("启动URL:" + address);
                WebApp.Start(address);
            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message);
                Logger.Write(ex.StackTrace);
                // Rethrowing lets the service host see that startup failed.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStop()
        {
            Logger.Write("服务终止");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
