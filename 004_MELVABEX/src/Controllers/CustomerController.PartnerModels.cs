using System;
using System.Collections.Generic;

namespace MELVABEX.Controllers
{
    #region 扩展类
    /// <summary>
    /// 合作伙伴数据模型
    /// </summary>
    public class PartnerData
    {
        /// <summary>
        /// 企业类别Id
        /// </summary>
        public int option { get; set; }

        /// <summary>
        /// 小记信息
        /// </summary>
        public string note { get; set; }

        /// <summary>
        /// 跟进动态时间
        /// </summary>
        public DateTime trackDate { get; set; }

        /// <summary>
        /// 跟进动态日期
        /// </summary>
        public DateTime checkDate { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public long customerId { get; set; }

        /// <summary>
        /// 合作伙伴ID
        /// </summary>
        public string partnerId { get; set; }

        /// <summary>
        /// 称呼|类别|职务|部门
        /// </summary>
        public string conCate { get; set; }

        /// <summary>
        /// 姓名／偏好
        /// </summary>
        public string conName { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string conTel { get; set; }

        /// <summary>
        /// 固话——|-推荐|
        /// </summary>
        public string conPhone { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string conEmail { get; set; }

        /// <summary>
        /// 其他
        /// </summary>
        public string conOther { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public AddressesCnName Addresses { get; set; }

        /// <summary>
        /// 合作伙伴跟进状态
        /// </summary>
        public int cState { get; set; }

        /// <summary>
        /// Marks whether this partner's data has changed.
        /// </summary>
        public bool isChange { get; set; }
    }
    /// <summary>
    /// type and data are parallel lists. The entry at the same index in each list describes one
    /// contact channel.
    /// </summary>
    public class PerCon
    {
        /// <summary>
        /// 联系人|（主电）联系电话|（默认）联系邮箱|（手机）联系号码|（办公）联系电话|（备用）联系电话|（备用）联系邮箱
        /// </summary>
        public List<string> type { get; set; }
        /// <summary>
        /// 电话|邮箱|手机|电话|电话|邮箱
        /// </summary>
        public List<string> data { get; set; }
    }
    /// <summary>
    /// Parallel lists, like PerCon: each type label pairs with the data entry at the same index.
    /// </summary>
    public class PType
    {
        /// <summary>
        /// 偏好|类型|职务|部门
        /// </summary>
        public List<string> type { get; set; }
        /// <summary>
        /// 称呼|类别|职务|部门
        /// </summary>
        public List<string> data { get; set; }
    }
    /// <summary>
    /// Each level of the address is kept as a list of names rather than a single value.
    /// </summary>
    public class AddressesCnName
    {
        public IList<string> country { get; set; }
        public IList<string> province { get; set; }
        public IList<string> city { get; set; }
        public IList<string> area { get; set; }
        public IList<string> areadis { get; set; }
    }

    #endregion 

}
