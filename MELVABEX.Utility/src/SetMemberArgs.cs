using System;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

/**********************************************************
* 作用于Class不同成员的event参数
***********************************************************/
namespace MELVABEX.Utility
{
    /// <summary>
    /// 集合成员参数 
    /// </summary>
    public class SetMemberArgs : EventArgs
    {
        /// <summary>
        /// Member, Prop, Cell and RowIndex have internal setters, so only code in this assembly
        /// fills them. An event handler can change only WorkBook, Val, StrVal, UseDefault and
        /// Handled.
        /// </summary>
        public SetMemberArgs()
        {
        }
        /// <summary>
        /// 工作簿
        /// </summary>
        public HSSFWorkbook WorkBook { get; set; }
        /// <summary>
        /// 设置的成员名称
        /// </summary>
        public string Member { get; internal set; }
        /// <summary>
        /// 成员的值
        /// </summary>
        public object Val { get; set; }
        /// <summary>
        /// 成员的字符串
        /// </summary>
        public string StrVal { get; set; }
        /// <summary>
        /// 成员的属性信息
        /// </summary>
        public PropertyInfo Prop { get; internal set; }
        /// <summary>
        /// 是否使用系统默认的设置
        /// true：使用系统默认
        /// false:使用界面设置
        /// </summary>
        public bool UseDefault { get; set; }
        /// <summary>
        /// 对应的单元格
        /// </summary>
        public ICell Cell { get; internal set; }
        /// <summary>
        /// 该集合成员对应的curd行索引
        /// </summary>
        public int RowIndex { get; internal set; }
        /// <summary>
        /// 是否已处理成员的输出格式
        /// </summary>
        public bool Handled { get; set; }
    }
}
