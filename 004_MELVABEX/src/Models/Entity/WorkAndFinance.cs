using System;

namespace MELVABEX.Models.Entity
{
    public class WorkAndFinance : Basic<long>
    {
        public virtual int SystemName { get; set; }
        public virtual long SystemPk { get; set; }
        public virtual string Code { get; set; }
        public virtual string ApplyUser { get; set; }
        public virtual string Adept { get; set; }
        public virtual string ApplyDate { get; set; }
        public virtual string Formulator { get; set; }
        public virtual DateTime? FormulatorTime { get; set; }
        public virtual int MsgType { get; set; }
        public virtual string FormNumber { get; set; }
        public virtual int EngineeringType { get; set; }
        public virtual string EngineeringName { get; set; }
        public virtual string CP { get; set; }
        public virtual User CreateBy { get; set; }
        public virtual DateTime? CreateTime { get; set; }
        public virtual int State { get; set; }
        public virtual string StateData { get; set; }
        public virtual string PurchaseContent { get; set; }
    }
}
