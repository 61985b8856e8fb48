/*
 * Holds service permission codes for follow-ups, complaints and calls. All are built as block *
 * 1000 + suffix with one shared suffix layout: 0 Menu, 1 View, 2 Add, 3 Edit, 4 Delete, 5 Share, 6
 * Copy, 7 Export.
 */
namespace MELVABEX.Models
{
    /// <summary>
    /// 服务字典
    /// </summary>
    public struct ServicesResource
    {
        public struct FollowUp
        {
            /// <summary>
            /// Menu is 3030 * 1000 + 0000 = 3030000. Following the same layout, FollowUp.Export is
            /// 3030007, Complaints.Export is 3050007 and Calls.Export is 3020007.
            /// </summary>
            public const long Menu = 3030 * 1000 + 0000;
            public const long View = 3030 * 1000 + 1; 
            public const long Add = 3030 * 1000 + 2; 
            public const long Edit = 3030 * 1000 + 3; 
            public const long Delete = 3030 * 1000 + 4; 
            public const long Share = 3030 * 1000 + 5; 
            public const long Copy = 3030 * 1000 + 6; 
            public const long Export = 3030 * 1000 + 7; 
        }

        public struct Complaints
        {
            public const long Menu = 3050 * 1000 + 0000;
            public const long View = 3050 * 1000 + 1; 
            public const long Add = 3050 * 1000 + 2; 
            public const long Edit = 3050 * 1000 + 3; 
            public const long Delete = 3050 * 1000 + 4; 
            public const long Share = 3050 * 1000 + 5; 
            public const long Copy = 3050 * 1000 + 6; 
            public const long Export = 3050 * 1000 + 7; 
        }

        /// <summary>
        /// Calls takes the 3020 block, below FollowUp's 3030, even though it is declared last.
        /// </summary>
        public struct Calls
        {
            public const long Menu = 3020 * 1000 + 0000;
            public const long View = 3020 * 1000 + 1; 
            public const long Add = 3020 * 1000 + 2; 
            public const long Edit = 3020 * 1000 + 3; 
            public const long Delete = 3020 * 1000 + 4; 
            public const long Share = 3020 * 1000 + 5; 
            public const long Copy = 3020 * 1000 + 6; 
            public const long Export = 3020 * 1000 + 7; 
        }
    }
}
