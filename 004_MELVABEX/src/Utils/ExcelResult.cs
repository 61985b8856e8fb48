using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace MELVABEX.Utility
{
    /// <summary>
    /// A workbook sent as an .xls file (ProductController.PriceListExcel's special-price lists): the action
    /// fills GetNPOIWorkbook() through POIExportHelper.export, the result writes it under FileName.
    /// </summary>
    public class ExcelResult : ActionResult
    {
        private HSSFWorkbook _workbook;

        public string FileName { get; set; }

        public EventHandler<CreateSheetArgs> CreateSheetFunc { get; set; }

        public EventHandler<ExportMemberArgs> SetMemberFunc { get; set; }

        public HSSFWorkbook GetNPOIWorkbook()
        {
            return _workbook ?? (_workbook = new HSSFWorkbook());
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;
            var stream = new MemoryStream();
            GetNPOIWorkbook().Write(stream);
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(FileName ?? "export.xls"));
            var bytes = stream.ToArray();
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>One cell of POIExportHelper.export: the record (the handler's sender), its member, the cell, its row.</summary>
    public class ExportMemberArgs : EventArgs
    {
        public HSSFWorkbook WorkBook { get; set; }
        public string Member { get; set; }
        public object Val { get; set; }
        public ICell Cell { get; set; }
        public int RowIndex { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Writes records into a workbook's new sheet as Excel.Write does: a title row, the column names, one row per record.</summary>
    public static class POIExportHelper
    {
        /// <summary>
        /// maps: member name to column name. Row 0 is the title bar, row 1 the column names, each record a
        /// row from 2; a cell's handler sees the record as sender and writes the cell itself by setting Handled.
        /// </summary>
        public static void export<T>(HSSFWorkbook wb, IEnumerable<T> list, IDictionary<string, string> maps, EventHandler<ExportMemberArgs> setMember, EventHandler<CreateSheetArgs> createSheet, string title = "")
        {
            ISheet sheet = wb.CreateSheet();
            if (createSheet != null)
                createSheet(wb, new CreateSheetArgs { WorkBook = wb, Sheet = sheet });
            Func<object, IRow, int, string, object, ICell> write = (sender, row, col, member, val) =>
            {
                var cell = row.CreateCell(col);
                var args = new ExportMemberArgs { WorkBook = wb, Member = member, Val = val, Cell = cell, RowIndex = row.RowNum };
                if (setMember != null)
                    setMember(sender, args);
                if (!args.Handled && val != null)
                {
                    if (val is decimal || val is double || val is int || val is long || val is float)
                        cell.SetCellValue(Convert.ToDouble(val));
                    else if (val is DateTime)
                        cell.SetCellValue(((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        cell.SetCellValue(val.ToString());
                }
                return cell;
            };
            var titleRow = sheet.CreateRow(0);
            write(titleRow, titleRow, 0, "Head", title);
            if (maps.Count > 1)
                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, maps.Count - 1));
            var headerRow = sheet.CreateRow(1);
            int col = 0;
            foreach (var f in maps)
                write(headerRow, headerRow, col++, f.Key, f.Value);
            int rowIndex = 2;
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (var m in list)
            {
                var row = sheet.CreateRow(rowIndex++);
                col = 0;
                foreach (var f in maps)
                {
                    PropertyInfo prop = Array.Find(props, p => p.Name == f.Key);
                    write(m, row, col++, f.Key, prop == null ? null : prop.GetValue(m, null));
                }
            }
        }
    }
}
