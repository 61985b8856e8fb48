/*
 * Serves the customer screens: it lists sales users, runs paged customer searches that can also
 * dump customers, supplies or channel agents to tab-separated files, saves and imports customers,
 * exports customers to an Excel sheet, and moves linked records between customers. Search and
 * Export build HQL strings clause by clause, with parallel lists of parameter names and values,
 * and scope them by the organ stored in the session. Save and the import path both write through
 * CustomerService. The import collects rows in batches of 100 and upserts each row by its
 * Credentials. CurrentUser drives scoping, time stamps and file names throughout.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.SqlCommand;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Spring.Transaction.Interceptor;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// Returns the id, user name and full name of sales-unit users who are still available,
        /// narrowed by who is asking. Users outside a sales unit get those in their own province
        /// and city, sales-unit users who are not admins get only their own organization, and
        /// sales-unit admins get no extra scope filter.
        /// </summary>
        public JsonResult GetUserList()
        {
            // One timestamp is taken so that every month bound below is derived from the same
            // instant.
            var now = DateTime.Now;

            // The base filter requires LastActiveTime inside the calendar month of now, organ type
            // SaleUnit and IsAvailable set.
            Expression<Func<User, bool>> lamb = u => u.LastActiveTime >= Kit.FirstDayOfMonth(now)
                    && u.LastActiveTime <= Kit.LastDayOfMonth(now)
                    && u.OrganType.Equals(OrganType.SaleUnit)
                    && u.IsAvailable;// 销售单位且非离职
            if (!CurrentUser.OrganType.Equals(OrganType.SaleUnit))
            {// 商务员
                // Each And call adds to the same expression, so these conditions stack on the
                // month and organ conditions above rather than replacing them.
                lamb = lamb.And(u => u.Provinces == CurrentUser.Provinces && u.Citys == CurrentUser.Citys);
            }
            else if (!CurrentUser.PositionName.Equals(Kit.Name(SaleUnitPosition.Admin)))
            {// 销售单位非管理员
                lamb = lamb.And(u => u.OrganizationId == CurrentUser.OrganizationId);
            }
            // check lands in the previous calendar month; a call made on the 15th of a month gives
            // bounds from the first to the last day of the month before.
            var check = now.AddMonths(-1);
            lamb = lamb.And(u => u.LastActiveTime >= Kit.FirstDayOfMonth(check)
                    && u.LastActiveTime <= Kit.LastDayOfMonth(check));// 最近30天活跃客户经理
            // The combined expression runs as a single lookup ordered by FullName.
            var r = new UserService().FindListBy(lamb, u => u.FullName, true);

            return Json(new
            {
                rows = r.Select(u => new
                {
                    u.Id,
                    u.UserName,
                    u.FullName
                })
            });
        }
        /// <summary>
        /// Returns one page of customers plus a total. A LINQ query supplies the total while an HQL
        /// string built in sb supplies the rows. o picks the mode: guys, add, edit, the default
        /// search, or any value beginning with sendfile, which also writes an export file. sdate
        /// acts as the upper bound and edate as the lower bound on LastActiveTime.
        /// </summary>
        [Transaction(ReadOnly = true)]
        public JsonResult Search(string name, string o,
            DateTime? sdate, DateTime? edate, long? did, string province, string city)
        {
            // The HQL starts without a leading from, which is prepended when the query is created;
            // every later clause is appended with a leading and.
            StringBuilder sb = new StringBuilder("Customer c where c.InRecycleBin=false");
            // HsqlParams and HsqlValues are parallel lists: the name at each position is bound to
            // the value at the same position, so entries must be added to both together.
            var HsqlParams = new List<string>();
            var HsqlValues = new List<object>();

            // Edit mode reads paging from a separately named request page; every other mode reads
            // the default one.
            var page = (o == "edit") ? requestPage("edit").Page : requestPage().Page;
            var pagesize = (o == "edit") ? requestPage("edit").PageSize : requestPage().PageSize;
            // l starts with the same recycle-bin condition used for q, and q is built from it
            // here, before the switch adds more conditions to l.
            Expression<Func<Customer, bool>> l = c => c.InRecycleBin == false;
            IQueryable<Customer> q = CustomerService.CurrentSession.Query<Customer>().Where(l);
            switch (o)
            {
                case "guys"://搜索中间人
                    l = l.And(c => c.LastEditer == CurrentUser.Id
                        && c.LastActiveTime <= sdate && c.LastActiveTime >= edate);
                    break;
                case "add":

                    break;
                case "edit":

                    #region 按角色搜索省市

                    // The organ in session picks an extra scope clause: sale units match their own
                    // unit's customers or any customer with a LastEditer, city organs their city,
                    // and province organs their province. With no organ in session, no scope
                    // clause is added.
                    if (Session[MsSessionsCommon.LOGIN_USER_ORGAN] != null)
                    {
                        var organ = Session[MsSessionsCommon.LOGIN_USER_ORGAN] as Organ;
                        switch (organ.Type)
                        {
                            case OrganType.SaleUnit://销售单位级

                                // 取出中间人
                                sb.Append(" and (c.SaleUnitId=:saleUnitId or c.LastEditer is not null)");
  
                                break;
                            case OrganType.City:// 市级
                                sb.Append(" and c.City=:city");

                                break;
                            case OrganType.Province://省级
                                sb.Append(" and c.Province=:province");

                                break;
                            default:
                                break;
                        }
                    }

                    #endregion 按角色搜索省市

                    // These company and date clauses are appended only in edit mode, after any
                    // scope clause.
                    sb.Append(" and c.IsCompany=:isCompany");
                    sb.Append(" and c.LastActiveTime<=:sdate and c.LastActiveTime>=:edate");

                    break;
                default://查询
                    // The default search folds optional filters into l: a dictionary id when did
                    // is given (otherwise any customer with a dictionary), and name, province and
                    // city only when they are supplied.
                    l = l
                        .And(c => did.HasValue ? c.Dictionary.Id == did : c.Dictionary != null)
                        .And(c => name == null || c.Name.Contains(name))
                        .And(c => string.IsNullOrEmpty(province) || c.Province == province)
                        .And(c => string.IsNullOrEmpty(city) || c.City == city);

                    #region date

                    // Missing date bounds are opened to the DateTime extremes. With neither given,
                    // edate becomes MinValue and sdate MaxValue, so the window spans every
                    // possible LastActiveTime.
                    if (!sdate.HasValue && !edate.HasValue)
                    {
                        edate = DateTime.MinValue;
                        sdate = DateTime.MaxValue;
                    }
                    else if (edate.Equals(null))
                    {
                        edate = DateTime.MinValue;
                    }
                    else if (sdate.Equals(null))
                    {
                        sdate = DateTime.MaxValue;
                    }

                    #endregion date

                    break;
            }

            // A non-null name, even an empty one, is matched as a substring against ten fields in
            // both the LINQ count query and the HQL. The HQL binds a single :name value wrapped in
            // percent signs, so 13 becomes %13%.
            if (name != null)
            {
                q = q.Where(c => c.Name.Contains(name) || c.AliasName.Contains(name) || c.RefName.Contains(name) || c.SpellAll.Contains(name) || c.ShortSpell.Contains(name) || c.Credentials.Contains(name) || c.CompanyTel1.Contains(name) || c.CompanyTel2.Contains(name) || c.Email.Contains(name) || c.QQ.Contains(name));
                sb.Append(" and (c.Name like :name");
                sb.Append(" or c.AliasName like :name");
                sb.Append(" or c.RefName like :name");
                sb.Append(" or c.SpellAll like :name");
                sb.Append(" or c.ShortSpell like :name");
                sb.Append(" or c.Credentials like :name");
                sb.Append(" or c.CompanyTel1 like :name");
                sb.Append(" or c.CompanyTel2 like :name");
                sb.Append(" or c.Email like :name");
                sb.Append(" or c.QQ like :name)");
                HsqlParams.Add("name");
                HsqlValues.Add("%" + name + "%");
            }

            // The total is counted before paging so that it reflects all matches. It comes from q,
            // which carries only the recycle-bin condition and the name match.
            int count=q.Count();
            // page is zero-based: page 2 with a pagesize of 20 skips 40 rows and takes the next
            // 20.
            q = q.OrderByDescending(c => c.UpdateTime).Skip(page * pagesize).Take(pagesize);

            sb.Append(" order by c.UpdateTime desc");

            // The row list comes from the HQL string with the collected parameters bound.
            var list = CustomerService.CurrentSession.CreateQuery("from " + sb.ToString())
                .SetParameters(HsqlParams.ToArray(), HsqlValues.ToArray()).List<Customer>().ToList();

            // send file
            if (o != null && o.ToLower().StartsWith("sendfile"))
            {
                try
                {
                    var st = new Stopwatch();
                    st.Start();

                    var sidlist = new List<long>();
                    var cidlist = new List<long>();

                    // Supplies are loaded only when o is exactly sendfile_supply, and channel
                    // agents only when it is exactly sendfile_change, filtered by did as the
                    // source or dictionary id. Otherwise each stays null.
                    var supplies = (o == "sendfile_supply") ? CustomerService.Find<Supply>(w => w.InRecycleBin == false && w.Source.Id == did) : null;
                    var changes = (o == "sendfile_change") ? CustomerService.Find<ChannelAgent>(w => w.InRecycleBin == false && w.Dictionary.Id == did) : null;
                    if (o == "sendfile_supply") supplies.ForEach(m => sidlist.Add(m.Id));
                    if (o == "sendfile_change") changes.ForEach(m => cidlist.Add(m.Id));

                    // Each mode writes one file type: the customers of the page just loaded, or
                    // the supplies or channel agents loaded above.
                    switch (o.ToLower())
                    {
                        case "sendfile":
                            SendCustomerFile(list);
                            break;

                        case "sendfile_supply":
                            SendSupplyFile(supplies);
                            break;

                        case "sendfile_change":
                            SendChangeFile(changes);
                            break;
                    };
                    // The elapsed milliseconds are logged only after the write finishes without an
                    // exception.
                    st.Stop();
                    LogHelper.Info("Send timing:" + st.ElapsedMilliseconds);
                }
                catch (Exception)
                {
                    // Any failure while loading or writing is logged without its details, and the
                    // search result is still returned.
                    LogHelper.Info("Send file error.");
                }
            };

            // Each row is flattened for the grid, with missing references coming out as empty
            // strings or 0 rather than null. In guys mode the returned page is count divided by
            // pagesize plus one, so 45 rows at 20 per page give 3; other modes echo the requested
            // page.
            return Json(new
            {
                total = count,
                rows = list.Select(c => new
                {
                    red = qualified(c),
                    c.Id,
                    NameId = c.Name + "#" + c.Id,
                    c.Name,
                    c.AliasName,
                    c.RefName,
                    c.SpellAll,
                    c.ShortSpell,
                    Company = c.IsCompany == null ? "" : Kit.Name(CompanyType.Company).Equals(c.IsCompany.Code) ? Kit.Name(CompanyType.Company) : Kit.Name(CompanyType.Personal),
                    IsCompany = c.IsCompany == null ? "" : c.IsCompany.Data,
                    c.MemberGrade,
                    Dic = c.Dictionary == null ? "" : c.Dictionary.Data,
                    DicId = c.Dictionary == null ? 0 : c.Dictionary.Id,
                    c.Credentials,
                    Phone1 = c.CompanyTel1,
                    Phone2 = c.CompanyTel2,
                    c.Email,
                    c.QQ,
                    BornDate = c.Birthday == null ? "" : ((DateTime)c.Birthday).ToShortDateString(),
                    c.Country,
                    Province = c.Province == null ? "" : c.Province,
                    City = c.City == null ? "" : c.City, 
                    CreateUser = c.AddBy == null ? 0 : c.AddBy.Id,
                    CreateTime = c.AddTime,
                    UpdateUser = c.LastEditer,
                    c.UpdateTime,
                    c.AutoContactType,
                    c.AutoContactTime,
                    c.ContactUser,
                    c.ContactDate,
                    c.ContactContent,
                    c.IsDealed,
                    DealUser = c.DealUser == null ? "" : c.DealUser,
                    c.DealedTime,
                    c.DealResult,
                    SendStatus = c.SendStatus == SendStatus.Done ? "已发送" : c.SendStatus == SendStatus.Pushing ? "正在发送" : c.SendStatus == SendStatus.WaitSend ? "准备发送" : c.SendStatus == SendStatus.WaitBack ? "正在返回" : ""
                }),
                page = o == "guys" ? count / pagesize + 1 : page
            });
        }

        /// <summary>
        /// Writes the given customers as tab-separated lines under a header row into /text/send.
        /// There is one file per province and user, and it is overwritten on each call. The
        /// directory is created first, so a missing folder does not stop the write.
        /// </summary>
        private void SendCustomerFile(List<Customer> customers)
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("/text/send"));

            // The header and the values share one StringBuilder: every value is followed by a tab,
            // and every row ends with a newline.
            var sb = new StringBuilder("product_ids\torg_id\tname\talias_name\tref_name\tspell_all\tshort_spell\tis_company");
            sb.Append("\tcompany_or_personal\tlevel_id\tcustomer_type\torganization_number\tweb_site\tmobile_phone\thome_phone\t");
            sb.Append("email\tqq\tadd_time\tmodify_time\tborn_date\taddress\tdescript\n");

            foreach (var m in customers)
            {
                sb.Append(m.Id + "\t");
                sb.Append(m.ProductId + "\t");
                sb.Append(m.Name + "\t");
                sb.Append(m.AliasName + "\t");
                sb.Append(m.RefName + "\t");
                sb.Append(m.SpellAll + "\t");
                sb.Append(m.ShortSpell + "\t");
                // is_company takes the dictionary Data, and the next column compares its Code with
                // the company name to print either the company or the personal label. A null
                // IsCompany gives an empty code and so the personal label.
                sb.Append((m.IsCompany == null ? "" : m.IsCompany.Data) + "\t");// is_company
                sb.Append((Kit.Name(CompanyType.Company).Equals((m.IsCompany == null ? "" : m.IsCompany.Code)) ? Kit.Name(CompanyType.Company) : Kit.Name(CompanyType.Personal)) + "\t" );
                // The member grade name is looked up once per customer; a customer without a grade
                // gets the personal label instead.
                sb.Append((m.MemberGrade == null ? Kit.Name(CompanyType.Personal) : new EntityBiz<MemberGrade>().FindById(m.MemberGrade).Name) + "\t");
                sb.Append((m.Dictionary == null ? "" : m.Dictionary.Data) + "\t");// 客户类型
                sb.Append(m.Credentials + "\t");// 证件号码
                // An empty value is written for the web_site column.
                sb.Append("\t");
                sb.Append(m.CompanyTel1 + "\t");// 联系电话
                sb.Append(m.CompanyTel2 + "\t");// 联系电话
                sb.Append(m.Email + "\t");// 电子邮件
                sb.Append(m.QQ + "\t");// QQ
                sb.Append(m.AddTime + "\t");// 添加时间
                sb.Append(m.UpdateTime + "\t");// 更新时间
                sb.Append(m.Birthday + "\t");// 出生日期
                // The address is country, province and city joined by colons. A missing or
                // two-letter country is written as GB, a missing province as GD and a missing city
                // as SZ, so a customer with none of them gives GB:GD:SZ.
                sb.Append(((m.Country == null || m.Country.Length.Equals(2)) ? "GB" : m.Country) + ":"
                    + (m.Province == null ? "GD" : m.Province) + ":"
                    + (m.City == null ? "SZ" : m.City) + "\t");// 地址
                // Only dealt customers get the trade count text in the last column; for others
                // that column stays empty.
                if (m.IsDealed == true)
                    sb.Append("交易次数:" + m.ContactTimes);// 交易次數
                sb.Append("\n");
            }

            var file = Server.MapPath("/text/send/customer_data_" + CurrentUser.Provinces + "_" + CurrentUser.Id + ".txt");
            System.IO.File.WriteAllText(file, sb.ToString());
        }

        /// <summary>
        /// Writes supplies under the same layout rules as the customer file, using a supply_data
        /// file name per province and user. FetchType and the update user's id are each written
        /// twice, matching the two fetch_way headers and the custom_id and intro_person_id columns;
        /// a missing update user is written as 0.
        /// </summary>
        private void SendSupplyFile(List<Supply> supplies)
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("/text/send"));

            var sb = new StringBuilder("product_ids\torg_id\tmodel\tmodel_size\tprice_bottom\tstock_number\tmodel_config");
            sb.Append("\thome_phone2\tfetch_way\tcustom_id\tadd_time\tmodify_time\tfetch_way\tintro_person_id\n");

            foreach (var m in supplies)
            {
                sb.Append(m.Id + "\t");
                sb.Append(m.ProductId + "\t");
                sb.Append(m.Model + "\t");
                sb.Append(m.Remark + "\t");
                sb.Append(m.Low + "\t");
                sb.Append(m.Amount + "\t");
                sb.Append(m.PriceConfig + "\t");
                sb.Append(m.Phone1 + "\t");
                sb.Append(m.FetchType + "\t");
                sb.Append((m.UpdateUser == null ? "0" : m.UpdateUser.Id.ToString()) + "\t");
                sb.Append(m.AddTime + "\t");
                sb.Append(m.UpdateTime + "\t");
                sb.Append(m.FetchType + "\t");
                sb.Append((m.UpdateUser == null ? "0" : m.UpdateUser.Id.ToString()) + "\n");
            }

            var file = Server.MapPath("/text/send/supply_data_" + CurrentUser.Provinces + "_" + CurrentUser.Id + ".txt");
            System.IO.File.WriteAllText(file, sb.ToString());
        }

        /// <summary>
        /// Writes channel agents as eight tab-separated columns into a change_data file per
        /// province and user. The creator id is written as 0 when AddBy is missing.
        /// </summary>
        private void SendChangeFile(List<ChannelAgent> changes)
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("/text/send"));

            var sb = new StringBuilder("product_ids\torg_id\tmodel\tsale_mode\tfetch\tcustom_id\tadd_time\tmodify_time\n");

            foreach (var m in changes)
            {
                sb.Append(m.Id + "\t");
                sb.Append(m.ProductId + "\t");
                sb.Append(m.Model + "\t");
                sb.Append(m.SaleMode + "\t");
                sb.Append(m.FastFetch + "\t");
                sb.Append((m.AddBy == null ? 0 : m.AddBy.Id) + "\t");
                sb.Append(m.AddTime + "\t");
                sb.Append(m.UpdateTime + "\n");
            }

            var file = Server.MapPath("/text/send/change_data_" + CurrentUser.Provinces + "_" + CurrentUser.Id + ".txt");
            System.IO.File.WriteAllText(file, sb.ToString());
        }
        
        /// <summary>
        /// Returns one page of a customer's business opportunities, newest first. doc carries the
        /// customer id, a non-zero type filters by dictionary id, and a non-null name requires an
        /// exact customer name.
        /// </summary>
        [Transaction(ReadOnly = true)]
        public JsonResult SearchCustomerKins(string name, string doc, int? type)
        {
            StringBuilder sb = new StringBuilder("BusinessOpportunity b where b.InRecycleBin=false ");
            if (type.HasValue && type != 0)
            {
                sb.Append(" and b.Dictionary.Id=:tid");
            }
            if (name != null)
            {
                sb.Append(" and b.Customer.Name=:cname");
            }

            // The customer clause and the ordering are always appended, so the statement ends with
            // order by for both the count query and the page query.
            sb.Append(" and b.Customer.Id=:cid order by b.AddTime desc");

            // The same three parameter names and values are passed to both calls, whatever
            // optional clauses were added.
            int count = this.CustomerService.FindLengthByHql(sb.ToString(), new[] { "cname", "tid", "cid" }, new object[] { name, type, doc });
            var list = this.CustomerService.Find<BusinessOpportunity>(sb.ToString(), requestPage().Page, requestPage().PageSize, new[] { "cname", "tid", "cid" }, new object[] { name, type, doc });

            return Json(new
            {
                total = count,
                rows = list.Select(c => new
                {
                    c.Id,
                    c.Title,
                    Type = c.Dictionary == null ? "" : c.Dictionary.Data,
                    c.CheckoutTime,
                    c.Descript,
                    c.Dealed,
                    c.DealResult,
                    CreateTime = c.AddTime,
                    c.UpdateTime
                })
            });
        }

        /// <summary>
        /// Updates only LastEditer, SaleUnitId and UpdateTime on the first customer whose name
        /// equals the posted one; if none matches, nothing is written. Either way the action
        /// returns null, which MVC sends as an empty result.
        /// </summary>
        [HttpPost]
        public ActionResult AutoSave(Customer m, string o)
        {
            var mm = CustomerService.Find<Customer>(c => c.Name == m.Name).FirstOrDefault();
            if (mm == null) return null;
            mm.LastEditer = m.LastEditer;
            mm.UpdateTime = DateTime.Now;
            mm.SaleUnitId = m.SaleUnitId;
            CustomerService.Update(mm);

            return null;
        }

        /// <summary>
        /// Creates or updates a customer from the posted form, fills in defaults and a unique code,
        /// assigns a member grade for one customer type, records a history entry and a backup, and
        /// returns the id and name.
        /// </summary>
        [HttpPost]
        public ActionResult Save(Customer m)
        {
            // An Id of 0 marks a new customer. Only then are AddTime and AddBy set, so edits keep
            // their original creator.
            var isNew = m.Id == 0;
            if (isNew)
            {
                m.AddTime = DateTime.Now;
                m.AddBy = CurrentUser;
            }

            m.UpdateTime = DateTime.Now;
            m.LastEditer = CurrentUser.Id;

            // An empty, null or "0" province is replaced by the current user's province and city;
            // in that case the posted city is overwritten as well.
            if (m.Province == "" || m.Province == null || m.Province == "0")
            {
                m.Province = CurrentUser.Provinces;
                m.City = CurrentUser.Citys;
            }

            // Country defaults to GB before the code is built, because the code includes it.
            if (string.IsNullOrEmpty(m.Country)) m.Country = "GB";

            // The codes of all customers outside the recycle bin are loaded to check uniqueness.
            // If the query fails, the list stays empty and any generated code is accepted.
            var uids = new List<string>();
            try
            {
                uids = (from C in CustomerService.CurrentSession.Query<Customer>()
                        where C.InRecycleBin == false
                        select C.Code).ToList<string>();
            }
            catch (Exception) { };



            // A code is generated only when none was posted: C followed by country, province, city
            // and four random characters, retried until it is not in the loaded list. For example,
            // country GB, province P1 and city C1 give CGBP1C1 followed by four characters.
            if (string.IsNullOrEmpty(m.Code))
            {
                while (true)
                {
                    m.Code = "C" + m.Country + m.Province + m.City + Kit.GenerateRandomString(4);
                    if (!uids.Contains(m.Code))
                    {
                        break;
                    }
                }
            }

            // The posted Dictionary and IsCompany carry only ids, and both are replaced by the
            // stored dictionary entries so that later checks can read Data and Code. Both must be
            // present in the request, because their Id is read here.
            m.Dictionary = DictionaryService.Find(m.Dictionary.Id);
            m.IsCompany = DictionaryService.Find(m.IsCompany.Id);

            if (isNew)
            {
                // New customers start with SendStatus Done.
                m.SendStatus = SendStatus.Done;
                CustomerService.Save(m);
            }
            else
            {
                CustomerService.Update(m);
            }

            // Member grading runs only for customer type id 71. The saved customer is reread by id
            // so that its stored MemberGrade can be compared.
            if (m.Dictionary.Id.Equals(71))
            {
                var mm = CustomerService.FindBy(c => c.Id.Equals(m.Id));

                var now = DateTime.Now;
                var updateMGrade = new SessionService<MemberGrade>();
                // The profit factor is the Data of the first enabled default ProfitRatio entry,
                // parsed as a decimal. With no such entry it is 1, which leaves grade profits
                // unchanged.
                var profitInfoes = DictionaryService.Find<DictionaryData>(t => t.DictionaryId == DTKind.ProfitRatio && t.Enable == true && t.IsDefault == true);

                decimal? profit = profitInfoes.Count > 0 ? Convert.ToDecimal(profitInfoes.First().Data) : 1;
                MemberGrade mg;
                // isComp compares the IsCompany Code with the company name. Company customers are
                // matched on words in the type text, checked in order: Official, Dealer,
                // Association, then a set of agent, firm and media types. The first match picks
                // the MinSales and MaxSales pair of the default grade, and anything else,
                // including every non-company customer, takes the pair 2 and 3.
                var isComp = m.IsCompany.Code == Kit.Name(CompanyType.Company);
                if (isComp && m.Dictionary.Data.Contains(Kit.Name(SaleUnitPosition.Official)))
                {
                    mg = updateMGrade.FindBy(g => g.InRecycleBin == false && g.MinSales == 2 && g.MaxSales == 999 && g.IsDefault == true);
                }
                else if (isComp && m.Dictionary.Data.Contains(Kit.Name(SaleUnitPosition.Dealer)))
                {
                    mg = updateMGrade.FindBy(g => g.InRecycleBin == false && g.MinSales == 2 && g.MaxSales == 10 && g.IsDefault == true);

                }
                else if (isComp && m.Dictionary.Data.Contains(Kit.Name(SaleUnitPosition.Association)))
                {
                    mg = updateMGrade.FindBy(g => g.InRecycleBin == false && g.MinSales == 30 && g.MaxSales == 50 && g.IsDefault == true);

                }

                else if (isComp && (m.Dictionary.Data.Contains(Kit.Name(SaleUnitPosition.CAgent)) ||
                 m.Dictionary.Data.Contains(Kit.Name(SaleUnitPosition.Firm)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.Affiche)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.BroadcastingStation)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.Radio)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.TVStation)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.ServiceCompany)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.News)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.Press)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.AdvertisingMedia)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.TVAdvert)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.AdvertisingCompany)) ||
                 m.Dictionary.Data.Contains(Kit.Name(CustomerType.AdvertisingFirm))))
                {
                    mg = updateMGrade.FindBy(g => g.InRecycleBin == false && g.MinSales == 70 && g.MaxSales == 150 && g.IsDefault == true);

                }
                else
                {
                    mg = updateMGrade.FindBy(g => g.InRecycleBin == false && g.MinSales == 2 && g.MaxSales == 3 && g.IsDefault == true);

                }
                // When no default grade matches the chosen pair, a FormatException is thrown after
                // the customer has already been saved.
                if (mg != null)
                {
                    // The shared grade takes the profit ratio once, when it is first taken into use.
                    if (mg.ActiveTime == null)
                    {
                        // For example, a profit factor of 1.2 turns a LowProfit of 10 into 12.
                        mg.LowProfit = mg.LowProfit * profit;
                        mg.HighProfit = mg.HighProfit * profit;
                    }
                    // ActiveTime is stamped on every save, so the grade is no longer treated as
                    // unused the next time.
                    mg.ActiveTime = DateTime.Now;
                    updateMGrade.Update(mg);
                    // CIDList holds at most one id, the saved customer's, and only while that
                    // customer is outside the recycle bin.
                    var CIDList = (from c in CustomerService.CurrentSession.Query<Customer>()
                                   where c.InRecycleBin == false && c.Id == m.Id
                                   select c.Id).ToList<long>();
                    // History is written only when the grade actually changes, with a window from
                    // today's date to the same date two years later.
                    if (mm.MemberGrade != mg.Id)
                    {

                        mm.MemberGrade = mg.Id;
                        CustomerService.Update(mm);

                        MemberGradeHisService save = new MemberGradeHisService();
                        foreach (var cid in CIDList)
                        {

                            save.Save(new MemberGradeHis()
                            {
                                MemberGrade = mg,
                                Customer = CustomerService.Find(cid),
                                StartTime = now.Date,
                                EndTime = now.Date.AddYears(2)
                            });
                        }

                    }


                }
                else { throw new FormatException("会员等级配置文件出错"); }

            }

            /* 真正处理逻辑 */
            ObjSql os = new ObjSql(KpKind.M, KpAct.CustomerModify);
            {
                // The operation name and the history record mark either a create or a modify, with
                // the customer's code as its UID and its update time as the operation time.
                os.M(isNew ? KpName.customer_new : KpName.customer_modify);
                os.addC(new HisBy27SList
                {
                    BelongTo = BelongTo.Sale,
                    Customer = m,
                    Otime = m.UpdateTime ?? DateTime.Now,
                    Type = isNew ? BImportType.Create : BImportType.Modcify,
                    ActionUser = CurrentUser,
                    Customer_UID = m.Code
                });
            }

            // The prepared operation is executed first, and its data is then handed to the backup
            // store under the customer key.
            CustomerService.OperateSQL(os);


            var p = new KeyValuePair<int, KpName>(DataBaseBackup.Customer,
                isNew ? KpName.customer_new : KpName.customer_modify);
            Chip.saveData(p, os.data());

            // Without permission to change names, the returned name is the stored one rather than
            // the posted one.
            if (!Permit.Customer_Info_Modify_Name)
            {
                m.Name = NClone.Clone(CustomerService.FindBy(c => c.Id == m.Id).Name);
            }

            return Json(new { success = true, id = m.Id, name = m.Name });
        }

        /// <summary>
        /// Imports customers from the uploaded file field, one whitespace-separated line per
        /// customer after a header line, and saves rows in batches of 100. Some validation failures
        /// stop the whole import while others only add a message. A completed import returns
        /// success together with any collected messages.
        /// </summary>
        public ActionResult Import()
        {
            var attachment = Request.Files["file"];
            StringBuilder errMsg = new StringBuilder();
            if (attachment != null && attachment.InputStream != null)
            {
                using (var file = attachment.InputStream)
                {
                    // index counts lines read, so after the increment it equals the 1-based file
                    // line number used in messages; the first data line reports 2. k counts the
                    // rows in the current batch.
                    int index = 0, k = 0;
                    // Gender dictionary entries are loaded once and used to turn each gender cell
                    // into an id.
                    var dictPhone = DictionaryService.Find(m => m.InRecycleBin == false && m.DictionaryId == DTKind.Gender);

                    IList<Million.Models.Customer> batchs = new List<Million.Models.Customer>();
                    foreach (var line in file.ToEnumerableLine())
                    {
                        if (index++ == 0) continue; // 跳过文件头

                        // Split with no separators breaks on any whitespace, so a value that
                        // contains a space shifts every later cell. A row with fewer cells than
                        // the indexes used below throws.
                        var cells = line.Split();
                        var m = new Customer();
                    
                        #region 输入验证
                        // An over-long cells[1] ends the import at once. Batches already flushed
                        // stay saved, and the current partial batch is dropped.
                        if (cells[1].Length > 128)
                        {
                            errMsg.AppendFormat("第{0}行：姓名过长!\r\n", index);
                            return Json(new { success = false, msg = errMsg.ToString() });
                        }

                        // An unknown member grade only adds a message, and the same message can be
                        // added again below when the grade lookup returns nothing.
                        var pflags =  DictionaryService.IsExist(cells[8], DTKind.MemberGrade);
                        if (pflags == false)
                        {
                            errMsg.AppendFormat("第{0}行：会员等级异常!\r\n", index);
                        }

                        try
                        {
                            // IsCompany is the first IsCompany entry whose Data ends with
                            // cells[7], because the pattern has only a leading percent sign. A
                            // failing lookup stops reading lines, and the rows gathered so far are
                            // still saved after the loop.
                            m.IsCompany = DictionaryService.FindList<DictionaryData>("from DictionaryData where DictionaryId=? and Data like ?", new object[] { DTKind.IsCompany, "%" + cells[7] }).FirstOrDefault();
                        }
                        catch
                        {
                            errMsg.AppendFormat("第{0}行：是否公司异常!\r\n", index);
                            break;
                        }

                        // The grade is matched by exact Data, and only its id is kept on m.
                        var memberGrade = DictionaryService.FindList<DictionaryData>("from DictionaryData where DictionaryId=:DTKind and Data=:Name and InRecycleBin=False", new[] { "DTKind", "Name" }, new object[] { DTKind.MemberGrade, cells[8] }).FirstOrDefault();
                        if (memberGrade != null)
                        {
                            m.MemberGrade = memberGrade.Id;
                        }
                        else
                        {
                            errMsg.AppendFormat("第{0}行：会员等级异常!\r\n", index);
                        }
                        // The customer type is matched by exact Data and may stay null.
                        m.Dictionary = DictionaryService.FindList<DictionaryData>("from DictionaryData where DictionaryId=:DTKind and Data=:Name and InRecycleBin=False", new[] { "DTKind", "Name" }, new object[] { DTKind.CustomerType, cells[9] }).FirstOrDefault();
                        // The gender cell must exist in the Gender dictionary, or the import stops
                        // with the messages so far. If it exists but is not exactly one of the two
                        // accepted characters, the line is skipped and the import goes on.
                        var a =DictionaryService.IsExist(cells[10], DTKind.Gender);
                        if (!a)
                        {
                            errMsg.AppendFormat("第{0}行：性别类型异常!", index);
                            return Json(new { success = false, msg = errMsg.ToString() });
                        }
                        else
                        {
                            if (!Regex.IsMatch(cells[10],@"^[女男]$"))
                            {
                                errMsg.AppendFormat("第{0}行：性别类型异常!", index);
                                continue;
                            }
                        }
                        #endregion


                        // Only the fields below reach the batch. Sex resolves to the first Gender
                        // entry whose Data equals the cell, Country is fixed to GB, and province
                        // and city are passed to pad with GD and SZ.
                        batchs.Add(new Million.Models.Customer
                        {
                            Name = cells[0],
                            AliasName = cells[1],
                            RefName =cells[2] ,
                            IsCompany = m.IsCompany.Id,
                            CustomerType = m.Dictionary == null ? (long?)null : m.Dictionary.Id,
                            Sex = dictPhone.Where(t => sex(cells[10],t)).FirstOrDefault().Id,
                            Credentials = cells[11],
                            Phone1 = cells[12],
                            Phone2 = cells[13],
                            Email = cells[14],
                            QQ = cells[15],
                            Country ="GB",
                            Province =pad(cells[17].Trim(),"GD"),
                            City =pad(cells[18].Trim(),"SZ")       
                        });

                        // Every 100 rows the batch is written and a fresh list is started. For
                        // example, 250 data lines give two full writes inside the loop and the
                        // last 50 rows after it.
                        k++;
                        if (k.Equals(100))
                        {
                            RepeatBatch(batchs);
                            k = 0;
                            batchs = new List<Million.Models.Customer>() { };
                        }
                    }
                    // The remaining rows, possibly none, are written after the loop.
                    RepeatBatch(batchs);

                    return Json(new
                    {
                        success = true,
                        msg = errMsg.ToString()
                    });
                }
            };

            // A request without the file field returns FILE as the message.
            return Json(new { success = false, msg = "FILE" });
        }

        /// <summary>
        /// Writes each imported row through Repeat in list order.
        /// </summary>
        private void RepeatBatch(IList<Million.Models.Customer> cusls)
        {
            foreach (var k in cusls)
            {
                Repeat(k);
            }
        }
  
        /// <summary>
        /// Upserts one imported row keyed by Credentials. The first customer with the same
        /// Credentials has its fields overwritten; otherwise a new customer is created with the
        /// current user as creator. Dictionary references are resolved from the stored ids, and the
        /// member grade is looked up by code within the MemberGrade dictionary, staying null when
        /// not found.
        /// </summary>
        private void Repeat(Million.Models.Customer m)
        {
            var customers = new CustomerService().FindList<Customer>("from Customer c where c.Credentials=?",new[] { m.Credentials });

            if (customers != null && customers.Any())
            {
                Customer cus = customers.FirstOrDefault();

                {
                    cus.Name = m.Name;
                    cus.AliasName = m.AliasName;
                    cus.RefName = m.RefName;
                    cus.IsCompany = new DictionaryService().FindBy(c=>c.Id==m.IsCompany);
                    cus.MemberGrade =new DictionaryService().FindBy(d=>d.DictionaryId==DTKind.MemberGrade&&d.Code==m.MemberGrade)?.Id;
                    cus.Dictionary =new DictionaryService().FindBy(e=>e.Id==m.CustomerType);
                    cus.Gender = new DictionaryService().FindBy(f => f.Id == m.Sex);
                    cus.CompanyTel1 = m.Phone1;
                    cus.CompanyTel2 = m.Phone2;
                    cus.Email = m.Email;
                    cus.QQ = m.QQ;
                    cus.Country = m.Country;
                    cus.Province = m.Province;
                    cus.City = m.City;
                    // Update time and editor are restamped on every overwrite, while AddBy and
                    // AddTime keep their earlier values.
                    cus.UpdateTime = DateTime.Now;
                    cus.LastEditer = CurrentUser.Id;
                   
                };
                new CustomerService().SaveOrUpdate(cus);
            }
            else
            {
                var customer = new Customer
                {
                    Name = m.Name,
                    AliasName = m.AliasName,
                    RefName = m.RefName,
                    AddBy = CurrentUser,
                    AddTime = DateTime.Now,
                    LastEditer = CurrentUser.Id,
                    UpdateTime = DateTime.Now,
                    IsCompany = new DictionaryService().FindBy(c => c.Id == m.IsCompany),
                    MemberGrade = new DictionaryService().FindBy(d => d.DictionaryId == DTKind.MemberGrade && d.Code == m.MemberGrade)?.Id,
                    Dictionary = new DictionaryService().FindBy(e => e.Id == m.CustomerType),
                    Gender = new DictionaryService().FindBy(f => f.Id == m.Sex),
                    Credentials = m.Credentials,
                    CompanyTel1 = m.Phone1,
                    CompanyTel2 = m.Phone2,
                    Email = m.Email,
                    QQ = m.QQ,
                    Country = m.Country,
                    Province = m.Province,
                    City = m.City
                };

                CustomerService.Save(customer);
            }
        }
       
        /// <summary>
        /// Compares a gender cell with a dictionary entry's Data using exact, case-sensitive string
        /// equality.
        /// </summary>
        bool sex(string gender, DictionaryData m)
        {
          return gender == m.Data;
        }

        /// <summary>
        /// Builds an .xls file from one page of customers, filtered like the search and scoped by
        /// the session organ, and returns it as a download.
        /// </summary>
        [Transaction(ReadOnly = true)]
        public ActionResult Export(string name,  DateTime? sdate, DateTime? edate, long? did)
        {
            var file = Server.MapPath("/text/import/sales.xls");

            var cu = CurrentUser;
            StringBuilder sb = new StringBuilder();
            sb.Append(" from Customer c where c.InRecycleBin=false");
            var HsqlParams = new List<string>();
            var HsqlValues = new List<System.Object>();

            // pnameWidth starts at 20 characters. The first column width is that value times 256,
            // because sheet column widths are set in 1/256ths of a character.
            int pnameWidth = 20;
            if (name != null)
            {
                sb.Append(" and (c.Name like :name or c.AliasName like :name or c.RefName like :name or c.SpellAll like :name or c.ShortSpell like :name or c.Credentials like :name or c.CompanyTel1 like :name or c.CompanyTel2 like :name or c.Email like :name or c.QQ like :name)");
                HsqlParams.Add("name");
                HsqlValues.Add("%" + name + "%");
            }
            if (did.HasValue)
            {
                sb.Append(" and c.Dictionary=:did");
                HsqlParams.Add("did");
                HsqlValues.Add(did);
            }
            // sdate is the upper bound and edate the lower bound on LastActiveTime, and each is
            // added only when given.
            if (sdate.HasValue)
            {
                sb.Append(" and c.LastActiveTime<=:sdate");
                HsqlParams.Add("sdate");
                HsqlValues.Add(sdate);
            }
            if (edate.HasValue)
            {
                sb.Append(" and c.LastActiveTime>=:edate");
                HsqlParams.Add("edate");
                HsqlValues.Add(edate);
            }
            // All three organ types limit rows to the user's sale unit or to customers active in
            // the last 90 days. City organs also require the user's city, and province organs the
            // user's province. Without an organ in session, no scope is added.
            if (Session[MsSessionsCommon.LOGIN_USER_ORGAN] != null)
            {
                var organ = Session[MsSessionsCommon.LOGIN_USER_ORGAN] as Organ;
                switch (organ.Type)
                {
                    case OrganType.SaleUnit:
                        sb.Append(" and (c.SaleUnitId=:saleUnitId or c.LastActiveTime>=:date)");
                        HsqlParams.Add("saleUnitId");
                        HsqlValues.Add(cu.OrganizationId);
                        HsqlParams.Add("date");
                        HsqlValues.Add(DateTime.Now.AddDays(-90));
                        break;
                    case OrganType.City:// 市级
                        sb.Append(" and (c.SaleUnitId=:saleUnitId or c.LastActiveTime>=:date)");
                        HsqlParams.Add("saleUnitId");
                        HsqlValues.Add(cu.OrganizationId);
                        HsqlParams.Add("date");
                        HsqlValues.Add(DateTime.Now.AddDays(-90));

                        sb.Append(" and c.City=:Citys");
                        HsqlParams.Add("Citys");
                        HsqlValues.Add(cu.Citys);
                        break;
                    case OrganType.Province://省级
                        sb.Append(" and (c.SaleUnitId=:saleUnitId or c.LastActiveTime>=:date)");
                        HsqlParams.Add("saleUnitId");
                        HsqlValues.Add(cu.OrganizationId);
                        HsqlParams.Add("date");
                        HsqlValues.Add(DateTime.Now.AddDays(-90));

                        sb.Append(" and c.Province=:Provinces");
                        HsqlParams.Add("Provinces");
                        HsqlValues.Add(cu.Provinces);
                        break;
                    default:
                        break;
                }
            }
            // select c is prepended because sb begins with from. Paging uses the default request
            // page and is zero-based.
            var query = CustomerService.CurrentSession.CreateQuery("select c" + sb.ToString()).SetParameters(HsqlParams.ToArray(), HsqlValues.ToArray());
            query.SetFirstResult(requestPage().Page * requestPage().PageSize).SetMaxResults(requestPage().PageSize);
            var list = query.List<Customer>().ToList();

            var workbook = new HSSFWorkbook();
            ICellStyle hstyle = null;
            ICellStyle tstyle = null;

            // The lookup lists are loaded once before rendering, so the cell callback resolves ids
            // from memory instead of querying per cell.
            var dicts = new EntityBiz<DictionaryData>().FindAll();
            var users = DictionaryService.Find<User>(w => w.InRecycleBin == false);
            var memberGrades = DictionaryService.Find<MemberGrade>(w => w.InRecycleBin == false);
            var areas = DictionaryService.Find<Area>(w => w.InRecycleBin == false);
            var types = dicts.Where(w => w.DictionaryId == DTKind.CustomerType).Select(w => w.Data).ToArray();
            // dict is the first IsCompany dictionary entry, and its Data is written for every
            // row's IsCompany column.
            var dict = dicts.FirstOrDefault(w => w.DictionaryId == DTKind.IsCompany);

            // The first callback sizes the sheet. The second is called for each cell with its row,
            // column, header name and value.
            var sheet = NPOIKit.ExportObjectToExcel<Customer>(workbook, list, file,
                (sender, e) =>
                {
                    HSSFSheet o = (HSSFSheet)e.Sheet;

                    o.SetColumnWidth(0, pnameWidth * 256);
                    o.DefaultRowHeight = 400;
                    o.DefaultColumnWidth = 10;
                },
                (sender, e) =>
                {
                    var m = (Customer)e.Member;
                    var memberInfo = e.MemberInfo;
                    var head = (string)e.HeadVal;

                    // The header and title styles are created on first use and then shared,
                    // because each CreateCellStyle call adds a new style to the workbook.
                    if (hstyle == null)
                    {
                        hstyle = workbook.CreateCellStyle();
                        hstyle.Alignment = HorizontalAlignment.Center;

                        var hfont = workbook.CreateFont();
                        hfont.Boldweight = (short)FontBoldWeight.Bold;
                        hfont.FontHeightInPoints = 14;
                        hstyle.SetFont(hfont);
                    }
                    if (tstyle == null)
                    {
                        tstyle = workbook.CreateCellStyle();
                        tstyle.WrapText = true;

                        var tfont = workbook.CreateFont();
                        tfont.Boldweight = (short)FontBoldWeight.Bold;
                        tstyle.SetFont(tfont);
                    }
                    // Row 0 gets the header style and row 1 the title style; data starts at row 2.
                    switch (e.RowIndex)
                    {
                        case 0:// 表头
                            e.Cell.CellStyle = hstyle;
                            break;
                        case 1:// 标题
                            e.Cell.CellStyle = tstyle;
                            break;
                        default:
                            var val = (string)e.StrVal;
                            // For columns that hold ids or flags, the resolved text goes into a
                            // new cell one column to the right and Handled is set. The break then
                            // skips the generic value writing below for that cell.
                            if (head.Equals("IsCompany"))
                            {
                                var cell = e.Cell.Sheet.GetRow(e.RowIndex).CreateCell(e.ColIndex + 1);
                                cell.SetCellValue(dict == null ? "" : dict.Data);

                                e.Handled = true;
                                break;
                            }
                            else if (head.Equals("LevelId"))
                            {
                                var cell = e.Cell.Sheet.GetRow(e.RowIndex).CreateCell(e.ColIndex + 1);
                                // memberGrades, dicts and users are searched for an Id equal to
                                // the raw cell value; with no match, the new cell is left empty.
                                var f = memberGrades.Find(d => d.Id.Equals(e.Val));
                                cell.SetCellValue(f == null ? "" : f.Name);

                                e.Handled = true;
                                break;
                            }
                            else if (head.Equals("Dictionary"))
                            {

                                var cell = e.Cell.Sheet.GetRow(e.RowIndex).CreateCell(e.ColIndex + 1);
                                var d = dicts.Find(x => x.Id.Equals(e.Val));
                                cell.SetCellValue(d == null ? "" : d.Data);

                                e.Handled = true;
                                break;
                            }
                            else if (head.Equals("IsDealed"))
                            {

                                var cell = e.Cell.Sheet.GetRow(e.RowIndex).CreateCell(e.ColIndex + 1);
                                cell.SetCellValue(val);

                                e.Handled = true;
                                break;
                            }
                            else if (head.Equals("CreateUser") || head.Equals("UpdateUser"))
                            {
                                var cell = e.Cell.Sheet.GetRow(e.RowIndex).CreateCell(e.ColIndex + 1);
                                var u = users.Find(x => x.Id.Equals(e.Val));
                                cell.SetCellValue(u == null ? "" : u.FullName);

                                e.Handled = true;
                                break;
                            }

                            // A value of "0" is shown as an empty cell.
                            e.Cell.SetCellValue(val == "0" ? "" : val);//空白格

                            var valueCell = e.Cell;
                            // minWb may widen pnameWidth and rewrite the cell with a typed value.
                            minWb(ref valueCell, ref val, m, ref pnameWidth, memberInfo);
                            break;
                    }
                }
                );
            var g = sheet.SetActive(new SetActiveArgs { Cols = new[] { 0 } });
            // 将文件发送给一个流  
            MemoryStream ms = new MemoryStream();
            // The workbook is written to memory, and its bytes are returned as an Excel download
            // named 客户.xls.
            workbook.Write(ms);
            return File(ms.ToArray(), "application/vnd.ms-excel", "客户.xls");
        }

        /// <summary>
        /// Tracks the longest value in pnameWidth. For numeric cells only, it replaces the text
        /// with a typed value: a parseable date with a yyyy-m-d format, else a number, else a bool
        /// or enum taken from the property type. Cells of other types get the text as it is.
        /// </summary>
        public void minWb(ref NPOI.SS.UserModel.ICell cell, ref string val, Customer m,ref int pnameWidth, PropertyInfo memberInfo)
        {
            if (val.Length > pnameWidth) pnameWidth = val.Length;
            switch (cell.CellType)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    #region numeric
                    DateTime dateV;
                    double doubV;
                    if (DateTime.TryParse(val, out dateV))
                    {
                        // The format is set on the cell's existing style object, so other cells
                        // sharing that style show the same format.
                        HSSFCellStyle cellStyle = (HSSFCellStyle)cell.CellStyle;
                        HSSFDataFormat format = (HSSFDataFormat)cell.Sheet.Workbook.CreateDataFormat();
                        cellStyle.DataFormat = format.GetFormat("yyyy-m-d");
                        cell.SetCellValue(dateV);
                    }
                    else if (double.TryParse(val, out doubV))
                    {
                        cell.SetCellValue(doubV);
                    }
                    else
                    {
                        if (memberInfo.PropertyType == typeof(bool))
                        {
                            cell.SetCellValue(val == "True" ? true : false);
                        }
                        else if (memberInfo.PropertyType == typeof(Enum))
                        {
                            cell.SetCellValue("" + (int)Enum.Parse(memberInfo.PropertyType, m.ToString()));
                        }
                    }
                    #endregion
                    break;

                default:
                    cell.SetCellValue(val);
                    break;
            }
        }
        /// <summary>
        /// 转移客户联系人及商机至新客户
        /// </summary>
        public JsonResult MoveKins(long ccid, long ncid)
        {
            // i sums the rows changed by both updates, and status is true when any row moved; for
            // example, 0 contacts and 2 opportunities give 2.
            int i = -1;
            i = CustomerService.OperateBySQL(string.Format("update CustomerKins set Customer={0} where Customer={1}", ncid, ccid))
                + CustomerService.OperateBySQL(string.Format("update BusinessOpportunity set Customer={0} where Customer={1}", ncid, ccid));

            return Json(new { success = true, status = i > 0 ? true : false });
        }

        /// <summary>
        /// 转移客户零售库存至新客户
        /// </summary>
        public JsonResult MoveRStock(long ccid, long ncid)
        {
            // Only unsold stock outside the recycle bin moves. Each row is reassigned to ncid and
            // updated one at a time.
            var q = CustomerService.CurrentSession.CreateQuery("from RStock where Customer=:ccid and InRecycleBin=:b and IsSelled=:bb")
                .SetParameter("ccid", ccid)
                .SetParameter("b", false)
                .SetParameter("bb", false);
            var list = q.List<RStock>();
            foreach (var s in list)
            {
                s.Customer = DataFacade.GetById<Customer>(ncid);
                CustomerService.Update(s);
            }

            // status is true when at least one stock row was found and moved.
            return Json(new { success = true, status = list.Count > 0 ? true : false });
        }
        #region 销售保护
        /// <summary>
        /// 该客户的销售保护者 销售保护剩余
        /// </summary>
        public JsonResult GetPAUser(string cid)
        {
            // cid must parse as a 64-bit integer; Int64.Parse throws a FormatException otherwise.
            var c = CustomerService.Find(Int64.Parse(cid));

            var u = c.ProtectUser;
            // Without a protector, the name shows as "-" and uid as 0.
            var isnull = u == null;
            var utext = isnull ? "-" : u.FullName;

            // Both remaining-time values come from Kit.RemainDays overloads. The first passes null
            // for the protect time when no protector is set and treats a null IsRetail as false.
            var s = Kit.RemainDays(isnull ? null : c.AddProtect(), c.IsRetail == null ? false : (bool)c.IsRetail);
            var stext = Kit.RemainDays(c.AddProtect, c.IsRetail, c.IsDealed);

            var uid = u == null ? 0 : u.Id;

            return Json(new { uid = uid, u = utext, score = s, stext = stext });
        }
        /// <summary>
        /// 客户的销售保护详情
        /// </summary>
        [Transaction(ReadOnly = true)]
        public JsonResult PrptDetail(long cid)
        {
            // Returns every protection record of the customer that is outside the recycle bin.
            // Start and end times are formatted as text, and users are given by full name or "-".
            var q = CustomerService.CurrentSession.Query<PrptHis>().Where(p => p.InRecycleBin == false && p.Customer.Id == cid);

            var objs = q.ToList();

            return Json(new
            {
                success = true,
                rows = objs.Select(p => new
                {
                    p.Id,
                    STime = p.SPTime.ToString("yyyy-MM-dd hh:mm:ss"),
                    SU = p.SPUser == null ? "-" : p.SPUser.FullName,
                    ETime = p.EPTime.ToString("yyyy-MM-dd hh:mm:ss"),
                    EU = p.EPUser == null ? "-" : p.EPUser.FullName,
                    p.SExpireTime,
                    p.EExpireTime
                })
            });
        }
        #endregion
    }
}
