/*
 * Runs plugin actions in a separate plugin process, reached through PluginProcessFacade, and turns
 * its failures into serialized ApiResponse JSON instead of exceptions. The constructor starts that
 * process. PluginLoaderRun then works through the process states: it starts an init and replays
 * the token from token.json when the process is only Started, waits up to 5 s while it
 * initializes, and refuses to run unless it is Ready. Runs with a timeout go through a pessimistic
 * Polly policy whose callback may restart the process, unless a background scan of plugin.json
 * files made during init has cleared m_NeedRestartProcess. PluginLoaderSetParam encrypts the
 * shared parameter into token.json, and ManualSetParam replays it when the facade reports no token
 * or a freshly started process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.Timeout;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CYVARO.RPA.Core.Abstract;
using CYVARO.RPA.Core.Common;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Entities;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    public class PluginProcessProvider : IPluginLoaderProvider
    {
        private readonly ILogger m_Logger;
        private readonly PluginProcessFacade m_PluginProcessFacade;
        /// <summary>
        /// Lower bound and extra margin, in milliseconds, for timed runs in PluginLoaderRun; the
        /// constructor overwrites it through the TryParse of the MinTimeout app setting.
        /// </summary>
        private int  minTimeout= 200;

        /// <summary>
        /// Read only by the timeout callback in PluginLoaderRun. The background scan in
        /// PluginLoaderInit can set it to false, and nothing shown sets it back to true, so once it
        /// is cleared no later timeout restarts the process.
        /// </summary>
        private bool m_NeedRestartProcess = true;

        public PluginProcessProvider(ILogger aLogger, PluginProcessFacade aPluginProcessFacade)
        {
            m_Logger = aLogger;
            m_PluginProcessFacade = aPluginProcessFacade;
            // Starts the plugin process at construction, before any Init or Run call reaches the
            // facade.
            m_PluginProcessFacade.Start(m_PluginProcessFacade.PluginProcessStartArg, true);
            // A missing or non-numeric MinTimeout only logs an error; construction still succeeds.
            if (!int.TryParse(ConfigurationManager.AppSettings["MinTimeout"], out  minTimeout))
            {
                var messageInfo = "Can not find MinTimeout config!"; m_Logger.LogError(messageInfo);
            }
        }

        public IMessageNofify MessageNofify
        {
            get; set;
        }

        /// <summary>
        /// Disposal is a restart of the shared plugin process, run on the thread pool. The package
        /// path and token are not used, and a failing restart is logged instead of thrown.
        /// </summary>
        public async Task PluginLoaderDispose(string aPackagePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            m_Logger.LogTrace("PluginLoaderDispose...");
            await Task.Run(() =>
            {
                try
                {
                    m_PluginProcessFacade.Restart();
                }
                catch (Exception e)
                {
                      m_Logger.LogError("PluginLoaderDispose 2 Restart", e);
                }
            });
        }

        public async Task<object> PluginLoaderInit(string aPackagePath, string anInstallationPath, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Started without await, so this scan runs alongside the Init request below and may
            // finish after this method returns; m_NeedRestartProcess can therefore change while
            // runs are already in progress. The first match ends the scan: Mobile in any version,
            // then Database, then Excel below 2.2.0.0. Keys are matched case-sensitively against
            // PluginInfo.Name.
            Task.Run(async () =>
            {
                try
                {
                    var pluginInfos = await this.GetActivePluginInfo(aPackagePath);
                    if (pluginInfos.ContainsKey("Mobile"))
                    {
                        m_NeedRestartProcess = false;
                        m_Logger.LogWarning("set m_NeedRestartProcess to false because of plugin:Mobile");
                        return;
                    }
                    if (pluginInfos.ContainsKey("Database"))
                    {
                        if (CompareVersionNumber(pluginInfos["Database"].Version, "2.2.0.0") == false)
                        {
                            m_NeedRestartProcess = false;
                            m_Logger.LogWarning("set m_NeedRestartProcess to false because of plugin:Database");
                            return;
                        }
                    }
                    if (pluginInfos.ContainsKey("Excel"))
                    {
                        if (CompareVersionNumber(pluginInfos["Excel"].Version, "2.2.0.0") == false)//当示的是小于2.2.0.0时 认为2.2.0.0(不包括)之前的都有bug
                        {
                            m_NeedRestartProcess = false;
                            m_Logger.LogWarning("set m_NeedRestartProcess to false because of plugin:Excel");
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure here, such as an unreadable or malformed plugin.json or a
                    // version part that is not an integer, leaves m_NeedRestartProcess unchanged.
                    m_Logger.LogWarning("fail to get plugininfo!", e);
                }
            });
            // Only this init request is awaited, and its result is returned as it comes back from
            // the facade.
            var request = new PluginIPCInitializeRequest()
            {
                InstallDirPath = anInstallationPath,
                PackagesPath = aPackagePath
            };

            var result = await Task.Run(async () =>
            {
                return await m_PluginProcessFacade.Init(request);
            });

            return result;
        }

        public async Task<object> PluginLoaderRun(string aPackagePath,
            string aPluginName,
            string anAction,
            string aJsonParam,
            CancellationToken cancellationToken = default(CancellationToken),
            int aTimeOut = -1,
            bool anIsNeedCancel=true)
        {
            var request = new PluginIPCRequest()
            {
                Action = anAction,
                JsonParam = aJsonParam,
                PluginName = aPluginName,
            };

            m_Logger.LogInfo($"Timeout:{aTimeOut}");

            //Status为Stated时 直接触发一次init
            if (m_PluginProcessFacade.Status == PluginProcessStatus.Started)
            {
                // A process that has only been started is initialized here with an empty
                // installation path and then given the token saved in token.json, before the
                // status checks below.
                m_Logger.LogInfo("trigger auto init");
                var waitInitRs = await PluginLoaderInit(aPackagePath, string.Empty, cancellationToken);
                await ManualSetParam(aPackagePath);
            }

            //当执行他操作时判断是否已经初始化
            if (m_PluginProcessFacade.Status == PluginProcessStatus.Initialize)
            {
                 //等待5s
                if (m_PluginProcessFacade.WaitInit(5000))
                {
                    // WaitInit returned true within the 5000 ms wait, so execution falls through
                    // to the Ready check below, which still rejects the call if init ended in
                    // another state.
                    m_Logger.LogWarning("wait pluginprocess init to end");                   
                }
                else
                {
                    m_Logger.LogError("pluginprocess init execute exceed 5000ms");
                    // Code 499000402 is used both here and for the non-Ready case below.
                    return JsonConvert.SerializeObject(new ApiResponse("499000402", "正在初始化、请稍后重试",
                        $"{  m_PluginProcessFacade.Status}", ""));
                }
            }

            // This check comes after the two branches above, so a process that is still Started
            // after auto-init, or in any other state, is rejected without sending the request.
            if (m_PluginProcessFacade.Status != PluginProcessStatus.Ready)
            {
                m_Logger.LogError($"pluginprocess status is invalid:{m_PluginProcessFacade.Status}.Id is {m_PluginProcessFacade.CurrentPluginProcessId}");
                return JsonConvert.SerializeObject(new ApiResponse("499000402",
          "请求失败，请重试。若仍未解决，请联系运营人员。", $"{ m_PluginProcessFacade.Status}", ""));
            }

            // A Ready process with no token yet gets the one saved in token.json. If the file or
            // the entry for this client process is missing, ManualSetParam only logs it and the
            // run still proceeds.
            if(m_PluginProcessFacade .IsSetToken==false)
            { await ManualSetParam(aPackagePath);  }

            if (aTimeOut == -1)//如果用超时时间为-1表示不做超时处理
            {
                try
                {
                    // No policy wraps this call, so it waits as long as the plugin process takes,
                    // and this path never triggers a restart.
                    return await m_PluginProcessFacade.RunAsync(request);
                }
                catch (Exception e)
                {       m_Logger.LogError(e);
                    return JsonConvert.SerializeObject(new ApiResponse("499000973",
                 "系统异常，请重试。若仍未解决，请联系运营人员。", $"{ m_PluginProcessFacade.Status}", ""));
                }
            }
            else
            {
                // Any other value below minTimeout, negative ones included, is refused before the
                // request is sent.
                if (aTimeOut < minTimeout)
                {
                    m_Logger.LogError($"{aTimeOut} is too short.Timeout directly!");
                    return JsonConvert.SerializeObject(new ApiResponse("499000401",
                       "设置的超时时间过短，请重新调整超时时间", $"{ m_PluginProcessFacade.Status}", ""));
                }
                else
                {
                    aTimeOut = aTimeOut + minTimeout; //为避免服务端因任务或者进程创建等耗时导致的时间过短问题、这里增加一个额外的超时时间
                }

                // With minTimeout 200 and aTimeOut 1000, the policy gets 1200 ms. Pessimistic
                // means Polly stops waiting at that point even if RunAsync ignores cancellation;
                // the policy does not cancel the abandoned RunAsync task.
                var timeout = Policy
                  .TimeoutAsync(TimeSpan.FromMilliseconds(aTimeOut), TimeoutStrategy.Pessimistic, (context, time, task) =>
                {
                    return Task.Run(() =>
                    {
                        m_Logger.LogError($"Timeout:{JsonHelper.ToJson(context)} {time} {task.IsCompleted}");
                        try
                        {
                            if (anIsNeedCancel&&m_NeedRestartProcess)
                            {
                                m_Logger.LogInfo("Restart process");
                                m_PluginProcessFacade.TimeOutRestart();
                            }
                            else 
                            {
                                m_Logger.LogInfo("no restart");
                            }
                        }
                        catch (Exception e)
                        {
                            m_Logger.LogError("PluginLoaderRun 2 Restart", e);
                        }
                    });
                });

                try
                {
                    return await timeout.ExecuteAsync(async () =>
                    {
                        try
                        {
                            // Measures only the RunAsync round trip, which is logged at debug
                            // level on success.
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            var result = await m_PluginProcessFacade.RunAsync(request);
                            sw.Stop();
                            m_Logger.LogDebug($"PluginLoaderRun Running cost:{sw.ElapsedMilliseconds}ms!");
                            return result;
                        }
                        catch (EndpointNotFoundException)
                        {
                            // An unreachable IPC endpoint yields a null result instead of an error
                            // JSON, and it does not count as a timeout.
                            m_Logger.LogError("EndpointNotFoundException was thrown.IPCProcess was not ready");
                            return null;
                        }
                    });
                }
                catch (TimeoutRejectedException)
                {
                    // The timeout response reuses code 499000401, the same as the too-short case,
                    // with the facade status read at this point.
                    return JsonConvert.SerializeObject(new ApiResponse("499000401", "操作超时", $"{ m_PluginProcessFacade.Status}", ""));
                }
                catch (Exception e)
                {
                     m_Logger.LogError(e);
                    return JsonConvert.SerializeObject(new ApiResponse("499000973", "系统异常，请重试。若仍未解决，请联系运营人员。",
                        $"{ m_PluginProcessFacade.Status}", ""));
                }
            }
        }

        public async Task<object> PluginLoaderRunByClient(string aPackagePath,
            string aPluginName,
            string anAction,
            string aJsonParam,
            int aTimeOutSecond,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Ignores aTimeOutSecond and always passes -1, so client calls run with no timeout and
            // never trigger a timeout restart.
            var result = await PluginLoaderRun(
                aPackagePath,
                aPluginName,
                anAction,
                aJsonParam,
            cancellationToken, -1);
            return result;
        }

        public async Task<object> PluginLoaderRunByClientSTA(string aPackagePath,
          string aPluginName,
          string anAction,
          string aJsonParam,
          int aTimeOutSecond,
          CancellationToken cancellationToken = default(CancellationToken))
        {
            // Forwards the same way as PluginLoaderRunByClient: aTimeOutSecond is not used and the
            // run has no timeout.
            var result = await PluginLoaderRun(aPackagePath, aPluginName, anAction, aJsonParam, cancellationToken, -1);
            return result;
        }

        public async Task PluginLoaderSetParam(string aPackagePath, string aParam, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new PluginIPCShareValueRequest()
            {
                JsonParam = aParam
            };

            // The file write and the share to the plugin process run in one thread-pool task,
            // which the caller awaits; the parameter is saved before it is shared.
            await Task.Run(async () =>
            {
				#region 保存token到文件用作插件复用并再次登录

                try
                {
                    // The file is deleted and recreated, so token.json holds only one entry, for
                    // the current Global.ClientProcessId, and a token saved by another client
                    // process is replaced. The relative path resolves against the process's
                    // current directory.
                    if (File.Exists("token.json"))
                    {
                        File.Delete("token.json");
                    }

                    using (FileStream fs = File.Open("token.json", FileMode.OpenOrCreate))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            using (JsonWriter jw = new JsonTextWriter(sw))
                            {
                                // Only the encrypted form is written; ManualSetParam reads it back
                                // through SercurityUtils.Decrypt.
                                string param = SercurityUtils.Encrypt(aParam);
                                JsonSerializer serializer = new JsonSerializer();
                                serializer.Serialize(jw, new JObject() { { Global.ClientProcessId.ToString(), param } });
                                m_Logger.LogInfo("save param");
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A write failure is logged and does not stop the share below, so the plugin
                    // process still receives the parameter.
                    m_Logger.LogError("保存token文件失败", ex);
                }
				#endregion

                // Exceptions from the share are not caught here and surface to the caller of
                // PluginLoaderSetParam.
                await m_PluginProcessFacade.ShareCommonValue(request);
            }); ;
        }

        /// <summary>
        /// Replays the saved token: it reads token.json, looks up this client's entry, decrypts it
        /// and calls PluginLoaderSetParam, which rewrites the file with the same value and shares
        /// it. Every failure, including one from the share, is only logged, so the callers in
        /// PluginLoaderRun continue either way.
        /// </summary>
        private async Task ManualSetParam(string aPackagePath)
        {
            try
            {
                if (File.Exists("token.json"))
                {
                    var content = File.ReadAllText("token.json");
                    m_Logger.LogInfo("token.json loaded");
                    JObject jObject = JObject.Parse(content);
                    // Only the key matching the current Global.ClientProcessId counts; an entry
                    // under another process id is ignored.
                    if (jObject[Global.ClientProcessId.ToString()] != null)
                    {
                        m_Logger.LogInfo("Auto SetParam Start");
                        string jsonParam = SercurityUtils.Decrypt(jObject[Global.ClientProcessId.ToString()].ToString());
                        await PluginLoaderSetParam(aPackagePath, jsonParam);
                        m_Logger.LogInfo("Auto SetParam End");
                    }
                    else
                    {
                        m_Logger.LogError($"ProcessId is not correct:{ Global.ClientProcessId}");
                    }
                }
                else
                {
                    m_Logger.LogError("Fail to ManualSetParam! token.json does not exist.");
                }

            }
            catch (Exception ex)
            {
                m_Logger.LogError("读取token文件失败", ex);
            }
        }

        /// <summary>
        /// Builds a name-keyed map from every plugin.json found under the packages path, on a
        /// separate task. The first file read for a name wins and later duplicates are skipped with
        /// a debug log, so the one kept follows directory enumeration order. A file that fails to
        /// read or deserialize fails the whole lookup.
        /// </summary>
        private async Task<Dictionary<string, PluginInfo>> GetActivePluginInfo(string aPackagesPath)
        {
            return await  Task.Factory.StartNew(() => {
                var filePaths = LoadPluginInfoFiles(aPackagesPath);
                var pluginInfos = new Dictionary<string, PluginInfo>();
                foreach (var filePath in filePaths)
                {
                    var pluginInfo = JsonHelper.ToObject<PluginInfo>(File.ReadAllText(filePath));
                    // Records the folder holding the plugin.json as the plugin's directory.
                    pluginInfo.PluginDirectoryPath = Path.GetDirectoryName(filePath);
                    if (pluginInfos.ContainsKey(pluginInfo.Name) == false)
                    {
                        pluginInfos.Add(pluginInfo.Name, pluginInfo);
                    }
                    else
                    {//这种情况答应一下警告
                        m_Logger.LogDebug("检测到名字重复的组件信息、此处忽略");
                    }
                 
                }
                return pluginInfos;
            });
        }

        /// <summary>
        /// Load all plugin files that are inside all child folders of the parent 'Plugins' folder.
        /// </summary>
        /// <param name="pluginsPath">The parent folder of all 'Plugin' folder(s).</param>
        /// <returns>List of all 'plugin.json' files found recursively within all folders in the parent plugins folder.</returns>
        private List<string> LoadPluginInfoFiles(string pluginsPath)
        {
            // Only first-level subfolders are scanned, each recursively; a plugin.json sitting
            // directly in pluginsPath is not picked up.
            var allPluginFiles = new List<string>();
            // Make sure the parent 'Plugins' folder exists or return an empty list.
            if (!Directory.Exists(pluginsPath)) { return allPluginFiles; }

            var pluginDirsInfo = new DirectoryInfo(pluginsPath);

            // Loop through all first level Plugin folders
            foreach (var dirInfo in pluginDirsInfo.GetDirectories())
            {
                var childFiles = dirInfo.GetFiles("plugin.json", SearchOption.AllDirectories);
                if (childFiles.Length == 0)
                {
                    childFiles  = dirInfo.GetFiles("plugin.json", SearchOption.AllDirectories);
                    if (childFiles.Length > 0)
                    {
                        allPluginFiles.Add(childFiles.First().FullName);
                    }
                }
                else
                {
                    // Every match in a subfolder tree is kept, so one subfolder can contribute
                    // several files; duplicate names are resolved in GetActivePluginInfo.
                    allPluginFiles.AddRange(childFiles.Select(f => f.FullName));
                }
            }

            return allPluginFiles;
        }

        private bool CompareVersionNumber( string version1, string version2)
        {
            bool isLarge = true;

            if(version1.Trim()==version2.Trim())
            {   return true; }

            // A part that is not an integer makes int.Parse throw; the background scan in
            // PluginLoaderInit catches and logs it.
            var v1 = Array.ConvertAll(version1.Split('.'), s => int.Parse(s));
            var v2 = Array.ConvertAll(version2.Split('.'), s => int.Parse(s));
            if (v1.Length == v2.Length)
            {
                for (int i = 0; i < v1.Length; i++)
                {
                    if (v1[i] > v2[i])
                    {
                        break;
                    }
                    else if (v1[i] < v2[i])
                    {
                        isLarge = false;
                        break;
                    }
                    else
                    {
                        // Reached only when every part is numerically equal, and it ends the loop
                        // with false because the trimmed texts already differ.
                        if (i == v1.Length - 1)
                        {
                            isLarge = false;
                        }
                    }
                }
             }
            else if (v1.Length < v2.Length)
            {
                isLarge = false;
            }
            return isLarge;
        }
    }
}
