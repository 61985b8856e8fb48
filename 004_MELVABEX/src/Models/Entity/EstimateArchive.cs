namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// An employee's satisfaction survey (HRController.ReportCharts's satisfaction charts): each factor is a mark
    /// from 1 to 5, the charts count the marks per factor.
    /// </summary>
    public class EstimateArchive : Basic<long>
    {
        public virtual EmployeeArchive EmployeeArchive { get; set; }
        public virtual int Happily { get; set; }
        public virtual int Talent { get; set; }
        public virtual int Merit { get; set; }
        public virtual int Target { get; set; }
        public virtual int Base { get; set; }
        public virtual int Dev { get; set; }
        public virtual int Recognition { get; set; }
        public virtual int Overtime { get; set; }
        public virtual int PositionUp { get; set; }
        public virtual int Subsidy { get; set; }
        public virtual int Relationship { get; set; }
        public virtual int Atmosphere { get; set; }
        public virtual int Opportunity { get; set; }
    }
}
