namespace MELVABEX.Models.Entity
{
    public class Campaign : Basic<long>
    {
        public virtual bool have { get; set; }
        public virtual long? BeginDate { get; set; }
        public virtual long? EndDate { get; set; }
        public virtual long? State { get; set; }
        public virtual User CreateUser { get; set; }
    }
}
