using System;
using System.Web;
using System.Web.Mvc;

using NHibernate;
using NHibernate.Criterion;

using MELVABEX.Models;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 16-80销售<产品中心>泛类：记录查询结果
    /// </summary>
    public class ProductMsgList
    {
        /// <summary>
        /// Query->DataTimes：变更时间对应日期
        /// </summary>
        public string DataTimes { get; set; }

        /// <summary>
        /// 排序时间
        /// </summary>
        public DateTime DataTimeSort { get; set; }

        /// <summary>
        /// Query->HappenTime：变更时间对应时间
        /// </summary>
        public string Times { get; set; }

        /// <summary>
        /// Query->Category：产品变更类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Query->Customer.Name：客户名称
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Query->Customer.id：客户id
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// Query->Contract.Name：合同
        /// </summary>
        public string Contract { get; set; }

        /// <summary>
        /// Query->Contract.id：合同id
        /// </summary>
        public string ContractId { get; set; }

        /// <summary>
        /// Query->Operator.RealityName：变更操作人
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Query->Operator.id：变更操作人id
        /// </summary>
        public string UserId { get; set; }
    }
}
