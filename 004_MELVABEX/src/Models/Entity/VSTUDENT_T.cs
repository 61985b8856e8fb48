namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.StudentStaffData (VSTUDENT_T: the code reads its id only).</summary>
    public class VSTUDENT_T : Basic<string>
    {
    }
}
