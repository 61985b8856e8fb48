using System;
using System.Collections.Generic;
using System.Data;
using MELVABEX.Utils;

namespace MELVABEX.Models.ModelBrivenexFlex
{
    /// <summary>The rows of a storage-bill query (OfficeController.StorageBills's OutStorageData/InStorageData): one dictionary per row, column name to value.</summary>
    public class OutStorage
    {
        public List<Dictionary<string, object>> Items { get; set; } = new List<Dictionary<string, object>>();

        public int ItemCount { get { return Items.Count; } }

        public void Load(DataSet ds)
        {
            Items.Clear();
            if (ds == null || ds.Tables.Count == 0) return;
            var table = ds.Tables[0];
            foreach (DataRow row in table.Rows)
            {
                var item = new Dictionary<string, object>();
                foreach (DataColumn col in table.Columns)
                    item[col.ColumnName] = row[col] == DBNull.Value ? null : row[col];
                Items.Add(item);
            }
        }

        public string ToJson(SysActionResult ret)
        {
            return ret.ToJsonText(Items);
        }
    }
}
