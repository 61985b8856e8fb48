// The services, records and parse helpers OfficeController.WorkReports calls: users, approval records and daily-report details through the query factory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace Brivenex.QDF.Core.QueryAction
{
    public class NowhereNode
    {
        public NowhereNode(string where) { Where = where; }
        public string Where { get; private set; }
    }
}

namespace MELVABEX.Models
{
    public class DailReportUser
    {
        public virtual long UserId { get; set; }
        public virtual string UserName { get; set; }
        public virtual string UserPost { get; set; }
        public virtual string WorkTarget { get; set; }
        public enum E { UserId, UserName, UserPost, WorkTarget }
    }
}

namespace MELVABEX.Utils
{
    public class BasicList<T> : List<T>
    {
        public int Total { get; set; }
    }

    public enum TranStrategy { AlwaysCreateNew }

    public class TranScopeWrapper : IDisposable
    {
        public TranScopeWrapper(TranStrategy strategy) { Strategy = strategy; }
        public TranStrategy Strategy { get; private set; }
        public void Dispose() { }
    }

    public class UserBLL
    {
        public User GetUserById(long id)
        {
            return new EntityBiz<User>().FindById(id);
        }
    }

    public class WorkService
    {
        public WorkAndFinance Get(int systemName, long systemPk)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<WorkAndFinance>().Where(w => w.SystemName == systemName && w.SystemPk == systemPk).ToList().FirstOrDefault();
        }

        public void Delete(WorkAndFinance work)
        {
            MELVABEXAppContext.GetQueryFactory().NRepository.Delete(work);
        }

        public void stopWork(long id)
        {
            throw new NotSupportedException();
        }
    }

    public class ThreeManageService
    {
        public User GetCommonUser(Brivenex.QDF.Core.QueryAction.NowhereNode where, long userId)
        {
            throw new NotSupportedException();
        }

        public dynamic GetUserWorkData(Brivenex.QDF.Core.QueryAction.NowhereNode where, long userId)
        {
            throw new NotSupportedException();
        }

        public SysActionResult SaveDaily(long userId, DailReportDetail detail, bool auditind, List<object> entities)
        {
            var repository = MELVABEXAppContext.GetQueryFactory().NRepository;
            foreach (var entity in entities.OfType<Basic<long>>().Where(e => e.Id == 0))
                repository.Save(entity);
            return new SysActionResult { Success = true, Data = entities.OfType<Basic<long>>().Select(e => e.Id).ToList() };
        }

        public SysActionResult SendDaily(long userId, DailReportDetail detail, bool auditind, List<object> entities)
        {
            throw new NotSupportedException();
        }

        public SysActionResult ModifyDaily(long userId, DailReportDetail detail, params bool[] flags)
        {
            throw new NotSupportedException();
        }

        public List<DailReportDetail> GetMyReportList(Brivenex.QDF.Core.QueryAction.NowhereNode where, long id, long? userId, DateTime? startTime, DateTime? endTime)
        {
            var addEmpId = userId ?? id;
            var query = MELVABEXAppContext.GetQueryFactory().Query<DailReportDetail>().Where(d => d.AddEmpId == addEmpId && !d.InRecycleBin);
            if (startTime.HasValue)
                query = query.Where(d => d.AddTime >= startTime.Value);
            if (endTime.HasValue)
                query = query.Where(d => d.AddTime <= endTime.Value);
            return query.OrderBy(d => d.Id).ToList();
        }

        public DailReportDetail GetDetailInfo(long id)
        {
            return new EntityBiz<DailReportDetail>().FindById(id);
        }
    }

    public static class DailReportParse
    {
        public static ParseEntityEventArgs OnParseUser(this ParseEntityEventArgs args, BasicList<ParseEntityEventArgs> list, object sender)
        {
            return args;
        }

        public static ParseEntityEventArgs OnParseDailReportDetail(this ParseEntityEventArgs args, BasicList<ParseEntityEventArgs> list, object sender)
        {
            return args;
        }
    }
}

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        private readonly UserBLL userBLL = new UserBLL();
        private readonly WorkService workService = new WorkService();
        private readonly ThreeManageService threeManageService = new ThreeManageService();

        private string btnflag { get { return Request["btnflag"]; } }

        private static string GetPlan(string plan)
        {
            return plan ?? "";
        }

        private SysActionResult CommonSelect(SysActionResult daily, ParseEntityEventArgs args, long userId)
        {
            return daily;
        }

        private void OnParseCommonUser(ParseEntityEventArgs args, object sender)
        {
        }

        private void OnParseDailReportDetail(ParseEntityEventArgs args, object sender)
        {
        }
    }
}
