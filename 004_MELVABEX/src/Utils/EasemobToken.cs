/*
 * Holds an access token with its application and lifetime values; nothing here derives
 * expires_time from create_time and expires_in.
 */
using System;

namespace MELVABEX.Utils
{
    public class EasemobToken
    {
        /// <summary>
        /// token创建时间
        /// </summary>
        public DateTime create_time { get; set; }
        /// <summary>
        /// token过期时间
        /// </summary>
        public DateTime expires_time { get; set; }
        public string access_token { get; set; }
        public double expires_in { get; set; }
        public string application { get; set; }
    }
}
