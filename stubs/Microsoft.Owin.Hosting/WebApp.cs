// Stand-in for Microsoft.Owin.Hosting.dll together with the HttpListener server
// (Microsoft.Owin.Host.HttpListener): WebApp.Start(url) takes the entry assembly's [OwinStartup] class,
// lets its Configuration build the pipeline and serves that pipeline on url over HttpListener. Each
// request's environment holds "owin.RequestPathBase", "owin.RequestPath" and, as the real HttpListener
// server gives it, "System.Net.HttpListenerContext", which the middlewares read and answer through.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start(string url)
        {
            // Only the entry assembly's [OwinStartup] is found; Katana also tries a class named
            // Startup.
            var startup = Assembly.GetEntryAssembly().GetCustomAttribute<OwinStartupAttribute>()
                ?? throw new EntryPointNotFoundException("No assembly found containing an OwinStartupAttribute.");
            var builder = new AppBuilder();
            startup.StartupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup.StartupType), new object[] { builder });
            AppFunc app = builder.Build();

            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Listen(listener, app);
            return listener;
        }

        private static async void Listen(HttpListener listener, AppFunc app)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; } // the listener was stopped
                Serve(context, app);
            }
        }

        private static async void Serve(HttpListenerContext context, AppFunc app)
        {
            var env = new Dictionary<string, object>
            {
                ["owin.RequestPathBase"] = "",
                ["owin.RequestPath"] = context.Request.Url.AbsolutePath,
                ["System.Net.HttpListenerContext"] = context,
            };
            try
            {
                await app(env);
            }
            catch (Exception)
            {
                try { context.Response.StatusCode = 500; } catch (Exception) { }
            }
            try { context.Response.Close(); } catch (Exception) { }
        }

        private class AppBuilder : IAppBuilder
        {
            private readonly List<Func<AppFunc, AppFunc>> middlewares = new List<Func<AppFunc, AppFunc>>();

            public IAppBuilder Use(object middleware, params object[] args)
            {
                // Only Func<AppFunc, AppFunc> middleware works here; Katana also takes middleware
                // types and instances.
                middlewares.Add((Func<AppFunc, AppFunc>)middleware);
                return this;
            }

            public AppFunc Build()
            {
                AppFunc app = env =>
                {
                    ((HttpListenerContext)env["System.Net.HttpListenerContext"]).Response.StatusCode = 404;
                    return Task.FromResult(0);
                };
                for (int i = middlewares.Count - 1; i >= 0; i--) app = middlewares[i](app);
                return app;
            }
        }
    }
}
