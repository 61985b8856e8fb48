/*
 * Manages warehouses (Storage) and their spaces (StorageSpace): adding, editing, soft-deleting,
 * listing and changing a warehouse's open state, with each action answering through ToJson with a
 * success flag and messages. Write actions first check a permission code with
 * memberShip.HasAuthorize, and edit, delete and state changes also pass the creator's user id read
 * from the stored record. A warehouse No must be unique among records not in the recycle bin.
 * Per-space Save or Update calls are followed by one factory.Repository.SubmitChange call.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        #region 仓库管理
        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("新增仓库")]
        public ActionResult ProductStorageAdd(ICBCRMQueryFactory factory, Storage model, List<StorageSpace> spacelist,MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5061002))
            {
                return ToJson(false, "您没有该操作权限", "新增失败", null, null);
            }
          // Recycled warehouses are ignored, so a No used only by a recycled record can be taken
          // again.
          var count=  factory.Create<Storage>(false).Where(p => p.No == model.No && p.InRecycleBin == false).Count();
            if (count > 0) return ToJson(false, "存在重复编号，请重新设置", "新增失败", null, null);
            // The warehouse is saved before its spaces because SaveNewSpace copies model.Id into
            // each space's StorageId.
            model.Save();
            if (spacelist != null && spacelist.Count > 0)
            {
                spacelist.ForEach(SaveNewSpace);
                // SubmitChange is called only when at least one space was posted.
                factory.Repository.SubmitChange();
            }
           void SaveNewSpace(StorageSpace t)
            {
                t.StorageId = model.Id;
                t.Save();
            }
            return ToJson(true, "新增成功", "新增成功", null, null);
        }

        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("编辑仓库")]
        public ActionResult ProductStorageUpdate(Storage model, long id, List<StorageSpace> spacelist, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Gives the creator's id, or the default value when no such warehouse exists or it has
            // no AddBy; HasAuthorize weighs it with the permission code.
            var userId = factory.Create<Storage>(false).Where(p => p.Id == id && p.AddBy != null).Select(p => p.AddBy.Id).FirstOrDefault();
            if (!memberShip.HasAuthorize(5061003,userId))
            {
                return ToJson(false, "您没有该操作权限", "编辑失败", null, null);
            }
            // The record being edited is excluded, so keeping its own No passes the check.
            var count = factory.Create<Storage>(false).Where(p => p.No == model.No && p.Id != id && p.InRecycleBin == false).Count();
            if (count >  0) return ToJson(false, "存在重复编号，请重新设置", "编辑失败", null, null);
            model.Update();
            // Holds every stored space of this warehouse, recycled ones included, since only
            // StorageId is filtered.
            var dspacelist = factory.Create<StorageSpace>(false).Where(p => p.StorageId == id).ToList();
            // A missing list is treated as empty, so every stored space is then marked recycled.
            if (spacelist == null) spacelist = new List<StorageSpace>();
            // Spaces are matched by Id. For example, stored ids 1, 2, 3 and posted ids 2, 3, 0:
            // space 1 is marked recycled, 2 and 3 are updated, and 0 is saved as new.
            dspacelist.ForEach(RecycleDroppedSpace);
            if (spacelist.Count > 0)
            {
                spacelist.ForEach(SaveOrUpdateSpace);
                factory.Repository.SubmitChange();
            }
           void RecycleDroppedSpace(StorageSpace t)
            {
                var vsp = spacelist.FirstOrDefault(p => p.Id == t.Id);
                if (vsp == null)
                    t.InRecycleBin = true;
            }
            void SaveOrUpdateSpace(StorageSpace t)
            {
                // A posted space updates the stored one with the same Id; with no match it is
                // inserted as new.
                var vsp = dspacelist.FirstOrDefault(p => t.Id == p.Id);
                t.StorageId = model.Id;
                if (vsp == null)
                    t.Save();
                else
                    t.Update();
            }
            return ToJson(true, "编辑成功", "编辑成功", null, null);
        }
        [SysLogFilter("删除仓库")]
        public ActionResult ProductStorageDel(ICBCRMQueryFactory factory, MemberShip memberShip, Storage model, long id)
        {
            var userId = factory.Create<Storage>(false).Where(p => p.Id == id && p.AddBy != null).Select(p => p.AddBy.Id).FirstOrDefault();
            if (!memberShip.HasAuthorize(5061004,userId))
            {
                return ToJson(false, "您没有该操作权限", "删除失败", null, null);
            }
            // Any stock in/out record that points at this warehouse blocks deletion.
            var count = factory.Create<StorageOutAndIn>(false).Where(p => p.StorageId == id).Count();
            if (count > 0) return ToJson(false, "仓库出入库记录存在不能删除", "删除失败", null, null);
            // Deletion is soft: the row stays with InRecycleBin set, and the list query filters it
            // out.
            model.InRecycleBin = true;
            model.Update();
            return ToJson(true, "删除成功", "删除成功", null, null);
        }
        public ActionResult GetStorageList(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5061000))
            {
                return ToJson(false, "您没有该操作权限", "", null, null);
            }
            // The true flag and DataAuthAdapterMetaData pass data-permission settings keyed by
            // code 5061000 and the AddBy.Id path. AsEnumerable moves the projection into memory,
            // where AddBy?.Id ?? 0 is allowed; an expression tree can't hold the null-conditional
            // operator.
            var query = factory.Create<Storage>(true, new DataAuthAdapterMetaData(5061000, "AddBy.Id", ""))
                .Where(p => p.InRecycleBin == false).AsEnumerable().Select(p => new
                {
                    p.Id,
                    UserId=p.AddBy?.Id??0,
                    p.No,
                    p.Name,
                    p.FzrName,
                    p.Size,
                    p.SpaceCount,
                    p.Remark,
                    p.LxrName
                }).ToList();
            return ToJson(true, "", "", new { rows = query }, null);
        }
        public ActionResult GetStorageSpaceList(ICBCRMQueryFactory factory,long storageId)
        {
            // No permission check is made here, and recycled spaces are returned too.
            var query = factory.Create<StorageSpace>(false).Where(p => p.StorageId == storageId).ToList();
            return ToJson(true, "", "", new { rows = query }, null);
        }
        public ActionResult GetStorageSpaceListAll(ICBCRMQueryFactory factory)
        {
            var query = factory.Create<StorageSpace>(false).ToList();
            return ToJson(true, "", "", new { rows = query }, null);
        }
        [SysLogFilter("更新仓库状态")]
        public ActionResult ProductStorageUpdateState(Storage model, long id, int state, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            var userId = factory.Create<Storage>(false).Where(p => p.Id == id && p.AddBy != null).Select(p => p.AddBy.Id).FirstOrDefault();
            if (!memberShip.HasAuthorize(5061003,userId))
            {
                return ToJson(false, "您没有该操作权限", "更新成功", null, null);
            }
            // The state value is stored as given, with no range check.
            model.IsOpen = state;
            model.Update();
            return ToJson(true, "更新成功", "更新成功", null, null);
        }
        #endregion


    }
}
