namespace MELVABEX.Models.Entity
{
    public class BillNum : Basic<long>
    {
        public virtual int ModuleID { get; set; }

        public virtual string Value { get; set; }
    }
}
