namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.27 (VSTUDENT_T: the code reads its id only).</summary>
    public class VSTUDENT_T : Basic<string>
    {
    }
}
