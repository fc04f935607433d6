using CYVARO.RPA.Plugin.Core.Commons;
using System.Collections.Generic;

namespace CYVARO.RPA.Plugin.GUI.Commons.Params
{
    /// <summary>IGuiOperator.GetElementFromSelector(All): the selector JSON and how the found node is shown.</summary>
    public class GetElementFromSelectorParams
    {
        public string Selector { get; set; }
        public bool isMove { get; set; }
        public bool isHighlighting { get; set; }
        /// <summary>Extra data of the caller; ZExplorer reads a process id from it (a dictionary or an object).</summary>
        public object ExtendParam { get; set; }
    }

    /// <summary>BuildSelectors: element ids (JSON) and the selector they were found with.</summary>
    public class QuerySelectorParams
    {
        public string Selector { get; set; }
        public string ElementIds { get; set; }
    }

    /// <summary>批量抓取: the selectors of the columns, their common parent, or a table.</summary>
    public class ParamCollectDataBySelectorModel
    {
        public bool IsTable { get; set; }
        public List<SelectorProps> SameParentsProps { get; set; }
        public List<CollectData_SelectorData> SelectorDataList { get; set; }
    }

    /// <summary>One column of a data collection: its selector and the attribute read from each match.</summary>
    public class CollectData_SelectorData
    {
        public List<SelectorProps> Selector { get; set; }
        public string CollectAttrName { get; set; }
    }

    /// <summary>构建采集数据选择器: the picked element's selector, its tag-only form and a second element's selector.</summary>
    public class ParamBulidCollectDataSelectorModel
    {
        public List<SelectorProps> OriginalSelector { get; set; }
        public List<SelectorProps> OnlyContainsTagsSelector { get; set; }
        public List<SelectorProps> CompareOriginalSelector { get; set; }
    }

    /// <summary>MatchNextButtonSelector's parameter; no node reads a member of it.</summary>
    public class ParamDoElementEditorModel
    {
    }

    /// <summary>GetElementSelectEx: selectMode (eSelectMode) and selectType (eSelectContentType); -1 is refused.</summary>
    public class GetElementSelectExParamModel
    {
        public int selectMode { get; set; }
        public int selectType { get; set; }
    }

    /// <summary>SAP GetTableData's parameter, handed on to the table provider.</summary>
    public class ParamTableModel
    {
    }

    /// <summary>SAP ClickTableCell: 1-based row and column as text, ClickType 0 click, 1 double click.</summary>
    public class SapClickModel
    {
        public string RowNo { get; set; }
        public string ColumnNo { get; set; }
        public int ClickType { get; set; }
    }
}
