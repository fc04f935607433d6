using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.WebBrowser;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.PluginLoader.MessageService;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.PluginLoader
{
    /// <summary>
    /// Loads the plugin packages of a packages folder (each sub folder with a plugin.json: Name,
    /// Version, Assembly, EntryType) and runs their actions: Run(pluginName, action, json) calls
    /// the public method action of the plugin's EntryType instance, binding the JSON object's
    /// properties to its parameters by name. A failure is answered, not thrown, as a JMessage with
    /// Code 1. Each package's assembly also goes to InstanceManager, and its browser drivers to
    /// WebBrowserManager.Info.ActionBase. A MarshalByRefObject, so it can be called from another
    /// AppDomain.
    /// </summary>
    public class PluginLoader : MarshalByRefObject
    {
        private readonly Dictionary<string, PluginPackage> m_Plugins = new Dictionary<string, PluginPackage>();
        private readonly List<string> m_ProbeDirectories = new List<string>();
        private SendMessageDelegate m_SendMessage;
        private PostMessageDelegate m_PostMessage;
        private bool m_IsReStart;

        public PluginLoader()
        {
            m_ProbeDirectories.Add(Path.GetDirectoryName(typeof(PluginLoader).Assembly.Location));
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        public bool IsInitialized { get; private set; }

        public void SetIsReStart(bool isReStart)
        {
            m_IsReStart = isReStart;
        }

        /// <summary>
        /// Loads every package of packagePath; returns whether the loader is initialized.
        /// </summary>
        public object Init(string packagePath, string installDirPath)
        {
            NLogger.Default.Info($"PluginLoader Init: {packagePath}, IsReStart={m_IsReStart}");
            if (Directory.Exists(packagePath))
            {
                foreach (var dir in new DirectoryInfo(packagePath).GetDirectories())
                {
                    foreach (var file in dir.GetFiles("plugin.json", SearchOption.AllDirectories))
                    {
                        try
                        {
                            var package = JsonConvert.DeserializeObject<PluginPackage>(File.ReadAllText(file.FullName));
                            package.Directory = file.DirectoryName;
                            m_ProbeDirectories.Insert(0, package.Directory);
                            package.EntryAssembly = LoadAssembly(package);
                            m_Plugins[package.Name] = package;
                            InstanceManager.AddPlugin(package.Name, package.EntryAssembly);
                            AddBrowserActions(package.EntryAssembly);
                            NLogger.Default.Info($"插件[{package.Name} {package.Version}]已加载");
                        }
                        catch (Exception ex)
                        {
                            NLogger.Default.Error($"插件包[{file.FullName}]加载失败", ex);
                        }
                    }
                }
            }
            IsInitialized = true;
            return IsInitialized;
        }

        public string Run(string pluginName, string action, string jsonParam)
        {
            try
            {
                if (!m_Plugins.TryGetValue(pluginName ?? "", out var package))
                    return Error($"插件[{pluginName}]不存在");
                var type = package.EntryAssembly.GetType(package.EntryType, true);
                var args = string.IsNullOrWhiteSpace(jsonParam) ? new JObject() : JObject.Parse(jsonParam);
                var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                    .Where(m => m.Name == action).ToList();
                if (methods.Count == 0)
                    return Error($"插件[{pluginName}]没有动作[{action}]");
                var method = methods
                    .Where(m => m.GetParameters().All(p => p.IsOptional || Find(args, p.Name) != null))
                    .OrderByDescending(m => m.GetParameters().Count(p => Find(args, p.Name) != null))
                    .FirstOrDefault();
                if (method == null)
                    return Error($"插件[{pluginName}]动作[{action}]的参数不匹配：{jsonParam}");
                var values = method.GetParameters().Select(p => Bind(Find(args, p.Name), p)).ToArray();
                if (!method.IsStatic && package.Instance == null)
                    package.Instance = Activator.CreateInstance(type);
                var result = method.Invoke(method.IsStatic ? null : package.Instance, values);
                return result as string ?? (method.ReturnType == typeof(void) ? "" : JsonConvert.SerializeObject(result));
            }
            catch (TargetInvocationException ex)
            {
                NLogger.Default.Error($"插件[{pluginName}]动作[{action}]执行失败", ex.InnerException);
                return Error(ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error($"插件[{pluginName}]动作[{action}]执行失败", ex);
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// The values the plugins share, as a JSON object: each property sets the
        /// GlobleConfigurations property of the same name (UserToken, ClientUser ...).
        /// </summary>
        public void SetSharedVariable(string jsonParam)
        {
            foreach (var property in JObject.Parse(jsonParam).Properties())
            {
                var target = typeof(GlobleConfigurations).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (target != null && target.CanWrite)
                    target.SetValue(null, property.Value.ToObject(target.PropertyType));
            }
        }

        public void RegisterMessageServiceSendMessage(SendMessageDelegate sendMessage)
        {
            m_SendMessage = sendMessage;
        }

        public void RegisterMessageServicePostMessage(PostMessageDelegate postMessage)
        {
            m_PostMessage = postMessage;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static JToken Find(JObject args, string name)
        {
            return args.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The JSON value as the parameter's type; an object or array given for a string
        /// parameter is passed as its JSON text. A missing value gives the parameter's default.
        /// </summary>
        private static object Bind(JToken value, ParameterInfo parameter)
        {
            if (value == null)
                return parameter.DefaultValue;
            if (parameter.ParameterType == typeof(string) && (value.Type == JTokenType.Object || value.Type == JTokenType.Array))
                return value.ToString(Formatting.None);
            return value.ToObject(parameter.ParameterType);
        }

        private static string Error(string message)
        {
            return JsonConvert.SerializeObject(new Core.JMessage { Code = 1, Message = message, Info = "" });
        }

        /// <summary>
        /// One instance of each browser driver (IActionBase) of the assembly for BrowserAction; when
        /// not all of its types load, the exported ones that did.
        /// </summary>
        private static void AddBrowserActions(Assembly assembly)
        {
            var drivers = WebBrowserManager.Info.ActionBase;
            Type[] types;
            try
            {
                types = assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null && t.IsVisible).ToArray();
            }
            foreach (var type in types.Where(IsDriver))
            {
                lock (drivers)
                {
                    if (drivers.All(d => d.GetType() != type))
                        drivers.Add((IActionBase)Activator.CreateInstance(type));
                }
            }
        }

        private static bool IsDriver(Type t)
        {
            try
            {
                return typeof(IActionBase).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                return false; // a type whose fields' types can't be loaded is not one that did
            }
        }

        /// <summary>
        /// The package's assembly from its folder, else the one beside the loader.
        /// </summary>
        private Assembly LoadAssembly(PluginPackage package)
        {
            var path = Path.Combine(package.Directory, package.Assembly);
            if (!File.Exists(path))
                path = Path.Combine(m_ProbeDirectories.Last(), package.Assembly);
            var name = AssemblyName.GetAssemblyName(path);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                   ?? Assembly.LoadFrom(path);
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            foreach (var dir in m_ProbeDirectories)
            {
                var path = Path.Combine(dir, name + ".dll");
                if (File.Exists(path))
                    return Assembly.LoadFrom(path);
            }
            return null;
        }

        private class PluginPackage
        {
            public string Name { get; set; }
            public string Version { get; set; }
            public string Assembly { get; set; }
            public string EntryType { get; set; }
            public string Directory { get; set; }
            public Assembly EntryAssembly { get; set; }
            public object Instance { get; set; }
        }
    }
}
