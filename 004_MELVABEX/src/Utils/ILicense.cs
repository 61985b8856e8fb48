/*
 * Declares shared enums with explicit integer values, plus contracts for a sequence generator, a
 * query factory and a data-auth adapter. The factory hands out IQueryable sources alongside
 * settable controller context, repositories, membership and Spring context. The adapter turns
 * member ids, auth metadata and a dynamic query string into a JArray.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json.Linq;
using Spring.Context;

namespace MELVABEX.Utils
{
    public enum LicenseState
    {
        None        = 0,
        VersionError = 1,//版本错误
        Error       = 2,    //错误
        Expire      = 3,  //到期
        Lock        = 4,    //锁定
        Ok          = 5,
    }

    public enum AuthCheckBehavior
    {
        Return = 0,
        ThrowException = 1,
        /// <summary>
        /// Throw is an alias with the same value 1, so a comparison against ThrowException also
        /// matches Throw.
        /// </summary>
        Throw = ThrowException,
    }

    public enum BelongType
    {
        ToMy = 1,
        Custom = 2,
    }

    public enum ShareType
    {
        MyShare = 1,
        ShareToMe = 2,
    }

    public interface ISeqGenerator
    {
        string Path { get; set; }
        uint Generator(uint start = 1);
    }

    public interface ICBCRMQueryFactory
    {
        /// <summary>
        /// Create and Query take the same optional arguments, which default to dynamic query off
        /// and no data-auth metadata.
        /// </summary>
        IQueryable<TEntity> Create<TEntity>(
            bool enableDyQuery = false,
            DataAuthAdapterMetaData authAdapterMetaData = null
            );

        IQueryable<TEntity> Query<TEntity>(
            bool enableDyQuery = false,
            DataAuthAdapterMetaData authAdapterMetaData = null
            );

        ControllerContext ControllerContext { get; set; }

        ITranRepository Repository { get; set; }

        IRepository NRepository { get; set; }

        MemberShip MemberShip { get; set; }

        IApplicationContext App { get; set; }
    }

    public interface IQueryableDataAuthAdapter
    {
        JArray Build(IList<long> memberIds, DataAuthAdapterMetaData authFilter, string dynamicQuery, MemberShip memberShip, bool hasAuth = false);
    }
}
