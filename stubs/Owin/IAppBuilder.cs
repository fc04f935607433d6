// Stand-in for Owin.dll (the OWIN startup interface, package Owin 1.0): only what the stand-ins of
// Microsoft.Owin.Hosting, Microsoft.Owin.Cors and SignalR use.
namespace Owin
{
    /// <summary>The pipeline a Startup's Configuration builds.</summary>
    public interface IAppBuilder
    {
        /// <summary>Adds a middleware, a Func&lt;AppFunc, AppFunc&gt; where AppFunc is
        /// Func&lt;IDictionary&lt;string, object&gt;, Task&gt; (the OWIN environment).</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
