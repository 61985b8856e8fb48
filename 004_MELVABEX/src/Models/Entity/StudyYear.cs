namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.StudentStaffData's awards (StudyYear, its name).</summary>
    public class StudyYear : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
