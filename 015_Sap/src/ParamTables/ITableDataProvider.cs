/*
 * Internal contract for producing a grid of strings from an action name and a parameter table
 * model.
 */
using System.Collections.Generic;
using CYVARO.RPA.Plugin.GUI.Commons.Params;

namespace ParamTables
{
    internal interface ITableDataProvider
    {
        List<List<string>> GetTableData(string actionName, ParamTableModel eVALTable);
    }
}
