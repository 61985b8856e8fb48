using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using NPOI.SS.UserModel;

namespace MELVABEX.Utils
{
    /// <summary>
    /// The contact imports of ToolsController.AddressBookImport read a sheet row by row into contacts through part 001's Excel reader:
    /// a heading naming a contact property is that property's column.
    /// </summary>
    public static class ExcelSheetReading
    {
        /// <summary>Each row's new contact goes to the handler before its members are set (the reader's OnSet).</summary>
        public static List<Contacts> RowEach(this ISheet sheet, Action<object, SetArgs> each)
        {
            return Read(sheet, excel => excel.OnSet += (sender, args) => each(sender, args));
        }

        /// <summary>Each member of each row's contact goes to the handler, which sets it or asks for the default conversion.</summary>
        public static List<Contacts> MemberEach(this ISheet sheet, Action<object, SetMemberArgs> each)
        {
            return Read(sheet, excel => excel.OnSetMember += (sender, args) => each(sender, args));
        }

        private static List<Contacts> Read(ISheet sheet, Action<Excel> attach)
        {
            var properties = new HashSet<string>(typeof(Contacts).GetProperties().Select(p => p.Name));
            var names = new Dictionary<string, string>();
            foreach (var cell in sheet.GetRow(sheet.FirstRowNum).Cells)
            {
                var heading = cell.ToString().Trim();
                if (properties.Contains(heading)) names[heading] = heading;
            }
            var path = Path.GetTempFileName();
            try
            {
                using (var file = File.Create(path))
                {
                    sheet.Workbook.Write(file);
                }
                var excel = new Excel();
                attach(excel);
                return excel.Read<Contacts>(path, names).ToList();
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
