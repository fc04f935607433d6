using System.Runtime.CompilerServices;
using Microsoft.Owin;
using Owin;

// Tell OWIN which method to invoke once the server has been initialised.
// In this case it will invoke the Configuration method on this class.
[assembly: OwinStartup(typeof(CYVARO.BrowserAutomation.Startup))]
namespace CYVARO.BrowserAutomation {
    public class Startup
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Configuration(IAppBuilder app)
        {
             app.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);
             app.MapSignalR<RelayConnection>("/rpa");
        }
    }
}
