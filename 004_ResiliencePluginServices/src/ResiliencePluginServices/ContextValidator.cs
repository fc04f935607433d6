using System;
using System.Diagnostics;
using System.IO;

namespace ResiliencePluginServices
{
    /// <summary>
    /// Checks the start settings before any window starts: the loader file must exist, and a
    /// parent id other than "Host" must be a running process.
    /// </summary>
    public static class ContextValidator
    {
        private static Process s_Parent;

        public static void Validate(StartConfigContext config)
        {
            if (!File.Exists(config.PluginLoaderPath))
                throw new FileNotFoundException($"PluginLoader不存在：{config.PluginLoaderPath}", config.PluginLoaderPath);
            if (config.ParentProcessorPID == "Host")
                return;
            if (!int.TryParse(config.ParentProcessorPID, out var pid))
                throw new ArgumentException($"父进程PID不是数字：{config.ParentProcessorPID}");
            try
            {
                s_Parent = Process.GetProcessById(pid);
                // Under Mono, GetProcessById finds this handle again for as long as it has not seen
                // the process exit, and a handle to a process that is not a child sees that only
                // while it is waited on: waiting here lets StartForm's parent check see it gone.
                s_Parent.EnableRaisingEvents = true;
            }
            catch (ArgumentException)
            {
                throw new ArgumentException($"父进程[{pid}]不存在，服务无法启动！");
            }
        }
    }
}
