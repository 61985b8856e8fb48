// Stands in for LinqToExcel (ExcelQueryFactory, RowNoHeader, Cell), which the package registry
// does not serve: the members ServicesController.ListsAndImports calls, reading the workbook with NPOI.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace LinqToExcel
{
    public class Cell
    {
        public Cell(object value) { Value = value; }
        public object Value { get; private set; }
        public override string ToString() { return Value == null ? null : Value.ToString(); }
    }

    /// <summary>A worksheet row read without a heading row; cells by column index.</summary>
    public class RowNoHeader : List<Cell>
    {
        public RowNoHeader(IEnumerable<Cell> cells) : base(cells) { }
        public Cell B { get { return Count > 1 ? this[1] : new Cell(null); } }
    }

    public class ExcelQueryFactory
    {
        private readonly string fileName;

        public ExcelQueryFactory(string fileName) { this.fileName = fileName; }

        private IWorkbook Open()
        {
            using (var stream = File.OpenRead(fileName))
            {
                return WorkbookFactory.Create(stream);
            }
        }

        public IEnumerable<string> GetWorksheetNames()
        {
            var book = Open();
            return Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)).ToList();
        }

        /// <summary>The rows of the named sheet, read when the query is enumerated.</summary>
        public IQueryable<RowNoHeader> WorksheetNoHeader(string worksheetName)
        {
            return Rows(worksheetName).AsQueryable();
        }

        private IEnumerable<RowNoHeader> Rows(string worksheetName)
        {
            var sheet = Open().GetSheet(worksheetName);
            if (sheet == null) yield break;
            var formatter = new DataFormatter();
            for (var r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null || row.LastCellNum <= 0) continue;
                yield return new RowNoHeader(Enumerable.Range(0, row.LastCellNum).Select(c =>
                {
                    var cell = row.GetCell(c);
                    var text = cell == null ? null : formatter.FormatCellValue(cell);
                    return new Cell(string.IsNullOrEmpty(text) ? null : text);
                }));
            }
        }
    }
}
