using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Cors;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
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
             // A browser extension's pages (chrome-extension://..., moz-extension://...) may call the relay
             // across origins; a web page's origin gets no CORS headers, so it can't use the relay.
             app.UseCors(new CorsOptions { PolicyProvider = new CorsPolicyProvider { PolicyResolver = request =>
             {
                 var policy = new CorsPolicy { AllowAnyHeader = true, AllowAnyMethod = true, SupportsCredentials = true };
                 string origin = request.Headers.Get("Origin");
                 if (origin != null && origin.Contains("-extension://")) policy.Origins.Add(origin);
                 return Task.FromResult(policy);
             } } });
             app.MapSignalR<RelayConnection>("/rpa");
        }
    }
}
