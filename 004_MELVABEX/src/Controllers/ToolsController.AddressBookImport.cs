/*
 * Imports contact records from legacy .xls workbooks. Each of the three methods maps a virtual
 * path to a server file, opens its first sheet and checks the header row against a column-mapping
 * object through Utility.ExcelValidate, which throws on mismatch. It then loads dictionary entries
 * and walks the rows with a callback. RowEach callbacks receive each row's Contacts object to
 * adjust. The MemberEach callback receives one field's text at a time and assigns it, or hands it
 * back with UseDefault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Brivenex.QDF.Core;
using System.Data;
using Newtonsoft.Json;
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
using NHibernate.Linq;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        #region   通讯录导入
        /// <summary>
        /// Checks the header against BaiduContacts. Then each row's contact gets a fresh Customer
        /// and is stamped with the current session identity and the current time as its creator.
        /// </summary>
        public void Contacts2Excel(string file)
        {
            ISheet sheet;
            string filename = Server.MapPath(file);
            // HSSFWorkbook reads only the binary .xls format, and FileMode.Open throws if the
            // mapped file does not exist.
            using (var stream = new FileStream(filename, FileMode.Open))
            {
                HSSFWorkbook wk = new HSSFWorkbook(stream);
                sheet = wk.GetSheetAt(0);
                if (sheet == null)
                {
                    throw new Exception("Excel中没有任何Sheet");
                }
            }
            // Row 0 is the header. Because the validation callback rethrows every message, any
            // header mismatch aborts the import before a single data row is read.
            Object[] header = sheet.GetRow(0).Cells.Select(x => (Object)x).ToArray();
            Utility.ExcelValidate(new Action<string>(s => { throw new Exception(s); }), header, new BaiduContacts());
            List<string> errors = new List<string>();
            List<DictionaryData> dicts = Query<DictionaryData>(x => x.IsDefault == true);
            List<DictionaryData> dictionaryContactRole = Query<DictionaryData>(x => x.DictionaryId == 70300000195);
            // The entry flagged IsDefault within dictionary 70300000195, or null if none is
            // flagged.
            DictionaryData defContactRole = dictionaryContactRole.Where(d => d.IsDefault).FirstOrDefault();
            HashSet<string> ckeys = new HashSet<string>();
            sheet.RowEach(new Action<object, MELVABEX.Utility.SetArgs>((sender, arg) =>
            {
                // The row object arrives as sender, and the cast uses as.
                Contacts contact = sender as Contacts;
                // The customer is replaced by one with an empty name, whatever the contact held
                // before.
                contact.Customer = new Customer()
                {
                    Name =""
                };
                contact.AddBy =MELVABEXSessionManager.Identity().Current;
                contact.AddTime = DateTime.Now;
            }));
             
        }
        #endregion

        #region 联系人导入
        /// <summary>
        /// Checks the header against MemberCvtor, then converts each mapped field through the
        /// MemberEach callback below using the cell text in StrVal.
        /// </summary>
        public void Member2Excel(string file)
        {
            ISheet sheet;
            string filename = Server.MapPath(file);
            using (var stream = new FileStream(filename, FileMode.Open))
            {
                HSSFWorkbook wk = new HSSFWorkbook(stream);
                sheet = wk.GetSheetAt(0);
                if (sheet == null)
                {
                    throw new Exception("Excel中没有任何Sheet");
                }
            }
            Object[] header = sheet.GetRow(0).Cells.Select(x => (Object)x).ToArray();
            Utility.ExcelValidate(new Action<string>(s => { throw new Exception(s); }), header, new MemberCvtor());
            List<string> cnames = new List<string>();
            List<string> errors = new List<string>();
            List<DictionaryData> dicts = Query<DictionaryData>(x => x.IsDefault == true); //证件类型
            List<DictionaryData> dictionaryContactRole = Query<DictionaryData>(x => x.DictionaryId == 70300000195);//联系人职务
            DictionaryData defContactRole = dictionaryContactRole.Where(d => d.IsDefault).FirstOrDefault();//默认联系人身份

            // FirstOrDefault().Id throws a NullReferenceException when dictionary 207 has no
            // entries.
            long curEmp = Query<DictionaryData>(x => x.DictionaryId == 207).FirstOrDefault().Id;//联系类型,默认建立联系，联系类型机型中有其他的默认选项
            sheet.MemberEach(new Action<object, MELVABEX.Utility.SetMemberArgs>((sender, arg) =>
            {
                Contacts contact = sender as Contacts;
                // A null value never equals "", so for Sex it would reach the 女 test and yield 0.
                string v = (string)arg.StrVal;
                if (arg.Member == "Customer")
                {
                    // Writes into the contact's existing Customer object rather than creating one.
                    contact.Customer.Name = v;
                    return;
                }
                else if (arg.Member == "Sex")
                {
                    // An empty cell gives 1, the same as 女; any other text, such as 男, gives 0.
                    if (v == "")
                    {
                        contact.Sex = 1;
                        return;
                    }
                    else
                    {
                        contact.Sex = v == "女" ? 1 : 0;
                    }

                }
                else if (arg.Member == "IdCardType")
                {
                    // An empty value matches no branch, so IdCardType stays unset and UseDefault
                    // stays false. Non-empty text takes the first default entry whose Data equals
                    // it; with no match the field is left unchanged.
                    if (v != "")
                    {
                        DictionaryData dd = dicts.Find(m => !v.Equals("") && m.Data == v);
                        if (dd != null)
                        {
                            contact.IdCardType = dd.Id;
                        }
                        return;
                    }
                }
                else if (arg.Member == "ContactRoleId")
                {
                    // The lookup falls back in order from exact Data match to the default role to
                    // leaving the field unchanged. For example, text not in the list gets the
                    // default role's Id.
                    DictionaryData role = null;
                    if (v != "")
                    {
                        role = dictionaryContactRole.Where(m => m.Data == v).FirstOrDefault();
                    }
                    if (role == null)
                    {
                        role = defContactRole;
                    }
                    if (role != null)
                    {
                        contact.ContactRoleId = role.Id;
                    }
                }
                else
                {
                    // Members not handled above are flagged so that MemberEach applies its own
                    // conversion.
                    arg.UseDefault = true;
                }
            }));
        }

        #endregion

        #region 医院联系人导入
        /// <summary>
        /// Checks the header against BaiduXContacts. Rows with a blank contact name or customer
        /// name are recorded as messages; valid rows get their first-name fields, and their
        /// customer name is added to a set.
        /// </summary>
        public void Customer2Excel(string file)
        {
            ISheet sheet;
            string filename = Server.MapPath(file);
            using (var stream = new FileStream(filename, FileMode.Open))
            {
                HSSFWorkbook wk = new HSSFWorkbook(stream);
                sheet = wk.GetSheetAt(0);
                if (sheet == null)
                {
                    throw new Exception("Excel中没有任何Sheet");
                }
            }
            Object[] header = sheet.GetRow(0).Cells.Select(x => (Object)x).ToArray();
            Utility.ExcelValidate(new Action<string>(s => { throw new Exception(s); }), header, new BaiduXContacts());
            List<string> errors = new List<string>();
            List<DictionaryData> dicts = Query<DictionaryData>(x => x.IsDefault == true);
            List<DictionaryData> dictionaryContactRole = Query<DictionaryData>(x => x.DictionaryId == 70300000195);
            DictionaryData defContactRole = dictionaryContactRole.Where(d => d.IsDefault).FirstOrDefault();
            HashSet<string> ckeys = new HashSet<string>();
            sheet.RowEach(new Action<object, MELVABEX.Utility.SetArgs>((sender, arg) =>
            {
                Contacts contact = sender as Contacts;
                // The name is trimmed before the emptiness test, so a whitespace-only name counts
                // as empty.
                if (contact.Name != null)
                    contact.Name = contact.Name.Trim();
                if (string.IsNullOrEmpty(contact.Name))
                {
                    // The row is reported as RowIndex plus one; for example, RowIndex 4 is
                    // reported as 第5行.
                    errors.Add(string.Format("第{0}行联系人为空", arg.RowIndex + 1));
                    return;
                }
                else if (string.IsNullOrEmpty(contact.Customer.Name))
                {
                    errors.Add(string.Format("承包商第{0}行缺失联系人姓名", arg.RowIndex + 1));
                    return;
                }
                else
                {
                    // The first character of the trimmed name becomes FirstName, and getSpell2
                    // derives FirstNameLetter from it.
                    contact.FirstName = contact.Name[0].ToString();
                    contact.FirstNameLetter = GetFirstChineseSpell.getSpell2(contact.FirstName);
                    // The HashSet keeps each customer name once, however many rows repeat it.
                    ckeys.Add(contact.Customer.Name);
                }
            })); 
        }
        #endregion
    }
}
