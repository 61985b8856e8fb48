namespace MELVABEX.Models.Entity
{
    /// <summary>A prize level of HRController.StudentStaffData's awards (its name and number).</summary>
    public class PrizeLevel : Basic<string>
    {
        public virtual string Name { get; set; }
        public virtual int Num { get; set; }
    }
}
