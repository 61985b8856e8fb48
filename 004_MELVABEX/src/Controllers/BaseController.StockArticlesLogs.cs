/*
 * Recomputes a product's stock count, cost total and unit cost from its storage totals, guards two
 * fixed article category names, and writes per-request monitoring log lines. Timing relies on
 * shared per-request state: SaveBegin stores a start time under the "BeginTime" key in
 * HttpContext.Items, and SaveSystemLoggDate reads it, logs through SaveSystemLog, then removes it.
 * So SaveBegin must run earlier in the same request for a real duration to be logged.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Utility;
using System.Reflection;
using System.Web;
using System.Configuration;

using System.Diagnostics;
using Newtonsoft.Json;
using System.Net.Http;


using System.Net.Http.Formatting;

using FileAttribute = MELVABEX.Models.Entity.FileAttribute;

namespace MELVABEX.Controllers
{
    public partial class BaseController : System.Web.Mvc.Controller
    {

        #region 产品库存

        /// <summary>
        /// 总库存数更新
        /// </summary>
        /// <param name="m"></param>
        public void ProductStock(Product m)
        {
            Stopwatch 计时器 = Stopwatch.StartNew();
            // Logging is sampled: a value in 0–999 is drawn, so a setting of 50 logs about 5% of
            // calls. Int32.Parse throws if the setting is missing or not a number.
            if (new Random().Next(0, 1000) < Int32.Parse(ConfigurationManager.AppSettings["系统监控测试概率"]))
            {
                log.Info("实现类：【" + MethodBase.GetCurrentMethod().ReflectedType.FullName + "】方法名：【" + MethodBase.GetCurrentMethod().Name + "】监控监测统计,参数:产品ID：" + m.Id +        ",花费时间：【" + ((float.Parse(计时器.ElapsedTicks.ToString()) / 10000)).ToString("#0.00") + "毫秒】");
            }

            // All storage total rows for the product are loaded and summed, so stock held in
            // several places adds up to one product total.
            var slist = MELVABEX.Utils.MELVABEXAppContext.GetIRepository().Queryable<StorageTotal>().Where(d => d.ProductId == m.Id).ToList();

            var nowStock = slist.Sum(d => d.Inventory);
            var costMony = slist.Sum(d => d.CostMony);
            // A zero stock gives a unit cost of 0 instead of a division error. For example,
            // inventories 4 and 6 with costs 30 and 70 give 100 / 10 = 10.
            var costPrive = nowStock == 0 ? 0 : costMony / nowStock;



            m.CurrentStockNum = nowStock;

            m.CostPrice = costPrive;
            m.CostMoney = costMony;





            MELVABEX.Utils.MELVABEXAppContext.GetIRepository().Update(m);


        }

        #endregion

        #region 文章

        /// <summary>
        /// 检测栏目ismsgtype是否为true,只能有一个为true
        /// </summary>
        /// <param name="m"></param>
        public void CheckArticlesType(ArticlesType m)
        {
        #region 逻辑代码.
            var li = new List<string>
           {
               "推广文章",
               "常见问题"
           };

            // Names on this list keep their flag; every other category has IsInner cleared.
            if (li.IndexOf(m.Name) != -1)
            {
                return;
            }
            // The category is saved only when the flag actually changes, so unchanged categories
            // cause no write.
            if (m.IsInner)
            {
                m.IsInner = false;
                MELVABEX.Utils.MELVABEXAppContext.GetIRepository().Update(m);
            }
        }

        #endregion

        /// <summary>
        /// 检测栏目是否可删除
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool CanDeleteArticlesType(string item)
        {

            var li = new List<string>
           {
               "推广文章",
               "常见问题"
           };
            // Matching is exact and case-sensitive; a null name matches nothing, so it is reported
            // as deletable.
            if (li.Exists(a => a.Equals(item)))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region 系统监控

         public void SaveBegin()
        {
            var begindate = DateTime.Now;
            // Items lives only for the current request, so the start time cannot leak into other
            // requests.
            System.Web.HttpContext.Current.Items["BeginTime"] = begindate;
        }
         /// <summary>
         /// 系统监控方法
         /// </summary>
         /// <param name="target"></param>
         /// <param name="res"></param>
         /// <param name="headers"></param>
         public void SaveSystemLoggDate(object[] target, object  res, NameValueCollection headers,long status,string urlpath,string methodName)
         {
                         var endTime = DateTime.Now;
                        // The start time is kept per request. If SaveBegin has not stored one, the
                        // end time is used and the duration is zero.
                        var beginData = System.Web.HttpContext.Current.Items["BeginTime"];
                        var beginDate = beginData is DateTime ? (DateTime)beginData : endTime;
                        // Only the first argument is serialized, and both it and the response are
                        // cut to 1024 characters; the headers are logged at full length.
                        SaveSystemLog(
                        beginDate,
                        target != null && target.Length > 0 ? CutLength(JsonConvert.SerializeObject(target[0]), 1024) : "",
                        JsonConvert.SerializeObject(headers),
                        status,
                        urlpath,
                        methodName,
                        (int)(endTime - beginDate).TotalMilliseconds,
                        res != null ? CutLength(JsonConvert.SerializeObject(res), 1024) : ""
                        );

                        // Removing the key means a second call in the same request without
                        // SaveBegin logs a zero duration instead of reusing the old start time.
                        System.Web.HttpContext.Current.Items.Remove("BeginTime");
         }

         private static string CutLength(string value, int length)
         {
             // Null or short strings come back unchanged; longer ones are cut to the first length
             // UTF-16 characters.
             if (value == null || value.Length <= length)
             {
                 return value;
             }
             return value.Substring(0, length);
         }
           
        

          /// <summary>
         /// 系统监控方法
         /// </summary>
         public void SaveSystemLog(DateTime beginTime, string reqData, string reqHeader,long reqStatus, string reqPath, string reqName, int processTime, string resData)
         {
             // string.Join writes null values as empty text, so every field keeps its place in the
             // pipe-separated line.
             log.Info(string.Join(" | ", beginTime, reqData, reqHeader, reqStatus, reqPath, reqName, processTime, resData));            
         }
      
               

        #endregion
              

    }
}
