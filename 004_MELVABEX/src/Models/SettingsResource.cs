/*
 * Holds system settings permission codes, mostly written as block * 1000 + suffix. Every struct
 * here uses suffix 1 for View, 3 for Edit and 4 for Delete where those actions exist. The Enable
 * and Desable suffixes, however, differ from struct to struct. Several structs share a thousand
 * block split by hundreds, such as Group and Post in 9040 and the interface structs in 9070. Auth
 * uses literals instead.
 */
namespace MELVABEX.Models
{
    public struct SettingsResource
    {
        /// <summary>
        /// 用户管理
        /// </summary>
        public struct User
        {
            /// <summary>
            /// Here Enable is 9060006 and Desable is 9060007. This is the opposite order from
            /// Group, Post, Expando and Auth, where Desable has the lower code.
            /// </summary>
            public const long View = 9060 * 1000 + 1; 
            public const long Add = 9060 * 1000 + 2; 
            public const long Edit = 9060 * 1000 + 3; 
            public const long Delete = 9060 * 1000 + 4; 
            public const long Desable = 9060 * 1000 + 7; 
            public const long Enable = 9060 * 1000 + 6; 
        }

        /// <summary>
        ///组管理
        /// </summary>
        public struct Group 
        {
            /// <summary>
            /// Group takes 9040101 to 9040106 and Post takes 9040201 to 9040206 in the same
            /// thousand block.
            /// </summary>
            public const long View = 9040 * 1000 + 101; 
            public const long Add = 9040 * 1000 + 102; 
            public const long Edit = 9040 * 1000 + 103; 
            public const long Delete = 9040 * 1000 + 104; 
            public const long Desable = 9040 * 1000 + 105; 
            public const long Enable = 9040 * 1000 + 106; 
        }

        /// <summary>
        /// 岗位管理
        /// </summary>
        public struct Post
        {
            public const long View = 9040 * 1000 + 201; 
            public const long Add = 9040 * 1000 + 202; 
            public const long Edit = 9040 * 1000 + 203; 
            public const long Delete = 9040 * 1000 + 204; 
            public const long Desable = 9040 * 1000 + 205; 
            public const long Enable = 9040 * 1000 + 206; 
        }

        /// <summary>
        /// 模块管理
        /// </summary>
        public struct Expando
        {
            /// <summary>
            /// 9200 * 1000 + 0001 = 9200001, since the leading zeros are plain decimal. Suffix 5 is
            /// skipped between Delete (4) and Desable (6).
            /// </summary>
            public const long View = 9200 * 1000 + 0001;
            public const long Add = 9200 * 1000 + 0002;
            public const long Edit = 9200 * 1000 + 0003;
            public const long Delete = 9200 * 1000 + 0004;
            public const long Desable = 9200 * 1000 + 0006;
            public const long Enable = 9200 * 1000 + 0007;
        }

        /// <summary>
		/// 系统日志
		/// </summary>
		public struct SysLog
        {
            public const long View = 9080 * 1000 + 101;
        }

        /// <summary>
        /// 权限管理
        /// </summary>
        public struct Auth
        {
            /// <summary>
            /// These are literal codes in block 9050. Desable (9050005) is below Enable (9050006),
            /// and CanAuth takes 7.
            /// </summary>
            public const long View = 9050001;
            public const long Add = 9050002;
            public const long Edit = 9050003;
            public const long Delete = 9050004;
            public const long Enable = 9050006;
            public const long Desable = 9050005;
            public const long CanAuth = 9050007;
            /// <summary>
            /// UserManage is 9200008, outside this struct's 9050 block and next after
            /// Expando.Enable 9200007.
            /// </summary>
            public const long UserManage = 9200008; //权限管理下是否可以管理账号
        }
      

        /// <summary>
		/// 公网域名接口
		/// </summary>
		public struct CmySiteInterface
        {
            /// <summary>
            /// These equal the PelvoraInterface codes (9070301 and 9070303), so granting one also
            /// grants the other.
            /// </summary>
            public const long View = 9070 * 1000 + 301;
            public const long Edit = 9070 * 1000 + 303;
        }

        /// <summary>
        /// 邮件接口
        /// </summary>
        public struct EmailInterface
        {
            /// <summary>
            /// The interface structs split block 9070 by hundreds, each with View at x01 and Edit
            /// at x03: SmS 9070101, Email 9070201, Pelvora and CmySite 9070301, Call 9070501.
            /// </summary>
            public const long View = 9070 * 1000 + 201;
            public const long Edit = 9070 * 1000 + 203;
        }

        /// <summary>
        /// 短信接口
        /// </summary>
        public struct SmSInterface
        {
            public const long View = 9070 * 1000 + 101;
            public const long Edit = 9070 * 1000 + 103;
        }

        /// <summary>
        /// 语音接口
        /// </summary>
        public struct CallInterface
        {
            public const long View = 9070 * 1000 + 501;
            public const long Edit = 9070 * 1000 + 503;
        }

        /// <summary>
        /// Vcb服务器接口
        /// </summary>
        public struct PelvoraInterface
        {
            public const long View = 9070 * 1000 + 301;
            public const long Edit = 9070 * 1000 + 303;
        }

        /// <summary>
        /// SysSetting
        /// </summary>
        public struct SySSettings
        {
            /// <summary>
            /// 9010 * 1000 + 0000 = 9010000, and only a Menu code is defined.
            /// </summary>
            public const long Menu = 9010 * 1000 + 0000; 
        }

        /// <summary>
		/// 公司信息
		/// </summary>
		public struct CompanyInfo
        {
            /// <summary>
            /// 9110 * 1000 + 01 = 9110001. CompanyInfo, SiteGolbal, Customer and Office each take
            /// their own 91x0 block, with View at 01 and Edit at 03.
            /// </summary>
            public const long View = 9110 * 1000 + 01;
            public const long Edit = 9110 * 1000 + 03;
        }

        /// <summary>
        /// 站点全局设置
        /// </summary>
        public struct SiteGolbal
        {
            public const long View = 9120 * 1000 + 01;
            public const long Edit = 9120 * 1000 + 03;
        }

        /// <summary>
        /// 客户共享与流转设置
        /// </summary>
        public struct Customer
        {
            public const long View = 9130 * 1000 + 01;
            public const long Edit = 9130 * 1000 + 03;
        }

        /// <summary>
        /// 企业办公设置
        /// </summary>
        public struct Office
        {
            public const long View = 9150 * 1000 + 01;
            public const long Edit = 9150 * 1000 + 03;
        }

        /// <summary>
		/// 回收客户
		/// </summary>
		public struct RecycleBinCustomer
        {
            public const long View = 9100 * 1000 + 01;
            public const long Delete = 9100 * 1000 + 04;
            /// <summary>
            /// Retore uses suffix 11: 9100 * 1000 + 11 = 9100011.
            /// </summary>
            public const long Retore = 9100 * 1000 + 11;
        }

        /// <summary>
        /// HR设置
        /// </summary>
        public struct HR
        {
            /// <summary>
            /// HR has both a Menu (9160000) and a View (9160001) in one block.
            /// </summary>
            public const long Menu = 9160 * 1000 + 0000;

            public const long View = 9160 * 1000 + 01;
            public const long Edit = 9160 * 1000 + 03;
        }


        /// <summary>
        /// 附件管理
        /// </summary>
        public struct Upload
        {
            public const long View = 9150 * 1000 + 01; //附件下载查看
            /// <summary>
            /// Delete and CanUpload are in block 9020 (9020004 and 9020005), not in the block of
            /// View above.
            /// </summary>
            public const long Delete = 9020 * 1000 + 004; //删除
            public const long CanUpload = 9020 * 1000 + 005;
        }
    }
}
