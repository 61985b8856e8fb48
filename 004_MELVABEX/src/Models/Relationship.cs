using System.ComponentModel;

namespace MELVABEX.Models
{
    /// <summary>
    /// 联系人与客户的关系（Contacts.Relationship 存其说明）；新增/编辑联系人时，客户的其他联系人重置为“其他”
    /// </summary>
    public enum Relationship
    {
        [Description("其他")]
        OTHER
    }
}
