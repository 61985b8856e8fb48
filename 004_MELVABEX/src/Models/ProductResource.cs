/*
 * Holds product and stock permission codes, each written as block * 1000 + suffix so the value is
 * folded at compile time. Plain blocks use suffix 1 View, 2 Add, 3 Edit, 4 Delete. The stock-check
 * and stock-warning structs reuse one thousand block and put the sub-kind in the hundreds digit,
 * for example 5068 * 1000 + 2 * 100 + 1 = 5068201.
 */
namespace MELVABEX.Models
{
    /// <summary>
    /// 产品供应链
    /// </summary>
    public struct ProductResource
    {
        /// <summary>
        /// 产品列表
        /// </summary>
        public struct ProductList
        {
            /// <summary>
            /// Menu is 5070 * 1000 + 0000 = 5070000, since the trailing 0000 is just zero. The
            /// action codes below are in block 5020.
            /// </summary>
            public const long Menu = 5070 * 1000 + 0000; //产品列表菜单
            public const long View = 5020 * 1000 + 1; 
            public const long Add = 5020 * 1000 + 2; 
            public const long Edit = 5020 * 1000 + 3; 
            public const long Delete = 5020 * 1000 + 4; 
            /// <summary>
            /// Up (5) and Down (6), followed by the price actions 7 and 8, push Share to 9 and Copy
            /// to 10. The suffixes here therefore differ from those in other blocks.
            /// </summary>
            public const long Up = 5020 * 1000 + 5; 
            public const long Down = 5020 * 1000 + 6; 
            public const long StocktPrice = 5020 * 1000 + 7; 
            public const long EditPrice = 5020 * 1000 + 8; 
            public const long Share = 5020 * 1000 + 9; 
            /// <summary>
            /// Copy uses suffix 10: 5020 * 1000 + 10 (5020010).
            /// </summary>
            public const long Copy = 5020 * 1000 + 10; 
            /// <summary>
            /// Export is 5020011, the same suffix 11 that PriceList uses for EXPORT.
            /// </summary>
            public const long Export = 5020 * 1000 + 11; 
        }

        /// <summary>
        /// 价格列表
        /// </summary>
        public struct PriceList
        {
            public const long Menu = 5080 * 1000 + 0000; //价格列表菜单
            public const long View = 5080 * 1000 + 1; 
            /// <summary>
            /// Callers must write the upper-case name EXPORT. Its value is 5080 * 1000 + 11 =
            /// 5080011.
            /// </summary>
            public const long EXPORT = 5080 * 1000 + 11; 
        }

        /// <summary>
        /// 采购退货
        /// </summary>
        public struct PurchaseReturned
        {
            public const long View = 5055 * 1000 + 1; 
            public const long Add = 5055 * 1000 + 2; 
            public const long Edit = 5055 * 1000 + 3; 
            public const long Delete = 5055 * 1000 + 4; 
        }

        /// <summary>
        /// 仓库
        /// </summary>
        public struct Storage
        {
            public const long View = 5061 * 1000 + 1; 
            public const long Add = 5061 * 1000 + 2; 
            public const long Edit = 5061 * 1000 + 3; 
            public const long Delete = 5061 * 1000 + 4; 

        }

        /// <summary>
        /// 初始化库存
        /// </summary>
        public struct StorageInit
        {
            /// <summary>
            /// There is no Edit code here. Delete keeps suffix 4 (5062004) rather than moving up to
            /// 3.
            /// </summary>
            public const long View = 5062 * 1000 + 1; 
            public const long Add = 5062 * 1000 + 2; 
            public const long Delete = 5062 * 1000 + 4; 
        }

        /// <summary>
        /// 库存管理 - 库存视图
        /// </summary>
        public struct ProductStorageView
        {
            public const long View = 5064 * 1000 + 1; 

        }

        /// <summary>
        /// 库存管理 - 销售出库
        /// </summary>
        public struct StorageSalesOut
        {
            public const long View = 5064 * 1000 + 1; 
            public const long Add = 5064 * 1000 + 2; 
            public const long Edit = 5064 * 1000 + 3; 
            public const long Delete = 5064 * 1000 + 4; 
        }

        /// <summary>
        /// 库存管理 - 采购入库
        /// </summary>
        public struct ProductStorageTransfer
        {
            /// <summary>
            /// Each stock view from 5065 to 5069 takes one thousand block, with View at suffix 1.
            /// </summary>
            public const long View = 5065 * 1000 + 1; 
        }


        /// <summary>
        /// 库存管理 - 其它入库
        /// </summary>
        public struct ProductStorageOtherIn
        {
            public const long View = 5066 * 1000 + 1; 
        }

        /// <summary>
        /// 库存管理 - 其它出库
        /// </summary>
        public struct ProductStorageOtherOut
        {
            public const long View = 5067 * 1000 + 1; 
        }

        /// <summary>
        /// 库存管理 - 库存盘点
        /// </summary>
        public struct ProductStorageCheck
        {
            /// <summary>
            /// This is the base code 5068001 for stock checks. The gain and loss views below add
            /// 200 and 300 inside the same block.
            /// </summary>
            public const long View = 5068 * 1000 + 1; 
        }

        /// <summary>
        /// 库存管理 - 盘盈
        /// </summary>
        public struct ProductStorageCheckGain
        {
            public const long View = 5068 * 1000 + 2 * 100 + 1; 
        }

        /// <summary>
        /// 库存管理 - 盘亏
        /// </summary>
        public struct ProductStorageCheckLoss
        {
            public const long View = 5068 * 1000 + 3 * 100 + 1; 
        }

        /// <summary>
        /// 库存管理 - 库存预警
        /// </summary>
        public struct ProductStorageWarn
        {
            /// <summary>
            /// This is the base 5069001. The upper and lower limit warnings add 100 and 200, giving
            /// 5069101 and 5069201.
            /// </summary>
            public const long View = 5069 * 1000 + 1; 
        }

        /// <summary>
        /// 库存管理 - 库存上限预警
        /// </summary>
        public struct ProductStorageMaxWarn
        {
            public const long View = 5069 * 1000 + 1 * 100 + 1; 
        }

        /// <summary>
        /// 库存管理 - 库存下下限预警
        /// </summary>
        public struct ProductStorageMinWarn
        {
            public const long View = 5069 * 1000 + 2 * 100 + 1; 
        }
    }
}
