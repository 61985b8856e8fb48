namespace MELVABEX.Models.Entity
{
    /// <summary>The communication records' holder of a résumé (HRController.25).</summary>
    public class Concat : Basic<long>
    {
    }
}
