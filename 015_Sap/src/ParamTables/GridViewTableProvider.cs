using System.Collections.Generic;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using sapfewse;

namespace ParamTables
{
    /// <summary>The table of a grid view: each row's cell values in the grid's column order.</summary>
    internal class GridViewTableProvider : ITableDataProvider
    {
        private readonly GuiGridView grid;

        public GridViewTableProvider(GuiGridView grid)
        {
            this.grid = grid;
        }

        public List<List<string>> GetTableData(string actionName, ParamTableModel eVALTable)
        {
            List<string> columns = new List<string>();
            foreach (object column in grid.ColumnOrder)
            {
                columns.Add((string)column);
            }
            List<List<string>> rows = new List<List<string>>();
            for (int row = 0; row < grid.RowCount; row++)
            {
                List<string> cells = new List<string>();
                foreach (string column in columns)
                {
                    cells.Add(grid.GetCellValue(row, column));
                }
                rows.Add(cells);
            }
            return rows;
        }
    }
}
