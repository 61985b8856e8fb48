using System;
using System.Collections.Generic;

namespace MELVABEX.Models
{
    /// <summary>
    /// One day's group of timeline entries; GroupDate and Week label the group, List holds that
    /// day's entries.
    /// </summary>
    public class CustomerDynamic
    {
        /// <summary>
        /// 动态所属的日期
        /// </summary>
        public DateTime GroupDate { get; set; }

        /// <summary>
        /// 动态所属的星期
        /// </summary>
        public string Week { get; set; }

        /// <summary>
        /// 动态列表
        /// </summary>
        public List<DynamicList> List { get; set; }
    }

    /// <summary>
    /// A single timeline entry. DateTime carries the full moment, while Date and TimeStr split it
    /// for grouping and display, so all three should be set from the same value.
    /// </summary>
    public class DynamicList
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 日期时间  
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// 时间 HH:MM:SS
        /// </summary>
        public string TimeStr { get; set; }

        /// <summary>
        /// 动态内容
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 详细内容URL 
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 是否可以点击
        /// </summary>
        public bool IsHref { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// 客户Id
        /// </summary>
        public long CustomerId { get; set; }

        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        public long UserId { get; set; }
    }
}
