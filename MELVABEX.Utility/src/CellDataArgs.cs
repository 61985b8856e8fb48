using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;

namespace MELVABEX.Utility
{
    /// <summary>One cell of an export (CreateSheetArgs.COD): its row, the column's name, the record's value.</summary>
    public class CellDataArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public HSSFWorkbook WorkBook { get; set; }
        public ICell Cell { get; set; }
        public object Name { get; set; }
        public object Value { get; set; }
        public bool Handled { get; set; }
    }
}
