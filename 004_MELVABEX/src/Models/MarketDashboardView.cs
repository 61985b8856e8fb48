namespace MELVABEX.Models
{
    /// <summary>The counts of the market dashboard page (MarketController.ContractDashboard).</summary>
    public class MarketDashboardView
    {
        public int ContractCount { get; set; }
        public int MyContractCount { get; set; }
        public int MyCommittedContractCount { get; set; }
        public int AllCommittedContractCount { get; set; }
        public int MyApprovedstatusContractCount { get; set; }
        public int AllApprovedstatusContractCount { get; set; }
        public int MyPendsigncontractCount { get; set; }
        public int AllPendsigncontractCount { get; set; }
        public int CustomerCount { get; set; }
        public decimal CustomerCountPerc { get; set; }
        public long CustomerCountLeads { get; set; }
        public int NewTaskCount { get; set; }
        public int OutofTaskCount { get; set; }
        public int NoticeCount { get; set; }
        public int NewNoticeCount { get; set; }
        public int TodoListCount { get; set; }
        public int NewToDoListCount { get; set; }
        public int OutofToDoListCount { get; set; }
        public int DepartNoticeCount { get; set; }
        public int NewDepartNoticeCount { get; set; }
        public int InvalidDepartNoticeCount { get; set; }
        public int CalendarCount { get; set; }
    }
}
