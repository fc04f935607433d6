/*
 * Holds the per-path flags HasFirstInit, NeedRestart and IsRunning that InstanceProvider reads and
 * sets. Every instance hands out the same static PluginLoader, so all package paths share one
 * loader. Deriving from MarshalByRefObject lets instances be used by reference across application
 * domain boundaries.
 */
using System;

using System.Collections.Concurrent;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command;
using Newtonsoft.Json;
using Polly;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Core.Common;
using CYVARO.RPA.PluginLoader.MessageService;
using System.Windows;
using System.Windows.Threading;
using CYVARO.RPA.Plugin.Core.Messager;
using CYVARO.RPA.Core.Common.JsonRPC;
using System.Windows.Interop;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider
{
    // Inside the namespace, so PluginLoader names the class before the namespace CYVARO.RPA.PluginLoader.
    using CYVARO.RPA.PluginLoader;

    public class PluginLoaderInstanceWrapper:MarshalByRefObject
    {
        /// <summary>
        /// Created once per application domain when the type is initialized, not once per wrapper.
        /// </summary>
        private static readonly PluginLoader s_PluginLoader = new PluginLoader();

        public Func<string, string> PluginLoaderCallBack { get; set; }
        public PluginLoaderInstanceWrapper()
        {
        
        }

        public PluginLoader PluginLoader
        {
            get
            {
                return s_PluginLoader;
            }
        }

        public bool HasFirstInit { get; set; }

        public bool NeedRestart { get; set; }

        public bool IsRunning { get; set; }
        

        /// <summary>
        /// Returning null gives remoting an infinite lease, so the object is not released when a
        /// default lease would expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
