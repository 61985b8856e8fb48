// The save layer of the receivable/payable entry pieces (FinancialAffairsController.ArapLedger) over the query factory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController
    {
        public enum Action { insert, update, delete }

        private static UnitWork UnitWork { get { return new UnitWork(MELVABEXAppContext.GetQueryFactory()); } }

        private Task<ActionResult> BaseSaveChanges(Stream body, EventHandler<ParseEntityEventArgs> onParseEntity, Action<IEnumerable<long>> onDeleteIds, Action<SysActionResult> onCallback)
        {
            throw new NotSupportedException();
        }

        private Task<ActionResult> BaseSaveChanges(Stream body, Action<SysActionResult> onCallback = null, Action<dynamic, PropertyInfo> onModel = null, Action<IEnumerable<long>> onDeleteIds = null)
        {
            throw new NotSupportedException();
        }

        private Task<ActionResult> BaseDeleteChanges(Stream body, Action<IEnumerable<long>> onDeleteIds = null, Action<SysActionResult> onCallback = null)
        {
            throw new NotSupportedException();
        }

        private void OnParseEntity(object sender, ParseEntityEventArgs args)
        {
            throw new NotSupportedException();
        }

        private static string JsonData(IEnumerable list)
        {
            return new SysActionResult().ToJsonText(list);
        }

        private static class Method
        {
            public static void Delete(string kind) { throw new NotSupportedException(); }
        }

        private static class SQLHelper
        {
            public static int GetEmployeeType() { throw new NotSupportedException(); }
            public static List<long> AgentEmployeeList() { throw new NotSupportedException(); }
        }
    }

    public class UnitWork
    {
        private readonly ICBCRMQueryFactory factory;
        public UnitWork(ICBCRMQueryFactory factory) { this.factory = factory; }
        public List<T> Find<T>(Expression<Func<T, bool>> where) { return factory.Query<T>().Where(where).ToList(); }
        public List<T> FindByFilter<T>(Expression<Func<T, bool>> where) { return factory.Query<T>().ToList().Where(where.Compile()).ToList(); }
    }
}

namespace MELVABEX.Common.Logic
{
    public static class EnumItemsProvider
    {
        public static long GetId(string item) { throw new NotSupportedException(); }
    }
}
