namespace MELVABEX.Models.Entity
{
    /// <summary>A receivable or payable (应收/应付) of a contract; Type tells which.</summary>
    public class ARAP : Basic<long>
    {
        public virtual int Type { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual string CustomerName { get; set; }
        public virtual decimal NotSettleMoney { get; set; }
        public virtual int? State { get; set; }
        public virtual bool? DelFlag { get; set; }
        public virtual System.Collections.Generic.IList<ARAPWriteOff> ArapWriteOff { get; set; }
        public virtual string Colligate { get; set; }
        public virtual string Unit { get; set; }
        public virtual User Auditor { get; set; }
        public virtual int? AuditStep { get; set; }

        /// <summary>Readies a posted receivable/payable to be added as a new record.</summary>
        public virtual void ParseValue()
        {
            Id = 0;
            AddTime = System.DateTime.Now;
        }
    }
}
