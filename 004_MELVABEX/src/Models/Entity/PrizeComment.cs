namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.StudentStaffData's awards (PrizeComment, its name).</summary>
    public class PrizeComment : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
