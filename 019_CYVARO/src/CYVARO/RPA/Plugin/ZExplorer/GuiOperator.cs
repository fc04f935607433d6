/*
 * Connects ZExplorer window automation to the shared GUI operator contract. GuiOperator recognizes
 * the ZExplorer main window and hands inspection and selector lookup to ZExplorerNode. It picks
 * one of two lookup paths by the selector's model. Lookup needs a target process id carried in an
 * ExtendParam dictionary; when none is given, every running ZExplorer process is scanned and each
 * id is written into that dictionary before it is tried. The Extension helpers read that
 * dictionary and parse JSON strings into tokens or pipe responses.
 */
namespace CYVARO.RPA.Plugin.ZExplorer
{
    using CYVARO.RPA.Plugin.GUI.Commons;
    using CYVARO.RPA.Plugin.GUI.Commons.Params;
    using CYVARO.RPA.WinAutomation.CommonUtility;
    using FlaUI.Core.AutomationElements;
    using System.Drawing;
    using CYVARO.RPA.Plugin.ZExplorer.IPC;
    using CYVARO.RPA.Plugin.Core;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Diagnostics;

    public class GuiOperator : IGuiOperator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCanUse(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement)
        {
            try
            {
                // AutomationId is read only when the provider supports it; otherwise an empty
                // string is compared, giving false. A failure while reading the stale or closed
                // element falls to the catch and also yields false.
                if ((rootElement.Properties.AutomationId.IsSupported ? rootElement.Properties.AutomationId : "").Equals("ZExplore-MainWindow"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Backing field for Sort. It starts at 0 and changes only through the setter.
        /// </summary>
        private int _Sort = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InspectNode(Point screenPoint, AutomationElement rootElement, AutomationElement pointElement, string selector, out IGuiNode inspectNode)
        {
            inspectNode = null;

            var result = false;

            // Both the outcome and the node come entirely from ZExplorerNode.InspectNode; this
            // class adds no hit-testing of its own.
            result = ZExplorerNode.InspectNode(rootElement, screenPoint, out inspectNode);

            if (!result)
            {
                this.Release();
            }

            return result;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetElementFromSelectorAll(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info("Begin GetElementFromSelector");
            string result = string.Empty;

            string plugin = default(string), model = default(string);
            // SelectCommonProps splits the selector into plugin and model parts. Only the model is
            // used afterwards to pick a branch.
            ExtractViewData.SelectCommonProps(args.Selector, out plugin, out model);

            if (model.Equals("Automation.Process"))
            {
                ExtractViewData.ExtractSelectors(args.Selector);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IGuiNode GetElementFromSelector(GetElementFromSelectorParams args)
        {
            NLogger.Default.Info("Begin GetElementFromSelector");
            string plugin = default(string), model = default(string);
            ExtractViewData.SelectCommonProps(args.Selector, out plugin, out model);

            if (model.Equals("Automation.Process"))
            {
               
                // GetParamDic yields null when ExtendParam is not a Dictionary<string, object>, so
                // a fresh dictionary is used instead. The scan loop below stores it back into
                // args.ExtendParam.
                var dic = args.ExtendParam.GetParamDic() ?? new Dictionary<string, object>();

                // A zero process id, or a missing ExtendParam, means no process was chosen, so
                // each running ZExplorer process is tried in turn and the first non-null
                // node wins.
                if (args.ExtendParam.GetProcessId() == 0)
                {
                    foreach (var process in System.Diagnostics.Process.GetProcessesByName("ZExplorer"))
                    {
                        // One dictionary is reused for every process. After the loop,
                        // args.ExtendParam therefore holds the id of the matching process, or of
                        // the last one tried.
                        dic["processId"] = process.Id;
                        var selctor1 = ExtractViewData.ExtractSelectors(args.Selector);
                        args.ExtendParam = dic;
                        var p = dic;
                        var node = ZExplorerNode.GetElementFromSelector(selctor1, p);
                        if (node != null)
                        {
                            return node;
                        }
                    }
                }
                else
                {
                    // A known process id goes straight to the lookup, with the selector passed
                    // through ExtractSelectors first.
                    return ZExplorerNode.GetElementFromSelector(ExtractViewData.ExtractSelectors(args.Selector), args.ExtendParam);

                }

            }
            else
            {
                // Selectors whose model is not Automation.Process are resolved through
                // GetElementFromSelectorOld, with the same process scan.
                var dic = args.ExtendParam.GetParamDic() ?? new Dictionary<string, object>();

                if (args.ExtendParam.GetProcessId() == 0)
                {
                    foreach (var process in System.Diagnostics.Process.GetProcessesByName("ZExplorer"))
                    {

                        dic["processId"] = process.Id;
                        var selctor1 = ExtractViewData.ExtractSelectors(args.Selector);
                        args.ExtendParam = dic;
                        var p = dic;

                        var node = ZExplorerNode.GetElementFromSelectorOld(selctor1, p);
                        if (node != null)
                        {
                            return node;
                        }
                    }
                }
                else
                {

                    // Here GetElementFromSelectorOld receives args.Selector as given, without
                    // ExtractSelectors. The scan at 128 passes the extracted form instead.
                    return ZExplorerNode.GetElementFromSelectorOld(args.Selector, args.ExtendParam);

                }
            }

            // Null is returned when no running client process yields a node, including when no
            // ZExplorer process is running at all.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadyToCapture()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GuiOperator()
        {
        }

        public eGuiType GuiType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Fixed tag that identifies this operator as the ZExplorer handler.
                return eGuiType.ZEXPLORER;
            }
        }

        public int Sort
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Sort;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._Sort = value;
            }
        }
    }
    public static class Extension
    {
        /// <summary>
        /// 문자열을 json token 파싱하여 반환합니다.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JToken ToJToken(this string token)
        {
            // JToken.Parse throws a JsonReaderException on malformed text; nothing here catches
            // it.
            return JToken.Parse(token);
        }

        /// <summary>
        /// json 문자열을 PipeResponse로 파싱합니다.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PipeResponse ToPipeResponse(this string response)
        {
            return JsonConvert.DeserializeObject<PipeResponse>(response);
        }

        /// <summary>
        /// object to Dictionary
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, object> GetParamDic(this object obj)
        {
            // The as-cast yields null for null and for any object that is not exactly a
            // Dictionary<string, object>.
            return obj as Dictionary<string, object>;
        }

        /// <summary>
        /// Dictionary에서 프로세스 Id를 반환합니다.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetProcessId(this object obj)
        {
            // A null ExtendParam counts as process id 0, which GetElementFromSelector treats as
            // the signal to scan all running processes.
            if(obj == null)
            {
                return 0;
            }
            Dictionary<string, object> paramDic = obj as Dictionary<string, object>;

            // A dictionary without a processId key makes this indexer throw KeyNotFoundException.
            // A non-dictionary object leaves paramDic null, and the lookup then throws
            // NullReferenceException.
            BrowserLog.Write("object to convert : ",paramDic["processId"]);
            // Convert.ChangeType accepts a boxed long, such as those Json.NET produces for
            // numbers, or a numeric string. For example, 4321L or "4321" both give 4321.
            return (int)Convert.ChangeType(paramDic["processId"], typeof(int));

        }


        /// <summary>
        /// object to dictionary get
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T GetParam<T>(this object obj, string key)
        {
            try
            {
                // Every failure is caught and returns default(T): a non-dictionary object, a
                // missing key or an unconvertible value. For example, GetParam<int>(dic, "x") with
                // no "x" key returns 0.
                return (T)Convert.ChangeType(((Dictionary<string, object>)obj)[key], typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

    }
}
