using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

/**********************************************************
* 作用于CRUD行Event参数
***********************************************************/
namespace MELVABEX.Utility
{
    /// <summary>
    /// 集合参数 
    /// </summary>
    public class SetArgs : EventArgs
    {
        /// <summary>
        /// Every property here is publicly settable, so a handler can replace Row or RowIndex as
        /// well as set Handled or Ignore.
        /// </summary>
        public SetArgs()
        {
        }
        /// <summary>
        /// 工作簿
        /// </summary>
        public HSSFWorkbook WorkBook { get; set; }
        /// <summary>
        /// 该CURD集合对应的行
        /// </summary>
        public IRow Row { get; set; }
        /// <summary>
        /// 该集合对象是集合的索引
        /// </summary>
        public int RowIndex { get; set; }
        /// <summary>
        /// 是否已处理
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// 是否忽略
        /// </summary>
        public bool Ignore { get; set; }
    }
}
