namespace MELVABEX.Models.Entity
{
    /// <summary>A record of HRController.27 (VStaffReward: the code reads its id only).</summary>
    public class VStaffReward : Basic<string>
    {
    }
}
