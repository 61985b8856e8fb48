/*
 * Extension methods that turn query results held in DataTable and DataRow into display data:
 * column totals, each row's share of its column total as a percentage, and lists of TableModel and
 * ChartModel. Percent sums the row's own table through Sum, and the single-row ToTable calls
 * Percent when no usable percent column exists. The list converters just apply the single-row
 * converters to each row in table order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 数据扩展
    /// </summary>
     public static class DataExtensions
    {
         /// <summary>
         /// DataTable的某一列之和
         /// </summary>
         /// <param name="col">列名</param>
         public static decimal Sum(this DataTable dt, string col)
         {
             // A null table sums to 0 instead of throwing.
             if (dt == null)
             {
                 return 0;
             }
             decimal sum = 0;
             foreach (DataRow dr in dt.Rows)
             {
                 // DBNull cells add nothing; any other value is converted through its string form,
                 // so a non-numeric string makes Convert.ToDecimal throw a FormatException.
                 if (dr[col] != DBNull.Value)
                     sum += Convert.ToDecimal(dr[col].ToString());
             }
             return sum;
         }
         /// <summary>
         /// DataTable的某一列之和
         /// </summary>
         /// <param name="col">列索引</param>
         public static decimal Sum(this DataTable dt, int col)
         {
             if (dt == null)
             {
                 return 0;
             }
             decimal sum = 0;
             foreach (DataRow dr in dt.Rows)
             {
                 if (dr[col] != DBNull.Value)
                     sum += Convert.ToDecimal(dr[col].ToString());
             }
             return sum;
         }
         /// <summary>
         /// DataRow某一列的百分比
         /// </summary>
         /// <param name="index">列索引</param>
         public static decimal Percent(this DataRow dr, int index)
         {
             DataTable dt = dr.Table;
             // A row with no table, or a DBNull cell, gives 0.
             if (dt == null || dr[index] == DBNull.Value)
             {
                 return 0;
             }
             decimal sum = dt.Sum(index);
             // This avoids a divide-by-zero when the whole column totals 0.
             if (sum == 0)
             {
                 return 0;
             }
             // Example: if the column holds 20, 30 and 50, the sum is 100 and the row holding 30
             // gives 30 * 100 / 100 = 30.
             return Convert.ToDecimal(dr[index].ToString()) * 100 / sum;
         }
         /// <summary>
         /// DataRow某一列的百分比
         /// </summary>
         /// <param name="col">列名</param>
         public static decimal Percent(this DataRow dr, string col)
         {
             DataTable dt = dr.Table;
             if (dt == null || dr[col] == DBNull.Value)
             {
                 return 0;
             }
             decimal sum = dt.Sum(col);
             if (sum == 0)
             {
                 return 0;
             }
             return Convert.ToDecimal(dr[col].ToString()) * 100 / sum;
         }
         /// <summary>
         /// 将带有字段名的有效数据转换为表格
         /// </summary>
         public static TableModel ToTable(this DataRow dr, string caption, string value, string percent)
         {
             TableModel table = new TableModel();
             if (dr[caption] != DBNull.Value)
                 table.Caption = dr[caption].ToString();
             if (dr[value] != DBNull.Value)
                 table.Value = dr[value].ToString();
             // A stored percent is used as-is only when that column exists and the cell is not
             // DBNull.
             if (dr.Table.Columns.Contains(percent) && dr[percent] != DBNull.Value)
             {
                 table.Percent = dr[percent].ToString();
             }
             else
             {
                 // The fallback rescans the whole table, so converting n rows this way sums the
                 // column n times. For example, 1 of 3 gives 33.333… and is formatted as "33.33".
                 table.Percent = dr.Percent(value).ToString("f2");
             }
             return table;
         }
         /// <summary>
         /// 将带有字段名的有效数据转换为表格
         /// </summary>
         public static List<TableModel> ToTable(this DataTable dt, string caption, string value, string percent)
         {
             List<TableModel> list = new List<TableModel>();
             foreach (DataRow dr in dt.Rows)
             {
                 // Each row's percent is computed against the totals of the same table.
                 list.Add(dr.ToTable(caption, value, percent));
             }
             return list;
         }
         /// <summary>
         /// 将带有字段名的有效数据转换为Charts图表
         /// </summary>
         public static ChartModel ToChart(this DataRow dr, string label, string value)
         {
             ChartModel chart = new ChartModel();
             // Cells are copied as raw objects with no DBNull check, unlike ToTable, so a null
             // cell stays DBNull.Value.
             chart.label = dr[label];
             chart.value = dr[value];
             return chart;
         }
         /// <summary>
         /// 将带有字段名的有效数据转换为List<Charts图表>。
         /// </summary>
         public static List<ChartModel> ToChartCollections(this DataTable dt, string label, string value)
         {
             List<ChartModel> list = new List<ChartModel>();
             foreach (DataRow dr in dt.Rows)
             {
                 // Output order matches dt.Rows.
                 list.Add(dr.ToChart(label, value));
             }
             return list;
         }
    }
}
