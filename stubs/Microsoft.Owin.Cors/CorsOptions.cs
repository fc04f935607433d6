// Stand-in for Microsoft.Owin.Cors.dll: UseCors(options) gets the request's policy from the options'
// PolicyProvider (AllowAll: any origin, header and method, credentials allowed) and hands it with the
// request to System.Web.Cors's CorsEngine; an allowed request gets the engine's CORS headers (a
// preflight is answered here), a refused or policy-less one gets none and goes on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Cors;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.Owin.Cors
{
    public interface ICorsPolicyProvider
    {
        Task<CorsPolicy> GetCorsPolicyAsync(IOwinRequest request);
    }

    public class CorsPolicyProvider : ICorsPolicyProvider
    {
        public Func<IOwinRequest, Task<CorsPolicy>> PolicyResolver { get; set; }

        public virtual Task<CorsPolicy> GetCorsPolicyAsync(IOwinRequest request)
        {
            return PolicyResolver == null ? Task.FromResult<CorsPolicy>(null) : PolicyResolver(request);
        }
    }

    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions
        {
            PolicyProvider = new CorsPolicyProvider
            {
                PolicyResolver = request => Task.FromResult(new CorsPolicy { AllowAnyOrigin = true, AllowAnyHeader = true, AllowAnyMethod = true, SupportsCredentials = true })
            }
        };

        public ICorsPolicyProvider PolicyProvider { get; set; }
    }

    /// <summary>The headers of an HttpListener request, as the policy resolver reads them.</summary>
    internal sealed class ListenerRequest : IOwinRequest, IHeaderDictionary
    {
        private readonly HttpListenerRequest request;

        public ListenerRequest(HttpListenerRequest request)
        {
            this.request = request;
        }

        public IHeaderDictionary Headers => this;

        public string Get(string key) => request.Headers[key];
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(new Func<AppFunc, AppFunc>(next => async env =>
            {
                var context = (HttpListenerContext)env["System.Net.HttpListenerContext"];
                var request = context.Request;
                var cors = new CorsRequestContext
                {
                    Origin = request.Headers["Origin"],
                    HttpMethod = request.HttpMethod,
                    Host = request.Headers["Host"],
                    RequestUri = request.Url,
                    AccessControlRequestMethod = request.Headers["Access-Control-Request-Method"],
                };
                foreach (string header in (request.Headers["Access-Control-Request-Headers"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    cors.AccessControlRequestHeaders.Add(header.Trim());
                }
                CorsPolicy policy = cors.Origin == null || options.PolicyProvider == null ? null : await options.PolicyProvider.GetCorsPolicyAsync(new ListenerRequest(request));
                CorsResult result = policy == null ? null : new CorsEngine().EvaluatePolicy(cors, policy);
                if (result != null && result.IsValid)
                {
                    foreach (KeyValuePair<string, string> header in result.ToResponseHeaders())
                    {
                        context.Response.AddHeader(header.Key, header.Value);
                    }
                    if (cors.IsPreflight) return;
                }
                await next(env);
            }));
        }
    }
}
