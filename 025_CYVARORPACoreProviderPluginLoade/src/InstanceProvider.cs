/*
 * Routes plugin init, run, set-param and dispose requests for each package path to a
 * PluginLoaderInstanceWrapper kept in a concurrent dictionary, creating the wrapper on first use.
 * Init and run requests become command objects handed to the CommandConsumer, and the latest one
 * is remembered so that a dispose can cancel it; set-param executes its command directly. Before
 * the first run on a path, AutoInit queues an init and replays parameters that were saved in
 * token.json under the client process id. The loader's send and post callbacks are wired to this
 * class's handlers, which forward plugin messages to the engine or the object factory through
 * MessageNofify and answer with a serialized JMessage.
 */
using CYVARO.RPA.Core.Common;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.PluginLoader;
using CYVARO.RPA.Plugin.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CYVARO.RPA.Core.Common.JsonRPC;
using CYVARO.RPA.Core;
using CYVARO.RPA.PluginLoader.MessageService;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command;
using CYVARO.RPA.Plugin.Core.Messager;
using CYVARO.RPA.Core.Abstract;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider
{
    /// <summary>
    /// 单个实例
    /// 静态
    /// </summary>
    public class InstanceProvider : IPluginLoaderProvider
    {
        /// <summary>
        /// Must be set before a plugin sends or posts a message, because both handlers call it to
        /// reach the engine or the object factory and wait for the reply.
        /// </summary>
        public IMessageNofify MessageNofify { get; set; }


        private readonly ILogger m_Logger;

        /// <summary>
        /// 是否需要切换到STA线程执行的PlugIn
        /// </summary>
        private readonly List<string> m_NeedSTAPluginNames = new List<string>() { "Dialog", "Element.IsSimilarElementExist", "Mobile.CheckMobileSelector", "Element.IsElementExist","Element.CaptureSimilar" };

        /// <summary>
        /// Plugins in this list run straight on the thread pool, outside the command queue, when
        /// PluginLoaderRun finds the wrapper already flagged IsRunning; any other name is still
        /// queued.
        /// </summary>
        private readonly List<string> m_ConcurrencyPluginNames = new List<string>() { "GUIFireFox.FireFoxRelease", "Element.IsSimilarElementExist", "GUIChrome.ChromeRelease", "Element.IsElementExist" };




        /// <summary>
        /// Keyed by package path. Entries are created lazily by GetPluginLoaderToExecute and
        /// removed by PluginLoaderDispose.
        /// </summary>
        private readonly ConcurrentDictionary<string, PluginLoaderInstanceWrapper> m_PluginLoaderDictionary;

        /// <summary>
        /// Each init and run call, for any package path, overwrites this field, so only the newest
        /// command is held and CancelCommand can reach nothing older.
        /// </summary>
        private ConcreteCommand m_CurrentCommand;

        /// <summary>
        /// Leaves the logger, consumer and dictionary unset; only the two-argument constructor
        /// fills them.
        /// </summary>
        public InstanceProvider()
        {            
           
        }


        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="aLogger"></param>
        /// <param name="aComsumer"></param>
        public InstanceProvider(ILogger aLogger, CommandConsumer aComsumer) : this()
        {

            m_Logger = aLogger;

            m_Consumer = aComsumer;

            m_PluginLoaderDictionary = new ConcurrentDictionary<string, PluginLoaderInstanceWrapper>();
        }


        /// <summary>
        /// 命令处理
        /// </summary>
        private readonly CommandConsumer m_Consumer;

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task PluginLoaderDispose(string aPackagePath, CancellationToken aCancellationToken = default(CancellationToken))
        {
            // The body runs on the thread pool. Passing the token also means that a token already
            // cancelled stops the task before it starts.
            await Task.Run(async () =>
            {
                aCancellationToken.ThrowIfCancellationRequested();
                if (string.IsNullOrEmpty(aPackagePath))
                {
                    m_Logger.LogInfo("Ignore null PackagePath");
                    return;
                }
                
                m_Logger.LogInfo(aPackagePath ?? "");
                // Cancelling before removal lets a running command for this path stop waiting. It
                // has an effect only if this path's command is the latest one issued.
                CancelCommand(aPackagePath);
                // An unknown path falls to the else branch and is only logged as a warning.
                if (m_PluginLoaderDictionary.TryRemove(aPackagePath,out PluginLoaderInstanceWrapper anPluginLoader))
                {
                    try
                    {
                        // For the factory client, the process is ended with exit code 1 after a
                        // 100 ms delay on a task that is not awaited, so this call returns first.
                        // For other clients, removing the entry is the only effect.
                        if (Global.Client == ClientID.FACTORY)
                        {
                            _ = Task.Run(async () =>
                            {                                
                                m_Logger.LogInfo("Restart becasue of factory dispose"); 
                                await Task.Delay(100);
                                Environment.Exit(1);
                                return;
                            });
                            return;
                        }
                    }
                    catch
                    {
                        // Any exception thrown from the block above also ends the process with
                        // exit code 1, after the same 100 ms delay.
                        m_Logger.LogInfo("Restart becasue of fail to be unloaded");
                        await Task.Delay(100);
                        Environment.Exit(1);
                    }

                }
                else
                {
                    m_Logger.LogWarning($"Invalid PackagePath: {aPackagePath}");
                }
                
            }, aCancellationToken);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderInit(string aPackagePath, string anInstallationPath = "", CancellationToken aCanellationToken = default(CancellationToken))
        {        
            // Creates the wrapper if this path has none yet, and registers the message handlers on
            // its loader.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            PluginLoaderInitCommand command = new PluginLoaderInitCommand(currentPluginLoader, aPackagePath, anInstallationPath, m_Logger);
            // Recorded before queuing so that a dispose of the same path can cancel it.
            m_CurrentCommand = command;
            m_Consumer.Add(command);
            // The token is checked only after the command has been queued, so cancellation does
            // not stop the init from being added.
            aCanellationToken.ThrowIfCancellationRequested();
            // Task.FromResult wraps the value read from CommandResult in an already completed
            // task, so the await adds no further waiting.
            return await Task.FromResult<object>(command.CommandResult); 
        }

        /// <summary>
        /// start
        /// aPluginName = start.start
        /// </summary>
        /// <param name="aPluginName">plugin name</param>
        /// <param name="anAction">action</param>
        /// <param name="aJsonParam">json param</param>
        /// <param name="cancellationToken">取消</param>
        /// <param name="anIsNeedCancel">是否需要取消</param>
        /// <returns></returns>
        public async Task<object> PluginLoaderRun(string aPackagePath, string aPluginName, string anAction, string aJsonParam, CancellationToken cancellationToken = default(CancellationToken), int aTimeOut = -1, bool anIsNeedCancel = true)
        {

            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            // For example, Element.IsElementExist requested while the wrapper is marked running
            // goes straight to PluginLoader.Run on the thread pool. Dialog logs the queue error
            // and continues to the normal queued path below.
            if (currentPluginLoader.IsRunning)
            {
                m_Logger.LogWarning($"Additional run request {aPluginName} while other plugin is running.");
                if (m_ConcurrencyPluginNames.Contains(aPluginName))//待定几个可以并发的plug-in
                {
                    return await Task.Run(() =>
                    {
                        return currentPluginLoader.PluginLoader.Run(aPluginName, anAction, aJsonParam);
                    });
                }

                m_Logger.LogError($"{aPluginName} need queue.");
            }

            //兼容多个client有一个token登录的情况
            currentPluginLoader.NeedRestart = true;
            // NeedRestart is set on every run request before AutoInit, which queues an init and
            // replays saved parameters only while HasFirstInit is false.
            await AutoInit(currentPluginLoader, aPackagePath);
            // For a fresh wrapper, the init command has already been passed to m_Consumer.Add
            // inside AutoInit, so it is added before this run command.
            PluginLoaderRunCommand command = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger);
            m_CurrentCommand = command;
            m_Consumer.Add(command);          
            return await Task.FromResult<object>(command.CommandResult);          

        }

        /// <summary>
        /// 执行外部client请求
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aPluginName"></param>
        /// <param name="anAction"></param>
        /// <param name="aJsonParam"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderRunByClient(string aPackagePath, string aPluginName, string anAction, string aJsonParam,int aTimeOutSecond, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Follows the same path as PluginLoaderRun, except that there is no IsRunning check
            // and the timeout in seconds is passed to the command.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            currentPluginLoader.NeedRestart = true;
            await AutoInit(currentPluginLoader, aPackagePath);
            PluginLoaderRunCommand command = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger,aTimeOutSecond);
            m_CurrentCommand = command;
            m_Consumer.Add(command);
            return await Task.FromResult<object>(command.CommandResult);

        }
        /// <summary>
        /// 执行STA线程
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aPluginName"></param>
        /// <param name="anAction"></param>
        /// <param name="aJsonParam"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns></returns>
        public async Task<object> PluginLoaderRunByClientSTA(string aPackagePath, string aPluginName, string anAction, string aJsonParam, int aTimeOutSecond, CancellationToken aCancellationToken = default(CancellationToken))
        {
            // Builds and queues the same PluginLoaderRunCommand, with the same arguments, as
            // PluginLoaderRunByClient.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            currentPluginLoader.NeedRestart = true;

            await AutoInit(currentPluginLoader, aPackagePath);
            PluginLoaderRunCommand command = new PluginLoaderRunCommand(currentPluginLoader, aPackagePath, aPluginName, anAction, aJsonParam, m_Logger, aTimeOutSecond);
            m_CurrentCommand = command;
            m_Consumer.Add(command);
            return await Task.FromResult<object>(command.CommandResult);
        }

        /// <summary>
        /// 自动获取
        /// </summary>
        /// <param name="currentPluginLoader"></param>
        /// <param name="aPackagePath"></param>
        /// <returns></returns>
        private async Task AutoInit(PluginLoaderInstanceWrapper currentPluginLoader, string aPackagePath)
        {
            // Runs only while the wrapper's HasFirstInit is false. A wrapper newly created for a
            // path starts with false, the bool default.
            if (!currentPluginLoader.HasFirstInit)
            {
                m_Logger.LogWarning("HasFirstInit is False.AutoInit Start...");

                // Queues an init command for the path before any saved parameters are applied.
                await PluginLoaderInit(aPackagePath);
                try
                {
                    // token.json is a relative path, resolved against the process's current
                    // directory. A missing file simply skips the parameter replay.
                    if (File.Exists("token.json"))
                    {
                        string aTokenInfo = File.ReadAllText("token.json");
                        m_Logger.LogInfo("Token file loaded");
                        JObject oTokenInfo = JObject.Parse(aTokenInfo);
                        // The file holds one property named after the client process id, as
                        // written by PluginLoaderSetParam. A file saved under another id logs an
                        // error and applies nothing.
                        if (oTokenInfo[Global.ClientProcessId.ToString()] != null)
                        {
                            m_Logger.LogInfo("Auto SetParam Start");
                            string aSetParam = SercurityUtils.Decrypt(oTokenInfo[Global.ClientProcessId.ToString()].ToString());
                            PluginLoaderSetParamCommand setParamCommand = new PluginLoaderSetParamCommand(currentPluginLoader, aPackagePath, aSetParam, m_Logger);                        
                            // Unlike init and run, this command is executed by calling
                            // ExecuteWithResult directly instead of going through the consumer.
                            setParamCommand.ExecuteWithResult();
                            m_Logger.LogInfo("Auto SetParam End");
                        }
                        else
                        {
                            m_Logger.LogError($"ProcessId is not correct:{Global.ClientProcessId}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read, parse, decrypt or execute failures are logged and swallowed, so the
                    // request that triggered AutoInit still proceeds.
                    m_Logger.LogError("读取token文件失败", ex);
                }
               
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <param name="aParam"></param>
        /// <returns></returns>
        public async Task PluginLoaderSetParam(string aPackagePath, string aParam, CancellationToken aCancellationToken = default(CancellationToken))
        {
            // AutoInit comes first, so the first set-param on a fresh path replays the previously
            // saved parameters before applying the new ones.
            var currentPluginLoader = GetPluginLoaderToExecute(aPackagePath);
            await AutoInit(currentPluginLoader, aPackagePath);
            PluginLoaderSetParamCommand command = new PluginLoaderSetParamCommand(currentPluginLoader, aPackagePath, aParam, m_Logger);
            // Cancellation is checked after init but before the new parameters are applied or
            // saved.
            aCancellationToken.ThrowIfCancellationRequested();
            command.ExecuteWithResult();

            //每次保存最新的token
            try
            {
                // Deleting first makes the file start empty. OpenOrCreate alone would overwrite
                // from the beginning and could leave the tail of a longer old file.
                if (File.Exists("token.json"))
                {
                    File.Delete("token.json");
                }

                using (FileStream objectsForWrite = File.Open("token.json", FileMode.OpenOrCreate))
                {
                    using (StreamWriter streamWriter = new StreamWriter(objectsForWrite))
                    {
                        using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
                        {
                            string aParamSercury = SercurityUtils.Encrypt(aParam);
                            var serilzer = new JsonSerializer();
                            // For process id 1234 this writes {"1234": encrypted param}, a
                            // single-property object, which also drops any entry stored under
                            // another process id.
                            serilzer.Serialize(jsonWriter, new JObject { { Global.ClientProcessId.ToString(), aParamSercury } });
                            m_Logger.LogInfo("save param");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // File errors are only logged; the parameters have already been applied at this
                // point.
                m_Logger.LogError("保存token文件失败", ex);
            }    

        }

        /// <summary>
        /// 根据不同的PackagePath获取自动化的currentPluginLoader
        /// </summary>
        /// <param name="aPackagePath"></param>
        /// <returns></returns>
        private PluginLoaderInstanceWrapper GetPluginLoaderToExecute(string aPackagePath)
        {
            try
            {
                PluginLoaderInstanceWrapper currentPluginLoader = null;
                // An existing wrapper for the path is reused as is.
                if (m_PluginLoaderDictionary.TryGetValue(aPackagePath, out PluginLoaderInstanceWrapper wrapper))
                {
                    currentPluginLoader = wrapper;
                }
                else
                {
                    // If another thread adds the same path between the lookup and TryAdd, TryAdd
                    // returns false and currentPluginLoader stays null, which leads to the
                    // exception below.
                    if (m_PluginLoaderDictionary.TryAdd(aPackagePath, new PluginLoaderInstanceWrapper()))
                    {
                        if (m_PluginLoaderDictionary.TryGetValue(aPackagePath, out PluginLoaderInstanceWrapper current))
                        {
                            currentPluginLoader = current;
                        }
                    }

                }

                if (currentPluginLoader == null)
                {
                    throw new Exception("Can not get PluginLoader");
                }

                // The loader is a static shared by every wrapper, so these registrations are
                // repeated on every call for any path.
                currentPluginLoader.PluginLoader.RegisterMessageServiceSendMessage(SendMessageHandler);
                currentPluginLoader.PluginLoader.RegisterMessageServicePostMessage(PostMessageHandler);
                return currentPluginLoader;
            }
            catch (OutOfMemoryException oex)
            {
                m_Logger.LogError("Core server will be retarted because of OutOfMemoryException", oex);
                // The dispose is started without being awaited, and the exception is still
                // rethrown to the caller.
                _ = PluginLoaderDispose(aPackagePath);
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex);
                throw;
            }

        }

        /// <summary>
        /// 处理内部消息
        /// </summary>
        /// <param name="aTerminalType"></param>
        /// <param name="anAction"></param>
        /// <param name="aParam"></param>
        /// <returns></returns>
        public string SendMessageHandler(TerminalType aTerminalType, string anAction, object aParam)
        {
            try
            {
                m_Logger.LogDebug($"dll send message: {aTerminalType} {anAction} {aParam}");
                string strResult = "null";
                // Blocks on .Result until the engine replies. The response's status code becomes
                // Code, and its JSON text fills both Message and Info.
                if (aTerminalType == TerminalType.Engine)
                {
                    var request = MessageNofify.NotifyEngineAndWaitReturn(anAction, aParam.ToString());
                    var response = request.Result;
                    strResult = response.JsonMessage;
                    var code = response.StatusCode;
                    var result =  new JMessage() { Code = code, Message = strResult, Info = strResult };
                    return JsonConvert.SerializeObject(result);
                }              
                else if (aTerminalType == TerminalType.ObjectFactory)
                {
                    // Factory replies are always reported with Code 0, whatever text comes back.
                    var request = MessageNofify.NotifyFactoryAndWaitReturn(anAction, aParam.ToString());
                    strResult = request.Result;                  
                    var jMessage = new JMessage() { Code = 0, Message = strResult, Info = strResult };
                    return JsonConvert.SerializeObject(jMessage);
                }
                else
                {
                    // Any other terminal type gets Code 1 and a message naming the type.
                    var aMessage = $"Invalid terminal {aTerminalType}";
                    var jMessage = new JMessage() { Code =1, Message= aMessage , Info= aMessage };
                    return JsonConvert.SerializeObject(jMessage);
                }


            }
            catch (TimeoutException)
            {
                // A timeout becomes Code 1 with the message time out; Info is left unset here.
                return JsonConvert.SerializeObject(new JMessage() { Code = 1, Message = "time out" });
            }
            catch (Exception ex)
            {                
                // Any other exception, including one from a null aParam or an unset MessageNofify,
                // is returned as Code 1 with the exception message instead of being thrown.
                return JsonConvert.SerializeObject(new JMessage() { Code = 1, Message = ex.Message });

            }


        }

        /// <summary>
        /// 处理内部异步消息
        /// </summary>
        /// <param name="aTerminalType"></param>
        /// <param name="anAction"></param>
        /// <param name="aParam"></param>
        /// <param name="aResultAction"></param>
        /// <returns></returns>
        public bool PostMessageHandler(TerminalType aTerminalType, string anAction, object aParam, Action<object> aResultAction)
        {
           
            m_Logger.LogDebug($"dll post message: {aTerminalType} {anAction} {aParam}");
            // The work is not awaited, so the handler returns true at once and the result arrives
            // only through aResultAction.
            _ = Task.Run(async () =>
            {
                JMessage message = new JMessage();
                try
                {

                    if (aTerminalType == TerminalType.Engine)
                    {
                        var request = await MessageNofify.NotifyEngineAndWaitReturn(anAction, aParam.ToString());                        
                        message.Info = request.JsonMessage;
                        message.Code = request.StatusCode;
                        // Message is filled only when the engine reports status 1; for other codes
                        // it keeps its default.
                        if (message.Code == 1) message.Message = message.Info;

                    }
                    else if (aTerminalType == TerminalType.ObjectFactory)
                    {
                        message.Info = await MessageNofify.NotifyFactoryAndWaitReturn(anAction, aParam.ToString());
                        // A null or empty factory reply counts as failure, with Code 1 and an
                        // explanatory message; anything else gives Code 0 and ok.
                        message.Code = string.IsNullOrEmpty(message.Info) ? 1 : 0;
                        message.Message = string.IsNullOrEmpty(message.Info) ? "selector from factory is null or empty" : "ok";
                    }


                }
                catch (TimeoutException)
                {
                    m_Logger.LogError("TimeoutException");
                    message.Message = "time out";
                    message.Info = "time out";
                    message.Code = 1;
                }
                catch (Exception ex)
                {
                    m_Logger.LogError(ex);
                    message.Message = ex.Message;
                    message.Info = ex.Message;
                    message.Code = 1;
                }
                finally
                {

                    // Runs in finally, so aResultAction gets one serialized JMessage on success
                    // and on failure. For an unrecognised terminal type it gets one with default
                    // fields.
                    aResultAction(JsonConvert.SerializeObject(message));
                }
            });
            return true;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="aPackagePath"></param>
        private void CancelCommand(string aPackagePath)
        {      
            //判断当前链接正在运行
            if (m_CurrentCommand?.PackagePath == aPackagePath)
            {
                //有运行的 设置取消
                //线程取消模式，等待线程自动超时退出
                m_CurrentCommand?.CancelWaitResult();
            }

        }
    }
}
