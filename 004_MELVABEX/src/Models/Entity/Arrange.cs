namespace MELVABEX.Models.Entity
{
    public class Arrange : Basic<long>
    {
        public virtual int State { get; set; }
        public virtual long? BeginDate { get; set; }
        public virtual long? EndDate { get; set; }
        public virtual long? OwnerId { get; set; }
        public virtual long? TimeType { get; set; }
    }
}
