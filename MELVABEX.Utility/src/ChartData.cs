using System.Collections.Generic;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 图表一图表节点信息
    /// </summary>
    public class ChartDataChart
    {
        /// <summary>
        /// 单位，如元、个，不能出现在这里出现类似“万元”等类似的数值
        /// </summary>
        public string numberSuffix { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string caption { get; set; }
        /// <summary>
        /// 副标题
        /// </summary>
        public string subCaption { get; set; }
        /// <summary>
        /// 是否显示数值为0的图例
        /// </summary>
        public string showZeroPies { get; set; }
        /// <summary>
        /// 是否显示笔扇X轴坐标值
        /// </summary>
        public string showLabels { get; set; }
        /// <summary>
        /// 是否显示图片上的值
        /// </summary>
        public string showValues { get; set; }
    }
    /// <summary>
    /// 图表的X轴类目 包含多个类目
    /// </summary>
    public class ChartDataCategorie
    {
        /// <summary>
        /// 类目节点列表
        /// </summary>
        public List<ChartDataCategorieObj> category { get; set; }
    }
    /// <summary>
    /// 类目节点，包含类目的名称值
    /// </summary>
    public class ChartDataCategorieObj
    {
        /// <summary>
        /// 类目名称
        /// </summary>
        public string label { get; set; }       
    }

    /// <summary>
    /// 图表中的数据节点（此次为图表的系列）
    /// </summary>
    public class ChartDataData
    {
        /// <summary>
        /// 节点名称 即饼图中每一块的名称
        /// </summary>
        public string seriesname { get; set; }
        /// <summary>
        /// 对应的列字体颜色（403990 此样式的HTML六位颜色风格 目前不要加#）
        /// </summary>
        public string color { get; set; }
        /// <summary>
        /// 系列中的数据节点List
        /// </summary>
        public List<ChartDataValue> data { get; set; }
    }

    /// <summary>
    /// 图表中每一数值结点（即一个饼图算一个）
    /// </summary>
    public class ChartDataValue
    {
        /// <summary>
        /// 数值结点为一个类目的值
        /// </summary>
        public decimal value { get; set; }
        /// <summary>
        /// 如显示为400万（当value 为4000000） 即***/10000拼接numberSuffix作为颜色显示
        /// </summary>
        public string displayValue { get; set; }
        /// <summary>
        /// 鼠标划过饼图时，显示的值 如6270.91万元（当value为62709129152）
        /// </summary>
        public string toolText { get; set; }
    }

    /// <summary>
    /// 图表数据源简单
    /// </summary>
    public class SimpleAnalysisData
    {
        /// <summary>
        /// X轴数据
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// Y轴数据
        /// </summary>
        public virtual int y { get; set; }
        /// <summary>
        /// 用户分析总量
        /// </summary>
        public virtual int q { get; set; }
        /// <summary>
        /// 用户最大载入量
        /// </summary>
        public virtual int m { get; set; }
        /// <summary>
        /// 用户载入量
        /// </summary>
        public virtual int w { get; set; }
        /// <summary>
        /// 维度项总数
        /// </summary>
        public virtual int d { get; set; }
        /// <summary>
        /// 空值行数
        /// </summary>
        public virtual int h { get; set; }
        /// <summary>
        /// 数值
        /// </summary>
        public virtual string c { get; set; }
        /// <summary>
        /// 实际值
        /// </summary>
        public virtual decimal value { get; set; }
    }
}
