using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace MELVABEX.Utils
{
    public static class XHttpContext
    {
        public static OfficeApp OfficeApp
        {
            get { return new OfficeApp(); }
        }
    }

    /// <summary>The market pages' Excel files (.xlsx through NPOI): the exports, the import check and the import templates.</summary>
    public class OfficeApp
    {
        /// <summary>The folder of the Excel import templates: the site's ExportFile folder.</summary>
        public static string XlePath
        {
            get { return Path.Combine(System.Web.HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "ExportFile"); }
        }

        /// <summary>The ids args lists (a JSON array); none given: every record.</summary>
        private static List<T> Chosen<T>(string args, Func<List<T>> all) where T : Basic<long>
        {
            var ids = string.IsNullOrEmpty(args) ? new List<long>() : JArray.Parse(args).Select(t => t.ConvertTo<long>()).ToList();
            return all().Where(e => ids.Count == 0 || ids.Contains(e.Id)).OrderBy(e => e.Id).ToList();
        }

        /// <summary>A sheet with the header row and one row per record.</summary>
        private static byte[] Write<T>(IEnumerable<T> rows, string[] header, Func<T, object[]> cells)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet();
            var r = 0;
            foreach (var values in new[] { header.Cast<object>().ToArray() }.Concat(rows.Select(cells)))
            {
                var row = sheet.CreateRow(r++);
                for (var c = 0; c < values.Length; c++)
                {
                    var cell = row.CreateCell(c);
                    if (values[c] is DateTime) cell.SetCellValue(((DateTime)values[c]).ToString("yyyy-MM-dd HH:mm:ss"));
                    else if (values[c] is long || values[c] is int || values[c] is decimal) cell.SetCellValue(Convert.ToDouble(values[c]));
                    else if (values[c] != null) cell.SetCellValue(values[c].ToString());
                }
            }
            using (var stream = new MemoryStream())
            {
                book.Write(stream);
                return stream.ToArray();
            }
        }

        public byte[] OutForExcel(string args)
        {
            return Write(Chosen(args, () => new EntityBiz<MarketActivity>().FindAll()),
                new[] { "Id", "ActivityTheme", "MarketingCampaignId", "State", "Type", "PerformTime", "Master" },
                a => new object[] { a.Id, a.ActivityTheme, a.MarketingCampaignId, a.State, a.Type, a.PerformTime, a.Master == null ? null : a.Master.FullName });
        }

        public byte[] MarketProbeOutForExcel(string args)
        {
            return Write(Chosen(args, () => new EntityBiz<MarketProbe>().FindAll()),
                new[] { "Id", "Campaign", "Master", "PerformTime", "Status", "Users", "Feedback" },
                p => new object[] { p.Id, p.Campaign == null ? null : p.Campaign.CampaignTheme, p.Master == null ? null : p.Master.FullName, p.PerformTime, p.Status,
                    p.Users == null ? 0 : p.Users.Count, MarketManager.Replies(null, null, null, null, p.Id).Count });
        }

        public byte[] ProbeReplyOutForExcel(string args)
        {
            return Write(Chosen(args, () => new EntityBiz<MarketProbeFeedback>().FindAll()),
                new[] { "Id", "Title", "Probe", "MarketingCampaignId", "State", "Level", "AddTime" },
                f => new object[] { f.Id, f.Title, f.Probe == null ? (long?)null : f.Probe.Id, f.MarketingCampaignId, f.State, f.Level, f.AddTime });
        }

        /// <summary>True when the stream holds a workbook (it is read again from the start afterwards).</summary>
        public bool IsConvexact(Stream stream)
        {
            try
            {
                WorkbookFactory.Create(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                stream.Position = 0;
            }
        }

        /// <summary>Builds the template in its first sheet, saves it as folder/fileName and gives its path.</summary>
        public string CreateExportTemplate(string folder, string fileName, Action<ExcelSheet> build)
        {
            var book = new XSSFWorkbook();
            build(new ExcelSheet(book, book.CreateSheet()));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            using (var file = File.Create(path))
                book.Write(file);
            return path;
        }

        public byte[] Read(string path)
        {
            return File.ReadAllBytes(path);
        }
    }

    /// <summary>One sheet of a template being built.</summary>
    public class ExcelSheet
    {
        private readonly XSSFWorkbook _book;
        private readonly ISheet _sheet;

        public ExcelSheet(XSSFWorkbook book, ISheet sheet)
        {
            _book = book;
            _sheet = sheet;
        }

        private ICell Cell(CellReference at)
        {
            var row = _sheet.GetRow(at.Row) ?? _sheet.CreateRow(at.Row);
            return row.GetCell(at.Col) ?? row.CreateCell(at.Col);
        }

        /// <summary>Writes the text at the cell (A1 form); a title in bold.</summary>
        public void SetValue(string at, string text, bool title = false)
        {
            var cell = Cell(new CellReference(at));
            cell.SetCellValue(text);
            if (!title) return;
            var style = _book.CreateCellStyle();
            var font = _book.CreateFont();
            font.IsBold = true;
            style.SetFont(font);
            cell.CellStyle = style;
        }

        /// <summary>A rule on the range's entries (rule), and the range's written cells styled (style).</summary>
        public void SetDataValidation(string range, Action<ExcelValidation> rule, Action<ExcelStyle> style = null)
        {
            var validation = new ExcelValidation(_sheet.GetDataValidationHelper());
            rule(validation);
            _sheet.AddValidationData(_sheet.GetDataValidationHelper().CreateValidation(validation.Constraint, Area(range)));
            if (style == null) return;
            var st = new ExcelStyle(_book);
            style(st);
            foreach (var cell in Written(range)) cell.CellStyle = st.Style;
        }

        /// <summary>The range's written cells restyled by style (from their current style).</summary>
        public void GroupStyle(string range, Func<ICell, ExcelStyle, ExcelStyle> style)
        {
            foreach (var cell in Written(range))
            {
                var st = new ExcelStyle(_book);
                st.Style.CloneStyleFrom(cell.CellStyle);
                cell.CellStyle = style(cell, st).Style;
            }
        }

        /// <summary>Entries of the range chosen from the list.</summary>
        public void SetListDataValidation(string range, IList<string> list)
        {
            var helper = _sheet.GetDataValidationHelper();
            _sheet.AddValidationData(helper.CreateValidation(helper.CreateExplicitListConstraint(list.ToArray()), Area(range)));
        }

        /// <summary>A further sheet of the workbook, built by build; hidden when asked.</summary>
        public void NewSheet(string name, Action<ExcelSheet> build, bool hidden = false)
        {
            var sheet = _book.CreateSheet(name);
            build(new ExcelSheet(_book, sheet));
            if (hidden) _book.SetSheetHidden(_book.GetSheetIndex(sheet), SheetState.Hidden);
        }

        private static CellRangeAddressList Area(string range)
        {
            var area = CellRangeAddress.ValueOf(range.Replace("$", ""));
            return new CellRangeAddressList(area.FirstRow, area.LastRow, area.FirstColumn, area.LastColumn);
        }

        private IEnumerable<ICell> Written(string range)
        {
            var area = CellRangeAddress.ValueOf(range.Replace("$", ""));
            for (var r = area.FirstRow; r <= Math.Min(area.LastRow, _sheet.LastRowNum); r++)
            {
                var row = _sheet.GetRow(r);
                if (row == null) continue;
                foreach (var cell in row.Cells.Where(c => c.ColumnIndex >= area.FirstColumn && c.ColumnIndex <= area.LastColumn).ToList())
                    yield return cell;
            }
        }
    }

    public class ExcelValidation
    {
        private readonly IDataValidationHelper _helper;

        public ExcelValidation(IDataValidationHelper helper)
        {
            _helper = helper;
        }

        public IDataValidationConstraint Constraint { get; private set; }

        public void TextLengthValidation(int min, int max)
        {
            Constraint = _helper.CreateTextLengthConstraint(OperatorType.BETWEEN, min.ToString(), max.ToString());
        }
    }

    public class ExcelStyle
    {
        public ExcelStyle(XSSFWorkbook book)
        {
            Style = (XSSFCellStyle)book.CreateCellStyle();
        }

        public XSSFCellStyle Style { get; private set; }

        /// <summary>Each side's border of the style given by its number (NPOI's BorderStyle); all sides or the bottom.</summary>
        public void SetBorders(int border, bool all)
        {
            Style.BorderBottom = (BorderStyle)border;
            if (!all) return;
            Style.BorderTop = Style.BorderLeft = Style.BorderRight = (BorderStyle)border;
        }

        public void SetForeColor(Color color)
        {
            Style.SetFillForegroundColor(new XSSFColor(color));
            Style.FillPattern = FillPattern.SolidForeground;
        }
    }
}
