/*
 * Runs BrowserService as a Windows service through Topshelf, which calls OnStart when the service
 * starts and OnStop when it stops. Recovery actions restart the service after the first and second
 * failures and restart the computer after the third, each after a delay. Once installed, the
 * service is started immediately by looking it up by its display name.
 */
using System;
using Microsoft.Owin.Hosting;
using Topshelf;


namespace ServiceHost
{
    using Microsoft.AspNet.SignalR;
    using Microsoft.Owin.Hosting;
    using CYVARO.BrowserAutomation;
    using Logging;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.ServiceProcess;
    using System.Linq;
    class HostProgram
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Main(string[] args)
        {
            try
            {
                HostFactory.Run(cfg =>
                {
                    cfg.Service<BrowserService>(svc =>
                    {
                        svc.ConstructUsing(x => new BrowserService());
                        // Null is passed because OnStart never reads its arguments.
                        svc.WhenStarted(o => o.OnStart(null));
                        svc.WhenStopped(o => o.OnStop());
                    });
                    cfg.EnableServiceRecovery(src =>
                    {
                        // Days, hours, minutes and seconds, so a 60-second delay.
                        var delay = new TimeSpan(0,0,0,60);
                        src.RestartService(delay);
                        src.RestartService(delay);
                        src.RestartComputer(delay, Assembly.GetExecutingAssembly().GetName().Name + "自动重启");
                    });
                    cfg.SetServiceName(Assembly.GetExecutingAssembly().GetName().Name);
                    cfg.SetDisplayName("BrowserAutomationServer服务");
                    cfg.SetDescription("浏览器自动化服务");
                    // The lookup matches on the display name set above, so the two strings must
                    // stay identical; if nothing matches, the null-conditional skips the start.
                    cfg.AfterInstall(src => ServiceController.GetServices().Where(o => o.DisplayName.Equals("BrowserAutomationServer服务")).FirstOrDefault()?.Start());
                    cfg.StartAutomatically();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("浏览器自动化服务can't run:" + ex.Message);
                // Waits for a key so the error stays visible when run from a console.
                Console.ReadKey();
            }
        }
    }
}
