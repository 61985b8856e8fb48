namespace MELVABEX.Models.Entity
{
    /// <summary>A member's settings of the mobile app (alarms and reminders), one row per member (AddBy).</summary>
    public class AppUserConfig : Basic<long>
    {
        public virtual bool LoanState { get; set; }
        public virtual bool CommunicationAlarm { get; set; }
        public virtual bool TrafficAlert { get; set; }
        public virtual bool SignAlarm { get; set; }
        public virtual bool BirthdayAlarm { get; set; }
    }
}
