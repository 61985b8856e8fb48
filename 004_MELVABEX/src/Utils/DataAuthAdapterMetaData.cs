using System.Collections.Generic;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Each constructor sets only one of ResourceId and ResourceIds. The other stays 0 or null, so
    /// readers must check which one was set.
    /// </summary>
    public class DataAuthAdapterMetaData
    {
        /// <summary>The SMS history's resource (the tools' SMS right, 9903002, as the tools desk checks it).</summary>
        public const long SmsSendHistory = 9903002;
        /// <summary>The field the data authority filters on for all of a resource's records (the default, the adder's id).</summary>
        public const string NodeData_All = "AddBy.Id";
        public long ResourceId { get; private set; }
        public IEnumerable<long> ResourceIds { get; private set; }
        public string Field { get; set; }
        public string DataAuthAdapterId { get; set; }

        /// <summary>
        /// Field defaults to "AddBy.Id" and the adapter id to an empty string.
        /// </summary>
        public DataAuthAdapterMetaData(long resourceId, string field = "AddBy.Id", string dataAuthAdapterId = "")
        {
            this.ResourceId = resourceId;
            this.Field = field;
            this.DataAuthAdapterId = dataAuthAdapterId;
        }

        public DataAuthAdapterMetaData(IEnumerable<long> resourceIds, string field = "AddBy.Id", string dataAuthAdapterId = "")
        {
            this.ResourceIds = resourceIds;
            this.Field = field;
            this.DataAuthAdapterId = dataAuthAdapterId;

        }
    }
}
