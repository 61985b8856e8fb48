/*
 * Holds HR permission codes as long constants, grouped by feature. In each code the last digit
 * picks the action within its feature block: 0 Menu, 1 View, 2 Add, 3 Edit, 4 Delete, 9 Export.
 * CheckIn, CheckInAnalysis and UserTrack take the consecutive tens blocks 606031x, 606032x and
 * 606033x.
 */
namespace MELVABEX.Models
{
    public struct HRResource
    {
        /// <summary>
        /// 考勤记录
        /// </summary>
        public struct CheckIn 
        { 
            public const long Menu = 6060310;
            public const long View = 6060311; 
            public const long Add = 6060312; 
            public const long Edit = 6060313; 
            public const long Delete = 6060314; 

            /// <summary>
            /// Verify takes the spare suffix 5 and Export takes 9, which leaves 6 to 8 free in this
            /// block.
            /// </summary>
            public const long Verify = 6060315; 
            public const long Export = 6060319; 

            
        }
        /// <summary>
        /// 考勤分析
        /// </summary>
        public struct CheckInAnalysis
        {
            public const long Menu = 6060320;
            public const long View = 6060321;
            public const long Export = 6060329;
            

        }

        /// <summary>
        /// There is no Menu code here. Integrl and RewardTmpl use the hundreds blocks 60602xx and
        /// 60601xx instead.
        /// </summary>
        public struct Integrl 
        { 
            public const long View = 6060201; 
            public const long Add = 6060202; 
            public const long Edit = 6060203; 
            public const long Delete = 6060204; 
        }

        /// <summary>
        /// 奖罚模板
        /// </summary>
        public struct RewardTmpl 
        { 
            public const long View = 6060101; 
            public const long Add = 6060102; 
            public const long Edit = 6060103; 
            public const long Delete = 6060104; 
        }

        /// <summary>
        /// 轨迹查看
        /// </summary>
        public struct UserTrack 
        { 
            public const long Menu = 6060330; 
            public const long View = 6060331; 
            public const long Export = 6060339; 
        }
    }
}
