namespace MELVABEX.Models
{
    /// <summary>
    /// 市场营销
    /// </summary>
    public struct MarketResource
    {
        /// <summary>
        /// 销售机会
        /// </summary>
        public struct SalesOpportunities
        {
            /// <summary>
            /// Each struct uses suffixes 01 to 07 and 09; 08 is never assigned.
            /// </summary>
            public const long View = 2020401; //查看
            public const long Add = 2020402; //新建
            public const long Edit = 2020403; //修改
            public const long Delete = 2020404; //删除
            public const long Share = 2020405; //共享，上报
            public const long Copy = 2020406; //复制
            public const long Export = 2020407; //导出
            /// <summary>
            /// The suffix 09 is labelled NoPage here, though its comment calls it linking.
            /// </summary>
            public const long NoPage = 2020409; //关联
        }

        /// <summary>
		/// 供货机会
		/// </summary>
		public struct  DocumentaryOffer
        {
            public const long View = 2020501;
            public const long Add = 2020502; //新建
            public const long Edit = 2020503; //修改
            public const long Delete = 2020504; //删除
            public const long Share = 2020505; //共享，上报
            public const long Copy = 2020506; //复制
            public const long Export = 2020507; //导出
            public const long NoPage = 2020509; //关联
        }

        /// <summary>
        /// 合同管理
        /// </summary>
        public struct Contract
        {
            public const long View = 2020601;
            public const long Add = 2020602; //新建
            public const long Edit = 2020603; //修改
            public const long Delete = 2020604; //删除
            public const long Share = 2020605; //共享，上报
            public const long Copy = 2020606; //复制
            public const long Export = 2020607; //导出
            public const long NoPage = 2020609; //关联
        }

        /// <summary>
        /// 产品列表
        /// </summary>
        public struct ProductList
        {
            public const long View = 2020701;
            public const long Add = 2020702; //新建
            public const long Edit = 2020703; //修改
            public const long Delete = 2020704; //删除
            public const long Share = 2020705; //共享，上报
            public const long Copy = 2020706; //复制
            public const long Export = 2020707; //导出
            public const long NoPage = 2020709; //关联
        }

        /// <summary>
        /// 渠道订单
        /// </summary>
        public struct ChannelOrder
        {
            /// <summary>
            /// Channel orders sit under 20303xx, while the other structs here use 20204xx to
            /// 20207xx.
            /// </summary>
            public const long View = 2030301;
            public const long Add = 2030302; //新建
            public const long Edit = 2030303; //修改
            public const long Delete = 2030304; //删除
            public const long Share = 2030305; //共享，上报
            public const long Copy = 2030306; //复制
            public const long Export = 2030307; //导出
            public const long NoPage = 2030309; //关联
        }
    }
}
