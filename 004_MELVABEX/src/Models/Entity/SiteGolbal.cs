using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>Site-wide settings: IP blacklist, site and app opening, log retention.</summary>
    public abstract class SiteGolbal : Basic<long>
    {
        public virtual bool IfBlackIp { get; set; }
        /// <summary>Blacklisted IPs, one a line or separated by commas.</summary>
        public virtual string BlackIpList { get; set; }
        public virtual bool SiteOff { get; set; }
        public virtual string SiteOffMsg { get; set; }
        public virtual bool IfLock { get; set; }
        public virtual int LockNum { get; set; }
        public virtual bool LoginOpenTime { get; set; }
        public virtual int LoginStartHour { get; set; }
        public virtual int LoginStartMinute { get; set; }
        public virtual int LoginEndHour { get; set; }
        public virtual int LoginEndMinute { get; set; }
        public virtual bool AppOff { get; set; }
        public virtual string AppOffMsg { get; set; }
        public virtual bool AppOpenTime { get; set; }
        public virtual int AppStartHour { get; set; }
        public virtual int AppStartMinute { get; set; }
        public virtual int AppEndhour { get; set; }
        public virtual int AppEndMinute { get; set; }
        public virtual string APPVersion { get; set; }
        public virtual int AppLogRetainTime { get; set; }
        public virtual bool IsClearUserTrack { get; set; }
        public virtual int HeadquartersTime { get; set; }
        public virtual bool IsExtTaskAssign { get; set; }
        /// <summary>Allowed upload extensions, separated by commas.</summary>
        public virtual string FileExt { get; set; }
        /// <summary>Largest upload in MB.</summary>
        public virtual decimal? FileSize { get; set; }


        /// <summary>"OK" when a login is allowed now, else the message for the user.</summary>
        public virtual string ValidLoginTime()
        {
            if (!LoginOpenTime)
                return "OK";
            var today = DateTime.Now.Date;
            var start = today.AddHours(LoginStartHour).AddMinutes(LoginStartMinute);
            var end = today.AddHours(LoginEndHour).AddMinutes(LoginEndMinute);
            if (DateTime.Now < start || DateTime.Now > end)
                return string.Format("系统登录时间为{0}至{1}。", start.ToString("HH:mm"), end.ToString("HH:mm"));
            return "OK";
        }
    }
}
