namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.27's awards (StudyYear, its name).</summary>
    public class StudyYear : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
