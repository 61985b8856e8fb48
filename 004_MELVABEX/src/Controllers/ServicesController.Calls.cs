using System;
using System.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 来电的共用步骤：来电号码查重、由来电建客户、记下经办人、消息流和保存
    /// </summary>
    public partial class ServicesController
    {
        /// <summary>联系电话已经存在：已有来电以此号码归到了客户名下</summary>
        private static bool OperationIsNotExist(IRepository repository, string callNum)
        {
            return !string.IsNullOrEmpty(callNum) && repository.Queryable<Calls>("Calls", "Calls", "").FirstOrDefault(c => c.CallNum == callNum && c.Cid > 0 && c.InRecycleBin == false) != null;
        }

        /// <summary>来电没有选已有客户时，以来电人建客户，来电归到该客户</summary>
        private static void FillCustomer(ICBCRMQueryFactory factory, Calls model, Customer customer)
        {
            if (model.Cid > 0 || string.IsNullOrEmpty(model.Name))
            {
                return;
            }
            customer.Name = model.Name;
            customer.AddBy = factory.MemberShip == null ? null : factory.MemberShip.Current;
            customer.AddTime = DateTime.Now;
            factory.Repository.Save(customer);
            factory.Repository.SubmitChange();
            model.Cid = customer.Id;
        }

        /// <summary>保存来电</summary>
        private static void SaveModel(ICBCRMQueryFactory factory, Calls model)
        {
            model.AddTime = model.AddTime ?? DateTime.Now;
            model.Repository = factory.Repository;
            model.Save();
            factory.Repository.SubmitChange();
        }

        /// <summary>记下一条消息流（随下一次提交写入）</summary>
        private static void OperationLog(IRepository repository, MessageFlow flow)
        {
            repository.Save(flow);
        }
    }
}
