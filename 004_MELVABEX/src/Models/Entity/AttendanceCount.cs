namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// An employee's attendance and pay totals of one month (HRController.ReportCharts's attendance statistics):
    /// days worked, attendance rate, the pay parts and the A001–A025 pay items.
    /// </summary>
    public class AttendanceCount : Basic<long>
    {
        public virtual EmployeeArchive EmployeeArchive { get; set; }
        /// <summary>The employee's department (HRController.ReportCharts narrows the statistics by it).</summary>
        public virtual long? DepartmentId { get; set; }
        public virtual int Year { get; set; }
        public virtual int Month { get; set; }
        public virtual decimal? WorkingDays { get; set; }
        /// <summary>出勤率</summary>
        public virtual decimal? ChuQinLv { get; set; }
        public virtual decimal? TotalBasicPay { get; set; }
        public virtual decimal? TotalPostPay { get; set; }
        public virtual decimal? TotalMeritPay { get; set; }
        public virtual decimal? TotalMealAdd { get; set; }
        public virtual decimal? TotalFestivalAdd { get; set; }
        public virtual decimal? TotalAttendancePay { get; set; }
        public virtual decimal? QjddTotalStopWorkDays { get; set; }
        public virtual decimal? QjdTotalStopWorkDays { get; set; }
        public virtual decimal? TotalAbsentMoneys { get; set; }
        public virtual decimal? QjdTotalAbsenceMinutes { get; set; }
        public virtual decimal? TotalLateForMoneys { get; set; }
        public virtual decimal? A001totalMoneys { get; set; }
        public virtual decimal? A002totalMoneys { get; set; }
        public virtual decimal? A003totalMoneys { get; set; }
        public virtual decimal? A004totalMoneys { get; set; }
        public virtual decimal? A005totalMoneys { get; set; }
        public virtual decimal? A006totalMoneys { get; set; }
        public virtual decimal? A007totalMoneys { get; set; }
        public virtual decimal? A008totalMoney { get; set; }
        public virtual decimal? A009totalMoney { get; set; }
        public virtual decimal? A010totalMoney { get; set; }
        public virtual decimal? A011totalMoney { get; set; }
        public virtual decimal? A012totalMoney { get; set; }
        public virtual decimal? A013totalMoney { get; set; }
        public virtual decimal? A014totalMoneys { get; set; }
        public virtual decimal? A015totalMoneys { get; set; }
        public virtual decimal? A016totalMoneys { get; set; }
        public virtual decimal? A017totalMoney { get; set; }
        public virtual decimal? A018totalMoney { get; set; }
        public virtual decimal? A019totalMoney { get; set; }
        public virtual decimal? A020totalMoney { get; set; }
        public virtual decimal? A021totalMoney { get; set; }
        public virtual decimal? A022totalMoney { get; set; }
        public virtual decimal? A023totalMoney { get; set; }
        public virtual decimal? A024totalMoney { get; set; }
        public virtual decimal? A025totalMoney { get; set; }
    }
}
