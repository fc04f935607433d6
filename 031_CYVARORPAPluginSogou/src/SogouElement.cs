/*
 * Wraps one element of a browser tab and carries out operations on it by sending named
 * "elements.*" commands over the tab's connection. Every request carries the stored tab id and the
 * current element id, and the reply's Result.Content is handed back as text, a bool or a raw
 * JToken. The select-box and check-box methods also check Result.Error: code -1 becomes
 * NodeFlexFail and any other code becomes ModeError, while the remaining methods ignore the error
 * field. GetSelectOptionEx parses a JSON parameter object and builds its answer from
 * GetSelectOption and GetSelectOptions. GetChild makes one round trip to list child ids and then
 * one more per child to build its selector.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WebBrowser.Common;

namespace CYVARO.RPA.Plugin.Sogou
{
    internal class SogouElement
    {
        /// <summary>
        /// Read from tab.TabId once in the constructor, so every later request sends this stored
        /// value rather than reading the tab again.
        /// </summary>
        private readonly int tabId;
        /// <summary>
        /// Mutable through ElementId, so one wrapper can be pointed at another element, and every
        /// request made after that uses the new id.
        /// </summary>
        private string elementId;
        private readonly SogouTab tab;

        public string ElementId { get => elementId; set => elementId = value; }

        /// <summary>
        /// The tab is dereferenced at once to copy its TabId, so a null tab throws here rather than
        /// on the first request.
        /// </summary>
        internal SogouElement(SogouTab tab, string elementId)
        {
            this.tab = tab;
            this.tabId = tab.TabId;
            this.elementId = elementId;
        }

        /// <summary>
        /// Sends only the two ids; the returned selector text is whatever the other end produces
        /// for the element's next sibling, converted with ToString.
        /// </summary>
        public string GetNextElementBuildSelector()
        {
            var _arg = new JObject()
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            var msg = tab.Connection.Send("elements.getNextElementBuildSelector", _arg);
            return msg.Result.Content.ToString();
        }

        public string GetIsTableName()
        {
            var _arg = new JObject()
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            var msg = tab.Connection.Send("elements.getIsTableName", _arg);
            return msg.Result.Content.ToString();
        }

        public string GetTableData()
        {
            var _arg = new JObject()
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            var msg = tab.Connection.Send("elements.getTableData", _arg);
            return msg.Result.Content.ToString();
        }

        public string GetAttributes()
        {
            var _arg = new JObject()
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            var msg = tab.Connection.Send("elements.getAttributes", _arg);
            return msg.Result.Content.ToString();
        }

        public string GetHtml()
        {
            var _arg = new JObject()
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            var msg = tab.Connection.Send("elements.getHtml", _arg);
            return msg.Result.Content.ToString();
        }

        /// <summary>
        /// The reply lists child ids joined by '|'; for example "c1|c2" becomes two ids and leads
        /// to two more buildSelector round trips, one per child.
        /// </summary>
        public string GetChild()
        {
            string[] elementIds = tab.Connection.Send("elements.getChildren", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            }).Result.Content.ToString().Split('|');


            var children = new JArray();
            for (int i = 0; i < elementIds.Length; i++)
            {
                // Any empty segment ends the whole call with "[]" and drops selectors already
                // built; an empty reply splits into one empty segment, so a childless element also
                // yields "[]".
                if (!string.IsNullOrEmpty(elementIds[i]))
                {
                    var _arg = new JObject
                    {
                        ["tabId"] = tabId,
                        ["elementId"] = elementIds[i]
                    };
                    var result = tab.Connection.Send("elements.buildSelector", _arg).Result;
                    string childSelector = result.Content.ToString();
                    // Each child selector is passed through AddCommonProps with the WebGui type
                    // name before it is collected, unlike the plain BuildSelector below.
                    childSelector = ExtractViewData.AddCommonProps(childSelector, eGuiType.WebGui.ToString());
                    children.Add(childSelector);
                }
                else
                {
                    return "[]";
                }

            }

            // The result is a JSON array of selector strings, in the same order as the ids in the
            // reply.
            return JsonConvert.SerializeObject(children);
        }

        public string SetAttribute(string name, string value)
        {
            var _attri = new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["name"] = name,
                ["value"] = value
            };

            // Returns the reply content as text; errors in the reply are not checked here.
            return tab.Connection.Send("elements.setAttribute", _attri).Result.Content.ToString();
        }

        /// <summary>
        /// 获取元素属性
        /// </summary>
        public bool GetProperty(string name)
        {
            var _attr = new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["name"] = name
            };
            var response = tab.Connection.Send("elements.getProperty", _attr);
            // The reply content must be convertible to bool by Convert.ToBoolean, or this call
            // throws instead of returning false.
            return Convert.ToBoolean(response.Result.Content);
        }

        /// <summary>
        /// 执行JavaScript
        /// </summary>
        public string Executejs(string scriptCode)
        {
            var _executejs = new JObject
            {
                ["tabId"] = tabId,
                ["code"] = scriptCode,
                ["elementId"] = elementId
            };
            var result = tab.Connection.Send("elements.executeScript", _executejs).Result.Content.ToString();
            // Strips one pair of surrounding quotes and unescapes inner quotes; for example the
            // content "say \"hi\"" (with its outer quotes) comes back as: say "hi". Other escape
            // sequences are left as they are.
            if (result.StartsWith("\"") && result.EndsWith("\""))
            {
                return result.Substring(1, result.Length - 2).Replace("\\\"", "\"");
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsDisplayed()
        {
            var _isDisplayed = new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            };
            // The reply content is converted with Convert.ToBoolean, so it must hold a value that
            // converts to bool.
            var response = tab.Connection.Send("elements.isDisplayed", _isDisplayed).Result.Content;
            return Convert.ToBoolean(response);
        }

        public string GetAttribute(string name)
        {
            var data = new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["name"] = name
            };
            // Returns the attribute text as sent back; a missing attribute gives whatever text the
            // other end puts in Content.
            return tab.Connection.Send("elements.getAttribute", data).Result.Content.ToString();
        }

        public string SetSelectOptions(JArray arr)
        {
            // The array is serialized to text and deserialized again, then cast to JArray before
            // sending, so a result that is not an array fails the cast.
            var Content = arr.JsonByNewtonJson();
            var response = tab.Connection.Send("elements.setSelectOptions", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["options"] = (JArray)JsonHelper.JsonDesByNewtonJson(Content)
            });

            // The error message is logged first; a code of -1 maps to NodeFlexFail, and any other
            // code, including 0, maps to ModeError.
            if (response.Result.Error != null)
            {
                NLogger.Default.Error(response.Result.Error.Message);
                if (response.Result.Error.Code != -1)
                {
                    throw new SogouException(eErrorMessageType.ModeError);
                }
                else
                {
                    throw new SogouException(eErrorMessageType.NodeFlexFail);
                }
            }
            else
            {
                return response.Result.Content.ToString();
            }
        }

        /// <summary>
        /// 获取元素选项（根据参数返回文本还是值）
        /// </summary>
        public JToken GetSelectOptions(string type = "text")
        {
            // The type is sent as optionType; the callers in this class pass only "text" or
            // "value".
            var response = tab.Connection.Send("elements.getSelectOptions", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["optionType"] = type
            });

            if (response.Result.Error != null)
            {
                NLogger.Default.Error(response.Result.Error.Message);
                if (response.Result.Error.Code != -1)
                {
                    throw new SogouException(eErrorMessageType.ModeError);
                }
                else
                {
                    throw new SogouException(eErrorMessageType.NodeFlexFail);
                }
            }
            else
            {
                // Returns the content token itself without ToString, so callers decide how to read
                // it; GetSelectOptionEx reads it as a JSON list of strings.
                return response.Result.Content;
            }

        }

        /// <summary>
        /// 获取下拉框选中文本
        /// </summary>
        public JToken GetSelectOption(string type = "text")
        {
            // Asks only for the currently selected option, as text or value depending on type,
            // sent with the same payload shape as GetSelectOptions.
            var response = tab.Connection.Send("elements.getSelectOption", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["optionType"] = type
            });

            if (response.Result.Error != null)
            {
                NLogger.Default.Error(response.Result.Error.Message);
                if (response.Result.Error.Code != -1)
                {
                    throw new SogouException(eErrorMessageType.ModeError);
                }
                else
                {
                    throw new SogouException(eErrorMessageType.NodeFlexFail);
                }
            }
            else
            {
                var selectOptions = response.Result.Content;

                return selectOptions;
            }
        }

        /// <summary>
        /// 获取下拉框（支持模糊匹配）
        /// </summary>
        /// <param name="strJson"></param>
        public string GetSelectOptionEx(string strJson)
        {
            // Logs the raw parameter JSON at trace level before any parsing, so even malformed
            // input shows up in the log.
            NLogger.Default.Trace("SogouNode.GetElementSelectEx param:" + strJson);
            var selectMode = 0;
            var selectType = 1;
            GetElementSelectExParamModel paremterObj = null;
            // A parse failure is logged and turned into ParameterError, but the finally block then
            // runs with a null object and throws a new ParameterError that replaces it, so a
            // failed parse is logged twice.
            try
            {
                paremterObj = JsonConvert.DeserializeObject<GetElementSelectExParamModel>(strJson);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("Sogou GetElementSelectEx param Err. Json:" + strJson + " ex：" + ex.ToString());
                throw new SogouException(eErrorMessageType.ParameterError);
            }
            finally
            {
                // A missing object or a -1 in either field is rejected; every other integer passes
                // this check.
                if (paremterObj == null || paremterObj.selectMode == -1 || paremterObj.selectType == -1)
                {
                    NLogger.Default.Error("Sogou GetElementSelectEx param Err. Json:" + strJson);
                    throw new SogouException(eErrorMessageType.ParameterError);
                }

                // The finally block either throws or overwrites both defaults, so the initial 0
                // and 1 never reach the switches below.
                selectMode = paremterObj.selectMode;
                selectType = paremterObj.selectType;

            }

            string result = string.Empty;
            // Mode 0 reports only the selected option; any other mode reports every option. Within
            // each mode, type 0 gives indices, 1 gives texts and 2 gives values, and any other
            // type leaves result as an empty string.
            if (selectMode == 0)
            {
                switch (selectType)//SelectType type：0-序号 1-文本 2-值
                {
                    case 0:
                        var text = GetSelectOption("text").ToString();
                        // The selected text's position in the full text list; for options A, B and
                        // C with B selected the result holds 1. A missing text gives -1, and
                        // duplicate texts give the first match.
                        result = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString()).IndexOf(text)));
                        break;
                    case 1:
                        // The selected option's text is wrapped in JsonArrayClass and serialized,
                        // so even a single text is returned in that wrapper shape.
                        result = JsonHelper.ToJson(new JsonArrayClass(GetSelectOption("text").ToString()));
                        break;
                    case 2:
                        result = JsonHelper.ToJson(new JsonArrayClass(GetSelectOption("value").ToString()));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (selectType)//SelectType type：0-序号 1-文本 2-值
                {
                    case 0:
                        // The options' text must parse as a JSON list of strings, or
                        // DeserializeObject throws out of this method.
                        var allTextList = JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString());
                        // Only the number of options is used: three options give the indices 0, 1
                        // and 2.
                        result = JsonHelper.ToJson(new JsonArrayClass(Enumerable.Range(0, allTextList.Count).ToList()));
                        break;
                    case 1:
                        result = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("text").ToString())));
                        break;
                    case 2:
                        // The values are fetched with optionType "value" and wrapped in the same
                        // way as the texts in case 1.
                        result = JsonHelper.ToJson(new JsonArrayClass(JsonConvert.DeserializeObject<List<string>>(GetSelectOptions("value").ToString())));
                        break;
                    default:
                        break;
                }
            }



            return result;
        }

        /// <summary>
        /// 获取元素是否选中
        /// </summary>
        public string GetCheckStatus()
        {
            // Uses the same error-code mapping as the select methods, but nothing is logged before
            // the exception is thrown.
            var response = tab.Connection.Send("elements.getCheckStatus", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });

            if (response.Result.Error != null)
            {
                if (response.Result.Error.Code != -1)
                {
                    throw new SogouException(eErrorMessageType.ModeError);
                }
                else
                {
                    throw new SogouException(eErrorMessageType.NodeFlexFail);
                }
            }
            else
            {
                return response.Result.Content.ToString();
            }
        }


        /// <summary>
        /// 设置选框状态
        /// </summary>
        /// <param name="isChecked">选框状态</param>
        public string SetCheckStatus(bool isChecked)
        {
            // The flag is sent as a JSON boolean, and the reply content is returned as text when
            // no error is reported.
            var response = tab.Connection.Send("elements.setCheckStatus", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["isChecked"] = isChecked
            });

            if (response.Result.Error != null)
            {
                if (response.Result.Error.Code != -1)
                {
                    throw new SogouException(eErrorMessageType.ModeError);
                }
                else
                {
                    throw new SogouException(eErrorMessageType.NodeFlexFail);
                }
            }
            else
            {
                return response.Result.Content.ToString();
            }
        }

        /// <summary>
        /// 元素聚焦
        /// </summary>
        public void Focus()
        {
            // The reply is discarded, so a failed focus raises nothing here.
            tab.Connection.Send("elements.focus", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
        }

        /// <summary>
        /// 往页面元素中输入值
        /// </summary>
        /// <param name="value">要输入的内容</param>
        /// <param name="isReplace">
        /// 是否先清空控件里的内容之后再输入。
        /// true 表示输入之前需要先清空控件里的内容；false 表示直接输入 value，而不清空之前的内容。
        /// </param>
        public void Input(string value, bool isReplace = true)
        {
            // With isReplace true the other end is asked to clear the control before typing; false
            // appends value to the existing content.
            tab.Connection.Send("elements.input", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["value"] = value,
                ["replace"] = isReplace,
            });
        }

        /// <summary>
        /// 判断元素是否可编辑
        /// </summary>
        public bool IsEditable()
        {
            // The reply content is converted with Convert.ToBoolean, as in IsDisplayed.
            var result = tab.Connection.Send("elements.isEditable", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
            return Convert.ToBoolean(result.Result.Content);
        }

        /// <summary>
        /// 构建相似元素的 CssSelector
        /// </summary>
        public string BuildSimilarSelector(string similarselector)
        {
            // The incoming selector is first converted with the "Sogou" and "equal" arguments, and
            // that converted JSON is what gets sent.
            var selectorJson = BrowserSelectorItem.GetAllSelectorJson(similarselector, "Sogou", "equal");

            var result = tab.Connection.Send("elements.similarElements", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId,
                ["selector"] = selectorJson
            });
            return result.Result.Content.ToString();
        }

        /// <summary>
        /// 构建CssSelector
        /// </summary>
        public string BuildCssSelector()
        {
            // Returns the CSS selector text from the reply without changing it.
            var result = tab.Connection.Send("elements.buildCssSelector", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
            return result.Result.Content.ToString();
        }

        /// <summary>
        /// 构建Selector
        /// </summary>
        public string BuildSelector()
        {
            // Sends the same command GetChild uses for each child, but returns the raw text
            // without AddCommonProps.
            var result = tab.Connection.Send("elements.buildSelector", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
            return result.Result.Content.ToString();
        }


        /// <summary>
        /// 右键单击
        /// </summary>
        public void RightClick()
        {
            // A fire-and-forget command like Click; the reply is not examined.
            tab.Connection.Send("elements.rclick", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
        }

        /// <summary>
        /// 右键双击
        /// </summary>
        public void RightDoubleClick()
        {
            //此API搜狗不支持
            throw new SogouException(eErrorMessageType.AppUiFail);
        }

        /// <summary>
        /// 将元素元素滚动到可见区域
        /// </summary>
        public void ScrollIntoViewIfNeeded()
        {
            // Lets a later click or read act on an element that starts off screen; the reply is
            // ignored.
            tab.Connection.Send("elements.scrollIntoViewIfNeeded", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
        }


        /// <summary>
        /// 单击
        /// </summary>
        public void Click()
        {
            // Reply ignored; errors reported in it do not surface to the caller.
            tab.Connection.Send("elements.click", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
        }

        /// <summary>
        /// 双击
        /// </summary>
        public void DoubleClick()
        {
            // Sends its own dblclick command instead of two click commands.
            tab.Connection.Send("elements.dblclick", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
        }

        /// <summary>
        /// 获取文本
        /// </summary>
        public string GetText()
        {
            // Returns the element's text as sent back, converted with ToString.
            var result = tab.Connection.Send("elements.getText", new JObject
            {
                ["tabId"] = tabId,
                ["elementId"] = elementId
            });
            return result.Result.Content.ToString();
        }
    }
}
