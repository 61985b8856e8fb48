using System;

namespace MELVABEX.Utils
{
    /// <summary>Resource ids of the permissions checked by name in the controllers (MemberShip.HasAuthorize).</summary>
    public enum AuthorizationCode : long
    {
        信息模板分类_新增 = 9050101,
        信息模板分类_删除 = 9050102,
        信息模板分类_修改 = 9050103,
        // HR entry form and salary plans (HRController.EntryForms), chosen here like the ones above.
        EmployConfig = 6070101,
        SalaryManage = 6070201,
        SalaryAdmin = 6070202,
        // Transfer arrival and stock-taking (ProductController.Stocktaking), chosen here beside the
        // transfer (5065000) and other in/out (5066000, 5067000) rights.
        仓库调拨到达 = 5065003,
        添加盘点 = 5068002,
        添加盘点报盈 = 5068005,
        添加盘点报亏 = 5068006
    }

    public static class EnumUtils
    {
        /// <summary>The numeric value of an enum member.</summary>
        public static long GetValue(Enum value)
        {
            return Convert.ToInt64(value);
        }
    }
}
