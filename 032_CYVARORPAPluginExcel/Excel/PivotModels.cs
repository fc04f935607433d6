using System.Collections.Generic;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 数据透视表字段的位置，数值与 XlPivotFieldOrientation 相同。
    /// </summary>
    public enum PivotTableField_Orientation
    {
        /// <summary>
        /// Each value equals the matching XlPivotFieldOrientation constant (xlRowField 1,
        /// xlColumnField 2, xlPageField 3, xlDataField 4); renumbering breaks that match.
        /// </summary>
        MultipleRow = 1,
        MultipleColumn = 2,
        Filter = 3,
        Data = 4
    }

    /// <summary>
    /// 插入数据透视表的规则（InsertPivotTable / InsertPivotView 的 JSON）。
    /// </summary>
    public class InPivotParameter
    {
        /// <summary>
        /// Property names are the JSON keys of the rule text; Json.NET ignores unknown keys, so
        /// renaming one silently drops that setting.
        /// </summary>
        public string WorkSheet { get; set; }
        public int SourceType { get; set; }
        public string SourceData { get; set; }
        public int Version { get; set; }
        public string TableDestination { get; set; }
        public string Name { get; set; }
        public bool ColumnGrand { get; set; }
        public bool RowGrand { get; set; }
        /// <summary>
        /// Names here differ from DataSchamaPivotTable (SubtotalHiddenPageItems, LayoutRowDefault),
        /// so copying between the two classes must map these by hand.
        /// </summary>
        public bool SubtotalHiddenPageItem { get; set; }
        public bool InGridDropZones { get; set; }
        public int DefaultLayoutRow { get; set; }
        public bool DisplayFieldCaptions { get; set; }
        public bool SortUsingCustomLists { get; set; }
        public bool FieldListSortAscending { get; set; }
        public bool ShowValuesRow { get; set; }
        public List<PivotTableFieldAtt> PivotTableFieldAtts { get; set; }
    }

    /// <summary>
    /// 数据透视表中一组字段的设置。
    /// </summary>
    public class PivotTableFieldAtt
    {
        public string Name { get; set; }
        /// <summary>
        /// Holds a PivotTableField_Orientation value as a plain int.
        /// </summary>
        public int PtOrientation { get; set; }
        public List<object> Fields { get; set; }
        public string FilterContent { get; set; }
        public string Formula { get; set; }
        public int Calculation { get; set; }
        public bool EnableMultiplePageItems { get; set; }
        public bool ShowAllItems { get; set; }
    }

    /// <summary>
    /// 选中区域所在数据透视表的信息（GetPivotTableInfo 的结果）。
    /// </summary>
    public class DataSchamaPivotTable
    {
        public string SheetName { get; set; }
        public string RangeName { get; set; }
        public int SourceType { get; set; }
        /// <summary>
        /// Typed object here but string in InPivotParameter, so it is not guaranteed to be text.
        /// </summary>
        public object SourceData { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public bool ColumnGrand { get; set; }
        public bool RowGrand { get; set; }
        public bool SubtotalHiddenPageItems { get; set; }
        public bool InGridDropZones { get; set; }
        public int LayoutRowDefault { get; set; }
        public bool DisplayFieldCaptions { get; set; }
        public bool ShowDrillIndicators { get; set; }
        public bool SortUsingCustomLists { get; set; }
        public bool DisplayContextTooltips { get; set; }
        public bool DisplayImmediateItems { get; set; }
        public bool FieldListSortAscending { get; set; }
        public bool ShowValuesRow { get; set; }
        public List<PivotFieldInfo> RowFields { get; set; }
    }

    /// <summary>
    /// 数据透视表字段的信息。
    /// </summary>
    public class PivotFieldInfo
    {
        public string Name { get; set; }
        public int Orientation { get; set; }
        public bool ShowAllItems { get; set; }
        public string Formula { get; set; }
        public string Caption { get; set; }
        public bool[] ObjDataJsons { get; set; }
        public bool EnableMultiplePageItems { get; set; }
        public int Calculation { get; set; }
        public int? Function { get; set; }
        public string NumberFromat { get; set; }
    }
}
