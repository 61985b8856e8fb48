/*
 * Serves purchase enquiry records as JSON and issues daily bill numbers. Both enquiry actions
 * start from a permission-scoped query over enquiries that are not in the recycle bin. The list
 * action narrows that query by keyword and date range and then pages it, while the single lookup
 * matches one id. GetModelTypeID asks GetBillNo for the next number for today and a type name,
 * formats it into a prefixed, date-stamped code and saves it. That saved row becomes the baseline
 * the next call counts up from.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using Spring.Data.NHibernate;
using System;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 采购询价列表
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看采购询价列表")]
        public ActionResult PurchaseEnquiryList(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? dateTimes, string begindate, string enddate, int pageSize = 20, int pageIndex = 1)
        {
            var query = factory.Create<PurchaseEnquirys>(true, new DataAuthAdapterMetaData(5051000, OperateCodes.Query));
            query = query.Where(n => n.InRecycleBin == false);
            if (!string.IsNullOrEmpty(keyword))
            {
                // A row is kept when either the supplier name or the enquiry batch contains the
                // keyword.
                query = query.Where(m => m.SupplyName.Contains(keyword) || m.EnquiryBatch.Contains(keyword));                
            }

            int toMonth = DateTime.Now.Month;//本月 
            int toYear = DateTime.Now.Year;
            // AddMonths(-1) also moves the year back, so in January yestMonth is 12 and yestYear
            // is the previous year.
            int yestMonth = DateTime.Now.AddMonths(-1).Month;//上月   
            int yestYear = DateTime.Now.AddMonths(-1).Year;
            if (dateTimes != null)
            {
                DateTime begin = DateTime.Now;
                DateTime end = DateTime.Now;
                switch (dateTimes)
                {
                    case 0://本月
                        query = query.Where(n => n.EnquiryTime.Value.Year == toYear && n.EnquiryTime.Value.Month == toMonth);
                        break;
                    case 1://上月
                        query = query.Where(n => n.EnquiryTime.Value.Year == yestYear && n.EnquiryTime.Value.Month == yestMonth);
                        break;
                    case 2://自定义
                        // An empty or unparseable begindate just skips the lower bound instead of
                        // failing the request.
                        if (DateTime.TryParse(begindate, out begin))
                        {
                            query = query.Where(n => n.EnquiryTime >= begin);
                        }
                        // Appending 23:59:59 makes the end date cover its whole day; a bare date
                        // would parse to midnight and leave out that day's enquiries.
                        if (!string.IsNullOrEmpty(enddate) && DateTime.TryParse(enddate + " 23:59:59", out end))
                        {
                            query = query.Where(n => n.EnquiryTime <= end);
                        }
                        break;
                }
            }

            IPagers<PurchaseEnquirys> pagers = query.ToPagers<PurchaseEnquirys>(pageIndex, pageSize);
            return ToJson(true, "", "获取客户列表成功", pagers, r =>
            {
            });
        }

        /// <summary>
        /// 查看采购询价单
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购询价单")]
        public ActionResult GetPurchaseEnquiry(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            var query = factory.Create<PurchaseEnquirys>(true, new DataAuthAdapterMetaData(5051000, OperateCodes.Query));
            // The JSON carries null when the id does not exist, is in the recycle bin or is
            // outside the caller's data scope.
            var plans = query.Where(n => n.InRecycleBin == false && n.Id == id).FirstOrDefault();
            return ToJson(true, "", "获取客户列表成功", plans, r =>
            {
                r.ackExtObj = new PageSet();
            });
        }

        /// <summary>
        /// 获取单号(单据按日生成)
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="name">单号头</param>
        /// <returns></returns>
        [SysLogFilter("获取单号")]
        public ActionResult GetModelTypeID(ICBCRMQueryFactory factory, MemberShip memberShip, string name,string typeName)
        {
            ModelTypeID model = new ModelTypeID();
            model.Number = GetBillNo(factory, name, typeName);
            // For example, prefix CG and number 7 give CG, then eight date digits, then 0007;
            // numbers past 9999 grow beyond four digits.
            model.TypeNo = name + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + model.Number.ToString("0000");//名称+当前时间年月日的时间戳+4位编号(1,2,3....n)
            model.AddTime = DateTime.Now;
            model.ModelName = typeName;
            // Saving and committing here is what lets the next GetBillNo call for today see this
            // number and return one higher.
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            return ToJson(true, (string)model.TypeNo, "获取单号成功");
        }

        /// <summary>
        /// 获取当日未被使用的最大单号
        /// </summary>
        /// <param name="letter">单号的头字母</param>
        /// <returns></returns>
        public int GetBillNo(ICBCRMQueryFactory factory, string letter,string typeName)
        {
            ModelTypeID model = null;
            string headTimestamp;//单号头（包括名称+当前时间年月日的时间戳）
            int number;//单据编号
            string temstr;//字符串
            // time and time1 bound today from midnight to 23:59:59, so numbering restarts at 1
            // each day for each typeName.
            DateTime time = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
            DateTime time1 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59");
            var query = factory.Create<ModelTypeID>(false);
            // Descending TypeNo is a string order; it still finds the highest number because
            // four-digit padding under a shared prefix keeps 0010 after 0009.
            model = query.Where(n => n.ModelName == typeName && n.AddTime >= time && n.AddTime <= time1).OrderByDescending(x => x.TypeNo).FirstOrDefault();
            headTimestamp = letter + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");//按年月日生成名称
            number = 1;
            //当日还没有数据
            if (model == null)
            {
                return number;
            }
            temstr = model.TypeNo.ToString();
            if (string.IsNullOrEmpty(temstr))
            {
                // An empty stored code yields 0, which GetModelTypeID would format as 0000.
                return 0;
            }
            // Removing the prefix leaves the numeric tail, so a stored tail of 0007 gives 8. If
            // the latest row for this typeName used a different letter, that letter stays in the
            // tail, parsing fails and 0 is returned.
            if (int.TryParse(temstr.Replace(headTimestamp, ""), out number))
            {
                number += 1;//如果已经存在当日的数据
            }
            else {
                return 0;
            }         
            return number;
        }
    }
}
