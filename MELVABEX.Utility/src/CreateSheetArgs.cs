using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;

namespace MELVABEX.Utility
{
    public class CreateSheetArgs : EventArgs
    {
        private HSSFWorkbook _WorkBook;
        private ISheet _Sheet;

        public HSSFWorkbook WorkBook
        {
            get { return _WorkBook; }
            set { _WorkBook = value; }
        }

        public ISheet Sheet
        {
            get { return _Sheet; }
            set { _Sheet = value; }
        }

        /// <summary>Called for each cell the export writes; a handler that sets Handled has written the cell.</summary>
        public EventHandler<CellDataArgs> COD { get; set; }

        /// <summary>
        /// Starts with a new binary .xls workbook holding one sheet, which Sheet refers to until it
        /// is replaced.
        /// </summary>
        public CreateSheetArgs()
        {
            this._WorkBook = new HSSFWorkbook();
            _Sheet = _WorkBook.CreateSheet();
        }
    }
}
