/*
 * Holds office and finance permission codes. Office codes are written as block * 1000 + suffix,
 * which C# folds into one constant at compile time; finance codes are written as literals. In most
 * blocks the last digits 1 to 4 mean View, Add, Edit and Delete, and every Menu code present ends
 * in 00.
 */
namespace MELVABEX.Models
{
    public struct OfficeResource
    {
        public struct Calendar
        {
            /// <summary>
            /// View uses the bare block value 4030 * 1000 + 0 = 4030000 rather than suffix 1, while
            /// Add is 4030002.
            /// </summary>
            public const long View = 4030 * 1000 + 0; 
            public const long Add = 4030 * 1000 + 2; 
            public const long Edit = 4030 * 1000 + 3; 
            public const long Delete = 4030 * 1000 + 4; 
            public const long Share = 4030 * 1000 + 5; 
            public const long Export = 4030 * 1000 + 7; 
            /// <summary>
            /// This is written as a literal but equals 4030 * 1000 + 6, the suffix left free
            /// between Share (5) and Export (7).
            /// </summary>
            public const long Category = 4030006; //分类管理
        }

        public struct Articles
        {
            public const long View = 4020 * 1000 + 101; 
            public const long Add = 4020 * 1000 + 102; 
            public const long Edit = 4020 * 1000 + 103; 
            public const long Delete = 4020 * 1000 + 104; 
            public const long Share = 4020 * 1000 + 105; 
            public const long Export = 4020 * 1000 + 107; 
            /// <summary>
            /// Category sits in the second hundred of the 4020 block: 4020 * 1000 + 202 = 4020202,
            /// apart from the article actions at 101 to 107.
            /// </summary>
            public const long Category = 4020 * 1000 + 202; //分类管理
        }

        public struct DailyReport
        {
            /// <summary>
            /// A leading zero is plain decimal in C#, so 07 below is 7 and Export = 4040007.
            /// </summary>
            public const long Menu = 4040 * 1000 + 00; //日志计划作业菜单
            public const long View = 4040 * 1000 + 01; 
            public const long Add = 4040 * 1000 + 02; 
            public const long Edit = 4040 * 1000 + 03; 

            public const long Delete = 4040 * 1000 + 04; 
            public const long Share = 4040 * 1000 + 05; 
            public const long Copy = 4040 * 1000 + 06; 
            public const long Export = 4040 * 1000 + 07; 
        }
    }

    public struct FinancialAffairsResource
    {
        public struct Accounting
        {
            public const long Menu = 7020000;
            public const long View = 7020001; 
            public const long Add = 7020002;  
            public const long Edit = 7020003; 
            public const long Delete = 7020004; 
            public const long Export = 7020007; 
        }

        /// <summary>
        /// 项目
        /// </summary>
        public struct Project
        {
            /// <summary>
            /// Project and Assets share the 7040 thousand block, split by hundreds: Project is
            /// 70401xx and Assets is 70403xx.
            /// </summary>
            public const long Menu = 7040100;
            public const long View = 7040101;
            public const long Add = 7040102;
            public const long Edit = 7040103;
            public const long Delete = 7040104;
        }

        /// <summary>
        /// 应收账
        /// </summary>
        public struct ARAPCollect
        {
            /// <summary>
            /// Receivables and payables take the adjacent blocks 7051xxx and 7052xxx, each with
            /// Menu at 000.
            /// </summary>
            public const long Menu = 7051000;
            public const long View = 7051001;
            public const long Add = 7051002;
            public const long Edit = 7051003;
            public const long Delete = 7051004;
        }

        /// <summary>
        /// 应付账
        /// </summary>
        public struct ARAPPay
        {
            public const long Menu = 7052000;
            public const long View = 7052001;
            public const long Add = 7052002;
            public const long Edit = 7052003;
            public const long Delete = 7052004;
        }

		/// <summary>
		/// 固定资产
		/// </summary>
		public struct Assets
		{
			public const long Menu = 7040300;
			public const long View = 7040301;
			public const long Add = 7040302;
			public const long Edit = 7040303;
			public const long Delete = 7040304;
		}
    }
}
