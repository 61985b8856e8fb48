/*
 * Handles three fixed-asset workflows: use and transfer requests, scrap requests, and monthly
 * depreciation. Request actions build an entity from the posted model, save it, and write ToBeDone
 * records addressed either to the asset's current user or to every available user of a given role
 * type. Scrap requests move through numeric states in EditState, and the stop-depreciation flag
 * that step writes onto the asset decides which assets SaveDepreciation picks up. Deletes set
 * InRecycleBin rather than removing rows. Depreciation adds one record per asset, type and month,
 * and lowers the asset's NetWorth each time a record is added.
 */
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Brivenex.QDF.LinqToHqlProvider;
namespace MELVABEX.Controllers
{
    public partial class OfficeController:BaseController
    {
        #region 固定资产领用和调拨
         /// <summary>
         /// Registers two handlers on a SysActionResult and passes it to SaveReturnResult, then
         /// always redirects to the use-request list page.
         /// </summary>
         public RedirectResult Get(string filter)
          {
              MELVABEX.Utils.SysActionResult ret = new MELVABEX.Utils.SysActionResult ();
              // Each FixedAssetsUse entity is replaced by an anonymous object with only id, state
              // and number, so no other fields reach the result.
              ret.OnParseEntity += (s, a) =>
              {
                  FixedAssetsUse model = (FixedAssetsUse)a.Entity;
                  a.Entity =new
                  {
                      id = model.Id,
                      state=model.State,
                      number = model.Number
                  };
              };
              ret.OnParseProp += (s, a) =>
              {
                  // The property name is lowercased first, so "Assets" in any casing matches;
                  // other properties keep their values.
                  var prop = a.PropName.ToLower();
                  if (prop == "assets")
                  {
                      FixedAssets f = (FixedAssets)a.Val;
                      a.Val = new
                       {
                           id=f.Id,
                           number = f.AssetsNo,
                           name = f.Name
                       };
                  }
              };
              SaveReturnResult(ret, true);
              return Redirect("/PivotTable/Office/FixedAssetsUseList");
          }
        /// <summary>
        /// 领用申请提交
        /// </summary>
        /// <param name="m"></param> 
        /// <returns></returns>
        [HttpPost, Posted("AssetsId")]
        public RedirectResult Save(FixedAssetsUseModel m,string url)
        {
            User user = MELVABEXSessionManager.Identity().Current;
            // With a null model or AssetsId of 0, nothing is saved, but the method still falls
            // through to the redirect below.
            if (m != null && m.AssetsId!=0)
            {
                FixedAssetsUse model = new FixedAssetsUse();
                model.AddBy = user;
                model.AddTime = DateTime.Now;
                // Every new request starts in state 1; the same value picks the state label used
                // in the to-do title below.
                model.State = 1;
                model.LeaveData = m.LeaveData;//调拨或领用日期
                // The loaded asset is used twice: it is attached to the request, and its UsesBy
                // user becomes the to-do recipient.
                FixedAssets assets = model.Get<FixedAssets>(m.AssetsId);//固定资产
                model.Assets = assets;
                model.NewDept = m.NewDept;//调拨或领用调拨部门
                model.NewReason = m.NewReason;//调拨或领用调拨原因
                model.NewPlace = m.NewPlace;//调拨或领用调拨地点
                model.OldDept = m.OldDept;//调拨或领用调拨原部门
                model.OldReason = m.OldReason;//调拨或领用调拨时原原因
                model.OldPlace = m.OldPlace;//调拨或领用时原地点
                model.Pic = m.Pic;
                model.NewStute = m.NewStute;
                model.ReMark = m.ReMark;
                model.Save();
                #region 生成编号
                // Runs after model.Save(), so the max covers all stored rows. Number is cast to
                // Int in SQL, so the values compare as numbers rather than as strings.
                object maxUseNumber = model.Repository.ExecuteScalar("select max(cast(Number as Int)) from FixedAssetsUse");//固定资产调拨或领用申请最大编号
                // A null or DBNull max (no numbered rows) gives "1". A max of 41 gives "42".
                model.Number = maxUseNumber == null || maxUseNumber == DBNull.Value ? "1" : (Convert.ToInt32(maxUseNumber) + 1).ToString();
                #endregion
                User employee = assets.UsesBy;
                #region 待办
                // RelationType 3 and RelationId tie this to-do to the use request just saved. The
                // sender is the signed-in user and the receiver is the asset's user.
                MELVABEXAppContext.GetQueryFactory().NRepository.Save(new ToBeDone
                 {
                     From = user,
                     FromName = user.FullName,
                     To = employee,
                     ToName = employee.FullName,
                     AddTime = DateTime.Now,
                     RelationType = 3,
                     Title = "固定资产" + new StateFieldHelper().GetRelationFieldInfo("MELVABEX.Models", "FixedAssetsUse", "state", model.State.ToString()) + "通知",
                     Content = "待办描述",
                     InRecycleBin = false,
                     RelationId = model.Id
                 });
                #endregion                
            }
            // A url is followed only when Url.IsLocalUrl accepts it. Null or non-local urls go to
            // the default list page.
            if (url != null && Url.IsLocalUrl(url))
            {
                return Redirect(url);//如果是从我的待办跳转过来，返回待办列表
            }
            else
            {
                return Redirect("/PivotTable/Office/FixedAssetsUseList");
            }
        }
         /// <summary>
         /// 领用时选择资产(显示可领用资产：已完工投入使用的和已调拨的)
         /// </summary>
         /// <param name="name"></param>
         /// <returns></returns>
         public JsonResult GetFixedAssets(string  name)
          {
              User user = MELVABEXSessionManager.Identity().Current;
              // Returns assets whose name contains the text and whose state is 2 or 5, the states
              // the summary calls available for use.
              IList<FixedAssets> list= user.Repository.CreateObjQuery<FixedAssets>().Where(c => c.Name.Contains(name)&&(c.State==2||c.State==5)).All();
              return Json(list);
          }
         /// <summary>
         /// 领用时，显示自己的固定资产
         /// </summary>
         /// <returns></returns>
         public JsonResult GetMyFixedAssets()
         {
             User user = MELVABEXSessionManager.Identity().Current;
             // Only assets whose UsesBy user is the signed-in user are returned, projected to id,
             // number and name.
             IList<FixedAssets> list = user.Repository.CreateObjQuery<FixedAssets>().Where(c => c.UsesBy.Id == user.Id).All();
             return Json(list.Select(c => new FixedAssetsModel
             {
                 Id = c.Id,
                 Number = c.AssetsNo,
                 Name = c.Name
             }));
         }
        /// <summary>
        /// 匹配用户
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public JsonResult GetUser(string filter)
        {
            SysActionResult ret = new SysActionResult();
            // Each matching User is reduced to id and full name before Execute builds the result
            // for the filter.
            ret.OnParseEntity += (s, a) =>
            {
                User model = (User)a.Entity;
                a.Entity = new
                {
                    id = model.Id,
                    name = model.FullName
                };
            };
            return new JsonResult { Data =Execute<User>(filter, ret) };
        }
         [HttpPost, Posted("NewDept", "NewReason", "NewPlace", "LeaveData")]
        public void Edit(FixedAssetsUse m)
        {
            // The stored request is loaded by the posted Id, and its Assets reference is reloaded
            // from the posted asset id.
            FixedAssetsUse old = m.Get<FixedAssetsUse>(m.Id);
            old.Assets = old.Get<FixedAssets>(m.Assets.Id);
            // Posted values are copied onto the loaded entity, and Update then persists that
            // loaded entity rather than the posted one.
            MapperHelper.Copy<FixedAssetsUse>(m, old);
            //执行修改
            old.Update();
        }
         /// <summary>
         /// 删除
         /// </summary>
         [HttpPost]
         public void Del(long[] ids)
         {
             if (ids != null)
             {
                 FixedAssetsUse model = null;
                 // All requested rows are fetched in one query. Ids with no match are skipped in
                 // the loop below.
                 IList<FixedAssetsUse> all = Repository.FindAll<FixedAssetsUse>(c => c.Id.In(ids));
                 IList<Basic<long>> olds = new List<Basic<long>>();
                 // Loops over the input ids rather than the fetched rows, so a repeated id adds
                 // the same entity to olds twice.
                 foreach (var item in ids)
                 {
                     if (all.Any(c => c.Id == item))
                     {
                         model = all.First(c => c.Id == item);
                         // This is a soft delete: the row stays and is only flagged as in the
                         // recycle bin.
                         model.InRecycleBin = true  ;
                         olds.Add(model);
                     }
                 }
                 // All flagged rows go to the repository in a single Modify call.
                 Repository.Modify(olds);
             }
         }
         #endregion   
         #region 固定资产报废
         /// <summary>
         /// 匹配报废单
         /// </summary>
         /// <param name="filter"></param>
         /// <returns></returns>
         public JsonResult GetFixedAssetsScrap(string filter)
         {
             SysActionResult ret = new SysActionResult();
             ret.OnParseEntity += (s, a) =>
             {
                 FixedAssetsScrap model = (FixedAssetsScrap)a.Entity;
                 // Besides id, bill number and number, the scrap's asset id is exposed, so the
                 // Assets reference must be set on each matched scrap.
                 a.Entity = new
                 {
                     id = model.Id,
                     assetsid=model.Assets.Id,
                     billno = model.BillNo,
                     number = model.Number
                 };
             };
             return new JsonResult { Data = Execute<FixedAssetsScrap>(filter, ret) };
         }
         [HttpPost]
         public JsonResult GetScrap(string billno)
         {
             FixedAssetsScrapModel m = new FixedAssetsScrapModel();
             // Looks up the first scrap whose BillNo equals the argument and flattens it, with its
             // asset, into a FixedAssetsScrapModel.
             FixedAssetsScrap fixedAssetsScrap = (FixedAssetsScrap)Repository.FindFirst<FixedAssetsScrap>(new Condition("BillNo", billno, ConditionType.Equal));
            
             m.Id = fixedAssetsScrap.Id;
             // State is sent as a string, matching the string form that EditState compares
             // against.
             m.State = fixedAssetsScrap.State.ToString();
             m.BillNo = fixedAssetsScrap.BillNo;
             m.Assets = new FixedAssetsModel();
             m.Assets.Id = fixedAssetsScrap.Assets.Id;
             m.Assets.BillMoney = fixedAssetsScrap.Assets.BillMoney;
             m.Assets.EntryTime = fixedAssetsScrap.Assets.EntryTime;  
             m.Assets.Number = fixedAssetsScrap.Assets.AssetsNo;
             m.Assets.Name = fixedAssetsScrap.Assets.Name;
             m.ScrapTime = fixedAssetsScrap.ScrapTime;
             m.Pic = fixedAssetsScrap.Pic;
             m.iCloud = fixedAssetsScrap.iCloud;
             m.Qualitative = fixedAssetsScrap.Qualitative;
             m.ScrapRate = fixedAssetsScrap.ScrapRate;
             m.ReMark = fixedAssetsScrap.ReMark;
             return new JsonResult { Data = m };
         }

          /// <summary>
         /// 报废申请提交
         /// </summary>
         /// <param name="m"></param> 
        /// <returns></returns>
         [HttpPost, Posted("ScrapTime", "BillNo")]
         public void Save(FixedAssetsScrapModel m,string url)
         {
             User user = MELVABEXSessionManager.Identity().Current;
             // The guard needs m.Id to be non-null, but the id itself is not used. A new
             // FixedAssetsScrap is created in state 1 and the asset is taken from m.Assets.Id.
             if (m != null && m.Id != null)
             {
                 FixedAssetsScrap model = new FixedAssetsScrap();
                 model.AddBy = user;
                 model.AddTime = DateTime.Now;
                 model.State = 1;
                 model.ScrapTime = m.ScrapTime;//报废日期
                 FixedAssets assets = model.Get<FixedAssets>(m.Assets.Id);//固定资产
                 model.Assets = assets;
                 model.BillNo = m.BillNo;//固定资产单据编号
                 model.ScrapRate=m.ScrapRate;//报废率
                 model.Qualitative=m.Qualitative;//预计残余价值
                 model.Pic = m.Pic;//图片说明
                 model.iCloud=m.iCloud;//回收再利用
                 model.ReMark = m.ReMark;//备注
                 model.Save();
                 // The asset's current user receives the notice, as with use requests.
                 User employee = assets.UsesBy;
                 #region 待办
                 // RelationType 2 marks scrap to-dos, against 3 for use requests. The title's
                 // state label is looked up for state 1.
                 MELVABEXAppContext.GetQueryFactory().NRepository.Save(new ToBeDone
                 {
                     From = user,
                     FromName = user.FullName,
                     To = employee,
                     ToName = employee.FullName,
                     AddTime = DateTime.Now,
                     RelationType =2 ,
                     Title = "固定资产" + new StateFieldHelper().GetRelationFieldInfo("MELVABEX.Models", "FixedAssetsScrap", "state", model.State.ToString()) + "通知",
                     Content = "待办描述",
                     InRecycleBin = false,
                     RelationId = model.Id
                 });
                 #endregion                
             }
         }
         /// <summary>
         /// 报废申请修改
         /// </summary>
         /// <param name="m"></param>
         [HttpPost, Posted("ScrapTime", "BillNo")]
         public void Edit(FixedAssetsScrapModel m)
         {    
             // The stored scrap is loaded by id, the posted model's values are copied onto it, and
             // the loaded entity is then persisted through its own repository.
             FixedAssetsScrap fixedAssetsScrap = (FixedAssetsScrap)Repository.FindById(typeof(FixedAssetsScrap), m.Id);
             MapperHelper.Copy<FixedAssetsScrapModel>(m, fixedAssetsScrap);
             fixedAssetsScrap.Repository.Modify(fixedAssetsScrap );
         }
        /// <summary>
         /// 报废申请审核
         /// </summary>
         /// <param name="m"></param>
         [HttpPost]
        public void EditState(FixedAssetsScrapModel m)
         {
              
             User user = MELVABEXSessionManager.Identity().Current;
             FixedAssetsScrap fixedAssetsScrap = (FixedAssetsScrap)Repository.FindById(typeof(FixedAssetsScrap), m.Id);
             #region 待办
             // Each call moves a scrap at most one step, picked by its current state. State 1 goes
             // to 2, 2 goes to 3 or 4, and 3 goes to 5 or back to 1. States 4 and 5 have no step
             // here.
             if ((int)fixedAssetsScrap.State == 1)
             {
                 // From state 1 the request advances only when the posted label matches exactly;
                 // any other label leaves it at 1.
                 if (m.State == "资产管理部审核中")
                 {
                     fixedAssetsScrap.State = 2;
                     // Each available user whose role type is 3 gets a scrap to-do pointing at
                     // this request.
                     List<User> users = MELVABEXAppContext.GetQueryFactory().NRepository.CreateObjQuery<User>().Where(c =>c.Role.RoleType==3).Where(c => c.IsAvailable == true).All().ToList();
                     foreach (var item in users)
                     {
                         MELVABEXAppContext.GetQueryFactory().NRepository.Save(new ToBeDone
                         {
                             From = user,
                             FromName = user.FullName,
                             To = item,
                             ToName = item.FullName,
                             AddTime = DateTime.Now,
                             RelationType = 2,
                             Title = "固定资产报废待办",
                             Content = "待办描述",
                             InRecycleBin = false,
                             RelationId = fixedAssetsScrap.Id
                         });
                     }
                 }
             }
             else
             {
                 if ((int)fixedAssetsScrap.State == 2)//资产管理部变更状态
                 {

                     // Exactly "审批通过" gives state 3; any other label gives 4. Result and BillNo
                     // are taken from the posted model in this step.
                     fixedAssetsScrap.State = m.State == "审批通过" ? 3 : 4;
                     fixedAssetsScrap.Result = m.Result;//是否允许报废
                     fixedAssetsScrap.BillNo =m.BillNo;//固定资产报废单编号
                     // After the state-2 decision, each available user with role type 2 is
                     // notified. The same notice goes out whether the request went to 3 or 4.
                     List<User> users = MELVABEXAppContext.GetQueryFactory().NRepository.CreateObjQuery<User>().Where(c => c.Role.RoleType == 2).Where(c => c.IsAvailable == true).All().ToList();
                     foreach (var item in users)
                     {
                         MELVABEXAppContext.GetQueryFactory().NRepository.Save(new ToBeDone
                         {
                             From = user,
                             FromName = user.FullName,
                             To = item,
                             ToName = item.FullName,
                             AddTime = DateTime.Now,
                             RelationType = 2,
                             Title = "固定资产报废待办",
                             Content = "待办描述",
                             InRecycleBin = false,
                             RelationId = fixedAssetsScrap.Id
                         });
                     }
                 }
                 else
                 {
                     if ((int)fixedAssetsScrap.State == 3)//资产管理部变更状态
                     {
                         // Exactly "报废" gives 5; anything else sends the request back to 1, where
                         // it can go through approval again.
                         fixedAssetsScrap.State = m.State == "报废" ? 5 : 1;
                         FixedAssets fixedAssets = fixedAssetsScrap.Assets;
                         // The asset is set to state 6 and saved in both of these outcomes.
                         fixedAssets.State = 6;//修改固定资产状态  报废

                         fixedAssets.Update();
                     }
                 }
             }
             //固定资产使用情况不改变
             if (fixedAssetsScrap.Assets != null)
             {
                 FixedAssets fixedAssetsScrap1 = fixedAssetsScrap.Assets;
                 // Runs in every state, including when no step was taken. The posted
                 // IsStopDepreciation is written to the asset, which decides whether
                 // SaveDepreciation includes it later.
                 fixedAssetsScrap1.IsStopDepreciation = m.IsStopDepreciation;//固定资产企业使用情况
                 fixedAssetsScrap1.Repository.Modify(fixedAssetsScrap1);               
             }
             // The scrap is saved last, so the state change and any Result or BillNo values are
             // persisted together.
             fixedAssetsScrap.Repository.Modify(fixedAssetsScrap );
             #endregion
         }
        /// <summary>
         /// 删除
        /// </summary>
        /// <param name="ids"></param>
         [HttpPost]
         public void DelScrap(long[] ids)
         {
             if (ids != null)
             {
                 FixedAssetsScrap model = null;
                 // Works the same way as Del for scrap requests: matched ids are flagged
                 // InRecycleBin and saved in one Modify call, and unknown ids are ignored.
                 IList<FixedAssetsScrap> all = Repository.FindAll<FixedAssetsScrap>(c => c.Id.In(ids));
                 IList<Basic<long>> olds = new List<Basic<long>>();
                 foreach (var item in ids)
                 {
                     if (all.Any(c => c.Id == item))
                     {
                         model = all.First(c => c.Id == item);
                         model.InRecycleBin = true;
                         olds.Add(model);
                     }
                 }
                 Repository.Modify(olds);
             }
         }
        #endregion 
         #region 固定资产折旧
         /// <summary>
        /// 固定资产折旧情况：根绝企业使用情况计算每个月资产折旧金额非生产用分开计算
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="type">生产用或非生产用0：非生产用，1：生產用</param>
        public void SaveDepreciation(int year,int month,string type)
        {
            User user = MELVABEXSessionManager.Identity().Current;
            Condition[] cons = null;
            // Only the exact string "1" selects the first filter. Any other value, including null,
            // uses the second one.
            if (type=="1")
            {
                 // Type "1" takes assets with IsStopDepreciation false and a non-null
                 // StopDepreciation.
                 cons = new Condition[]{
                     new Condition("IsStopDepreciation",false,ConditionType.Equal),
                     new Condition("StopDepreciation",null,ConditionType.NotEqual)
                };
            }
            else
            {
                 // Other types take assets with IsStopDepreciation true and a null
                 // StopDepreciation.
                 cons = new Condition[]{
                     new Condition("IsStopDepreciation",true,ConditionType.Equal),
                     new Condition("StopDepreciation",null,ConditionType.Equal)
                };
            }
            List<FixedAssets> list = user.Repository.FindAll<FixedAssets>(cons).ToList();//获取不是停止折旧的所有固定资产
            List<long> ids = list.Select(c => c.Id).ToList();//需要计算折旧的固定资产ID
            // Loads records already made for these assets, this type and the first day of the
            // target month, so the loop can skip them.
            List<FixedAssetsDepreciation> dplist = Repository.FindAll<FixedAssetsDepreciation>(c => c.Assets.Id.In(ids) && c.Type == type && c.CurMonth == new DateTime(year, month, 1)).ToList();//该月份已有的折旧情况
            list.ForEach(m => {//批量保存到折旧情况表
                // Skipping existing records means running the same month and type again neither
                // adds a duplicate nor lowers NetWorth a second time.
                if (dplist.Exists(dm => dm.Assets.Id == m.Id))//存在该设备该月份的折旧情况则不进行保存操作
                {
                    return;
                }
                // Monthly amount is BillMoney × (1 − rate/100) ÷ period in years ÷ 12. For
                // example, 12000 with a 5 rate over 5 years gives 12000 × 0.95 ÷ 5 ÷ 12 = 190. A
                // null field here makes .Value throw.
                decimal dpvalue = m.BillMoney.Value * (1 - m.ResidualValueRate.Value / 100) / m.DepreciationPeriod.Value / 12;//每月折旧额
                // Counts whole calendar months from the start month to the target month. Start
                // month 3 and target month 6 of the same year give n = 3.
                int n = (year - m.DepreciationStart.Value.Year) * 12 + (month - m.DepreciationStart.Value.Month);
                decimal dpTotalValue;//折旧总额
                // The target month itself is counted, so n = 3 becomes 4 and the total is 4 × 190
                // = 760.
                if (n > 0)
                {
                    n = n + 1;
                    dpTotalValue = n * dpvalue;
                }
                else
                {
                    // When the target month is the start month, one month's amount is charged.
                    if(n==0)
                    {
                        n = 1;
                        dpTotalValue = n * dpvalue;//采购当月折旧额为计算出来的单月折旧额
                    }
                    else
                    {
                        // A target month before the start month saves nothing for this asset.
                        return;//购置时间未到，不执行保存操作
                    }
                }
                // Net worth is measured from the original price, not from NetWorth. In the example
                // it is 12000 − 760 = 11240.
                decimal curNetWorth = m.BillMoney.Value - dpTotalValue;//当前净值为除去当前月折旧后的折旧净值
                FixedAssetsDepreciation model = new FixedAssetsDepreciation();
                model.Repository = user.Repository;
                model.Assets = m;//固定资产设备
                model.Type = type;//生产或用折旧类型
                model.AddBy = user;//添加人
                model.AddTime = DateTime.Now;//添加时间
                model.TotalMonth = n;//总共折叠月数
                // The start is normalised to the first of its month, matching how CurMonth is
                // stored and queried above.
                model.StartMonth = new DateTime(m.DepreciationStart.Value.Year, m.DepreciationStart.Value.Month,1);//起始月份
                model.CurMonth = new DateTime(year, month,1);//当前折旧月份
                model.DepreciationValue = dpvalue;//固定资产设备每月折旧额
                model.TotalValue = dpTotalValue;//固定资产设备折旧总额
                model.CurNetWorth = curNetWorth;//固定资产设备折叠后当前净值
                model.Save();//固定资产折旧情况---添加每月折叠情况
                m.Repository = user.Repository;
                // NetWorth is lowered by one month's amount per record added, unlike CurNetWorth,
                // which is recomputed from BillMoney.
                m.NetWorth = m.NetWorth - dpvalue;//折旧以后设备净值为设备价值原净值去除当前月折叠额
                m.Update();//固定资产设备---修改净值
            });
        }
    #endregion
    }
}
