/*
 * Adds or updates, loads and soft-deletes ledger entries, working on the AccountBook model bound
 * from the request. A transfer entry stores its paired entry's id as the second comma-separated
 * field of Remark. The detail and delete actions both read that field: detail loads the paired
 * entry's account and amount, and delete marks the paired entry as deleted too. Deletion calls the
 * business rollback before flagging the entry as in the recycle bin.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {

        #region 账目管理

        
        [SysLogFilter("编辑收支记账")]
        [HttpPost]
        public ActionResult AccountEdit(ICBCRMQueryFactory factory, AccountBook model,long id, MemberShip memberShip)
        {
            // The permission check runs only when id <= 0, which means adding; updates with a
            // positive id skip it.
            if (id <= 0 && !memberShip.HasAuthorize(7020002))
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg);
            try
            {
                // The current user id is set before either branch, so both the add and update
                // calls receive it.
                model.currUserId = memberShip.Current.Id;
                
                if (id > 0)
                {
                    model.UpdateCustomerInfo(model.CustomId);
                    Business.AccountBook.UpdateAccountBook(factory, model);
                }
                else
                {
                    model.UpdateCustomerInfo(model.CustomId);
                    Business.AccountBook.AddAccountBook(factory, model);
                }
                return ToJson(true, "操作成功!");
            }
            catch (Exception exp)
            {
                // Any exception from the business calls is turned into a failed JSON result
                // carrying its message.
                return ToJson(false, exp.Message);
            }

        }


        [SysLogFilter("查看收支记账详情")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountDetail(ICBCRMQueryFactory factory, AccountBook model,long id)
        {
            String[] con;
            if (model.IsTransfer == 1)
            {
                // For example, a Remark of "x,42" loads entry 42, and that entry's account and
                // amount are copied onto the model.
                con = model.Remark.Split(',');
                if (con != null && con.Length > 1)
                {
                    long aid = long.Parse(con[1]);
                    var account = factory.Create<AccountBook>().Where(c => c.Id == aid).FirstOrDefault();
                    if (account != null)
                    {
                        model.TransferAccountId = account.AccountId;
                        model.TransferAmount = account.Amount;
                    }
                }
            }

            model.BefoceAmount = model.Amount;

            // AddRange appends, so each list keeps any items already bound on the model and adds
            // the records matched by id.
            model.contracts.AddRange(factory.Create<Contract>().Where(c => c.Id == model.Contract).ToList());

            model.assets.AddRange(factory.Create<Assets>().Where(c => c.Id == model.AccountId).ToList());

            model.receipt.AddRange(factory.Create<ReceiptsBill>().Where(c => c.Id == model.ReceiptBill).ToList());

            model.bills.AddRange(factory.Create<Bill>().Where(c => c.Id == model.Bill).ToList());

            model.dicts.AddRange(factory.Create<DictionaryData>().Where(c => c.DictionaryId == 100110L || c.DictionaryId == 100057L).ToList());
                     
            return ToJson(true, "", "", model, (u)=>
            {
            });
        }

        [SysLogFilter("删除收支记账")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountDel(ICBCRMQueryFactory factory, AccountBook model, long id)
        {            
            // Success is returned whenever delAccountBook finishes; its exceptions are not caught
            // here.
            delAccountBook(factory, model);

            return ToJson(true, "删除成功!");
        }

        private void delAccountBook(ICBCRMQueryFactory factory, AccountBook model)
        {
            // The rollback runs before the entry is flagged and saved.
            Business.AccountBook.RollBack(factory, model);
            model.InRecycleBin = true;
            factory.Repository.Update(model);
            factory.Repository.SubmitChange();

            String[] con;
            if (model.IsTransfer == 1 && !string.IsNullOrEmpty(model.Remark))
            {
                con = model.Remark.Split(',');
                // When Remark has no second field, outId is 0, and the lookup below searches for
                // id 0.
                long outId = con.Length > 1 ? long.Parse(con[1]) : 0L;
                var outObj = factory.Query<AccountBook>().Where(c => c.Id == outId).FirstOrDefault();
                if (outObj != null)
                {
                    // The paired entry is only flagged and saved in its own submit; no rollback is
                    // called for it.
                    outObj.InRecycleBin = true;
                    factory.Repository.Update(outObj);
                    factory.Repository.SubmitChange();
                }
            }
        }
        #endregion

    }
}
