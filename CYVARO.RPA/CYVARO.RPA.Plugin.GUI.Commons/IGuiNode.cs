using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYVARO.RPA.Plugin.GUI.Commons
{
    /// <summary>
    /// 界面元素节点: the members every node class has (UIANode, JavaNode, both SapGuiNode,
    /// AutomationGuiNode, EdgeNode, FireFoxNode, SogouNode, ZExplorerNode, UiElementNode).
    /// </summary>
    public interface IGuiNode
    {
        string UserDefinedID { get; }
        string Idx { get; }
        string AutomationId { get; }
        string ClassName { get; }
        string ControlType { get; }
        string Name { get; }
        string Role { get; }
        string Description { get; }
        string ProcessName { get; }
        string ProcessFullPath { get; }
        string NodeSelector { get; }
        IntPtr WindowHandle { get; }
        IGuiNode Parent { get; }
        IGuiNode AutomationElementParent { get; }
        /// <summary>
        /// BrowserElementNode fills this from getBoundingClientRect, so its values are page
        /// coordinates, not screen ones.
        /// </summary>
        Rectangle BoundingRectangle { get; }
        List<IGuiNode> Children { get; }
        bool IsTopLevelWindow { get; }

        /// <summary>
        /// Not every node supports every member: BrowserElementNode throws NotSupportedException
        /// from most of them, this one included.
        /// </summary>
        List<IGuiNode> FindAll(IGuiNode fromElement, int maxResult, int milliseconds);
        IGuiNode FindRelativeNode(int position, int offsetX, int offsetY);
        IGuiNode GetChildByIdx(int idx);
        string GetSubElements();
        void Focus();
        void SetForeground();
        Point GetClickablePoint();
        Rectangle GetRegion(int positionType);

        void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseHover(UiElementHoverParams hoverParams = null);

        string GetText();
        /// <summary>
        /// In BrowserElementNode, isReplace 0 clears the value before writing, and any other number
        /// appends.
        /// </summary>
        void SetText(string text, int isReplace, bool isSimulate);
        string GetElementCheck();
        void SetElementCheck(int check);
        /// <summary>
        /// In BrowserElementNode, selectType 0 works by option index and any other value by option
        /// text, for reading and setting alike.
        /// </summary>
        string GetElementSelect(int selectType);
        void SetElementSelect(int selectType, string setValue);
        void SetElementMultipleSelect(int selectType, string setValue);
        string GetEnableClick();
        string GetElementAttribute(string name);
        void SetElementAttribute(string name, string value);
        string FindElementWithPicPath(string strPicPath);
        /// <summary>
        /// ref lets the node hand back a different array, not only fill the one given.
        /// </summary>
        string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context);
        /// <summary>The operators call it on the node their GetElementFromSelector gives back.</summary>
        string GetTableData(string input);
    }

    /// <summary>网页节点 (FireFoxNode, SogouNode, UiElementNode, 015 SapGuiNode).</summary>
    public interface IGuiWebNode
    {
        /// <summary>
        /// Kept apart from IGuiNode, so a node may lack it; test an IGuiNode for it with is before
        /// calling.
        /// </summary>
        string GetHtml();
    }

    /// <summary>三击 (UiElementNode, SogouNode, ZExplorerNode, 015 SapGuiNode).</summary>
    public interface IGuiNode_MouseExtension
    {
        void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
        void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null);
    }

    /// <summary>按输入方式、间隔输入文本.</summary>
    public interface IGuiNode_InputExtension
    {
        /// <summary>
        /// Same name as IGuiNode.SetText, but with int inputType and an interval in place of bool
        /// isSimulate. A node that implements both has two overloads.
        /// </summary>
        void SetText(string text, int isReplace, int inputType, int interval = 0);
    }

    /// <summary>按 JSON 参数读取下拉框选项.</summary>
    public interface IGuiNode_GetElementSelectExtension
    {
        string GetElementSelectEx(string strJson);
    }

    /// <summary>SAP 节点 (015 SapGuiNode): clicks a table cell given as JSON (SapClickModel).</summary>
    public interface IGuiSAPNode
    {
        string ClickTableCell(string param);
    }
}
