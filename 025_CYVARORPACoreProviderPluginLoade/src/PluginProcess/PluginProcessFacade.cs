using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CYVARO.RPA.Core.IPCExtension;
using CYVARO.RPA.Core.IPCExtension.Message;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.Plugin.Core.Entities;
using Newtonsoft.Json;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    /// <summary>
    /// The plugin process (004) seen from the core server: starts it with the loader path and this
    /// process's id, waits for the status 3 it reports through the core server's IPCServer
    /// (IPCService publishes it on "PluginServicesStatus"), and sends it requests on its own pipe
    /// (the pipe root plus its process id). The monitor starts it again when it is gone; a
    /// restart stops the current process and leaves the new start to the monitor.
    /// </summary>
    public class PluginProcessFacade : IDisposable
    {
        private const string StatusKey = "PluginServicesStatus";
        private readonly ILogger m_Logger;
        private readonly ISubscriber m_Subscriber;
        private readonly string m_PluginProcessPath;
        private readonly int m_StartTimeout;
        private readonly PluginProcessMonitor m_Monitor;
        private readonly object m_StartLock = new object();
        private Process m_Process;

        public PluginProcessFacade(ILogger aLogger, ISubscriber aSubscriber, string aPluginProcessPath, string aPluginLoaderPath, int aStartTimeout = 30000)
        {
            m_Logger = aLogger;
            m_Subscriber = aSubscriber;
            m_PluginProcessPath = aPluginProcessPath;
            m_StartTimeout = aStartTimeout;
            PluginProcessStartArg = $"\"{aPluginLoaderPath}\" -p {Process.GetCurrentProcess().Id}";
            m_Monitor = new PluginProcessMonitor(this);
        }

        public string PluginProcessStartArg { get; }

        public int CurrentPluginProcessId { get; private set; }

        public PluginProcessStatus Status { get; private set; }

        public bool IsSetToken { get; private set; }

        private string PipeName => string.Format(StartConfigContext.PipeNameRoot, CurrentPluginProcessId);

        /// <summary>
        /// Starts the plugin process (-r tells it whether it is a restart) and returns once it has
        /// reported its pipe started; the first start also starts the monitor.
        /// </summary>
        public void Start(string aStartArg, bool anIsFirstStart)
        {
            lock (m_StartLock)
            {
                using (var started = new Subject(StatusKey, m_Subscriber))
                {
                    Status = PluginProcessStatus.Starting;
                    m_Process = Process.Start(new ProcessStartInfo(m_PluginProcessPath, $"{aStartArg} -r {!anIsFirstStart}") { UseShellExecute = false });
                    CurrentPluginProcessId = m_Process.Id;
                    m_Logger.LogInfo($"plugin process {CurrentPluginProcessId} started: {m_PluginProcessPath} {aStartArg}");
                    var watch = Stopwatch.StartNew();
                    while (true)
                    {
                        if (m_Process.HasExited)
                            throw new InvalidOperationException($"plugin process {CurrentPluginProcessId} exited with code {m_Process.ExitCode}");
                        if (watch.ElapsedMilliseconds > m_StartTimeout)
                            throw new TimeoutException($"plugin process {CurrentPluginProcessId} did not report started in {m_StartTimeout}ms");
                        try
                        {
                            started.Pending(200);
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }
                        if (JsonConvert.DeserializeObject<IPCStatusMessage>(started.Value).Status == (int)PluginProcessStatus.Started)
                            break;
                    }
                    Status = PluginProcessStatus.Started;
                }
            }
            if (anIsFirstStart)
                m_Monitor.KeepLiveMonitor();
        }

        public void Restart()
        {
            StopProcess();
        }

        public void TimeOutRestart()
        {
            StopProcess();
        }

        /// <summary>
        /// Stops watching the plugin process and ends it (the core server shuts down).
        /// </summary>
        public void Dispose()
        {
            m_Monitor.StopLiveMonitor();
            StopProcess();
        }

        public void ClearProcessStatus()
        {
            Status = PluginProcessStatus.None;
            IsSetToken = false;
        }

        /// <summary>
        /// Throws when no running process has the id.
        /// </summary>
        public Process GetProcessByPid(int aProcessId)
        {
            var process = Process.GetProcessById(aProcessId);
            if (aProcessId == m_Process?.Id && m_Process.HasExited)
                throw new InvalidOperationException($"plugin process {aProcessId} has exited");
            return process;
        }

        public async Task<object> Init(PluginIPCInitializeRequest aRequest)
        {
            Status = PluginProcessStatus.Initialize;
            try
            {
                var result = await Send("InitializePlugin", aRequest);
                Status = PluginProcessStatus.Ready;
                return result;
            }
            catch
            {
                Status = PluginProcessStatus.Started;
                throw;
            }
        }

        /// <summary>
        /// Waits up to aTimeout ms for a running init to end; true when it has.
        /// </summary>
        public bool WaitInit(int aTimeout)
        {
            return SpinWait.SpinUntil(() => Status != PluginProcessStatus.Initialize, aTimeout);
        }

        public async Task<object> RunAsync(PluginIPCRequest aRequest)
        {
            var result = await Send("ExecuteReceiveMessage", aRequest);
            return JsonConvert.DeserializeObject<PluginIPCResult>(result).Result;
        }

        public async Task ShareCommonValue(PluginIPCShareValueRequest aRequest)
        {
            await Send("ConfigShareValue", aRequest);
            IsSetToken = true;
        }

        private Task<string> Send(string anAction, object aRequest)
        {
            var pipeName = PipeName;
            return Task.Run(() => IPCClient.Send(pipeName, anAction, JsonConvert.SerializeObject(aRequest)).Result);
        }

        private void StopProcess()
        {
            ClearProcessStatus();
            try
            {
                m_Process?.Kill();
                m_Process?.WaitForExit(5000);
            }
            catch (Exception e)
            {
                m_Logger.LogWarning("stop plugin process", e);
            }
        }
    }
}
