using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;

namespace MELVABEX.Controllers
{
    /// <summary>The record services of SettingsController.SettlementSettings: each keeps one kind of record through the application's query factory.</summary>
    public partial class SettingsController
    {
        private readonly RecordService<EmployeeArchive> _presenter = new RecordService<EmployeeArchive>();
        private readonly SqlPresenter _PresenterSql = new SqlPresenter();
        private readonly ExpandoFieldsService _ExpandoFieldsService = new ExpandoFieldsService();
        private readonly SettingConfigsService _SettingConfigsService = new SettingConfigsService();
        private readonly RecordService<CompanyInfo> _CompanyInfoService = new RecordService<CompanyInfo>();
        private readonly RecordService<Area> _AreaService = new RecordService<Area>();

        /// <summary>The site's result as the JsonResult the actions declare.</summary>
        private JsonResult ToJsonContentResult(SysActionResult ret)
        {
            return new SysJsonResult { Inner = ret };
        }
    }

    /// <summary>A JsonResult that writes the site's result.</summary>
    public class SysJsonResult : JsonResult
    {
        public SysActionResult Inner { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            Inner.ExecuteResult(context);
        }
    }

    /// <summary>The session the services' records live in.</summary>
    public class ServiceRepository
    {
        public ISession CurrentSession
        {
            get { return ((Repository)MELVABEXAppContext.GetQueryFactory().NRepository).SessionFactory.GetCurrentSession(); }
        }
    }

    /// <summary>Finds, adds and modifies records of one kind; each answer is the site's result with the record as Entity.</summary>
    public class RecordService<T> where T : Basic<long>
    {
        public ServiceRepository BaseRepository { get; } = new ServiceRepository();

        protected ICBCRMQueryFactory Factory
        {
            get { return MELVABEXAppContext.GetQueryFactory(); }
        }

        private static SysActionResult Answer(object entity)
        {
            return new SysActionResult { Success = entity != null, Entity = entity };
        }

        public SysActionResult FindOne(long id)
        {
            return Answer(GetById(id));
        }

        public T GetById(long id)
        {
            return Factory.Query<T>().Where(e => e.Id == id).FirstOrDefault();
        }

        /// <summary>The first record outside the recycle bin that matches (matched in memory: the LINQ provider takes no composed predicates).</summary>
        public SysActionResult FindOneByCondition(Expression<Func<T, bool>> condition)
        {
            return Answer(new EntityBiz<T>().FindAll().AsQueryable().FirstOrDefault(condition));
        }

        public SysActionResult Add(T record)
        {
            var repository = Factory.Repository;
            record.AddTime = DateTime.Now;
            repository.Save(record);
            repository.SubmitChange();
            return Answer(record);
        }

        public SysActionResult Modify(T record)
        {
            var repository = Factory.Repository;
            repository.Update(record);
            repository.SubmitChange();
            return Answer(record);
        }

        /// <summary>The records an HQL query gives, as the answer's Extra.</summary>
        public SysActionResult SearchListByHql(string hql)
        {
            return new SysActionResult { Success = true, Extra = Factory.NRepository.Find<T>(hql, new Dictionary<string, object>()).ToList() };
        }
    }

    public class SettingConfigsService : RecordService<SettingConfigs>
    {
        /// <summary>The system settings: every setting row outside the recycle bin.</summary>
        public SysActionResult SearchSysSetting()
        {
            return new SysActionResult { Success = true, Data = new EntityBiz<SettingConfigs>().FindAll() };
        }
    }

    /// <summary>The custom fields a form may show (IsView: the available ones).</summary>
    public class ExpandoFieldsQuery
    {
        public bool? IsView { get; set; }
    }

    /// <summary>A page of records and their count.</summary>
    public class PagedQueryResult
    {
        public object Data { get; set; }
        public int Total { get; set; }
    }

    public class ExpandoFieldsService : RecordService<ExpandoFields>
    {
        public PagedQueryResult QueryByCondition(int size, int page, ExpandoFieldsQuery condition)
        {
            var fields = new EntityBiz<ExpandoFields>().FindAll();
            if (condition.IsView.HasValue)
                fields = fields.Where(e => e.IsAvailable == condition.IsView.Value).ToList();
            return new PagedQueryResult { Total = fields.Count, Data = fields.OrderBy(e => e.Module).ThenBy(e => e.Order).Skip((page - 1) * size).Take(size).ToList() };
        }
    }

    /// <summary>Runs given SQL with its parameters; the answer's data is the rows of its first table.</summary>
    public class SqlPresenter
    {
        public SysActionResult SqlQuery(string sql, SqlParameter[] parameters)
        {
            var values = parameters.ToDictionary(p => p.ParameterName.TrimStart('@'), p => p.Value);
            var table = MELVABEXAppContext.GetQueryFactory().NRepository.Find(values, sql).Tables[0];
            return new SysActionResult { Success = true, Data = table.Rows.Cast<DataRow>().Select(r => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c])).ToList() };
        }
    }

    /// <summary>The request of a form template's fields: an area and whether its switch (true) or charge (false) columns are read.</summary>
    public class LayFormQuery
    {
        public long id { get; set; }
        public bool? isview { get; set; }
    }

    /// <summary>Predicates composed with And (one parameter, so they stay plain lambdas).</summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> New<T>()
        {
            return e => true;
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var body = new ParameterSwap(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), left.Parameters);
        }

    }
}
