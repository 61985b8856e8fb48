/*
 * Handles three contract actions for the marketing controller: deleting a contract once the caller
 * holds permission 2020604 and no live stock bill refers to it, returning ten contract
 * dictionaries grouped into named lists, and producing a contract code from a sequence. Each
 * action answers through ToJson with a success flag, a message and, where present, a data object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.IO.Compression;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Dynamic;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场营销控制器
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 删除合同订单    orderedit
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除合同订单")]
        [IgnoreValidateFilter]
        public ActionResult ContractDel(ICBCRMQueryFactory factory, Contract model, MemberShip curr, long id)
        {
            // Without this permission every delete step is skipped and the method reports false
            // with the failure message.
            bool result = curr.HasAuthorize(2020604);

            if (result)
            {
                #region 库存管理 已关联删除判断
                var obj = new { id = model.Id };
                // Counts stock in/out bills whose FromId equals the contract's Id, whose Type is
                // "Contract" and that are not in the recycle bin, so bills already recycled do not
                // block deletion; the lookup uses model.Id, not the id argument.
                var q = factory.Create<StorageOutAndInBill>().Where(i => i.FromId == obj.id && i.Type == "Contract" && i.InRecycleBin == false).Count();
                // Any such bill stops the delete before anything is changed.
                if (q > 0)
                {
                    return ToJson(false, "已出入库，不可删除", "");
                }
                #endregion

                // Recycling, the contract count update and the customer sign refresh run only after
                // the permission and stock checks pass, in this order.
                Delete(model, true);
                UpdateWithModel(model);
                updateContractCount(factory, model, true);
                model.CustomerSignUpdateBySql(null);
            }
            // A false result here comes only from the permission check, since a blocking stock
            // bill returns earlier with its own message.
            return ToJson(result, result ? "删除成功" : "删除失败", "");
        }

        /// <summary>
        /// 获取合同字典
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult GetContractDictionary(ICBCRMQueryFactory factory)
        {
            // Each id added here must also get a named list below, and a list whose id is missing
            // here stays empty.
            List<long> types = new List<long>();
            types.Add(100055);

            types.Add(100017);
            types.Add(100064);      // 增开物品数量原因
            types.Add(100066);      // 合同性质
            types.Add(100065);      // 项目分类
            types.Add(100067);      // 面积单位
            types.Add(100068);      // 合同发票类型
            types.Add(100056);      // 付款方式
            types.Add(100057);      // 付款节点
            types.Add(100058);      // 付款表现形式
            // Loads every dictionary once and flattens them into one list, which the tree then
            // splits by DictionaryId.
            var dicList = types.SelectMany(t => GetDictionaryList(t, factory, true)).ToList();
            var tree = new
            {
                contractTypeList = dicList.Where(m => m.DictionaryId == 100055).ToList(),
                contractCountTypeList = dicList.Where(m => m.DictionaryId == 100017).ToList(),
                addContractCountReasonTypeList = dicList.Where(m => m.DictionaryId == 100064).ToList(),
                contractSubjectList = dicList.Where(m => m.DictionaryId == 100066).ToList(),
                projectClassList = dicList.Where(m => m.DictionaryId == 100065).ToList(),
                areaAmountUnitTypeList = dicList.Where(m => m.DictionaryId == 100067).ToList(),
                invoiceTyepList = dicList.Where(m => m.DictionaryId == 100068).ToList(),
                payWayList = dicList.Where(m => m.DictionaryId == 100056).ToList(),
                payTimeList = dicList.Where(m => m.DictionaryId == 100057).ToList(),
                payResultList = dicList.Where(m => m.DictionaryId == 100058).ToList(),
            };

            return ToJson(true, "", "", tree);
        }

        /// <summary>
        /// 获取合同自动完成编号
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult GetContractAutoCode(ICBCRMQueryFactory factory, MemberShip memberShip, ISeqGenerator seq, string prdfix)
        {
            // The code is the fixed CD prefix followed by the next sequence value, so a value of
            // 1024 gives CD1024.
            string prefix = "CD";
            var result = prefix + seq.Generator();
            return ToJson(true, "", "", new { code = result });
        }
    }
}
