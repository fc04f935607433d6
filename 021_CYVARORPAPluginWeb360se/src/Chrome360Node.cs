// 360se's tab, node, element, connection, common, extension-provider and exception classes are the
// Edge plugin's (005), which Chrome360 and this part's GuiOperator copy: 005's files are compiled into
// this assembly (CYVARO.RPA.Plugin.Web360se.csproj), so the node's static state is this plugin's own,
// and 021's files name them by their 360 names.
global using Chrome360Node = CYVARO.RPA.Plugin.Edge.EdgeNode;
global using Chrome360Tab = CYVARO.RPA.Plugin.Edge.EdgeTab;
global using Chrome360Connection = CYVARO.RPA.Plugin.Edge.EdgeConnection;
global using Chrome360Common = CYVARO.RPA.Plugin.Edge.EdgeCommon;
global using Chrome360ExtensionProvider = CYVARO.RPA.Plugin.Edge.EdgeExtensionProvider;
global using Chrome360Exception = CYVARO.RPA.Plugin.Edge.EdgeException;

using System.Diagnostics;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// 005's node and driver name their browser Edge: in this assembly that is 360se's, Chrome360 (the
    /// same members over 360's host process, pipe id and browser).
    /// </summary>
    internal class Edge : Web360se.Chrome360
    {
        public Edge(int timeout)
            : base(timeout)
        {
        }

        public static EdgeTab edgeTab => chrome360Tab;

        public static string FindEdgePathInRegistry() => Find360sePathInRegistry();
    }

    /// <summary>
    /// What of the node is 360se's (in place of 005's EdgeNode.Browser.cs), and the members only 360's
    /// GuiOperator calls.
    /// </summary>
    internal partial class EdgeNode
    {
        internal const eGuiType BrowserGuiType = eGuiType.GUI360se;

        internal const eGuiType DriverGuiType = eGuiType.GUI360se;

        /// <summary>As GuiOperator.IsCanUse knows the window, and Chrome360.CloseAll the process.</summary>
        internal const string WindowTitleSuffix = " - 360安全浏览器";
        internal const string BrowserProcessName = "360se";

        /// <summary>
        /// 判断360浏览器是否可以运行: 021 names no registry key for the extension, only its host
        /// process; without it the extension is not open (the error GuiOperator.IsCanUse waits out).
        /// </summary>
        public static void IsExecution()
        {
            if (Process.GetProcessesByName("CYVARO.RPA.NativeMessagingHost360").Length == 0)
            {
                throw new EdgeException(eErrorMessageType.RecordExtensionUnopen);
            }
        }

        /// <summary>
        /// A table found by its selector steps alone (GuiOperator.CollectDataBySelector), as Edge's
        /// GuiOperator asks for it: no css selector, scrolled into view, not highlighted.
        /// </summary>
        public static EdgeNode GetElementFromSelector(string selector)
        {
            return (EdgeNode)GetElementFromSelector(selector, null, true, false);
        }

        public string GetTableData()
        {
            return GetTableData("");
        }
    }
}
