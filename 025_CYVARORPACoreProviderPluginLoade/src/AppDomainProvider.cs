/*
 * Keeps one plugin loader per package path, each inside its own IndeedAppDomain held in a
 * concurrent dictionary, and sends init and run requests to it as commands handed to a
 * CommandConsumer. Each run first gets or creates the package's loader and sets NeedRestart. On
 * first use it auto-initialises the loader, which also restores a parameter saved encrypted in
 * token.json under the current client process id. PluginLoaderSetParam applies a parameter
 * directly and rewrites that file. PluginLoaderDispose removes a package's domain and unloads it,
 * and exits the process with code 1 when unloading takes over 500 ms or fails, or when NeedRestart
 * is set on the user client. The private queue helpers run commands from a bounded
 * BlockingCollection on an STA background thread and record the command in progress, so disposal
 * can cancel its wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYVARO.RPA.Core.Abstract;
using CYVARO.RPA.Core.Common;
using CYVARO.RPA.Core.Common.Generic;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider
{
    [Serializable]
    public class AppDomainProvider : IPluginLoaderProvider, IDisposable
    {
        #region Fields

        /// <summary>
        /// Passed to every command this class creates, so all plugin loader logging goes through
        /// one logger.
        /// </summary>
        private readonly ILogger m_Logger;

        /// <summary>
        /// 存放插件应用程序域的容器
        /// </summary>
        private readonly ConcurrentDictionary<string, IndeedAppDomain<PluginLoaderInstanceWrapper>> m_PluginLoaderDictionary;

        /// <summary>
        /// 当前运行Command
        /// </summary>
        private ConcreteCommand m_CurrentCommand;

        /// <summary>
        /// 命名消费者
        /// </summary>
        private readonly CommandConsumer m_Consumer;

        /// <summary>
        /// 最大队列
        /// </summary>
        private const int MaxQueueCapacity = 100;

        /// <summary>
        /// 加入队列超时时间（毫秒）
        /// </summary>
        private const int QueueOverTime = 90_000_000;

        /// <summary>
        /// 处理队列里的Command
        /// </summary>
        private readonly BlockingCollection<ConcreteCommand> m_ActionCommandCollection;
        private readonly BlockingCollection<ConcreteCommand> m_ExecutionCommandCollection;
        private readonly Thread m_ConsumeActionThreadSTA;
        private readonly Thread m_ConsumeExecutionThreadSTA;
        #endregion

        /// <summary>
        /// 需要走STA线程的插件
        /// </summary>
        private readonly List<string> m_NeedSTAPluginNames = new List<string>(new string[]
        {
                    "Dialog",
                    "Element.IsSimilarElementExist",
                    "Mobile.CheckMobileSelector",
                    "Element.IsElementExist",
                    "Element.CaptureSimilar"
        });

        #region Construct

        /// <summary>
        /// 插件加载入口类
        /// </summary>
        public AppDomainProvider()
        {
        }

        /// <summary>
        /// Stores the logger and consumer and starts with an empty dictionary. The parameterless
        /// constructor it chains to does nothing, so these three fields are set only by this
        /// overload.
        /// </summary>
        public AppDomainProvider(ILogger aLogger, CommandConsumer aComsumer) : this()
        {
            this.m_Logger = aLogger;
            m_Consumer = aComsumer;
            m_PluginLoaderDictionary = new ConcurrentDictionary<string, IndeedAppDomain<PluginLoaderInstanceWrapper>>();

        }

        #endregion
        public IMessageNofify MessageNofify { get; set; }
        #region Public Methods

        /// <summary>
        /// request dispose plugin
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task PluginLoaderDispose(string aPackagePath, CancellationToken aCancellationToken = default)
        {
            // Task.Run is given an async lambda, so the returned task completes only after the
            // inner awaits finish, and exceptions escaping the lambda reach the caller.
            await Task.Run(async () =>
            {
                // Throws before anything is touched, so a cancelled request leaves the domain
                // registered and loaded.
                aCancellationToken.ThrowIfCancellationRequested();

                // A null or empty path is only logged, and no domain is removed.
                if (string.IsNullOrEmpty(aPackagePath))
                {
                    this.m_Logger.LogInfo("Ignore null PackagePath", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                }
                else
                {
                    this.m_Logger.LogInfo(aPackagePath ?? "", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                    //cancel current executing
                    CancelCommand(aPackagePath);

                    // 移除字典中key是aPackagePath的记录在unload其值
                    if (this.m_PluginLoaderDictionary.TryRemove(key: aPackagePath, out var value))
                    {
                        // The entry is removed before unloading starts. A later lookup for the
                        // same path therefore creates a fresh domain instead of returning this one
                        // while it unloads.
                        m_Logger.LogDebug($"AppDomain: {value.DomainName} will be unloaded", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                        try
                        {
                            // Read before the unload starts. The Run methods set this flag to
                            // true, so on the user client any package that has run work leads to a
                            // process exit after it is unloaded.
                            var needRestartflag = value.Instance.NeedRestart;
                            var awaitableTask = Task.Delay(500);
                            // Unload runs on its own task, raced against a 500 ms delay, and
                            // whichever finishes first decides the path. For example, an unload
                            // taking 2 s loses to the delay and the process exits.
                            var completedTask = await Task.WhenAny(awaitableTask, Task.Run(() => value.Unload()));
                            if (completedTask == awaitableTask)
                            {
                                // Exit is started on a separate task that is not awaited, so this
                                // method returns normally while the process shuts down with code
                                // 1.
                                _ = Task.Run(() =>
                                {
                                    this.m_Logger.LogError("Restart becasue of unload time out", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                                    Environment.Exit(exitCode: 1);
                                });
                            }
                            else
                            {
                                // Awaiting the finished unload task rethrows any exception from
                                // Unload, so the catch blocks below handle it.
                                await completedTask;
                                // 只有user ide进程（iirpa reboot）会执行
                                if (Global.Client == ClientID.USER && needRestartflag)
                                {
                                    _ = Task.Run(async () =>
                                    {
                                        this.m_Logger.LogInfo("Restart becasue of factory dispose", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                                        // MaxQueueCapacity is reused here as a 100 ms pause, which
                                        // lets the log line be written before exiting.
                                        await Task.Delay(MaxQueueCapacity);
                                        Environment.Exit(exitCode: 1);
                                    });
                                }
                                else
                                {
                                    this.m_Logger.LogInfo($"AppDomain: {value.DomainName} has been unloaded successfully", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                                }
                            }
                        }
                        catch (CannotUnloadAppDomainException ex)
                        {
                            // A CannotUnloadAppDomainException gets one synchronous retry. If that
                            // retry throws too, the exception leaves this method, since the retry
                            // is outside the try.
                            m_Logger.LogError(ex, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                            value.Unload();
                        }
                        catch (Exception ex)
                        {
                            // Any other unload failure is logged and ends the process with code 1
                            // after the same 100 ms pause.
                            m_Logger.LogError($"AppDomain: {value.DomainName} failed to be unloaded", ex, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                            this.m_Logger.LogInfo("Restart becasue of fail to be unloaded", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                            await Task.Delay(MaxQueueCapacity);
                            Environment.Exit(exitCode: 1);
                        }
                    }
                    else
                    {
                        // No domain was registered for this path, for example because it was never
                        // loaded or was already disposed.
                        this.m_Logger.LogWarning($"Invalid PackagePath: {aPackagePath}", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                    }
                }
            }, aCancellationToken);
        }

        /// <summary>
        /// 初始化插件
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="anInstallationPath"></param>
        /// <param name="aCanellationToken"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderInit(string aPackagePath, string anInstallationPath = "", CancellationToken aCanellationToken = default)
        {
            // Gets or creates the package's domain first, so initialising an unknown path also
            // registers it in the dictionary.
            var aCommand = new PluginLoaderInitCommand(GetPluginLoaderToExecute(aPackagePath), aPackagePath, anInstallationPath, this.m_Logger);

            // The command is handed to the consumer before the cancellation check. A cancelled
            // token therefore still leaves the command queued and only makes this call throw.
            m_Consumer.Add(aCommand);
            aCanellationToken.ThrowIfCancellationRequested();

            // Returns whatever CommandResult holds once Add returns, because Task.FromResult adds
            // no waiting of its own.
            return await Task.FromResult(aCommand.CommandResult);
        }

        /// <summary>
        /// 运行插件
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aPluginName"></param>
        /// <param name="anAction"></param>
        /// <param name="aJsonParam"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="aTimeOut"></param>
        /// <param name="anIsNeedCancel"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderRun(string aPackagePath, string aPluginName, string anAction, string aJsonParam, CancellationToken cancellationToken = default,
            int aTimeOut = -1, bool anIsNeedCancel = true)
        {
            // The same steps are used by PluginLoaderRunByClient and PluginLoaderRunByClientSTA:
            // get or create the loader, set NeedRestart, auto-initialise, then hand a run command
            // to the consumer.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            // Once set, this flag makes PluginLoaderDispose exit the process after unloading this
            // package on the user client.
            currentPluginLoader.NeedRestart = true;//9.11.1.0收到任务执行，将NeedRestart设为true
            // Awaited before the run command is built, so on first use the init command is handed
            // to the consumer and any saved parameter is applied first.
            await this.AutoInit(currentPluginLoader, aPackagePath);
            var aCommand = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger);
            m_Consumer.Add(aCommand);
            return await Task.FromResult(aCommand.CommandResult);
        }

        public async Task<object> PluginLoaderRunByClient(string aPackagePath, string aPluginName, string anAction, string aJsonParam, int aTimeOutSecond, CancellationToken cancellationToken = default)
        {
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            currentPluginLoader.NeedRestart = true;//9.11.1.0收到任务执行，将NeedRestart设为true
            await AutoInit(currentPluginLoader, aPackagePath);
            var aCommand = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger);
            m_Consumer.Add(aCommand);
            return await Task.FromResult(aCommand.CommandResult);
        }

        #region anytimecut
        /// <summary>
        /// ActivityPackageRunByClient
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aPluginName"></param>
        /// <param name="anAction"></param>
        /// <param name="aJsonParam"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderRunByClientSTA(string aPackagePath, string aPluginName, string anAction, string aJsonParam, int aTimeOutSecond, CancellationToken aCancellationToken)
        {
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            currentPluginLoader.NeedRestart = true;//9.11.1.0收到任务执行，将NeedRestart设为true
            await AutoInit(currentPluginLoader, aPackagePath);
            var aCommand = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger);
            m_Consumer.Add(aCommand);
            return await Task.FromResult(aCommand.CommandResult);
        }
        #endregion

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aParam"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task PluginLoaderSetParam(string aPackagePath, string aParam, CancellationToken aCancellationToken = default)
        {
            // On first use, AutoInit may apply the parameter saved earlier in token.json before
            // the new one below replaces it.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            await AutoInit(currentPluginLoader, aPackagePath);
            var aCommand = new PluginLoaderSetParamCommand(currentPluginLoader, aPackagePath, aParam, m_Logger);
            aCancellationToken.ThrowIfCancellationRequested();
            // Unlike init and run, the set-param command executes directly on the calling thread
            // instead of going through the consumer.
            aCommand.ExecuteWithResult();
            try
            {
                // The file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Writing shorter JSON over a longer old file would leave trailing bytes and make
                // it unparseable.
                if (System.IO.File.Exists("token.json"))
                {
                    System.IO.File.Delete("token.json");
                }
                // token.json is a relative path, so it resolves against the current working
                // directory; AutoInit reads the same name.
                using (FileStream fs = System.IO.File.Open("token.json", FileMode.OpenOrCreate))
                using (StreamWriter sw = new StreamWriter(fs))
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    // The rewritten file holds a single entry keyed by this client's process id.
                    // Only a process with the same Global.ClientProcessId restores it in AutoInit.
                    string p = SercurityUtils.Encrypt(aParam);
                    // [currentPluginProcessId: encryptedToken pairs] 10.0.4.10 token encry
                    JObject json = new JObject { { Global.ClientProcessId.ToString(), p } };
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(jw, json);
                    m_Logger.LogInfo("save param", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                }


            }
            catch (Exception ex)
            {
                // A failed save is only logged, since the parameter has already been applied to
                // the loader above.
                m_Logger.LogError("保存token文件失败", ex, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
            }
        }

        /// <summary>
        /// 处理回调信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string PluginLoaderCallBackHandler(string param)
        {
            // Returns the input unchanged.
            return param;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the loader for a package, and creates and registers a new IndeedAppDomain when
        /// the path is not yet in the dictionary.
        /// </summary>
        private PluginLoaderInstanceWrapper GetPluginLoaderToExecute(string aPackagePath)
        {
            try
            {
                PluginLoaderInstanceWrapper aPluginLoader = null;
                //=================================获取PluginLoader指针=================================
                //1.先在缓存字典里面尝试获取对应插件的AppDomain
                if (m_PluginLoaderDictionary.TryGetValue(aPackagePath, out var value))
                {
                    aPluginLoader = value.Instance;
                }
                else
                {
                    //2.若不存在，则创建新的AppDomain并加载
                    if (m_PluginLoaderDictionary.TryAdd(aPackagePath, new IndeedAppDomain<PluginLoaderInstanceWrapper>(m_Logger)))
                    {
                        // If another caller adds the same path between the lookup and TryAdd,
                        // TryAdd returns false, aPluginLoader stays null and the exception below
                        // is thrown.
                        if (m_PluginLoaderDictionary.TryGetValue(aPackagePath, out var indeedAppDomain))
                        {
                            aPluginLoader = indeedAppDomain.Instance;
                        }
                    }
                }

                if (aPluginLoader == null)
                {
                    throw new Exception("Can not get PluginLoader or create Domain");
                }

                // Logs every registered path with its domain name and HasFirstInit flag, one per
                // line.
                this.m_Logger.LogDebug($"Domains in use:" +
                                       $"{Environment.NewLine}{string.Join(Environment.NewLine, 
                                           m_PluginLoaderDictionary?.Select(p => $"{p.Key}-{p.Value.DomainName}-{p.Value.Instance.HasFirstInit}"))}",
                    RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                return aPluginLoader;
            }
            catch (OutOfMemoryException e)
            {
                this.m_Logger.LogError("Core server will be retarted because of OutOfMemoryException", e, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                // Disposal is started without being awaited. The exception is rethrown at once,
                // while the domain for this path is removed and unloaded in the background, which
                // can end the process.
                this.PluginLoaderDispose(aPackagePath);
                throw;
            }
            catch (Exception e)
            {
                // Also reached for a null aPackagePath, because ConcurrentDictionary rejects null
                // keys with ArgumentNullException; the error is logged and rethrown.
                this.m_Logger.LogError(e, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                throw;
            }
        }

        private void CancelCommand(string aPackagePath)
        {
            // m_CurrentCommand is only assigned by ConsumeCommandsSTA. When it is null or belongs
            // to another package, nothing is cancelled.
            if (m_CurrentCommand?.PackagePath == aPackagePath)
            {
                m_CurrentCommand?.CancelWaitResult();
            }
        }

        private async Task AutoInit(PluginLoaderInstanceWrapper currentPluginLoader, string aPackagePath)
        {
            // Runs only while the loader reports HasFirstInit as false; otherwise the caller goes
            // straight to building its command.
            if (!currentPluginLoader.HasFirstInit)
            {
                m_Logger.LogWarning("HasFirstInit is False.AutoInit Start...", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                // Goes through PluginLoaderInit, which reuses the domain already registered for
                // this path.
                await PluginLoaderInit(aPackagePath);

                try
                {
                    if (System.IO.File.Exists("token.json"))
                    {
                        //read from token.json file
                        string hasEncrypt = System.IO.File.ReadAllText("token.json");
                        m_Logger.LogInfo("token.json read", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                        JObject json = JObject.Parse(hasEncrypt);
                        // Only the entry for this process id is used. A file written by a process
                        // with another id is logged as an error, and no parameter is restored.
                        if (json[Global.ClientProcessId.ToString()] != null)
                        {
                            m_Logger.LogInfo("Auto SetParam Start", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                            string m = SercurityUtils.Decrypt(json[Global.ClientProcessId.ToString()].ToString());
                            var aCommand = new PluginLoaderSetParamCommand(currentPluginLoader, aPackagePath, m, m_Logger);
                            // Executed directly, as in PluginLoaderSetParam, rather than through
                            // the consumer.
                            aCommand.ExecuteWithResult();
                            m_Logger.LogInfo("Auto SetParam End", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                        }
                        else
                        {
                            m_Logger.LogError($"ProcessId is not correct:{Global.ClientProcessId}", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read, parse and decrypt failures are all caught here. The caller continues
                    // without the saved parameter.
                    m_Logger.LogError("读取token文件失败", ex, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                }
            }
        }

        #endregion

        #region implement Dispose

        /// <summary>
        /// Unloads every registered domain synchronously, with no timeout, and leaves the entries
        /// in the dictionary.
        /// </summary>
        public void Dispose()
        {
            m_Logger.LogInfo($"AppDomainProvider is disposed", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
            if (m_PluginLoaderDictionary.Any())
            {
                foreach (var aPluginLoaderAppDomain in m_PluginLoaderDictionary.Values)
                {
                    aPluginLoaderAppDomain.Unload();
                }
            }
        }

        #endregion


        /// <summary>
        /// Creates a collection bounded at MaxQueueCapacity (100) and returns it through the ref
        /// parameter, then starts a background thread that consumes it; aStackCapacity is passed as
        /// the thread's maximum stack size.
        /// </summary>
        private void InitialAndStartThread(Thread aThread, ref BlockingCollection<ConcreteCommand> aCommands, int aStackCapacity = 1, CancellationToken aCancellationToken = default)
        {
            aCommands = new BlockingCollection<ConcreteCommand>(MaxQueueCapacity);
            aThread = new Thread(ConsumeCommandsSTA, aStackCapacity)
            {
                IsBackground = true
            };
            // The apartment state must be set before Start.
            aThread.SetApartmentState(ApartmentState.STA);
            // The collection and token travel together in an anonymous object, which
            // ConsumeCommandsSTA reads back through dynamic.
            aThread.Start(new { Commands = aCommands, Token = aCancellationToken });
        }
        /// <summary>
        /// The add runs on a pool thread so the caller is not blocked while the bounded queue is
        /// full; it returns false when no slot frees up in time.
        /// </summary>
        private async Task<bool> AddCommandToQueue(ConcreteCommand aCommand, BlockingCollection<ConcreteCommand> aCommands, CancellationToken aCancellationToken = default)
        {
            return await Task.Run(() =>
            {
                // QueueOverTime is in milliseconds, so 90,000,000 ms allows 25 hours before giving
                // up. A cancelled token makes TryAdd throw OperationCanceledException instead of
                // returning false.
                var add = aCommands.TryAdd(aCommand, QueueOverTime, aCancellationToken);
                if (!add)
                {
                    m_Logger.LogInfo($"当前排队的Command达到上限 {aCommands.Count} , 并且等待时间超时 {QueueOverTime}", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                    m_Logger.LogError($"当前排队的Command达到上限 {aCommands.Count} , 并且等待时间超时 {QueueOverTime}", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                }
                //执行一个命令(此时状态不是同步还是异步都不确定，需要之后使用get获取到执行后的结果)                            
                m_Logger.LogInfo($"{nameof(aCommands)}: {aCommands.Count}", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                return add;
            }, aCancellationToken);
        }

        /// <summary>
        /// 创建插件加载运行时需要的线程，  不可用
        /// </summary>
        /// <param name="aParameter"></param>
        private void ConsumeCommandsSTA(object aParameter)
        {
            // Reads back the anonymous object built in InitialAndStartThread; the as cast yields
            // null when Commands is not a BlockingCollection<ConcreteCommand>.
            var aCommandsCollection = ((dynamic)aParameter).Commands as BlockingCollection<ConcreteCommand>;
            if (aCommandsCollection != null)
            {
                var aToken = (CancellationToken)((dynamic)aParameter).Token;
                // Take blocks until a command arrives. Cancelling the token makes it throw
                // OperationCanceledException, which also ends the loop.
                while (!aToken.IsCancellationRequested)
                {
                    //从队列里取出命令
                    m_CurrentCommand = aCommandsCollection.Take(aToken);
                    // A command whose package was disposed after it was queued no longer finds its
                    // domain in the dictionary, so it is skipped with an error log.
                    if (!string.IsNullOrEmpty(m_CurrentCommand.PackagePath) && m_PluginLoaderDictionary.ContainsKey(m_CurrentCommand.PackagePath))
                    {
                        // Runs while m_CurrentCommand points at it, so PluginLoaderDispose can
                        // cancel its wait through CancelCommand. The field is cleared afterwards
                        // so a finished command is not cancelled.
                        m_CurrentCommand.ExecuteWithResult();
                    }
                    else
                    {
                        m_Logger.LogError("ignore command: " + m_CurrentCommand.GetType().Name + " " + m_CurrentCommand.PackagePath, RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
                    }
                    // the following Sleep can reduce the possibility of deadlock on the lock queue    
                    m_CurrentCommand = null;
                    Thread.Sleep(50);
                    // Cancellation during the pause ends the thread by throwing rather than
                    // through the loop condition.
                    aToken.ThrowIfCancellationRequested();
                }
            }
            else
            {
                // Logged when the parameter carries no usable collection; the thread then ends
                // without consuming anything.
                m_Logger.LogError($"{aParameter} is not CommandCollection", RpaLogUtils.GetMemberName(), RpaLogUtils.GetSourceFilePath());
            }
        }
    }
}
