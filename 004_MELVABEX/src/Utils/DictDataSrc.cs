using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>Dictionary data the pages look names up in: the storages and their spaces, and the sub-systems' right modules.</summary>
    public class DictDataSrc
    {
        /// <summary>Read afresh on each use, from the application's query factory.</summary>
        public static DictDataSrc Instance
        {
            get { return new DictDataSrc(); }
        }

        public List<Storage> Storages
        {
            get { return new EntityBiz<Storage>().FindAll(); }
        }

        public List<StorageSpace> StorageSpaces
        {
            get { return MELVABEXAppContext.GetQueryFactory().Query<StorageSpace>().ToList(); }
        }

        /// <summary>The right module of a sub-system: "storage" is the storages' module 5061000 (ProductController.StorageEdit's rights 5061002-5061004).</summary>
        public long SubSystem(string name)
        {
            return name == "storage" ? 5061000L : 0L;
        }
    }

    /// <summary>The level of a right within its module: the module's id plus the level is the right's id (5061003 updates a storage).</summary>
    public enum OpLevel : long
    {
        UPDATE = 3
    }
}
