namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.StudentStaffData (VStaffReward: the code reads its id only).</summary>
    public class VStaffReward : Basic<string>
    {
    }
}
