namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.StudentStaffData (AllGirlStudentInfor: the code reads its id only).</summary>
    public class AllGirlStudentInfor : Basic<string>
    {
    }
}
