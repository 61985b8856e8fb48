/*
 * Exports a list of customers to an .xls workbook via ExcelHelper.ExportData, together with a
 * template path and whether that template file exists. ExportData loads users, dictionary entries,
 * member grades and areas once. It then builds a per-cell callback, CreateSheetArgs.COD, that
 * styles rows 0 and 1. From row 2 on, the callback maps a column key to a case number through the
 * lazily built templateColumnCases map and writes a display value, resolving ids against the
 * preloaded lists. The captured style, customer and dictionary locals are shared by every call of
 * the callback within one export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        private void ExportData(List<Customer> list)
        {
            // The lookup lists are fetched once per export, so each cell resolves its ids in
            // memory instead of calling a service per cell.
            List<User> users = this.userService.GetByIsNotDelete();
            List<DictionaryData> dicts = this.dictService.GetByIsNotDelete();
            List<MemberGrade> memberGrades = this.memberGradeService.GetList();
            List<Area> areas = this.areaService.GetAreaList(null, null);
            // Indexed by Customer.Type in case 0: a Type of 0 or 1 picks an entry, and a Type of 2
            // or more writes an empty string.
            string[] types = new string[2] { "会员", "潜在会员" };
            // Each style is created lazily on first use and then reused for every cell of its row.
            // The .xls format caps how many cell styles a workbook may hold, so creating one per
            // cell could exceed it.
            ICellStyle hstyle = null;
            ICellStyle tstyle = null;
            Customer cu = null;
            DictionaryData dict = null;
            CreateSheetArgs createSheet = new CreateSheetArgs
            {
                COD = (sender, e) =>
                {
                    int rowIndex = e.RowIndex;
                    if (rowIndex == 0)
                    {
                        if (hstyle == null)
                        {
                            hstyle = e.WorkBook.CreateCellStyle();
                            hstyle.Alignment = HorizontalAlignment.Left;
                            IFont headFont = e.WorkBook.CreateFont();
                            headFont.Boldweight = 700;
                            headFont.FontHeightInPoints = 16;
                            hstyle.SetFont(headFont);
                        }
                        // Rows 0 and 1 only receive a style here and return before Handled is set;
                        // their cell values are not written by this callback.
                        e.Cell.CellStyle = hstyle;
                        return;
                    }
                    if (rowIndex == 1)
                    {
                        if (tstyle == null)
                        {
                            tstyle = e.WorkBook.CreateCellStyle();
                            tstyle.WrapText = true;
                            IFont titleFont = e.WorkBook.CreateFont();
                            titleFont.Boldweight = 700;
                            titleFont.FontHeightInPoints = 14;
                            tstyle.SetFont(titleFont);
                        }
                        e.Cell.CellStyle = tstyle;
                        return;
                    }

                    string key = (string)e.Name;
                    string value = (string)e.Value;
                    // From row 2 on, the sender is expected to be the row's Customer; any other
                    // sender, or a null column key, returns with Handled left unset.
                    cu = sender as Customer;
                    if (cu == null) return;
                    if (key == null) return;
                    // Built on the first data cell and kept in the instance field, so later cells
                    // and later exports on the same controller instance reuse it.
                    if (this.templateColumnCases == null)
                    {
                        this.templateColumnCases = new Dictionary<string, int>(21) {
                            {"序号", 0}, {"客户姓名", 1}, {"客户名称", 2}, {"客户编码", 3}, {"购车全款", 4}, {"申请金额", 5}, {"客户性别", 6}, {"客户生日", 7}, 
                            {"移动电话", 8}, {"家庭电话", 9}, {"车行", 10}, {"公司所在地", 11}, {"客户邮箱", 12}, {"通讯地址", 13}, {"客户类型", 14}, {"客户等级", 15}, 
                            {"当前级别", 16}, {"证件类型", 17}, {"证件号码", 18}, {"国家", 19}, {"省份", 20}
                        };
                    }
                    int c;
                    // A column key missing from the map is skipped without setting Handled.
                    if (!this.templateColumnCases.TryGetValue(key, out c)) return;
                    switch (c)
                    {
                        case 0:
                            e.Cell.SetCellValue(cu.Type >= types.Length ? "" : types[cu.Type]);
                            e.Handled = true;
                            break;
                        case 1:
                            if (!string.IsNullOrEmpty(value))
                            {
                                // The cell value is treated as a customer id and looked up in the
                                // exported list itself; with no match, the cell is left unwritten.
                                Customer found = list.Find(x => x.Id.ToString() == (string)e.Value);
                                if (found != null) e.Cell.SetCellValue(found.Name);
                            }
                            e.Handled = true;
                            break;
                        case 2:
                            // Cases 2 and 3 turn a boolean flag into one of two fixed strings, so
                            // the cell never stays empty.
                            e.Cell.SetCellValue(cu.IsOpenWx ? "是" : "否");
                            e.Handled = true;
                            break;
                        case 3:
                            e.Cell.SetCellValue(cu.InRecycleBin ? "是" : "否");
                            e.Handled = true;
                            break;
                        case 4:
                            // Only a non-empty value is written, with a fixed suffix appended;
                            // null or empty input writes nothing but still marks the cell handled.
                            if (!string.IsNullOrEmpty(value)) e.Cell.SetCellValue(value + "[SUFFIX_1]");
                            e.Handled = true;
                            break;
                        case 5:
                        case 6:
                            if (!string.IsNullOrEmpty(value)) e.Cell.SetCellValue(value + "[SUFFIX_2]");
                            e.Handled = true;
                            break;
                        case 7:
                            if (!string.IsNullOrEmpty(value))
                            {
                                List<string> names = new List<string>();
                                // The value is split into ids and each is mapped to its dictionary
                                // text. For example, "3, 5" gives the Data of entries 3 and 5
                                // joined by ", ", and unknown ids are dropped. A null id list
                                // writes an empty string.
                                List<long> ids = CommonMethod.GetLongs(value, ", ");
                                if (ids != null)
                                {
                                    foreach (long id in ids)
                                    {
                                        dict = dicts.Find(d => d.Id == id);
                                        if (dict != null) names.Add(dict.Data);
                                    }
                                }
                                e.Cell.SetCellValue(string.Join(", ", names));
                            }
                            e.Handled = true;
                            break;
                        case 8:
                            // Same id-to-text mapping as case 7, but it reads the ids from the
                            // customer's ServerLabel instead of from the cell value. A null
                            // ServerLabel leaves the cell unwritten.
                            if (cu.ServerLabel != null)
                            {
                                List<string> labels = new List<string>();
                                foreach (long id in cu.ServerLabel)
                                {
                                    dict = dicts.Find(d => d.Id == id);
                                    if (dict != null) labels.Add(dict.Data);
                                }
                                e.Cell.SetCellValue(string.Join(", ", labels));
                            }
                            e.Handled = true;
                            break;
                        case 9:
                            // Only the exact string "1" gives the first text; null, empty or any
                            // other value gives the second.
                            e.Cell.SetCellValue(value == "1" ? "是" : "否");
                            e.Handled = true;
                            break;
                        case 10:
                            if (!string.IsNullOrEmpty(value))
                            {
                                // The value is compared as a string with each grade's Id; with no
                                // match, the cell is left unwritten.
                                MemberGrade mg = memberGrades.Find(m => m.Id.ToString() == (string)e.Value);
                                if (mg != null) e.Cell.SetCellValue(mg.Name);
                            }
                            e.Handled = true;
                            break;
                        case 11:
                            var area = new string[4] { "", "", "", "" };
                            // The customer's company province, city and area each fill the slot of
                            // their level. Missing levels stay empty, for example "A///".
                            areas.Where(a => a.Id == cu.CompanyProvinceId || a.Id == cu.CompanyCityId || a.Id == cu.CompanyAreaId).ToList().ForEach(a =>
                            {
                                if (a.Rank == 1) area[0] = a.Id.ToString();
                                else if (a.Rank == 2) area[1] = a.Id.ToString();
                                else if (a.Rank == 3) area[2] = a.Id.ToString();
                                else if (a.Rank == 4) area[3] = a.Id.ToString();
                            });
                            e.Cell.SetCellValue(string.Join("/", area));
                            e.Handled = true;
                            break;
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                            // Cases 12–18 share one lookup by dictionary id; no match, including a
                            // null value, writes an empty string.
                            dict = dicts.Find(d => d.Id.ToString() == (string)e.Value);
                            e.Cell.SetCellValue(dict != null ? dict.Data : "");
                            e.Handled = true;
                            break;
                        case 19:
                            // The value is treated as a user id; an unknown id writes an empty
                            // string.
                            User user = users.Find(u => u.Id.ToString() == (string)e.Value);
                            e.Cell.SetCellValue(user != null ? user.FullName : "");
                            e.Handled = true;
                            break;
                        case 20:
                            // An owner with no value leaves the cell unwritten. A known owner
                            // without a Group, or an unknown owner, writes an empty string.
                            var ouid = cu.Owner;
                            if (ouid.HasValue)
                            {
                                User owner = users.Find(u => u.Id == ouid);
                                e.Cell.SetCellValue(owner == null || owner.Group == null ? "" : owner.Group.Name);
                            }
                            e.Handled = true;
                            break;
                    }
                }
            };
            // The timestamp runs down to ten-thousandths of a second, so exports started at
            // different moments get different file names.
            string file = "会员档案" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".xls";
            // The output path is built from a folder stored in application state plus the
            // generated name.
            string saved = ((string)Application[MELVABEX.Models.ViewEntity.ApplicationNames.ExportTempFile]) + "/" + file;
            // The template's physical path comes from ftpServer, a fixed subfolder and a file name
            // stored in application state.
            string temp = Server.MapPath(ftpServer+"/docs/temp/" + (string)Application[MELVABEX.Models.ViewEntity.ApplicationNames.CustomerTemplate]);
            // Whether the template exists is checked here and passed to ExcelHelper along with its
            // path.
            bool exists = System.IO.File.Exists(temp);
            ExcelHelper.ExportData<Customer>(list, createSheet, exists, saved, temp);
        }
    }
}
