/*
 * Records transfers between asset accounts as pairs of account-book entries and keeps the
 * accounts' balances in step. TransferAdd writes an incoming entry for the target account and an
 * outgoing entry for the source account, and changes each Assets balance by the amount. It then
 * stores each entry's own Id followed by its partner's Id in Remark. TransferEdit reads that
 * Remark to find the partner entry, copies the new amount and accounts onto it, and shifts both
 * balances by the difference between the new amount and BefoceAmount.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using System.Web.Routing;
using MELVABEX.Models;
using MELVABEX.Utils;
using System.IO;
using Ionic.Zip;
using System.Data;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        /// <summary>
        ///  转账新增
        /// </summary>
        /// <returns></returns>

        [HttpPost]
        [SysLogFilter("新增转账")]
        public ActionResult TransferAdd(ICBCRMQueryFactory factory, AccountBook modelIn)
        {
            // The next number is one past the highest No in the book, or 1 when the book is empty
            // or the top No is null. For example, a top No of 41 gives 42 to the incoming entry
            // and 43 to the outgoing one.
            int no = 1;
            AccountBook accountBook = factory.Create<AccountBook>().OrderByDescending(m => m.No).FirstOrDefault();
            if (accountBook != null)
            {
                var val = accountBook.No;
                if (val != null)
                {
                    no = val.Value + 1;
                }
            }

            // The incoming entry mirrors modelIn with the source and target accounts swapped, so
            // it is booked against the receiving account.
            AccountBook modelOut = new AccountBook();
            modelOut.No = no;
            modelOut.AccountId = modelIn.TargetAccountId;
            modelOut.AccountName = modelIn.TargetAccountName;
            modelOut.Summary = "转账存入";
            modelOut.IsTransfer = 1;
            modelOut.ProjectId = 0;
            modelOut.Status = null;
            modelOut.BookDate = modelIn.BookDate;
            modelOut.TargetAccountId = modelIn.AccountId;
            modelOut.Amount = modelIn.Amount;
            modelOut.TargetAccountName = modelIn.AccountName;
            modelOut.AddTime = modelIn.AddTime;
            modelOut.ReceiptDate = modelIn.AddTime;
            factory.Repository.Save(modelOut, null, "");

            // Credits the receiving account; if no Assets row matches, the entry is still saved
            // but no balance changes.
            Assets inAccount = factory.Create<Assets>().Where(m => m.Id == modelOut.AccountId).FirstOrDefault();
            if (inAccount != null)
            {
                inAccount.Balance += modelOut.Amount;
                factory.Repository.Update(inAccount);
            }
            // Commits the incoming side before the outgoing entry is saved.
            factory.Repository.SubmitChange();

            modelIn.Summary = "转账转出";
            modelIn.No = no + 1;
            modelIn.IsTransfer = 1;
            modelIn.ProjectId = 0;
            modelIn.Status = null;
            factory.Repository.Save(modelIn, null, "");

            // Debits the source account by the same amount.
            var outAccount = factory.Create<Assets>().Where(m => m.Id == modelIn.AccountId).FirstOrDefault();
            if (outAccount != null)
            {
                outAccount.Balance -= modelIn.Amount;
                factory.Repository.Update(outAccount);
            }
            factory.Repository.SubmitChange();

            // Each Remark links the pair as own Id then partner Id, for example "15,16" and
            // "16,15"; TransferEdit reads the second value.
            modelOut.Remark = string.Format("{0},{1}", modelOut.Id, modelIn.Id);
            factory.Repository.Update(modelOut);
            modelIn.Remark = string.Format("{0},{1}", modelIn.Id, modelOut.Id);
            factory.Repository.Update(modelIn);
            factory.Repository.SubmitChange();
            return ToJson(true, "转账成功", "操作成功");
        }
        /// <summary>
        /// 转账编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑转账")]
        public ActionResult TransferEdit(ICBCRMQueryFactory factory, AccountBook modelIn)
        {
            decimal? amount = null;
            string[] remarkarr = { };
            decimal? remaining = null;
            if (modelIn.Amount != null && modelIn.BefoceAmount != null)
            {
                // The balance change is the edit's difference, for example 300 new minus 200
                // before gives 100; it stays null when either amount is null.
                remaining = modelIn.Amount.Value - modelIn.BefoceAmount.Value;  //转账的余额
            }
            amount = remaining;

            // With no Remark there is no partner to find, so success is returned without saving
            // anything.
            if (string.IsNullOrWhiteSpace(modelIn.Remark))
            {
                return ToJson(true, "转账成功", "操作成功");
            }

            remarkarr = modelIn.Remark.Split(',');
            // The second Remark value is the partner entry's Id.
            var aid = remarkarr.Length > 0 ? Convert.ToInt64(remarkarr[1]) : 0;
            var modelOut = factory.Create<AccountBook>().Where(m => m.Id == aid).FirstOrDefault();
            if (modelOut != null)
            {
                // The partner keeps the mirrored accounts: its AccountId is the edited entry's
                // target.
                modelOut.AccountId = modelIn.TargetAccountId;
                modelOut.AccountName = modelIn.TargetAccountName;
                modelOut.Amount = modelIn.Amount; //转账金额
                modelOut.TargetAccountId = modelIn.AccountId;
            }

            factory.Repository.Update(modelIn);

            // The source account loses the difference, so 100 lowers it by 100, and a negative
            // difference raises it.
            var outoldAccount = factory.Create<Assets>().Where(m => m.Id == modelIn.AccountId).FirstOrDefault();
            if (outoldAccount != null)
            {
                outoldAccount.Balance -= amount;
                factory.Repository.Update(outoldAccount);
            }
            factory.Repository.SubmitChange();

            factory.Repository.Update(modelOut);

            // The partner's account, which is the transfer target, gains the same difference.
            var inoldAccount = factory.Create<Assets>().Where(m => m.Id == modelOut.AccountId).FirstOrDefault();
            if (inoldAccount != null)
            {
                inoldAccount.Balance += amount;
                factory.Repository.Update(inoldAccount);
            }
            factory.Repository.SubmitChange();

            return ToJson(true, "转账成功", "操作成功");
        }
    }
}
