/*
 * Exports one page of customer records to an .xls file on the server and returns a summary of the
 * file. The method maps record properties to Chinese column headers and registers NPOI styling
 * hooks on an Excel writer. It also registers a per-cell hook that reformats tag lists, areas,
 * dates and type codes. It then writes the workbook into a memory stream and saves that stream
 * under Temp/Customer-List. The styles are created in the sheet-creation hook and reused by the
 * later hooks, so the sheet must be created before any cells are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 公众号管理
    /// </summary>
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// Parameters tota and pageSize are not read here; pageIndex only appears in the file name,
        /// and uid only in the timestamp suffix. The dynamic data argument must expose dicts,
        /// users, memberGrades and areas lists; areas is used to resolve each customer's area name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private dynamic customerListToExcel(List<Customer> list, int tota, int pageIndex, int pageSize, Int64 uid, dynamic data)
        {
            // Keys are property paths and values are header texts, so the key order sets the
            // column order used by the width settings below.
            Dictionary<string, string> fieldSet;
            string path = "公众号列表";
            string sheetName = "公众号列表";
            string fileName = "";
            var excel = new Excel();
            int pnameWidth = 50;
            // Keeps the name column between 10 and 200 characters wide; the starting value 50
            // passes through unchanged.
            pnameWidth = Math.Max(pnameWidth, 10);
            pnameWidth = Math.Min(pnameWidth, 200);
            fieldSet = new Dictionary<string, string>
            {
                { "Id", "编号" },
                { "Wechatid", "" },
                { "Name", "公众号昵称" },
                { "Title", "真实姓名" },
                { "Usershow", "" },
                { "Typestr", "" },
                { "Password", "" },
                { "Mail", "邮箱" },
                { "Mobile", "手机号码" },
                { "Phone", "座机电话" },
                { "Jsonofgzh", "公众号详情" },
                { "Usedusers", "" },
                { "Uploader", "" },
                { "Cdate", "添加时间" },
                { "Isblack", "" },
                { "Status", "关注状态" },
                { "Eventtype", "事件类型" },
                { "Subscribetime", "关注时间" },
                { "Canceltime", "取消关注时间" },
                { "Desccontent", "描述" },
                { "Url", "" },
                { "Origin", "来源" },
                { "Thememmberid", "" },
                { "Thedefaultreply", "" },
                { "Userid", "" },
                { "Iskf", "" },
                { "Grade", "" },
                { "Visitout", "" },
                { "Lastmsg", "" },
                { "Kfid", "" },
                { "Kfname", "" },
                { "Kfstatus", "" },
                { "Cityid", "" },
                { "Isfreeze", "" },
                { "Customer.Area", "地区" },
            };


            NPOI.SS.UserModel.ICellStyle headStyle = null, titleStyle = null;
            var columns = fieldSet.Keys.ToList();
            excel.OnCreateSheet += (o, e) =>
            {
                // The bold style is later applied to row 0 cells, and the bordered left-aligned
                // style to the header row 1.
                headStyle = e.WorkBook.CreateCellStyle();
                var bold = e.WorkBook.CreateFont();
                bold.Boldweight = 700;
                headStyle.SetFont(bold);
                titleStyle = e.WorkBook.CreateCellStyle();
                titleStyle.BorderTop = titleStyle.BorderBottom = titleStyle.BorderLeft = titleStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                titleStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Left;
                // NPOI widths are in 1/256 of a character, so 50 * 256 gives a 50-character
                // column. IndexOf takes positions from the key order: Id 0, Name 2, Status 15,
                // Eventtype 16.
                e.Sheet.SetColumnWidth(columns.IndexOf("Id"), 50 * 256);
                e.Sheet.SetColumnWidth(columns.IndexOf("Name"), pnameWidth * 256);
                e.Sheet.SetColumnWidth(columns.IndexOf("Status"), 20 * 256);
                e.Sheet.SetColumnWidth(columns.IndexOf("Eventtype"), 20 * 256);
            };
            // The column names (row 1) are written without a hook, so they get their style when
            // the first record's row starts.
            excel.OnSet += (o, e) =>
            {
                if (e.RowIndex == 2) foreach (var cell in e.Row.Sheet.GetRow(1).Cells) cell.CellStyle = titleStyle;
            };
            excel.OnSetMember += (o, e) =>
            {
                var fieldName = e.Member;
                var fieldInfo = e.Prop;
                var cellValue = e.Val;
                if (cellValue == null) return;
                switch (fieldName)
                {
                    case "": break;
                }
            };
            List<DictionaryData> dicts = data.dicts;
            List<User> users = data.users;
            List<MemberGrade> memberGrades = data.memberGrades;
            List<Area> areas = data.areas;
            // Typestr values are used as indexes 0 to 4 into this array.
            string[] types = { "测试公众号", "服务号", "企业微信公众平台", "订阅号", "企业微信号" };

            //另一种重写单元格的效果示例
            excel.OnSetMember += (o, e) =>
            {
                // Row 0 cells only get the bold style and skip the value formatting below.
                if (e.RowIndex == 0) { e.Cell.CellStyle = headStyle; return; }
                var memberName = e.Member;
                var data2 = o;
                // The value is read by reflection from the event sender o, using the member name
                // as a property name.
                var cellValue = data2.GetType().GetProperty(memberName).GetValue(data2, null);

                if (cellValue == null) return;
                switch (memberName)
                {
                    // Joins the tag names with commas and leaves a trailing comma, so tags A and B
                    // become "A,B,".
                    case "CustomGroup":
                        {
                            List<Tag> taglist = (List<Tag>)cellValue;
                            string tagList = "";
                            foreach (Tag tag in taglist)
                            {
                                tagList += tag.Name + ",";
                            }
                            // Setting Handled marks the cell as already written by this hook.
                            e.Cell.SetCellValue(tagList); e.Handled = true;
                            break;
                        }
                    case "Area":
                        {
                            Area area = (Area)cellValue;
                            // Shows the area name from the areas list whose Id matches the
                            // customer's area.
                            e.Cell.SetCellValue(areas.Find(delegate (Area p) { return p.Id == area.Id; }).Data); e.Handled = true;
                            break;
                        }
                    case "BirthDate":
                        {
                            // Formats with unpadded month and day, so March 5 of a year prints as
                            // that year followed by 年3月5日.
                            e.Cell.SetCellValue(((DateTime)cellValue).ToString("yyyy年M月d日")); e.Handled = true;
                            break;
                        }
                    case "Typestr":
                        {
                            // Here the index comes from e.Val, not from the reflected value, and
                            // is converted with Convert.ToInt32.
                            e.Cell.SetCellValue(types[Convert.ToInt32(e.Val)]); e.Handled = true;
                            break;
                        }

                }
            };
            var stream = new System.IO.MemoryStream();

            string dir = Server.MapPath("~/Temp/Customer-List/");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            // The suffix is a dash, the uid, then the month, day and time digits. For uid 7 it
            // looks like "-7" followed by ten digits, which keeps files from different users and
            // moments apart.
            string timeStr = "-" + uid + DateTime.Now.ToString("MMddHHmmss");
            if (pageIndex > 0)
            {
                // The page number is added only when pageIndex is positive, so page 0 exports keep
                // the plain base name.
                path = path + "-第" + pageIndex;
            }
            fileName = path + timeStr + ".xls";
            excel.Write(list, fieldSet, fileName, stream, sheetName);
            // The workbook is saved from the stream's internal buffer via GetBuffer.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, fileName), stream.GetBuffer());
            // The returned path is only the base name plus .xls, without the suffix, while
            // filename is the actual saved name. fileLength is the stream capacity in whole
            // kilobytes, truncated, so a capacity of 4096 gives 4.
            return new
            {
                path = path + ".xls",
                filename = fileName,
                fileLength = ((int)(stream.Capacity / 1024)),
                message = "导出成功"
            };
        }
    }

}
