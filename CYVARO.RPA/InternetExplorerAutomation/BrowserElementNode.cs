using System;
using System.Collections.Generic;
using System.Drawing;
using CYVARO.RPA;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.IE;
using CYVARO.RPA.Plugin.IE.Core;
using MSHTML;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InternetExplorerAutomation
{
    /// <summary>
    /// An element of an Internet Explorer page, for SDK's "ie" selectors: FindNode selects it with
    /// 003's IE selector engine (ScriptRunner.SelectView) and its members run page script on it.
    /// The statics run script on a whole page (020's JavaScriptExecutor) or read its document
    /// (003's IEAction).
    /// </summary>
    public class BrowserElementNode : Selector, IGuiNode
    {
        /// <summary>The document the last lookup used; SDK clears it so the next reads the current page.</summary>
        public static HTMLDocument LastHtmlDocument;

        /// <summary>
        /// Constructing a node selects nothing; only FindNode calls SelectView first.
        /// </summary>
        public BrowserElementNode(string selector) : base(selector)
        {
        }

        /// <summary>
        /// The node keeps only its selector, and OnElement passes ScriptRunner nothing from it.
        /// Members therefore act on whatever ScriptRunner last selected, so a later FindNode
        /// redirects every earlier node.
        /// </summary>
        public static BrowserElementNode FindNode(string selector)
        {
            ScriptRunner.SelectView(selector, true, false, false, false);
            return new BrowserElementNode(selector);
        }

        /// <summary>The HTML of the IE page in front.</summary>
        public static string RunPageScript()
        {
            // No script runs here: Active is called, then GetDocument's result is returned.
            IEAction ie = new IEAction();
            ie.Active();
            return ie.GetDocument();
        }

        /// <summary>Runs script in the IE page found by title or address (020's JavaScriptExecutor).</summary>
        public static string RunJavaScript(string title, string url, string scriptCode, string @params)
        {
            return new JavaScriptExecutor().DoExecJavaScript(title, url, scriptCode, @params);
        }

        /// <summary>Runs a function of the selected element and the given arguments.</summary>
        private static string OnElement(string function, params object[] args)
        {
            // Arguments go as one JSON array, in the order of the function's parameters after e;
            // SetElementAttribute("title", "x") sends ["title","x"].
            return ScriptRunner.ExecuteScript(function, JsonConvert.SerializeObject(args));
        }

        public string GetElementAttribute(string name) => OnElement("function(e,n){return e.getAttribute(n);}", name);

        public void SetElementAttribute(string name, string value) => OnElement("function(e,n,v){e.setAttribute(n,v);}", name, value);

        /// <summary>
        /// Uses innerText, so tags are left out of the result.
        /// </summary>
        public string GetText() => OnElement("function(e){return e.innerText;}");

        /// <summary>
        /// With value "ab" and text "c", isReplace 0 gives "c" and any other number gives "abc".
        /// </summary>
        public void SetText(string text, int isReplace, bool isSimulate) => OnElement("function(e,t,r){e.value=(r==0?'':e.value)+t;}", text, isReplace);

        /// <summary>
        /// e.click() raises the click in page script without moving the mouse.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => OnElement("function(e){e.click();}");

        public void Focus() => OnElement("function(e){e.focus();}");

        /// <summary>
        /// Both getters return the text "true" or "false"; an element with no disabled property
        /// counts as enabled.
        /// </summary>
        public string GetEnableClick() => OnElement("function(e){return String(!e.disabled);}");

        public string GetElementCheck() => OnElement("function(e){return String(e.checked);}");

        /// <summary>
        /// Any check above 0 checks the box; 0 or below clears it.
        /// </summary>
        public void SetElementCheck(int check) => OnElement("function(e,c){e.checked=c>0;}", check);

        /// <summary>
        /// selectType 0 returns the index as text, and any other value returns the option text.
        /// With nothing selected, the index is -1 and the result is empty.
        /// </summary>
        public string GetElementSelect(int selectType) => OnElement("function(e,t){var o=e.options[e.selectedIndex];return o?(t==0?String(e.selectedIndex):o.text):'';}", selectType);

        /// <summary>
        /// Index matching uses loose ==, so "2" matches option 2, while text must match exactly. No
        /// match leaves the selection as it was.
        /// </summary>
        public void SetElementSelect(int selectType, string setValue) => OnElement("function(e,t,v){for(var i=0;i<e.options.length;i++){if(t==0?i==v:e.options[i].text==v){e.selectedIndex=i;break;}}}", selectType, setValue);

        /// <summary>
        /// Returns one JSON array of each direct child's outerHTML; two children give two strings.
        /// </summary>
        public string GetSubElements() => OnElement("function(e){var r=[];for(var i=0;i<e.children.length;i++){r.push(e.children[i].outerHTML);}return JSON.stringify(r);}");

        public Rectangle GetRegion(int positionType)
        {
            // getBoundingClientRect measures from the page viewport, so x and y are not screen
            // coordinates.
            JObject r = JObject.Parse(OnElement("function(e){var b=e.getBoundingClientRect();return JSON.stringify({x:b.left,y:b.top,w:b.right-b.left,h:b.bottom-b.top});}"));
            return new Rectangle((int)r["x"], (int)r["y"], (int)r["w"], (int)r["h"]);
        }

        public Rectangle BoundingRectangle => GetRegion(3);

        public string NodeSelector => ToString();

        /// <summary>
        /// Members with no page-script version throw NotSupportedException; NodeSelector and
        /// BoundingRectangle are the only properties that answer.
        /// </summary>
        public string UserDefinedID => throw new NotSupportedException();
        public string Idx => throw new NotSupportedException();
        public string AutomationId => throw new NotSupportedException();
        public string ClassName => throw new NotSupportedException();
        public string ControlType => throw new NotSupportedException();
        public string Name => throw new NotSupportedException();
        public string Role => throw new NotSupportedException();
        public string Description => throw new NotSupportedException();
        public string ProcessName => throw new NotSupportedException();
        public string ProcessFullPath => throw new NotSupportedException();
        public IntPtr WindowHandle => throw new NotSupportedException();
        public IGuiNode Parent => throw new NotSupportedException();
        public IGuiNode AutomationElementParent => throw new NotSupportedException();
        public List<IGuiNode> Children => throw new NotSupportedException();
        public bool IsTopLevelWindow => throw new NotSupportedException();
        public List<IGuiNode> FindAll(IGuiNode fromElement, int maxResult, int milliseconds) => throw new NotSupportedException();
        public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY) => throw new NotSupportedException();
        public IGuiNode GetChildByIdx(int idx) => throw new NotSupportedException();
        public void SetForeground() => throw new NotSupportedException();
        public Point GetClickablePoint() => throw new NotSupportedException();
        public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => throw new NotSupportedException();
        public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => throw new NotSupportedException();
        public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => throw new NotSupportedException();
        public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => throw new NotSupportedException();
        public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null) => throw new NotSupportedException();
        public void MouseHover(UiElementHoverParams hoverParams = null) => throw new NotSupportedException();
        public void SetElementMultipleSelect(int selectType, string setValue) => throw new NotSupportedException();
        public string FindElementWithPicPath(string strPicPath) => throw new NotSupportedException();
        public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context) => throw new NotSupportedException();
        public string GetTableData(string input) => throw new NotSupportedException();
    }
}
