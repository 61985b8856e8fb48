namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.StudentStaffData (PostStaff: the code reads its id only).</summary>
    public class PostStaff : Basic<string>
    {
    }
}
