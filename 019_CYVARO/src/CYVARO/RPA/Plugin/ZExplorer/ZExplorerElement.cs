/*
 * Wraps one element of a browser tab and turns each element operation into a JSON request to the
 * tab connection's Dom channel, always carrying "tabId" and "elementId". Replies are unwrapped
 * with Extension.ToPipeResponse and read from Result.Content, then returned as a string, a boolean
 * or a parsed JToken. Several getters treat empty content as a failure and throw PluginException
 * with INVALID_PARAMETER. GetSelectOptionEx builds its answer from GetSelectOption and
 * GetSelectOptions according to a mode and type read from JSON. Focus, Input, Click and the other
 * action methods discard whatever the channel call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorHandling;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public class ZExplorerElement
    {
        /// <summary>
        /// Copied from the tab once in the constructor and sent as "tabId" in every request.
        /// </summary>
        private readonly int TabId;
        private readonly ZExplorerTab Tab = null;
        public string ElementId
        {
            get;
            set;
        }

        /// <summary>
        /// The tab must not be null, because tab.TabId is read right away.
        /// </summary>
        internal ZExplorerElement(ZExplorerTab tab, string elementId)
        {
            Tab = tab;
            TabId = tab.TabId;
            ElementId = elementId;
        }

        /// <summary>
        /// 获取子元素
        /// </summary>
        public string GetChild()
        {
            // Child ids arrive as a single '|'-separated string. Split always yields at least one
            // entry, so an empty reply becomes one empty id and takes the "Nosuch" branch below.
            var ids = Extension.ToPipeResponse(Tab.Connection.Dom.GetChildren(new JObject() { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString())).Result.Content.ToString().Split('|');
            var list = new JArray();
            for (int i = 0; i < ids.Length; i++)
            {
                try
                {
                    // Any empty id, including one from "a||b", ends the loop and returns "Nosuch",
                    // and selectors already collected are not returned.
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        // Each child id needs its own BuildSelector round trip, and the selector
                        // is then enriched by AddCommonProps for the BROWSER GUI type.
                        var jsonNode = Extension.ToPipeResponse(Tab.Connection.Dom.BuildSelector(new JObject() { { "tabId", TabId }, { "elementId", ids[i] } }.ToString())).Result.Content.ToString();

                        var expandSelector = ExtractViewData.AddCommonProps(jsonNode, eGuiType.BROWSER.ToString());

                        list.Add(expandSelector);
                    }
                    else { return "Nosuch"; }
                }
                catch (System.Exception ex)
                {
                    // A failure on one child is only logged, so that child is left out and the
                    // loop moves on to the next id.
                    BrowserLog.Write("ZExplorerElement.GetChild", ex.Message);
                }

            }

            // The JSON array of enriched selectors, in the same order as the ids in the reply.
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        public string SetAttribute(string name, string value)
        {
            return Extension.ToPipeResponse(Tab.Connection.Dom.SetAttribute(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "name", name },
                { "value", value }
            }
                .ToString())).Result.Content.ToString();
        }
        /// <summary>
        /// 获取属性
        /// </summary>
        public bool GetProperty(string name)
        {
            // The reply content is read as a boolean through Convert.ToBoolean.
            return Convert.ToBoolean(Extension.ToPipeResponse(Tab.Connection.Dom.GetProperty(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "name", name }
            }
                .ToString())).Result.Content);
        }
        public string Executejs(string scriptCode)
        {
            var res = Extension.ToPipeResponse(Tab.Connection.Dom.ExecuteScript(new JObject
            {
                {"tabId",TabId},
                {"code",scriptCode},
                {"elementId",this.ElementId}
            }
                .ToString())).Result.Content.ToString();
            // Unwraps a JSON-quoted string result. For example, "\"a\\\"b\"" becomes a"b. Only \"
            // is unescaped, and other escape sequences stay as they are.
            if (res.StartsWith("\"") && res.EndsWith("\""))
            {
                return res.Substring(1, res.Length - 2).Replace("\\\"", "\"");
            }
            return res;
        }

        /// <summary>
        /// 元素是否可见
        /// </summary>
        public bool IsDisplayed()
        {
            return Convert.ToBoolean(Extension.ToPipeResponse(Tab.Connection.Dom.IsDisplayed(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId }
            }
                .ToString())).Result.Content);
        }

        /// <summary>
        /// 获取属性
        /// </summary>
        public string GetAttribute(string name)
        {
            return Extension.ToPipeResponse(Tab.Connection.Dom.GetAttribute(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "name", name }
            }
                .ToString())).Result.Content.ToString();
        }

        public string SetSelectOptions(JArray arr)
        {
            // The array is serialized and then deserialized through JsonHelper, and the result is
            // sent under the key "scriptCode".
            var jsonStrNew = JsonHelper.JsonByNewtonJson(arr);
            var resultJsonStr = Extension.ToPipeResponse(Tab.Connection.Dom.SetSelectOptions(new JObject
            {
                {"tabId",TabId},
                {"elementId",this.ElementId},
                {"scriptCode",(JArray)JsonHelper.JsonDesByNewtonJson((string)jsonStrNew) }
            }.ToString()));
            // An empty reply is reported as INVALID_PARAMETER instead of being returned.
            if (string.IsNullOrEmpty(resultJsonStr.Result.Content.ToString()))
            {
                throw new PluginException(eErrorMessageType.INVALID_PARAMETER);
            }
            return resultJsonStr.Result.Content.ToString();
        }
        /// <summary>
        /// 获取文本,value值
        /// </summary>
        public JToken GetSelectOptions(string type = "text")
        {
            var resultJsonStr = Extension.ToPipeResponse(Tab.Connection.Dom.GetSelectOptions(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "type", type }
            }
                .ToString()));
            if (string.IsNullOrEmpty(resultJsonStr.Result.Content.ToString()))
            {
                throw new PluginException(eErrorMessageType.INVALID_PARAMETER);
            }
            // The content is parsed as JSON. GetSelectOptionEx reads it as a list of strings.
            return JToken.Parse(resultJsonStr.Result.Content.ToString());
        }
        /// <summary>
        /// 获取选中项
        /// </summary>
        public string GetSelectOption(string type = "text")
        {
            var resultJsonStr = Extension.ToPipeResponse(Tab.Connection.Dom.GetSelectOption(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "type", type }
            }
                .ToString()));
            if (string.IsNullOrEmpty(resultJsonStr.Result.Content.ToString()))
            {
                throw new PluginException(eErrorMessageType.INVALID_PARAMETER);
            }
            return resultJsonStr.Result.Content.ToString();


        }
        /// <summary>
        /// 获取选中项扩展
        /// </summary>
        public string GetSelectOptionEx(string strJson)
        {
            // strJson supplies selectMode and selectType. Mode 0 reports the currently selected
            // option, and any other mode reports every option. Type 0 gives indices, type 1 gives
            // text and type 2 gives values.
            NLogger.Default.Trace("传入参数获取下拉选项扩展：" + strJson);
            var selectMode = 0;
            var selectType = 1;//默认为文本
            GetElementSelectExParamModel param = null;
            try
            {
                param = JsonConvert.DeserializeObject<GetElementSelectExParamModel>(strJson);

            }
            catch (Exception e)
            {
                NLogger.Default.Error("解析失败,参数为：" + strJson + "异常信息为：" + e.ToString());

                throw new PluginException(eErrorMessageType.PARAMS_COVERT_FAILED);
            }
            finally
            {
                // The finally block also runs after a failed deserialization. In that case param
                // is still null, so this throw replaces the one from the catch with the same error
                // type. A null result, for example from the input "null", and -1 in either field
                // are also rejected.
                if (param == null || param.selectMode == -1|| param.selectType == -1)
                {
                    NLogger.Default.Error("解析失败,参数为：" + strJson);
                    throw new PluginException(eErrorMessageType.PARAMS_COVERT_FAILED);
                }
                else
                {
                    selectMode = param.selectMode;
                    selectType = param.selectType;
                }
            }

            // A selectType other than 0, 1 or 2 matches no case, so this empty string is returned.
            string result = String.Empty;
            if (selectMode == 0)
            {
                switch (selectType)
                {
                    case 0://索引
                        {
                            // The index comes from matching the selected text against all option
                            // texts. IndexOf returns the first match, so options ["A","B","A"]
                            // with "A" selected give 0. Text that is not found gives -1.
                            string curText = GetSelectOption("text").ToString();
                            List<string> AllText = JsonConvert.DeserializeObject<List<string>>(this.GetSelectOptions("text").ToString());
                            result = JsonHelper.ToJson(new JsonArrayClass(AllText.IndexOf(curText)));
                        }
                        break;
                    case 1://文本
                        result = JsonHelper.ToJson(new JsonArrayClass(GetSelectOption("text").ToString()));
                        break;
                    case 2://值
                        result = JsonHelper.ToJson(new JsonArrayClass(GetSelectOption("value").ToString()));
                        break;
                }

            }
            else
            {
                switch (selectType)
                {
                    case 0://索引
                        {
                            List<string> AllText = JsonConvert.DeserializeObject<List<string>>(this.GetSelectOptions("text").ToString());
                            // Returns every index whether or not that option is selected. For
                            // example, three options give [0,1,2].
                            result = JsonHelper.ToJson(new JsonArrayClass(Enumerable.Range(0, AllText.Count).ToList()));
                        }
                        break;
                    case 1://文本
                        result = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(this.GetSelectOptions("text").ToString())));
                        break;
                    case 2://值
                        result = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(this.GetSelectOptions("value").ToString())));
                        break;
                }

            }
            
            return result;

        }


        /// <summary>
        /// 获取复选框
        /// </summary>
        public string GetCheckStatus()
        {
            var resultJsonStr = Extension.ToPipeResponse(Tab.Connection.Dom.GetCheckStatus(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId }
            }
                .ToString()));
            // Empty content is treated as a failure, as in the select getters.
            if (string.IsNullOrEmpty(resultJsonStr.Result.Content.ToString()))
            {
                throw new PluginException(eErrorMessageType.INVALID_PARAMETER);
            }
            return resultJsonStr.Result.Content.ToString();
        }

        /// <summary>
        /// 选中复选框
        /// </summary>
        public string SetCheckStatus(bool isChecked)
        {
            var resultJsonStr = Extension.ToPipeResponse(Tab.Connection.Dom.SetCheckStatus(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                {"isChecked",isChecked}
            }.ToString()));
            if (string.IsNullOrEmpty(resultJsonStr.Result.Content.ToString()))
            {
                throw new PluginException(eErrorMessageType.INVALID_PARAMETER);
            }
            return resultJsonStr.Result.Content.ToString();
        }


        /// <summary>
        /// 设置焦点
        /// </summary>
        public void Focus()
        {
            // The return value of the channel call is discarded.
            Tab.Connection.Dom.Focus(new JObject
            {
                { "tabId", TabId },
                { "elementId", ElementId }
            }.ToString());
        }

        public void Input(string value, bool isReplace = true)
        {
            // The isReplace flag, which defaults to true, is sent unchanged under the key
            // "isAppend".
            Tab.Connection.Dom.Input(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId },
                { "value", value },
                {"isAppend",isReplace}

            }.ToString());

        }

        public bool IsEditable()
        {
            // This channel call takes an empty string as its first argument, before the request
            // JSON.
            return Convert.ToBoolean(Extension.ToPipeResponse(Tab.Connection.Dom.IsEditable("", new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId }
            }.ToString())).Result.Content);
        }

        public string BuildSelector()
        {
            var content = Extension.ToPipeResponse(Tab.Connection.Dom.BuildSelector(new JObject() { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString()));
            // The whole response object is logged before its content is returned.
            BrowserLog.Write("dom-BuildSelector", content);
            return content.Result.Content.ToString();
        }

        public void RightClick()
        {
            Tab.Connection.Dom.RightClick(new JObject
            {
                { "tabId", TabId },
                { "elementId", this.ElementId }
            }.ToString());
        }

        public void RightDoubleClick()
        {
            // Always throws BROWSER_FUNCTION_UNSUPPORTED and sends no request.
            throw new PluginException(eErrorMessageType.BROWSER_FUNCTION_UNSUPPORTED);
        }

        public void ScrollIntoViewIfNeeded()
        {
            Tab.Connection.Dom.ScrollIntoViewIfNeeded(new JObject { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString());
        }

     

        public void Click()
        {
            Tab.Connection.Dom.Click(new JObject { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString());
        }

        public void DoubleClick()
        {
            Tab.Connection.Dom.DoubleClick(new JObject { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString());
        }

        public string GetText()
        {
            return Extension.ToPipeResponse(Tab.Connection.Dom.GetText(new JObject { { "tabId", TabId }, { "elementId", this.ElementId } }.ToString())).Result.Content.ToString();
        }
    }
}
