using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Reads an uploaded Excel file (the first sheet; its first non-blank row names the properties)
    /// into records of T through part 001's Excel reader.
    /// </summary>
    public static class NPOIHelper
    {
        /// <summary>The rows read from the file, read when first asked for, through the handlers attached by then.</summary>
        public class Table<T> where T : new()
        {
            internal string Path;
            private List<T> list;
            public event EventHandler<SetArgs> SetArg;
            public event EventHandler<SetMemberArgs> SetMember;
            public event EventHandler<SetArgs> SetEachRow;

            public List<T> List
            {
                get
                {
                    if (list == null)
                    {
                        list = Read();
                        File.Delete(Path);
                    }
                    return list;
                }
            }

            internal List<T> Read()
            {
                // An id member XxxId is offered as Xxx too: the handlers set the id from that column's text.
                var names = typeof(T).GetProperties().SelectMany(p => p.Name.Length > 2 && p.Name.EndsWith("Id") ? new[] { p.Name, p.Name.Remove(p.Name.Length - 2) } : new[] { p.Name }).Distinct().ToDictionary(n => n, n => n);
                var excel = new Excel();
                excel.OnSetMember += (sender, args) =>
                {
                    // A cell's value of the member's type is set first, a reference is the stored record of
                    // the cell's name; a handler may replace it.
                    if (args.Prop != null && args.Prop.PropertyType.IsInstanceOfType(args.Val))
                        args.Prop.SetValue(sender, args.Val);
                    else if (args.Prop != null && typeof(Basic<long>).IsAssignableFrom(args.Prop.PropertyType) && args.Prop.PropertyType.GetProperty("Name") != null && !string.IsNullOrEmpty(args.StrVal))
                        args.Prop.SetValue(sender, MELVABEXAppContext.GetQueryFactory().NRepository.Find<object>("from " + args.Prop.PropertyType.Name + " where Name = :name", new Dictionary<string, object> { { "name", args.StrVal } }).FirstOrDefault());
                    if (SetMember != null)
                        SetMember(sender, args);
                    args.UseDefault = false;
                };
                if (SetArg != null)
                    excel.OnSet += SetArg;
                if (SetEachRow != null)
                    excel.OnSetAfter += SetEachRow;
                return excel.Read<T>(Path, names).ToList();
            }
        }

        /// <summary>The file's rows as records of T; null when the file can't be read.</summary>
        public static Table<T> Import<T>(Stream stream, string contentType = null) where T : new()
        {
            var path = System.IO.Path.GetTempFileName();
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            stream.Dispose();
            var table = new Table<T> { Path = path };
            try
            {
                table.Read();
                return table;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace MELVABEX.Utils
{
    /// <summary>Writes records of T to an .xls file through part 001's Excel writer, a handler per record naming cell texts.</summary>
    public class NPOIHelper<T>
    {
        public class EachArgs : EventArgs
        {
            internal readonly Dictionary<string, string> Members = new Dictionary<string, string>();
            public void SetMember(string member, string text) { Members[member] = text; }
        }

        public event EventHandler<EachArgs> SetEach;

        /// <summary>The path of the file written (one column per property of T).</summary>
        public string Exports(IList<T> list)
        {
            var names = typeof(T).GetProperties().Select(p => p.Name).Distinct().ToDictionary(n => n, n => n);
            var each = new Dictionary<object, EachArgs>();
            var excel = new Excel();
            excel.OnSetMember += (sender, args) =>
            {
                if (!(sender is T) || SetEach == null) return;
                EachArgs e;
                if (!each.TryGetValue(sender, out e))
                {
                    each[sender] = e = new EachArgs();
                    SetEach(sender, e);
                }
                string text;
                if (e.Members.TryGetValue(args.Member, out text))
                {
                    args.Cell.SetCellValue(text);
                    args.Handled = true;
                }
            };
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), typeof(T).Name + DateTime.Now.Ticks + ".xls");
            using (var file = File.Create(path))
            {
                excel.Write(list, names, System.IO.Path.GetFileName(path), file);
            }
            return path;
        }
    }

    public static class SetArgsSource
    {
        /// <summary>The text of the row's cell in the column the sheet's heading row names so; "" when there is none.</summary>
        public static string GetSourceValue(this SetArgs args, string heading)
        {
            var sheet = args.Row.Sheet;
            for (var r = sheet.FirstRowNum; r < args.Row.RowNum; r++)
            {
                var head = sheet.GetRow(r);
                if (head == null || head.Cells.All(c => c == null || string.IsNullOrEmpty(c.ToString()))) continue;
                var col = head.Cells.FirstOrDefault(c => c != null && c.ToString().Trim() == heading);
                var cell = col == null ? null : args.Row.GetCell(col.ColumnIndex);
                return cell == null ? "" : cell.ToString().Trim();
            }
            return "";
        }
    }
}
