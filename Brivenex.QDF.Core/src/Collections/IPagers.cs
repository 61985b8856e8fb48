using System;
using System.Collections.Generic;

namespace Brivenex.QDF.Core.Collections
{
    /// <summary>
    /// A page of items along with the paging state that describes it.
    /// </summary>
    public interface IPagers<T> : IEnumerable<T>
    {
        /// <summary>
        /// 数据总数
        /// </summary>
        Int32 RecordTotal { get; set; }

        /// <summary>
        /// 页数大小
        /// </summary>
        Int32 PageCount { get; set; }

        /// <summary>
        /// 分页开始标识
        /// </summary>
        Int32 First { get; set; }

        /// <summary>
        /// 分页结束标识
        /// </summary>
        Int32 Last { get; set; }

        /// <summary>
        /// 每页显示记录数
        /// </summary>
        Int32 PageLimit { get; set; }

        /// <summary>
        /// 页码索引
        /// </summary>
        Int32 PageIndex { get; set; }

        /// <summary>
        /// 记录数
        /// </summary>
        Int32 Count { get; }

        /// <summary>
        /// 数据源
        /// </summary>
        IEnumerable<T> Source { get; }
    }
}
