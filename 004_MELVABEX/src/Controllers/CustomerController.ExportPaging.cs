/*
 * Counts the customers matched by an HQL query, loads one page of them, and returns that page as
 * JSON with paging figures so the client can request each export chunk in turn. The dictionary,
 * user, member-grade and area lookup lists are also loaded and handed to the row builder. With no
 * valid paging given, all rows come back when the count fits one 10000-row chunk, otherwise only
 * the first chunk and the number of chunks needed. Explicit paging returns the requested page and
 * a chunk count based on that page size. Any exception is logged and returned as a failure result.
 */
using MELVABEX.Utils;
using NHibernate.Transform;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using System.Dynamic;
using System.IO;
using System.Web;
using NPOI.XSSF.UserModel;
using MELVABEX.Utility;
using Spring.Data.NHibernate.Support;
using NPOI.HPSF;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        private ActionResult customerQueryToExcel2(ICBCRMQueryFactory factory, MemberShip memberShip, string hql, Dictionary<string, object> parameters, int? pageIndex = null, int? pageSize = null)
        {
            List<Customer> items = new List<Customer>();
            // The count query is built by prefixing the caller's HQL, so that HQL has to begin at
            // its from clause with no select of its own.
            string hql2 = " select count(*) " + hql;
            hql += "  ";//查询
            object count = factory.NRepository.Find<object>(hql2, parameters).FirstOrDefault();
            int totalCount = Convert.ToInt32(count);
            // Every row of each lookup table is loaded once per call and passed together, as one
            // anonymous object, to the row builder.
            var dictionaryDataList = factory.Query<DictionaryData>().ToList();
            var userList = factory.Query<User>().ToList();
            var memberGradeList = factory.Query<MemberGrade>().ToList();
            var areaList = factory.Query<Area>().ToList();
            dynamic ex_list = new
            {
                dictionaryDatalist1 = dictionaryDataList,
                userlist1 = userList,
                membergradelist1 = memberGradeList,
                areaList1 = areaList
            };
            try
            {
                int exportNum = 10000;//最大导出条数
                int pagenum = 1;//总生成文件数量


                MemoryStream ms = new MemoryStream();
                long adminuserId = memberShip.Current.Id;
                // Only a positive pageIndex together with a positive pageSize skips this branch. A
                // missing or non-positive index, or a non-positive size, falls back to 10000-row
                // chunks.
                if (pageIndex == null || pageIndex <= 0 || pageSize <= 0)
                {
                    if (totalCount <= exportNum)
                    {
                        pageIndex = 1;
                        pageSize = exportNum;
                        items = factory.NRepository.Find<Customer>(hql, parameters).ToList();

                        // Here the whole result set is sent at once, so the page index and size go
                        // to the row builder as zero.
                        var obj1 = this.HqlCustomeranAllResult(items, totalCount, 0, 0, adminuserId, ex_list);
                        var result1 = ToJson(true, "操作成功！", "操作失败！", new
                        {
                            rows = obj1,
                            pageIndex = pageIndex,
                            pageSize = pageSize,
                            pagenum = pagenum,
                            totalCount = totalCount
                        });
                        return result1;
                    }
                    else
                    {

                        pageIndex = 1;
                        pageSize = exportNum;
                        // This is ceiling division. For 25000 matches, 25000 / 10000 is 2, and the
                        // remainder of 5000 adds a third chunk, so pagenum is 3.
                        pagenum = totalCount / exportNum;
                        if (totalCount % exportNum != 0)
                        {
                            pagenum = pagenum + 1;
                        }
                        // Only the first chunk is returned. The reported pagenum tells the client
                        // how many requests it needs in all.
                        items = factory.NRepository.Find<Customer>(hql, parameters, pageIndex, exportNum).ToList();

                        var obj1 = this.HqlCustomeranAllResult(items, totalCount, pageIndex.Value, exportNum, adminuserId, ex_list);
                        var result1 = ToJson(true, "操作成功！", "操作失败！", new
                        {
                            rows = obj1,
                            pageIndex = pageIndex,
                            pageSize = pageSize,
                            pagenum = pagenum,
                            totalCount = totalCount
                        });
                        return result1;
                    }
                }
                else
                {
                    // This is the same ceiling division using the caller's page size. For example,
                    // 45 matches at 20 per page give 3.
                    pagenum = totalCount / pageSize.Value;//文件数量
                    if (totalCount % pageSize.Value != 0)
                    {
                        pagenum = pagenum + 1;
                    }
                    items = factory.NRepository.Find<Customer>(hql, parameters, pageIndex, pageSize).ToList();

                    var obj1 = this.HqlCustomeranAllResult(items, totalCount, pageIndex.Value, pageSize.Value, adminuserId, ex_list);
                    var result1 = ToJson(true, "操作成功！", "操作失败！", new
                    {
                        rows = obj1,
                        pageIndex = pageIndex,
                        pageSize = pageSize,
                        pagenum = pagenum,
                        totalCount = totalCount
                    });
                    return result1;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, and its message is passed to ToJson for the
                // failure result.
                MELVABEX.Utils.MELVABEXAppContext.log.Error(ex.Message, ex);
                return ToJson(false, ex.Message, "操作失败！");
            }
        }
    }
}
