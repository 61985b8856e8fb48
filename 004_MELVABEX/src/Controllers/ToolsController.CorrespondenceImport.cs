/*
 * Maintenance actions that link companies to users and register downloaded mail files as Mail
 * records. QuerySubjectCompanys builds a predicate from key and department and pages
 * SubjectCompany by one of four sort fields. RESERVED scans four download folders and saves a Mail
 * for each file whose computed code is not among the existing mails. RESERVEDDep and RESERVEDDep2
 * read JSON from fixed paths and replace company-user links in SalesAreaItem and SUserCompanyItem.
 * The first of them also derives company codes from company names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using Spring.Transaction.Interceptor;
using System.Linq.Expressions;
using Brivenex.QDF.LinqToHqlProvider;
using Spring.Data.NHibernate;
using System.IO;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using System.Data;
using NPOI.SS.UserModel;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using Ionic.Zip;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 员工来往信（导工）
    /// </summary>
    public partial class ToolsController : BaseController
    {
        public ActionResult Resume()
        {
            var ret = new SysActionResult();
            // Doing() gates the action. When it returns false, the text returned is the current
            // user's full name plus a fixed suffix.
            if (!Doing()) { ret.Message = _memberShip.Current.FullName+"咋啦 *_* ~"; return Content(ret.ToString()); }

            // The fixed text file is written only when it does not exist yet, and an existing file
            // is left unchanged.
            if (System.IO.File.Exists(@"c:\test.txt"))
            {
            }
            else
            {
                System.IO.File.WriteAllText(@"c:\test.txt","ddd");
            }
            return Content("");
        }
        /// <summary>
        /// 公司名称联想
        /// </summary>
        /// <param name="id"></param>
        /// <param name="key"></param>
        /// <param name="order"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public ActionResult QuerySubjectCompanys(int id, string key, int order = 0, int offset = 0, int limit = 10)
        {
            // Starts from a predicate with a fixed label. It adds a name-contains filter for a
            // non-empty key and a department filter for a positive id.
            var predicate = PredicateBuilder.New<SubjectCompany>().Label(
                "竞争分析关联"
                );
            if (!string.IsNullOrEmpty(key))
            {
                predicate = predicate.And(d => d.Name.Contains(key));
            }
            if (id > 0)
            {
                predicate = predicate.And(d => d.Department.Id == id);
            }
            Paging<SubjectCompany.Binding> items;
            // order 1 sorts by Debt, 2 by ContractNo and 3 by Paid, and any other value by
            // EnterpriseCode. The flag passed to Page is true for Debt and EnterpriseCode and
            // false for the others.
            switch (order)
            {
                case 1:
                    items = SubjectCompany.Page(offset, limit, predicate, d => d.Debt, true);
                    break;
                case 2:
                    items = SubjectCompany.Page(offset, limit, predicate, d => d.ContractNo, false);
                    break;
                case 3:
                    items = SubjectCompany.Page(offset, limit, predicate, d => d.Paid, false);
                    break;
                default:
                    items = SubjectCompany.Page(offset, limit, predicate, d => d.EnterpriseCode, true);
                    break;
            }
            return this.ToJsonContentResult(new { data = items });
        }

        /// <summary>
        /// 发送备份 ＋ 发送来往邮件 ＋  收件备份＋  收件附件 ＋ 含来往往邮件的邮件内容
        /// </summary>
        /// <param name="size"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public ActionResult RESERVED(long size = 29,long offset = 0)
        {
            var ret = new SysActionResult();
            var receip = MailReceiptFileHelper.Items;
            // All mails are fetched with a filter that always holds. The existence test for each
            // file below checks codes against this result.
            var mails = Query<Mail>(m => true);
            var mailPaths = new List<string>
            {
                HttpContext.Server.MapPath("/Download"),
                HttpContext.Server.MapPath("/Download/Sendbak"),
                HttpContext.Server.MapPath("/Download/Attachments"),
                HttpContext.Server.MapPath("/Download/eאּ")
            };
            var errors = new HashSet<string>();
            foreach(var path in mailPaths)
            {
                var dic = new DirectoryInfo(path);
                // Only the third folder is searched recursively, and the others list just their
                // top-level files.
                var files = path == mailPaths[2] ? dic.GetFiles("*", SearchOption.AllDirectories) : dic.GetFiles();
                files.ToList().ForEach(d =>
                {
                    var name = "";
                    var flag = true;
                    // The source of name depends on the folder. The first two use the file name
                    // and skip files whose name contains EC5. The attachment folder uses the
                    // parent folder's name. The last folder uses the ManCode of the receipt entry
                    // with the same file name.
                    if (path == mailPaths[0] || path == mailPaths[1])
                    {
                        name = d.Name;
                        if (d.Name.Contains("EC5"))
                            return;
                    }
                    else if (path == mailPaths[2])
                    {
                        name = d.Directory.Name;
                    }
                    else
                    {
                        var file = receip.Find(m => m.FileName == d.Name);
                        if (file != null)
                        {
                            name = file.ManCode;
                        }
                        else
                        {
                            // A file in the last folder with no receipt entry is recorded in
                            // errors and not saved. The HashSet keeps each file name once.
                            name = "档号规则";
                            errors.Add(d.Name);
                            flag = false;
                        }
                    }
                    if (flag)
                    {
                        var code = Utility.Code(d);
                        var flen = d.Length;
                        // A file is saved only when no mail fetched above has the code
                        // Utility.Code computes for it.
                        if (!mails.Any(m => m.EnterpriseCode == code))
                        {
                            SubjectCompany sc = null;
                            var paper = Query<Paper>(m => m.Code == name).FirstOrDefault();
                            if (paper != null)
                            {
                                // For a matching paper, Client comes from the first apply product
                                // of Type 0 or 1, added at or after the paper's CreateTime, that
                                // has a client.
                                var ap = Query<Applyproduct>(m => m.Type == 0 || m.Type == 1 ? m.AddTime >= paper.CreateTime : false).ToList();
                                if (ap.Any(m => m.Client != null))
                                {
                                    sc = ap.Find(m => m.Client != null).Client;
                                }
                            }
                            // PhotoNumber stores the scanned folder path, DocumentNumber the byte
                            // length, and Remark the file's full path as JSON.
                            new Mail
                            {
                                Name = d.Name,
                                Client = sc,
                                Code = name,
                                Binder = 1,
                                State = true,
                                FlagFinish = true,
                                EnterpriseCode = code,
                                FilePageNum = Utility.GenterateFileSize(flen).ToString(),
                                DownloadUrl = Utility.GenterateDownloadUrl(d.FullName),
                                DocumentNumber = d.Length.ToString(),
                                PhotoNumber = path,
                                Remark = JsonHelper.ToJsonString(new { FullName = d.FullName })
                            }.Save();
                        }
                    }
                });
            }
            ret.Obj = errors;
            return ret.ToContent();
        }

        /// <summary>
        /// 公司及人
        /// </summary>
        /// <returns></returns>
        public ActionResult RESERVEDDep()
        {
            // Reads a JSON map keyed by a company-name fragment. Each value is a list whose first
            // entry holds Value, a user's full name, and Time.
            var str = System.Web.HttpContext.Current.Request.MapPath("/Download/image/公司注册号.json");
            var tmp = "";
            using (System.IO.FileStream fs = System.IO.File.Open(str, System.IO.FileMode.Open))
            {
                using (StreamReader file = new System.IO.StreamReader(fs, System.Text.Encoding.UTF8))
                {
                    tmp = file.ReadToEnd();
                }
            }
            var items = JsonHelper.ParseMap(tmp);
            var errors = new List<string>();

            foreach (var v in items)
            {
                try
                {
                    var n = v.Value as List<object>;
                    var m = n.First() as Dictionary<string, object>;
                    // break ends the whole loop at the first key whose first entry is not a
                    // dictionary, not just that key.
                    if (m == null) { break; }
                    var value = m["Value"].ToString();
                    // All type 3 companies are loaded and filtered in memory by the escaped key.
                    // This amounts to a plain substring match on the name.
                    var list = Query<Company>(d=>d.Type==3)
                        .ToList()
                        .Where(d => Regex.IsMatch(d.Name, Regex.Escape(v.Key)))
                        .ToList();
                    if (list.Any())
                    {
                        var ids = list.Select(d => d.Id).ToList();
                        // Existing links between these companies and users with that full name are
                        // deleted before new ones are created.
                        EntityFactory.Create<SUserCompanyItem>()
                            .Where(f => f.Company.Id.In(ids) && f.SUser.FullName == value)
                            .ToList().ForEach(d => d.Delete());
                        EntityFactory.Create<SalesAreaItem>()
                            .Where(f => f.Company.Id.In(ids) && f.SUser.FullName == value)
                            .ToList().ForEach(d => d.Delete());
                        list.ForEach(d =>
                        {
                            var flag = false;
                            // Removing the key from the company name leaves the candidate code.
                            // With key "K" and name "K12-3", tmpno is "12-3".
                            var tmpno = Regex.Replace(d.Name, Regex.Escape(v.Key), "");
                            // A digit followed by digits and hyphens is taken directly. The
                            // fallbacks accept what int.TryParse allows, such as " 12" or "+12",
                            // and hyphen-joined ints.
                            if (Regex.IsMatch(tmpno, @"^\d[\-\d]*$"))
                            {
                                if (d.Code != tmpno)
                                {
                                    d.Code = tmpno;
                                    flag = true;
                                }
                            }
                            else
                            {
                                bool isint = false;
                                int item = 0;
                                isint = int.TryParse(tmpno, out item);
                                if (isint)
                                {
                                    if (d.Code != tmpno)
                                    {
                                        d.Code = tmpno;
                                        flag = true;
                                    }
                                }
                                else
                                {
                                    bool isint1 = false;
                                    int item1 = 0;
                                    var smalls = tmpno.Split('-').ToList();
                                    foreach (var small in smalls)
                                    {
                                        // isint1 ends true only if every hyphen-separated part
                                        // parses, because the loop stops at the first failure.
                                        isint1 = int.TryParse(small, out item1);
                                        if (!isint1)
                                        {
                                            break;
                                        }
                                    }
                                    if (isint1)
                                    {
                                        if (d.Code != tmpno)
                                        {
                                            d.Code = tmpno;
                                            flag = true;
                                        }
                                    }
                                }
                            }
                            // ChangeDate is assigned for every matched company, but Update is
                            // called only when the code changed.
                            d.ChangeDate = Convert.ToDateTime(m["Time"]);
                            if (flag)
                            {
                                d.Update();
                            }
                            // First throws when no user has this full name, and the catch below
                            // records that as an error for this key.
                            var user = Query<MELVABEX.Models.Entity.User>(f => f.FullName == value).ToList().First();
                            var ss = new SalesAreaItem
                            {
                                Company = d,
                                SUser = user,
                                AddTime = DateTime.Now
                            };
                            // An existing link for this user and company is updated in place.
                            // Otherwise the new link is saved.
                            var isexit = Query<SalesAreaItem>(f => f.SUser == user && f.Company == d).FirstOrDefault();
                            if (isexit == null)
                            {

                                ss.Save();
                            }
                            else
                            {
                                isexit.SUser = user;
                                isexit.Update();

                            }
                            var ss1 = new SUserCompanyItem
                            {
                                Company = d,
                                SUser = user,
                                AddTime = DateTime.Now
                            };
                            var isexit1 = Query<SUserCompanyItem>(f => f.SUser == user && f.Company == d).FirstOrDefault();
                            if (isexit1 == null)
                            {
                                ss1.Save();
                            }
                            else
                            {
                                isexit1.Update();
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one key is logged and recorded as "key: message", and the loop
                    // moves on to the next key.
                    Console.WriteLine(ex.Message);
                    errors.Add(v.Key + ": " + ex.Message);
                    continue;
                }
            }
            // Returns OK when no key failed, otherwise one line for each failed key.
            return Content(errors.Any() ? string.Join("\n", errors) : "OK");
        }

        /// <summary>
        /// 公司客户关系
        /// </summary>
        public ActionResult RESERVEDDep2()
        {
            // Each record pairs X, a user id, with Y, a company id. The user's links to that
            // company are removed and one new SalesAreaItem and one new SUserCompanyItem are
            // saved.
            var str = System.Web.HttpContext.Current.Request.MapPath("/Download/image/company-user561.json");
            var tmp = "";
            using (System.IO.FileStream fs = System.IO.File.Open(str, System.IO.FileMode.Open))
            {
                using (StreamReader file = new System.IO.StreamReader(fs, System.Text.Encoding.UTF8))
                {
                    tmp = file.ReadToEnd();
                }
            }
            var items = JsonHelper.ParseCollection(tmp);
            foreach (var v in items)
            {
                var m = v as Dictionary<string, object>;
                // break stops at the first entry that is not a dictionary, and the entries after
                // it are not processed.
                if (m == null) { break; }
                long x = Convert.ToInt64(m["X"]), y = Convert.ToInt64(m["Y"]);
                var list = Query<Company>(d => d.Id == y).ToList();
                if (list.Any())
                {
                    EntityFactory.Create<SUserCompanyItem>()
                        .Where(f => f.Company.In(list) 
                        && f.SUser.Id == x)
                        .ToList().ForEach(d => d.Delete());
                    EntityFactory.Create<SalesAreaItem>()
                        .Where(f => f.Company.In(list) 
                        && f.SUser.Id == x)
                        .ToList().ForEach(d => d.Delete());
                    list.ForEach(d =>
                    {
                        // First throws when no user has id X. Nothing here catches it, so the
                        // remaining pairs are not processed.
                        var user = Query<MELVABEX.Models.Entity.User>(f => f.Id == x).ToList().First();
                        var ss = new SalesAreaItem
                        {
                            Company = d,
                            SUser = user,
                            AddTime = DateTime.Now
                        };
                        ss.Save();
                        var ss1 = new SUserCompanyItem
                        {
                            Company = d,
                            SUser = user,
                            AddTime = DateTime.Now
                        };
                        ss1.Save();
                    });
                }
            }
            return Content("OK");
        }

    }
}
