namespace MELVABEX.Models
{
    /// <summary>
    /// 工具权限字典
    /// </summary>
    public struct ToolsResource
    {
        /// <summary>
        /// 短信
        /// </summary>
        public struct SmS
        {
            /// <summary>
            /// The SMS and email codes are three-digit values, unlike the module * 1000 scheme used
            /// elsewhere.
            /// </summary>
            public const long View = 911; //查看
            public const long Send = 912; //发短信
            public const long ViewHistory = 913; //查看历史
            public const long MultipleSend = 914;
        }
        /// <summary>
        /// 发送邮件
        /// </summary>
        public struct Email
        {
            public const long View = 921; //查看
            public const long WriteEmail = 924; //编写邮件
            public const long RecvEmail = 925; //接收邮件
            public const long Delete = 926; //删除
        }

        /// <summary>
        /// 导入
        /// </summary>
        public struct Import
        {
            /// <summary>
            /// 导入菜单
            /// </summary>
            public const long Menu = 9902 * 1000 + 0000;

            /// <summary>
            /// 客户
            /// </summary>
            public const long Customer = 931;

            /// <summary>
            /// 联系人
            /// </summary>
            public const long Contacts = 9902 * 1000 + 201;

            /// <summary>
            /// 产品
            /// </summary>
            public const long Product = 9902 * 1000 + 301;
        }

        /// <summary>
        /// 客户资料导出
        /// </summary>
        public struct Export
        {
            /// <summary>
            /// 客户资料导出菜单
            /// </summary>
            public const long Menu = 9905 * 1000 + 0000;

            /// <summary>
            /// 客户
            /// </summary>
            public const long Customer = 9905 * 1000 + 101;

            /// <summary>
            /// 联系人
            /// </summary>
            public const long Contacts = 9905 * 1000 + 201;

            /// <summary>
            /// 产品
            /// </summary>
            public const long Product = 9905 * 1000 + 301;
        }

        /// <summary>
        /// 短信模板
        /// </summary>
        public struct MessageTmpl
        {
            /// <summary>
            /// Templates use suffixes 101 to 104 and categories use 201 to 204, both under module
            /// 9904.
            /// </summary>
            public const long View = 9904 * 1000 + 101;
            public const long Add = 9904 * 1000 + 102;
            public const long Edit = 9904 * 1000 + 103;
            public const long Delete = 9904 * 1000 + 104;
        }

        /// <summary>
        /// 短信模板分类
        /// </summary>
        public struct MessageTmplCategory
        {
            public const long View = 9904 * 1000 + 201;
            public const long Add = 9904 * 1000 + 202;
            public const long Edit = 9904 * 1000 + 203;
            public const long Delete = 9904 * 1000 + 204;
        }

    }
}
