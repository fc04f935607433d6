// Stand-in for Microsoft.Owin.Cors.dll: UseCors(CorsOptions.AllowAll) answers CORS preflights and lets a
// page of any origin read the responses (the origin asked for is echoed, credentials allowed).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin.Cors;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        /// <summary>
        /// Ignores options and allows any origin; Microsoft.Owin.Cors applies the policy the
        /// options carry.
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(new Func<AppFunc, AppFunc>(next => env =>
            {
                var context = (HttpListenerContext)env["System.Net.HttpListenerContext"];
                var headers = context.Request.Headers;
                string origin = headers["Origin"];
                if (origin == null) return next(env);
                context.Response.AddHeader("Access-Control-Allow-Origin", origin);
                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                string method = headers["Access-Control-Request-Method"];
                if (context.Request.HttpMethod != "OPTIONS" || method == null) return next(env);
                context.Response.AddHeader("Access-Control-Allow-Methods", method);
                if (headers["Access-Control-Request-Headers"] != null)
                    context.Response.AddHeader("Access-Control-Allow-Headers", headers["Access-Control-Request-Headers"]);
                return Task.FromResult(0);
            }));
        }
    }
}
