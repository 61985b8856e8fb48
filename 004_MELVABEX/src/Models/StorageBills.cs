using System;
using MELVABEX.Models.Entity;

namespace MELVABEX.Models
{
    /// <summary>
    /// An inbound stock bill as ProductController.SaveInWork takes it: the project's stock bill
    /// (StorageOutAndInBill, stored under its name) with the posted, not stored, step values.
    /// </summary>
    public class StorageInBill : StorageOutAndInBill
    {
        /// <summary>"stock": the bill is turned final and its lines move the stock.</summary>
        public string Ex;

        /// <summary>"T": the bill is being deleted, so it is not turned final.</summary>
        public new string Del;
    }

    /// <summary>An outbound stock bill as ProductController.SaveOutWork takes it (Direction 1).</summary>
    public class StorageOutBill : StorageInBill
    {
        public StorageOutBill()
        {
            Direction = 1;
        }
    }

    /// <summary>Bill kinds the stock bills' <c>Type</c> compares with.</summary>
    public static class BillInType
    {
        /// <summary>A put-in (or take-out) bill of a storage space, done by the space's keeper (the value is chosen here).</summary>
        public const string R = "R";
    }
}
