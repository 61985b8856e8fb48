namespace MELVABEX.Models.Entity
{
    /// <summary>The communication records' holder of a résumé (HRController.ResumeTracking).</summary>
    public class Concat : Basic<long>
    {
    }
}
