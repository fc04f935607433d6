/*
 * Exposes one page element of a browser tab as a set of calls. Each call builds a JSON request
 * holding the tab id and element id, sends it over the tab's connection with 5000 as the last
 * argument, and turns the reply's Content into a string, bool or token. The tab id is fixed when
 * the element is made, but the element id can be changed through ElementId. GetChild chains a
 * child listing with one selector request per child. GetSelectOptionEx parses a JSON parameter and
 * picks GetSelectOption or GetSelectOptions by mode and content type. The select and check-status
 * calls turn a reply error into an EdgeException, while the other calls read Content directly.
 */
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;

using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// Wraps one element inside one browser tab; every call sends the tab id and element id to the
    /// extension and waits up to 5000 ms for the reply. Public: 024's FireFoxElement, which the
    /// public FireFoxNode takes, is this class on FireFox's tab.
    /// </summary>
    public class EdgeElement
    {
        /// <summary>
        /// 标签页id
        /// </summary>
        private readonly int tabId;

        /// <summary>
        /// The extension's id for the element. It is not readonly, so the ElementId setter can
        /// point this wrapper at another element of the same tab.
        /// </summary>
        private string elementId;

        //通信类，用来接收从浏览器端发送过来的消息
        private readonly EdgeTab tab;

        public string ElementId { get => elementId; set => elementId = value; }

        /// <summary>
        /// Internal, so only this assembly creates elements. TabId is copied once here, and every
        /// later request from this element sends that copied value.
        /// </summary>
        internal EdgeElement(EdgeTab tab, string elementId)
        {
            this.tab = tab;
            this.tabId = tab.TabId;
            this.elementId = elementId;
        }

        public string GetHtml()
        {
            // Returns the reply's Content as text, with no check of the reply's Error.
            return tab.Connection.Send("elements.getHtml", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
        }

        public string GetChild()
        {
            // The reply lists the child element ids joined by '|'.
            string childResult = tab.Connection.Send("elements.getChildren", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
            // Splitting an empty reply gives one empty segment, which the check below turns into
            // "[]".
            string[] childIds = childResult.Split('|');
            JArray jArray = new JArray();
            for (int i = 0; i < childIds.Length; i++)
            {
                // Any empty segment returns "[]" at once and drops the entries already collected.
                // For example, "a||b" yields "[]".
                if (!string.IsNullOrEmpty(childIds[i]))
                {
                    // One round trip per child, so n children cost n + 1 requests in all.
                    string childSelector = tab.Connection.Send("elements.buildSelector", new JObject()
                    {
                        {"tabId", tabId },
                        {"elementId", childIds[i] }
                    }, 5000).Result.Content.ToString();
                    // The augmented selector JSON is added as a string value. The result is
                    // therefore a JSON array of strings, each holding escaped JSON, not an array
                    // of objects.
                    string json = ExtractViewData.AddCommonProps(childSelector, EdgeNode.BrowserGuiType.ToString());
                    jArray.Add(json);
                }
                else
                {
                    return "[]";
                }
            }
            return JsonConvert.SerializeObject(jArray);
        }

        /// <summary>
        /// 设置元素属性
        /// </summary>
        public string SetAttribute(string name, string value)
        {
            return tab.Connection.Send("elements.setAttribute", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId },
                {"name", name },
                {"value", value }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// 执行js获取元素属性
        /// </summary>
        public bool GetProperty(string name)
        {
            // Content goes through Convert.ToBoolean, so the reply must be a single value that
            // converts to bool, such as true.
            return Convert.ToBoolean(tab.Connection.Send("elements.getProperty", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId },
                {"name", name }
            }, 5000).Result.Content);
        }

        public string Executejs(string scriptCode)
        {
            // The script is sent together with this element's id, so the extension runs it against
            // this element.
            string retStr = tab.Connection.Send("elements.executeScript", new JObject()
            {
                {"tabId", tabId },
                {"code", scriptCode },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
            // Unwraps a reply that comes back as a quoted string. For example, "a\"b" (with its
            // quotes) becomes a"b, while unquoted replies such as 42 are returned unchanged.
            if (retStr.StartsWith("\"") && retStr.EndsWith("\""))
            {
                return retStr.Substring(1, retStr.Length - 2).Replace("\\\"", "\"");
            }
            return retStr;
        }


        public bool IsDisplayed()
        {
            return Convert.ToBoolean(tab.Connection.Send("elements.isDisplayed", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content);
        }
        public string GetAttribute(string name)
        {
            return tab.Connection.Send("elements.getAttribute", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId },
                {"name",name }
            }, 5000).Result.Content.ToString();
        }


        public string SetSelectOptions(JArray arr)
        {
            // The array is serialized through JsonHelper and read back, then cast to JArray, so
            // the round trip must produce an array or the cast throws.
            string oldVal = JsonHelper.JsonByNewtonJson(arr);
            PipeResponse result = tab.Connection.Send("elements.setSelectOptions", new JObject() {
                { "tabId", tabId},
                { "elementId",elementId},
                { "options", (JArray)JsonHelper.JsonDesByNewtonJson(oldVal)}
            }, 5000);
            // Error code -1 maps to the script-internal error, and any other code maps to
            // element-not-found. The message is logged before the throw.
            if (result.Result.Error != null)
            {
                NLogger.Default.Error(result.Result.Error.Message);
                if (result.Result.Error.Code != -1)
                    throw new EdgeException(eErrorMessageType.EdgeWebElementNotFind);
                else
                    throw new EdgeException(eErrorMessageType.DriverPipeExecScriptInternalError);
            }

            return result.Result.Content.ToString();
        }

        /// <summary>
        /// type is sent as optionType; GetSelectOptionEx passes either "text" or "value". The reply
        /// is expected to be a list of all options.
        /// </summary>
        public JToken GetSelectOptions(string type = "text")
        {
            PipeResponse result = tab.Connection.Send("elements.getSelectOptions", new JObject() {
                { "tabId", tabId},
                { "elementId",elementId},
                { "optionType",type}
            }, 5000);
            if (result.Result.Error != null)
            {
                NLogger.Default.Error(result.Result.Error.Message);
                if (result.Result.Error.Code != -1)
                    throw new EdgeException(eErrorMessageType.EdgeWebElementNotFind);
                else
                    throw new EdgeException(eErrorMessageType.DriverPipeExecScriptInternalError);
            }
            return result.Result.Content;
        }

        /// <summary>
        /// Same request shape and error mapping as GetSelectOptions, but asks for the currently
        /// selected option only.
        /// </summary>
        public JToken GetSelectOption(string type = "text")
        {
            PipeResponse result = tab.Connection.Send("elements.getSelectOption", new JObject() {
                { "tabId", tabId},
                { "elementId",elementId},
                { "optionType",type}
            }, 5000);
            if (result.Result.Error != null)
            {
                NLogger.Default.Error(result.Result.Error.Message);
                if (result.Result.Error.Code != -1)
                    throw new EdgeException(eErrorMessageType.EdgeWebElementNotFind);
                else
                    throw new EdgeException(eErrorMessageType.DriverPipeExecScriptInternalError);
            }
            return result.Result.Content;
        }

        public string GetSelectOptionEx(string strJson)
        {
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace("Edge GetElementSelectEx param:" + strJson);
            // These defaults are always overwritten from the parsed parameter before use.
            int selectMode = 0;
            int selectType = (int)eSelectContentType.Text;
            GetElementSelectExParamModel objSelectParam = null;

            try
            {
                // Malformed JSON is logged with the exception and reported as
                // WebParamHandleFailed.
                objSelectParam = JsonConvert.DeserializeObject<GetElementSelectExParamModel>(strJson);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("EdgeException GetElementSelectEx param Err. Json:" + strJson + " ex：" + ex.ToString());
                throw new EdgeException(eErrorMessageType.WebParamHandleFailed);
            }

            // A null model, or -1 in either field, is rejected the same way as malformed JSON.
            if (objSelectParam == null || objSelectParam.selectMode == -1 || objSelectParam.selectType == -1)
            {
                NLogger.Default.Error("EdgeException GetElementSelectEx param Err. Json:" + strJson);
                throw new EdgeException(eErrorMessageType.WebParamHandleFailed);
            }

            selectMode = objSelectParam.selectMode;
            selectType = objSelectParam.selectType;

            string ret = string.Empty;

            // Single mode reads the selected option. Every other selectMode value takes the branch
            // that reads the whole option list.
            if (selectMode == (int)eSelectMode.Single)
            {
                switch (selectType)
                {
                    case (int)eSelectContentType.Index:
                        {
                            // Index is the position of the selected text among all option texts.
                            // For options A, B, C with B selected the result is 1; text not in the
                            // list gives -1, and duplicate texts give the first match.
                            var select = this.GetSelectOption("text").ToString();
                            ret = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString()).IndexOf(select)));
                        }
                        break;
                    case (int)eSelectContentType.Text:
                        {
                            ret = JsonHelper.ToJson(new JsonArrayClass(this.GetSelectOption("text").ToString()));
                        }
                        break;
                    case (int)eSelectContentType.Value:
                        {
                            ret = JsonHelper.ToJson(new JsonArrayClass(this.GetSelectOption("value").ToString()));
                        }
                        break;
                }
            }
            else
            {
                switch (selectType)
                {
                    case (int)eSelectContentType.Index:
                        {
                            // In multi mode Index lists every position in the option list, not
                            // just selected ones. Three options give 0, 1, 2.
                            var list = JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString());
                            ret = JsonHelper.ToJson(new JsonArrayClass(Enumerable.Range(0, list.Count).ToList()));
                        }
                        break;
                    case (int)eSelectContentType.Text:
                        {
                            // Text and Value return the full option list of that kind, wrapped in
                            // JsonArrayClass.
                            ret = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString())));
                        }
                        break;
                    case (int)eSelectContentType.Value:
                        {
                            ret = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("value").ToString())));
                        }
                        break;
                }
            }

            // A selectType that matches no case leaves ret as the empty string.
            return ret;
        }

        public string GetCheckStatus()
        {
            PipeResponse result = tab.Connection.Send("elements.getCheckStatus", new JObject()
            {
                { "tabId", tabId},
                { "elementId",elementId}
            }, 5000);

            // Same code mapping as the select calls, but the error message is not logged here.
            if (result.Result.Error != null)
            {
                if (result.Result.Error.Code != -1)
                    throw new EdgeException(eErrorMessageType.EdgeWebElementNotFind);
                else
                    throw new EdgeException(eErrorMessageType.DriverPipeExecScriptInternalError);
            }

            return result.Result.Content.ToString();
        }

        public string SetCheckStatus(bool isChecked)
        {
            // isChecked is sent as a JSON boolean; the reply content is returned as text.
            PipeResponse result = tab.Connection.Send("elements.setCheckStatus", new JObject()
            {
                { "tabId", tabId},
                { "elementId",elementId},
                { "isChecked",isChecked}
            }, 5000);

            if (result.Result.Error != null)
            {
                if (result.Result.Error.Code != -1)
                    throw new EdgeException(eErrorMessageType.EdgeWebElementNotFind);
                else
                    throw new EdgeException(eErrorMessageType.DriverPipeExecScriptInternalError);
            }

            return result.Result.Content.ToString();
        }

        /// <summary>
        /// 获得焦点
        /// </summary>
        public void Focus()
        {
            // The reply is not read, so errors from the extension do not reach the caller.
            tab.Connection.Send("elements.focus", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000);
        }

        /// <summary>
        /// 输入值
        /// </summary>
        public void Input(string value, bool isReplace = true)
        {
            // isReplace is sent as "replace". By default the new value replaces the current one
            // rather than being added to it.
            tab.Connection.Send("elements.input", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId },
                {"value", value },
                {"replace", isReplace }
            }, 5000);
        }

        /// <summary>
        /// 判断元素是否可编辑
        /// </summary>
        /// <returns></returns>
        public bool IsEditable()
        {
            return Convert.ToBoolean(tab.Connection.Send("elements.isEditable", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content);
        }

        /// <summary>
        /// 搜索相似元素
        /// </summary>
        public string BuildSimilarSelector(string similarselector)
        {

            // The selector is converted by GetAllSelectorJson with "FireFox" and "equal" as given,
            // and that JSON is sent as the pattern to match.
            var jsonSelector = BrowserSelectorItem.GetAllSelectorJson(similarselector, "FireFox", "equal");
            return tab.Connection.Send("elements.similarElements", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId },
                {"selector",jsonSelector}
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// 生成 css selector 语句
        /// </summary>
        /// <returns></returns>
        public string BuildCssSelector()
        {
            // Returns the CSS selector text the extension builds for this element.
            return tab.Connection.Send("elements.buildCssSelector", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// 生成selector语句
        /// </summary>
        public string BuildSelector()
        {
            // The same request GetChild sends for each child, here for this element itself.
            return tab.Connection.Send("elements.buildSelector", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// 鼠标右键
        /// </summary>
        public void RightClick()
        {
            // Fire-and-forget like Focus; the reply is discarded.
            tab.Connection.Send("elements.rclick", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000);
        }

        /// <summary>
        /// 右键双击
        /// </summary>
        public void RightDoubleClick()
        {
            //特殊需求，抛出下面的异常
            throw new EdgeException(eErrorMessageType.TestNotFinished);
        }


        public void ScrollIntoViewIfNeeded()
        {
            // Asks the extension to scroll the element into view; the reply is ignored.
            tab.Connection.Send("elements.scrollIntoViewIfNeeded", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000);
        }

        /// <summary>
        /// 鼠标左键
        /// </summary>
        public void Click()
        {
            // Left click; the reply is not checked.
            tab.Connection.Send("elements.click", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000);
        }

        /// <summary>
        /// 双击元素
        /// </summary>
        public void DoubleClick()
        {
            // Double click; the reply is not checked.
            tab.Connection.Send("elements.dblclick", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000);
        }

        /// <summary>
        /// 获得元素text属性
        /// </summary>
        public string GetText()
        {
            // Returns the element's text as the extension reports it.
            return tab.Connection.Send("elements.getText", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// 获得表格数据
        /// </summary>
        /// <returns></returns>
        public string GetTableData()
        {
            // Table content comes back as whatever text the extension builds; it is not parsed
            // here.
            return tab.Connection.Send("elements.getTableData", new JObject()
            {
                {"tabId", tabId },
                {"elementId", elementId }
            }, 5000).Result.Content.ToString();
        }

    }
}
