using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// The plugins' abilities by name, filled by the PluginLoader from the packages it loads: an
    /// ability "PluginName.TypeName" is the public class TypeName of the plugin PluginName's
    /// assembly (e.g. "GUIWindows.GuiOperator").
    /// </summary>
    public static class InstanceManager
    {
        private static readonly ConcurrentDictionary<string, Assembly> s_PluginAssemblies = new ConcurrentDictionary<string, Assembly>();
        private static readonly ConcurrentDictionary<string, object> s_Abilities = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Called by the loader for each package it loads.
        /// </summary>
        public static void AddPlugin(string pluginName, Assembly assembly)
        {
            s_PluginAssemblies[pluginName] = assembly;
        }

        /// <summary>
        /// A loaded assembly by its simple name, or null.
        /// </summary>
        public static Assembly GetAssembly(string assemblyName)
        {
            return s_PluginAssemblies.Values.Concat(AppDomain.CurrentDomain.GetAssemblies())
                .FirstOrDefault(a => a.GetName().Name == assemblyName);
        }

        /// <summary>
        /// The ability named name as T: one shared instance, or with isSingleton false a new one
        /// made with args. Throws when no loaded plugin has it.
        /// </summary>
        public static T GetAbility<T>(string name, bool isSingleton = true, object[] args = null)
        {
            var separator = name.IndexOf('.');
            Type type = null;
            if (separator > 0 && s_PluginAssemblies.TryGetValue(name.Substring(0, separator), out var assembly))
            {
                var typeName = name.Substring(separator + 1);
                type = assembly.GetExportedTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
            }
            if (type == null)
                throw new InvalidOperationException($"没有找到插件能力[{name}]，插件未加载");
            if (!isSingleton)
                return (T)Activator.CreateInstance(type, args ?? new object[0]);
            return (T)s_Abilities.GetOrAdd(name, _ => Activator.CreateInstance(type));
        }
    }
}
