/*
 * Declares the data-access contract that ITranRepository extends: entity writes (save, update,
 * insert, delete), raw command execution, DataTable bulk import, and reads returning DataSets,
 * entity sequences, single entities or IQueryable sources. Optional entity-name arguments default
 * to an empty string and optional lock modes to null.
 */
using System.Linq;
using System.Linq.Expressions;
using NHibernate;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Brivenex.QDF.IDAL
{
    public interface IRepository
    {

        /// <summary>
        /// The id argument is optional; TranRepository passes it through to this method and assigns
        /// the returned value back to it.
        /// </summary>
        object Save(object obj, object id= null, string entityName = "");

        /// <summary>
        ///     直接执行UPdate
        /// </summary>
        void Update(object obj, string entityName = "", LockMode mode = null);

        /// <summary>
        /// 扩展更新指针对某一个实体做过滤
        /// </summary>
        void Update<TEntity>(Expression<Func<TEntity, TEntity>> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet);

        /// <summary>
        /// 扩展更新指针对某一个实体做过滤
        /// </summary>
        void Update<TEntity>(IDictionary<string, object> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet);

        /// <summary>
        /// 扩展插入指令针对某一个实体
        /// </summary>
        void Insert<TEntity>(Expression<Func<TEntity, TEntity>> props, string entityName = "");
        /// <summary>
        /// 扩展插入指令针对某一个实体
        /// </summary>
        void Insert<TEntity>(IDictionary<string, object> props, string entityName = "");

        void Delete<T>(IQueryable<T> queryable);

        void Delete(object obj, string entityName = "", LockMode mode = null);

        void Delete(ICollection removeObjs);

        void SaveOrUpdate(object obj);

        /// <summary>
        /// All parameter values in one call share the type TParameter; TranRepository's
        /// command-only Execute supplies an empty object dictionary to this overload.
        /// </summary>
        void Execute<TParameter>(IDictionary<string, TParameter> parameters, params string[] commands);

        void Execute(params string[] commands);

        void ImportTo(DataTable dt, string targetTableName = "");


        //default search  find(true,commands)

        DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, bool autoMathPrefix, params string[] commands);

        /// <summary>
        /// In TranRepository, this overload and the command-only one both forward to the
        /// autoMathPrefix overload with true, matching the default noted above.
        /// </summary>
        DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, params string[] commands);

        DataSet Find(params string[] commands);

        IEnumerable<TEntity> Find<TEntity>(string hql, IDictionary<string, object> parameters, int? page = null, int? limit = null);

        object FindById(Type type, object id, LockMode mode = null);

        /// <summary>
        /// 扩展指针，针对单一实体操作
        /// </summary>
        IQueryable<T> Queryable<T>(string entityName = "", string alias = "", string input = "");

    }

    /// <summary>
    /// Selects how the two generic Update overloads run; both default to AdoNet.
    /// </summary>
    public enum Executor
    {
        /// <summary>
        /// adonet
        /// </summary>
        AdoNet, 
        /// <summary>
        /// orm
        /// </summary>
        Orm
    }
}
