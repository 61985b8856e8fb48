/*
 * Maintains warehouses and their storage spaces. Deleting a warehouse sets its recycle-bin flag
 * and updates the record. Saving one also syncs its Spaces list with the stored rows: new spaces
 * are inserted, matching ones are updated, and stored ones missing from the list are deleted.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Controllers
{
  //仓库Controller
  public class StorageController : LibraryController<Storage, long>
  {
    #region 重载基类方法

    /// <summary>
    /// 对删除进行额外操作
    /// </summary>
    /// <param name="factory"></param>
    /// <param name="m">对象</param>
    /// <returns></returns>
    protected override bool AfterDel(ICBCRMQueryFactory factory, Storage m)
    {
            m.InRecycleBin = true;

      factory.Repository.Update(m, "", null);
      return true;
    }


        /// <summary>
        /// 允许保存
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model">对象</param>
        /// <param name="check"></param>
        /// <returns></returns>
        protected override bool BeforeSave(ICBCRMQueryFactory factory, Storage model, ref bool check)
        {
            // This is loaded before the branch, so for a new warehouse it queries by the unsaved
            // id (below 1).
            var dspacelist = factory.Create<StorageSpace>(false).Where(p => p.StorageId == model.Id).ToList();
            if (model.Id < 1)
            {
                model.AddBy = memberShip.Current;
                model.InRecycleBin = false;
                // The warehouse is saved first, so the spaces get its id.
                model.Save();
                model.Spaces.ForEach(m =>
                {
                    m.StorageId = model.Id;
                    factory.Repository.Save(m, null, "");
                });
            }
            else
            {
                var spacelist = model.Spaces;
                model.Spaces.ForEach(m =>
                {
                    m.StorageId = model.Id;
                    if (m.Id < 1)
                    {
                        factory.Repository.Save(m, null, "");
                    }
                    else
                    {
                        // A space whose id has no stored row under this warehouse is neither saved
                        // nor updated.
                        var space = dspacelist.Find(d => d.Id == m.Id);
                        if (space != null)
                        {
                            space.No = m.No;
                            space.Name = m.Name;
                            // AddBy on each updated space is replaced by the current member.
                            space.AddBy = memberShip.Current;
                            factory.Repository.Update(space, "", null);
                        }
                    }

                });
                // Example: with stored spaces 1, 2 and 3 and a submitted list of 2 plus one with
                // id 0, space 2 is updated, the new one is inserted, and 1 and 3 are deleted.
                dspacelist.ForEach(m =>
                {
                    if (!spacelist.Exists(n => n.Id == m.Id))
                        factory.Repository.Delete(m, "", null);
                });

            }

            return true;
        }
        #endregion
    }
}
