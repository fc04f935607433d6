using System;
using System.Threading;
using CYVARO.RPA.Core.Log;
using Newtonsoft.Json;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command
{
    /// <summary>
    /// One call on a package's PluginLoader. ExecuteWithResult runs it (on the consumer's thread
    /// or the caller's); CommandResult waits until it has run, up to the command's timeout, or
    /// until CancelWaitResult, and gives its result (an error of the call is thrown again there).
    /// </summary>
    public abstract class ConcreteCommand
    {
        protected readonly PluginLoaderInstanceWrapper m_PluginLoader;
        protected readonly ILogger m_Logger;
        /// <summary>
        /// Zero or negative, the default -1 included, means the reader waits without limit.
        /// </summary>
        private readonly int m_TimeOutSecond;
        /// <summary>
        /// Stays set once signalled, so every later read returns at once.
        /// </summary>
        private readonly ManualResetEventSlim m_Executed = new ManualResetEventSlim(false);
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private object m_Result;
        private Exception m_Error;

        protected ConcreteCommand(PluginLoaderInstanceWrapper aPluginLoader, string aPackagePath, ILogger aLogger, int aTimeOutSecond = -1)
        {
            m_PluginLoader = aPluginLoader;
            PackagePath = aPackagePath;
            m_Logger = aLogger;
            m_TimeOutSecond = aTimeOutSecond;
        }

        public string PackagePath { get; }

        public object CommandResult
        {
            get
            {
                try
                {
                    var timeout = m_TimeOutSecond > 0 ? TimeSpan.FromSeconds(m_TimeOutSecond) : Timeout.InfiniteTimeSpan;
                    // A timed-out read answers a JSON error instead of throwing; the command still
                    // runs afterwards, and a later read can still get its result.
                    if (!m_Executed.Wait(timeout, m_Cancel.Token))
                        return JsonConvert.SerializeObject(new JMessage { Code = 1, Message = "time out" });
                }
                catch (OperationCanceledException)
                {
                    // Wait checks the token before anything else, so after CancelWaitResult every
                    // read answers "cancel", even once the command has run.
                    return JsonConvert.SerializeObject(new JMessage { Code = 1, Message = "cancel" });
                }
                // Each reader gets the very exception object the call raised.
                if (m_Error != null)
                    throw m_Error;
                return m_Result;
            }
        }

        public void ExecuteWithResult()
        {
            try
            {
                // Result and error are stored before Set runs in the finally, so a released reader
                // sees them.
                m_Result = Execute();
            }
            catch (Exception e)
            {
                m_Logger.LogError($"{GetType().Name} failed", e);
                m_Error = e;
                // Rethrown so the consumer logs it as well; the reader gets it through m_Error.
                throw;
            }
            finally
            {
                // In finally so a failed call releases its reader too; without it the reader would
                // wait out the timeout, or forever.
                m_Executed.Set();
            }
        }

        public void CancelWaitResult()
        {
            // Only ends the waiting; a queued command still runs.
            m_Cancel.Cancel();
        }

        protected abstract object Execute();
    }

    public class PluginLoaderInitCommand : ConcreteCommand
    {
        private readonly string m_InstallationPath;

        public PluginLoaderInitCommand(PluginLoaderInstanceWrapper aPluginLoader, string aPackagePath, string anInstallationPath, ILogger aLogger)
            : base(aPluginLoader, aPackagePath, aLogger)
        {
            m_InstallationPath = anInstallationPath;
        }

        protected override object Execute()
        {
            var result = m_PluginLoader.PluginLoader.Init(PackagePath, m_InstallationPath);
            // Set only after Init returns; an Init that throws leaves the flag unchanged.
            m_PluginLoader.HasFirstInit = true;
            return result;
        }
    }

    public class PluginLoaderRunCommand : ConcreteCommand
    {
        private readonly string m_PluginName;
        private readonly string m_Action;
        private readonly string m_JsonParam;

        public PluginLoaderRunCommand(PluginLoaderInstanceWrapper aPluginLoader, string aPackagePath, string aPluginName, string anAction,
            string aJsonParam, ILogger aLogger, int aTimeOutSecond = -1)
            : base(aPluginLoader, aPackagePath, aLogger, aTimeOutSecond)
        {
            m_PluginName = aPluginName;
            m_Action = anAction;
            m_JsonParam = aJsonParam;
        }

        protected override object Execute()
        {
            m_PluginLoader.IsRunning = true;
            try
            {
                return m_PluginLoader.PluginLoader.Run(m_PluginName, m_Action, m_JsonParam);
            }
            finally
            {
                // Reset in finally so a failing Run does not leave the flag set.
                m_PluginLoader.IsRunning = false;
            }
        }
    }

    public class PluginLoaderSetParamCommand : ConcreteCommand
    {
        private readonly string m_Param;

        public PluginLoaderSetParamCommand(PluginLoaderInstanceWrapper aPluginLoader, string aPackagePath, string aParam, ILogger aLogger)
            : base(aPluginLoader, aPackagePath, aLogger)
        {
            m_Param = aParam;
        }

        protected override object Execute()
        {
            m_PluginLoader.PluginLoader.SetSharedVariable(m_Param);
            return null;
        }
    }
}
