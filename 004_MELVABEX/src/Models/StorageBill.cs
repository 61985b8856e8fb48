using System.Collections.Generic;
using MELVABEX.Models.Entity;

namespace MELVABEX.Models
{
    /// <summary>A posted storage bill (OfficeController.StorageBills's SaveBill): the bill's fields and its lines.</summary>
    public class StorageBill
    {
        public string BillNo { get; set; }

        public string BusinessType { get; set; }

        public string ReMark { get; set; }

        public string OutStorageOperator { get; set; }

        public List<GoodsStorage> StorageList { get; set; }
    }
}
