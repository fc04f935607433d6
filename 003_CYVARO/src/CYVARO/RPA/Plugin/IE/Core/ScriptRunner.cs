using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility;
using MSHTML;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.IE.Core
{
    /// <summary>
    /// Runs script in an IE page: a function of the page called by name through the window's IDispatch
    /// (as JavaScriptExecutor calls UUiFunction), or script text run with execScript. The static members
    /// are the IE driver's element scripts: SelectView/SelectFrame pick the element with the selector
    /// engine (Utils.QuerySelector) in the active IE page, ExecuteScript then runs code on it.
    /// </summary>
    public class ScriptRunner
    {
        private static readonly ScriptRunner runner = new ScriptRunner();

        private static HTMLDocument selectedDocument;

        private static string selectedUniqueId;

        /// <summary>
        /// Calls the page's function <paramref name="script"/> with <paramref name="args"/>; when the page
        /// has no such function and <paramref name="allowScriptText"/> is set, runs it as script text.
        /// A script error gives null (callers read null as "not there"), and so does a script's null.
        /// </summary>
        public object Execute(IHTMLWindow2 window, string script, bool allowScriptText, object[] args)
        {
            try
            {
                object result = window.GetType().InvokeMember(script,
                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, window, args);
                return result is DBNull ? null : result;
            }
            catch (Exception ex)
            {
                if (allowScriptText && !Regex.IsMatch(script, @"^[A-Za-z_$][\w$]*$"))
                {
                    try
                    {
                        window.execScript(script, "JavaScript");
                    }
                    catch (Exception e)
                    {
                        NLogger.Default.Error("ScriptRunner execScript:" + e.Message);
                    }
                }
                else
                {
                    NLogger.Default.Trace("ScriptRunner " + script + ":" + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Picks the first element the selector finds in the active IE page; the further flags the
        /// driver passes are not read.
        /// </summary>
        public static void SelectView(string selector, bool scrollIntoView, params bool[] options)
        {
            Select(selector, "", scrollIntoView, 0);
        }

        /// <summary>Picks the index-th (from 1) element of a selector that goes through frames.</summary>
        public static void SelectFrame(string selector, bool scrollIntoView, int index, bool activate)
        {
            Select(selector, "", scrollIntoView, index - 1);
        }

        public static void SelectFrame(string selector, string cssSelector, bool scrollIntoView, int index, bool activate)
        {
            Select(selector, cssSelector, scrollIntoView, index - 1);
        }

        private static void Select(string selector, string cssSelector, bool scrollIntoView, int index)
        {
            IHTMLDocument2 document = IeDocumentLocator.IeDocumentFinder.GetActiveDocument();
            if (document == null)
            {
                throw new AutomationException(eErrorMessageType.BrowserNotAcquired);
            }
            IHTMLWindow2 window = FindWebWindow.WebWindow(document.parentWindow);
            Utils.InjectJavaScript(window);
            string uniqueId = Utils.QuerySelector(selector, cssSelector, window, index);
            if (uniqueId == null)
            {
                throw new AutomationException(eErrorMessageType.Invalid_Selector);
            }
            selectedDocument = document as HTMLDocument;
            selectedUniqueId = uniqueId;
            if (scrollIntoView)
            {
                Utils.ElementFromUniqueId(uniqueId, selectedDocument)?.scrollIntoView(true);
            }
        }

        /// <summary>
        /// Runs <paramref name="scriptCode"/>, a function expression, on the picked element: it is called
        /// with the element and then the items of the JSON array <paramref name="params"/>.
        /// </summary>
        public static string ExecuteScript(string scriptCode, string @params)
        {
            IHTMLElement element = selectedUniqueId == null ? null : Utils.ElementFromUniqueId(selectedUniqueId, selectedDocument);
            if (element == null)
            {
                throw new AutomationException(eErrorMessageType.UIElementInvalid);
            }
            IHTMLWindow2 window = FindWebWindow.WebWindow(((IHTMLDocument2)element.document).parentWindow);
            runner.Execute(window, "window._rpa_callback_function = " + scriptCode + ";", true, new object[0]);

            List<object> args = new List<object> { element };
            if (!string.IsNullOrEmpty(@params) && @params != "null")
            {
                foreach (JToken item in JArray.Parse(@params))
                {
                    args.Add(item is JValue value ? value.Value : item.ToString());
                }
            }
            return runner.Execute(window, "_rpa_callback_function", false, args.ToArray())?.ToString();
        }

        /// <summary>Runs the code in the IE page with this title and url (JavaScriptExecutor).</summary>
        public static string ExecuteScript(string title, string url, string scriptCode, string @params)
        {
            return new JavaScriptExecutor().DoExecJavaScript(title, url, scriptCode, @params);
        }
    }
}
