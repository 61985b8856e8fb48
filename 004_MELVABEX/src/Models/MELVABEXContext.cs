/*
 * Holds customer permission codes and customer category values. Each customer kind (Official,
 * Collaborate, Channel, Supply, Advertising, Competitor, Sociall) gets its own hundred-wide block
 * 1020N00 and repeats the same twelve action suffixes 01 to 12. Any code can therefore be rebuilt
 * as block plus suffix. Contacts, the small View-only structs, CenterExpert and
 * InternationalWaters use other ranges. CustomerDict holds a separate set of category values under
 * the same kind names.
 */
namespace MELVABEX.Models
{
    public struct CustomerResource
    {
        #region 官网

        /// <summary>
        /// 我的客户
        /// </summary>
        public struct Official
        {
            /// <summary>
            /// The suffix order is shared by every customer kind below: 01 View, 02 Add, 03 Edit,
            /// 04 Delete, 05 Share, 06 MoveIntoInternational, 07 BelongTo, 08 Copy, 09 Export, 10
            /// SMS, 11 Email, 12 NoPage.
            /// </summary>
            public const long View = 1020101; 
            public const long Add = 1020102; 
            public const long Edit = 1020103; 
            public const long Delete = 1020104; 
            public const long Share = 1020105; 
            public const long MoveIntoInternational = 1020106; 
            public const long BelongTo = 1020107; 
            public const long Copy = 1020108; 
            public const long Export = 1020109; 
            public const long SMS = 1020110; 
            public const long Email = 1020111; 
            public const long NoPage = 1020112; 
        }

        /// <summary>
        /// The blocks run in parallel. Collaborate.Export = 1020300 + 9 = 1020309, the same suffix
        /// as Official.Export 1020109.
        /// </summary>
        public struct Collaborate
        {
            public const long View = 1020301;
            public const long Add = 1020302;
            public const long Edit = 1020303;
            public const long Delete = 1020304;
            public const long Share = 1020305;
            public const long MoveIntoInternational = 1020306;
            public const long BelongTo = 1020307;
            public const long Copy = 1020308;
            public const long Export = 1020309;
            public const long SMS = 1020310;
            public const long Email = 1020311;
            public const long NoPage = 1020312;
        }

        public struct Channel
        {
            public const long View = 1020401;
            public const long Add = 1020402;
            public const long Edit = 1020403;
            public const long Delete = 1020404;
            /// <summary>
            /// Worked example: block 1020400 plus Share suffix 05 gives 1020405.
            /// </summary>
            public const long Share = 1020405;
            public const long MoveIntoInternational = 1020406;
            public const long BelongTo = 1020407;
            public const long Copy = 1020408;
            public const long Export = 1020409;
            public const long SMS = 1020410;
            public const long Email = 1020411;
            public const long NoPage = 1020412;
        }

        public struct Supply
        {
            public const long View = 1020501;
            public const long Add = 1020502;
            public const long Edit = 1020503;
            public const long Delete = 1020504;
            public const long Share = 1020505;
            public const long MoveIntoInternational = 1020506;
            public const long BelongTo = 1020507;
            public const long Copy = 1020508;
            public const long Export = 1020509;
            public const long SMS = 1020510;
            public const long Email = 1020511;
            public const long NoPage = 1020512;
        }

        public struct Advertising
        {
            public const long View = 1020601;
            public const long Add = 1020602;
            public const long Edit = 1020603;
            public const long Delete = 1020604;
            public const long Share = 1020605;
            public const long MoveIntoInternational = 1020606;
            public const long BelongTo = 1020607;
            public const long Copy = 1020608;
            public const long Export = 1020609;
            public const long SMS = 1020610;
            public const long Email = 1020611;
            public const long NoPage = 1020612;
        }

        public struct Competitor
        {
            public const long View = 1020701;
            public const long Add = 1020702;
            public const long Edit = 1020703;
            public const long Delete = 1020704;
            public const long Share = 1020705;
            public const long MoveIntoInternational = 1020706;
            public const long BelongTo = 1020707;
            public const long Copy = 1020708;
            public const long Export = 1020709;
            public const long SMS = 1020710;
            public const long Email = 1020711;
            public const long NoPage = 1020712;
        }

        /// <summary>
        /// Block 10208 is the last customer kind. Its name is spelled Sociall, matching
        /// CustomerDict.Category.Sociall.
        /// </summary>
        public struct Sociall
        {
            public const long View = 1020801;
            public const long Add = 1020802;
            public const long Edit = 1020803;
            public const long Delete = 1020804;
            public const long Share = 1020805;
            public const long MoveIntoInternational = 1020806;
            public const long BelongTo = 1020807;
            public const long Copy = 1020808;
            public const long Export = 1020809;
            public const long SMS = 1020810;
            public const long Email = 1020811;
            public const long NoPage = 1020812;
        }

        /// <summary>
        /// Contacts uses block 10300 and drops Share, MoveIntoInternational and BelongTo. It keeps
        /// the customer suffixes for the remaining actions, so Copy is still 08 and 05 to 07 stay
        /// unused.
        /// </summary>
        public struct Contacts
        {
            public const long View = 1030001;
            public const long Add = 1030002;
            public const long Edit = 1030003;
            public const long Delete = 1030004;
            public const long Copy = 1030008;
            public const long Export = 1030009;
            public const long SMS = 1030010;
            public const long Email = 1030011;
            public const long NoPage = 1030012;
        }

        /// <summary>
        /// Tree, Analysis, Dynamics and PriceList use bare three-digit codes 307 to 311 instead of
        /// the seven-digit block scheme, so they cannot be derived from any block.
        /// </summary>
        public struct Tree
        {
            public const long View = 307;
        }

        public struct Analysis
        {
            public const long View = 308;
        }

        public struct Dynamics
        {
            public const long View = 309;
        }

        public struct PriceList
        {
            public const long View = 310;
            public const long Edit = 311;
        }

        /// <summary>
        /// CenterExpert spans two blocks: View and BeLong fall in 10209xx, while NoPage is 1021002.
        /// </summary>
        public struct CenterExpert
        {
            public const long View = 1020991;
            public const long BeLong = 1020997; 
            public const long NoPage = 1021002; 
        }

        /// <summary>
        /// InternationalWaters and CenterExpert share block 10209. Here View is the base 1020900
        /// and Reset is 1020907, while CenterExpert sits at 1020991 and 1020997 near the top of the
        /// block.
        /// </summary>
        public struct InternationalWaters
        {
            public const long View = 1020900;
            public const long Reset = 1020907; 
        }

        #endregion

    }

    /// <summary>
    /// These category values are not permission codes. They follow their own numbering (10107,
    /// 10131 to 10135, 11170) and line up with the customer kinds by name only.
    /// </summary>
    public struct CustomerDict
    {
        public struct Category
        {
            /// <summary>
            /// Official's 10107 stands apart from the consecutive 10131 to 10135 used by the next
            /// five kinds.
            /// </summary>
            public const long Official = 10107;
            public const long Collaborate = 10131;
            public const long Channel = 10132;
            public const long Supply = 10133;
            public const long Advertising = 10134;
            public const long Competitor = 10135;
            public const long Sociall = 11170;
        }
    }
}
