/*
 * Writes a list of entities to a legacy .xls workbook through NPOI's HSSF model and reads such a
 * workbook back into new entity instances. Write lays out an optional merged title row, a header
 * row and one row per entity, while Read takes the first non-blank row of the first sheet as the
 * header and turns each later non-blank row into an item. Both directions raise the row and member
 * events so a caller can style cells, take over a value or drop a row. The type lists built in the
 * constructor decide how getCellValue converts a cell for a property. In Write, fieldDisplay maps
 * property name to header text; in Read, it maps header text to member name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.SS.Util;

using NPOI.SS.UserModel;


namespace MELVABEX.Utility
{
    /// <summary>
    /// Spreadsheet reader and writer; the events are optional hooks, and a handler that sets
    /// Handled on the event args replaces the default cell or row handling at that point.
    /// </summary>
    public class Excel : FileBase
    {
        /// <summary>
        /// Property types that getCellValue reads as dates.
        /// </summary>
        private List<Type> dtTypes;
        /// <summary>
        /// Numeric property types, plain and nullable, read from the cell's numeric value.
        /// </summary>
        private List<Type> numTypes;
        /// <summary>
        /// Property types read as cell booleans.
        /// </summary>
        private List<Type> boolTypes;
        /// <summary>
        /// Open generic Nullable&lt;&gt;, used to build the nullable numeric types and to detect
        /// them when reading.
        /// </summary>
        private Type nullableType;
        /// <summary>
        /// Raised once by Write, right after the sheet is created, with the workbook as sender.
        /// </summary>
        public event EventHandler<CreateSheetArgs> OnCreateSheet;
        /// <summary>
        /// Raised for the title cell and each data cell in Write, and for each mapped member in
        /// Read.
        /// </summary>
        public event EventHandler<SetMemberArgs> OnSetMember;
        /// <summary>
        /// Raised per row, with the row as sender in Write and the new item as sender in Read,
        /// where its Ignore and Handled flags steer the row.
        /// </summary>
        public event EventHandler<SetArgs> OnSet;
        /// <summary>
        /// Raised only by Read, after a row's members are filled; setting Ignore keeps the item out
        /// of the result.
        /// </summary>
        public event EventHandler<SetArgs> OnSetAfter;
        public Excel()
        {
            // Cell types by property type for getCellValue; nullable variants are read through
            // their underlying type.
            nullableType = typeof(Nullable<>);
            numTypes = new List<Type> { typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) };
            // The projection is materialized with ToList before AddRange so the list is not
            // enumerated while being extended; the result holds 12 types.
            numTypes.AddRange(numTypes.Select(t => nullableType.MakeGenericType(t)).ToList());
            dtTypes = new List<Type> { typeof(DateTime), typeof(DateTime?) };
            boolTypes = new List<Type> { typeof(bool), typeof(bool?) };
        }
        /// <summary>
        /// MIME type for the binary .xls format produced by HSSFWorkbook.
        /// </summary>
        protected override string ContentType
        {
            get { return "application/vnd.ms-excel"; }
        }
        public string contentType
        {
            get
            {
                return ContentType;
            }
        }
        /// <summary>
        /// Dispatches on the value's runtime type name; a null value becomes an empty text cell.
        /// </summary>
        public  void SetCellValue(ICell cell, object val)
        {
            if (val == null)
            {
                cell.SetCellValue("");
                return;
            }
            var type = val.GetType().Name;
            string valStr = "";
            double valDouble;
            switch (type)
            {
                case "Boolean":
                    cell.SetCellValue(Convert.ToBoolean(val));
                    break;
                case "DateTime":
                    cell.SetCellValue(Convert.ToDateTime(val));
                    break;
                case "String":
                    cell.SetCellValue(val.ToString());
                    break;
                default:
                    // Any other type goes through its string form, so an int 42 becomes "42" and
                    // then the number 42.0, while text that does not parse, such as a Guid, stays
                    // a text cell.
                    valStr = val.ToString();
                    if (double.TryParse(valStr, out valDouble))
                    {
                        cell.SetCellValue(valDouble);
                    }
                    else
                    {
                        cell.SetCellValue(valStr);
                    }
                    break;
            }
            if (val is decimal)
            {
                valDouble = Convert.ToDouble(val);
                cell.SetCellValue(valDouble);
            }
        }
        /// <summary>
        /// Converts a cell to the property's type; a null prop yields the cell text, and any
        /// conversion failure, such as reading a number from a text cell, yields null.
        /// </summary>
        public object getCellValue(ICell cell,PropertyInfo prop)
        {
            if (cell == null)
            {
                return null;
            }
            if (prop == null)
            {
                return cell.ToString();
            }
            object val=null;
            try
            {
                Type type = prop.PropertyType;
                if (prop.PropertyType == typeof(string))
                {
                    val = cell.ToString();
                }
                else if (numTypes.Contains(type))
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == nullableType)
                    {
                        // Convert.ChangeType cannot target Nullable<T>, so the underlying type is
                        // used; a cell holding 3.7 read into an int? gives 4.
                        val = Convert.ChangeType(cell.NumericCellValue, Nullable.GetUnderlyingType(type));
                    }
                    else
                    {
                        val = Convert.ChangeType(cell.NumericCellValue, type);
                    }
                }
                else if (dtTypes.Contains(type))
                {
                    val = cell.DateCellValue;
                }
                else if (boolTypes.Contains(type))
                {
                    val = cell.BooleanCellValue;
                }
                else
                {
                    val = cell.ToString();
                }
            }
            catch
            {
                val = null;
            }
            return val;
        }
        /// <summary>
        /// Produces nothing at all when fieldDisplay is empty, since every step is inside this
        /// check.
        /// </summary>
        public override void Write<TEntity>(IList<TEntity> source, IDictionary<string, string> fieldDisplay,string fileName, Stream stream = null, string headTitle="")
        {
            if (fieldDisplay.Count > 0)
            {
                PropertyInfo[] props = typeof(TEntity).GetProperties();
                // Only a stream created here is handed to WriteToClient; a caller-supplied stream
                // is just written into.
                bool needWriteToClient = stream == null;
                if (stream == null)
                {
                    stream = new MemoryStream();
                }
                // 创建一个workbook对应一个excel应用文件
                HSSFWorkbook webBook = new HSSFWorkbook();
                // 在workbook中添加一个sheet对应excel文件中的sheet
                ISheet sheet = webBook.CreateSheet("22");
                if (OnCreateSheet != null)
                {
                    OnCreateSheet(webBook, new CreateSheetArgs { WorkBook = webBook, Sheet = sheet });
                }
                int rowIndex = 0;
                int cellIndex = 0;
                // The title cell is merged across one column per field, so five fields span
                // columns 0 to 4; a handler that sets Handled skips both the text and the merge.
                if (!String.IsNullOrEmpty(headTitle))
                {
                    
                    IRow headTitleRow = sheet.CreateRow(rowIndex);
                    if (OnSet != null)
                    {
                        OnSet(headTitleRow, new SetArgs{ WorkBook = webBook, Row = headTitleRow, RowIndex = rowIndex });
                    }
                    ICell headTitleCell = headTitleRow.CreateCell(cellIndex);
                    var setTitleArgs = new SetMemberArgs { WorkBook = webBook, Member = "Head", Val = headTitle, Cell = headTitleCell, RowIndex = rowIndex };
                    if (OnSetMember != null)
                    {
                        OnSetMember(headTitleRow, setTitleArgs);
                    }
                    if (!setTitleArgs.Handled)
                    {
                        headTitleCell.SetCellValue(headTitle);
                        sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, cellIndex, fieldDisplay.Count - 1));
                    }
                    rowIndex++;
                }
                var headerRow = sheet.CreateRow(rowIndex);
                if (OnSet != null)
                {
                    OnSet(headerRow, new SetArgs { WorkBook = webBook, Row = headerRow, RowIndex = rowIndex});
                }
                // Header cells take the display text in fieldDisplay order; cellIndex is still 0
                // here because the title row does not advance it.
                foreach (var f in fieldDisplay)
                {
                    ICell headerCell = headerRow.CreateCell(cellIndex);
                    var args = new SetMemberArgs { WorkBook = webBook, Member = f.Key, Val = f.Value, StrVal = f.Value, Cell = headerCell, RowIndex = rowIndex };
                    if (!args.Handled)
                    {
                        headerCell.SetCellValue(f.Value);
                    }
                    cellIndex++;
                }
                rowIndex++;
                foreach (var m in source)
                {
                    var row = sheet.CreateRow(rowIndex);
                    if (OnSet != null)
                    {
                        OnSet(row, new SetArgs { WorkBook = webBook, Row = row, RowIndex = rowIndex});
                    }
                    // Each data row starts again at column 0 so columns line up with the header.
                    cellIndex = 0;
                    dynamic val = null;
                    foreach (var field in fieldDisplay)
                    {
                        val = null;
                        var cell = row.CreateCell(cellIndex);
                        // Exact, case-sensitive name match; with no matching property val stays
                        // null and the cell is left empty unless a handler fills it.
                        PropertyInfo prop = props.Where(p => p.Name.Equals(field.Key)).FirstOrDefault();
                        if (prop != null)
                        {
                            val = FastReflectionExtensions.FastGetValue(prop, m);
                        }
                        if (OnSetMember != null)
                        {
                            var args = new SetMemberArgs { WorkBook = webBook, Member = field.Key, Val = val, StrVal = val == null ? null : val.ToString(), Prop = prop, Cell = cell, RowIndex = rowIndex };
                            OnSetMember(m, args);
                            // The default write happens only when the handler did not take over
                            // the cell and there is a value to write.
                            if (!args.Handled && val != null)
                            {
                                SetCellValue(cell, val);
                            }
                        }
                        else
                        {
                            if (val != null)
                            {
                                SetCellValue(cell, val);
                            }
                        }
                        cellIndex++;
                    }
                    rowIndex++;
                }

                webBook.Write(stream);
                if (needWriteToClient)
                {
                    WriteToClient(fileName, webStream =>
                    {
                        // The cast holds because this branch runs only when the stream was created
                        // here as a MemoryStream.
                        byte[] bye = ((MemoryStream)stream).ToArray();
                        stream.Close();
                        webStream.Write(bye, 0, bye.Length);
                    });
                }
            }
        }
        public override IEnumerable<TEntity> Read<TEntity>(string path, IDictionary<string, string> fieldDisplay)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }
            HSSFWorkbook hssfWorkbook;
            // The whole workbook is loaded inside the using block, so the file is closed before
            // any row is read.
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                hssfWorkbook = new HSSFWorkbook(stream);
            }
            ISheet sheet = hssfWorkbook.GetSheetAt(0);
            System.Collections.IEnumerator rows = sheet.GetRowEnumerator();
            int headIndex = 0;
            Dictionary<string, int> maps = new Dictionary<string, int>();

            List<TEntity> list = new List<TEntity>();
            PropertyInfo[] props = typeof(TEntity).GetProperties();
            bool useDefault = false;
            while (rows.MoveNext())
            {
                HSSFRow row = (HSSFRow)rows.Current;
                // Rows whose cells are all null or have empty text are skipped, both before and
                // after the header.
                if (row.Cells.Count(c => c != null  && !String.IsNullOrEmpty(c.ToString()) ) == 0)
                {
                    continue;
                }
                // headIndex stays 0 until the header is seen; afterwards it is RowNum + 1, at
                // least 1, so every later row is data.
                if (headIndex == 0)
                {
                    foreach (ICell cell in row.Cells)
                    {
                        string name = cell.ToString();
                        string v = "";
                        if (fieldDisplay.TryGetValue(name, out v))
                        {
                            // Maps member name to column index; header text not in fieldDisplay is
                            // ignored, and a repeated header name keeps the last column.
                            maps[v] = cell.ColumnIndex;
                        }
                    }
                    headIndex = row.RowNum + 1;
                }
                else
                {
                    headIndex = row.RowNum + 1;
                    TEntity item = new TEntity();
                    if (OnSet != null)
                    {
                        SetArgs setArgs = new SetArgs{ WorkBook = hssfWorkbook, Row = row, RowIndex = row.RowNum };
                        OnSet(item, setArgs);
                        if (setArgs.Ignore)
                        {
                            continue;
                        }
                        else
                        {
                            // A row marked Handled skips the per-member mapping below; without an
                            // OnSet handler useDefault stays false.
                            useDefault = setArgs.Handled;
                        }
                    }
                    if (!useDefault)
                    {
                        foreach (string member in fieldDisplay.Values)
                        {
                            PropertyInfo prop = props.Where(p => p.Name.Equals(member)).FirstOrDefault();
                            object val = null;
                            ICell cell;
                            if (maps.ContainsKey(member))
                            {
                                // Cells holds only cells present in the file, so the list position
                                // is not the column number and the lookup uses ColumnIndex; a
                                // missing cell gives null.
                                cell = row.Cells.Find(m => m.ColumnIndex == maps[member]);
                                val = getCellValue(cell, prop);
                            }
                            else
                            {
                                cell = null;
                                val = null;
                            }
                            // StrVal carries the trimmed cell text, or an empty string when the
                            // column is absent or the cell missing.
                            SetMemberArgs setArgs = new SetMemberArgs { WorkBook = hssfWorkbook, Member = member, Val = val, StrVal =cell == null ? "" : cell.ToString().Trim(), Prop = prop, Cell = cell, RowIndex = row.RowNum };
                            if (OnSetMember != null)
                            {
                                OnSetMember(item, setArgs);
                            }
                            // A property is assigned only if it exists, the args still ask for
                            // default handling, no handler took it over and conversion produced a
                            // value.
                            if( prop != null && setArgs.UseDefault &&  !setArgs.Handled && val != null )
                            {
                                prop.FastSetValue(item, val);
                            }
                        }
                    }
                    var setAfterArgs = new SetArgs { WorkBook = hssfWorkbook, Row = row, RowIndex = row.RowNum };
                    if (OnSetAfter != null)
                    {
                        OnSetAfter(item, setAfterArgs);
                    }
                    // A row dropped by OnSet's Ignore never reaches this point, so OnSetAfter is
                    // not raised for it.
                    if (!setAfterArgs.Ignore)
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }
    }
}
