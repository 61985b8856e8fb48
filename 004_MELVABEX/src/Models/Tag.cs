namespace MELVABEX.Models
{
    /// <summary>
    /// 标签（CustomerController.WechatListExcel 导出时一个成员的标签列表，逐个写出名称）
    /// </summary>
    public class Tag
    {
        public string Name { get; set; }
    }
}
