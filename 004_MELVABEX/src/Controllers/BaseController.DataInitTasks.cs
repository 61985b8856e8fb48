/*
 * Startup data tasks for the base controller. Each static method takes an InitTaskArgs, runs its
 * work through the repository it carries and ends with SubmitChange. CrmDataInit is a series of
 * guarded blocks: each block reads a setting through SettingConfigs, acts only when that setting
 * is missing or its Value equals the compared value, and then writes the setting back. Loaded
 * entities go into HttpRuntime.Cache under a type prefix plus Id. The other two methods run fixed
 * statements that fill blank customer, contact and campaign fields.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Utility;
using System.Web.Routing;
using Common.Logging;
using Spring.Data.NHibernate;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    ///基础控制器
    /// </summary>
    public partial class BaseController : Controller
    {


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void CrmDataInit(object sender, object e)
        {            
            // e is cast to InitTaskArgs twice, so any other argument type throws
            // InvalidCastException before any work is done.
            ICBCRMQueryFactory queryFactory = ((InitTaskArgs)e).QueryFactory;
            var repository = ((InitTaskArgs)e).Repository;
            var config = new SettingConfigs();
            // The settings object is given the task's repository before any GetConfig or SetConfig
            // call.
            config.Repository = repository;
            string configType = null;
            string configKey = null;
            SettingConfigs setting = null;

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                var areas = queryFactory.Query<Area>().Where(p => p.InRecycleBin == false).ToList();
                // Insert replaces any cache entry with the same key, so a rerun refreshes entries
                // rather than adding duplicates. Areas in the recycle bin are not cached.
                areas.ForEach(p => HttpRuntime.Cache.Insert("Area_" + p.Id, p));
                config.SetConfig(configType, configKey, "");
                log.Info("完成区域缓存");
            }

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                // Only users outside the recycle bin who have a FirstNameLetter are cached, so a
                // user with a null letter gets no User_ entry.
                var users = queryFactory.Query<User>().Where(p => p.InRecycleBin == false && p.FirstNameLetter != null).ToList();
                users.ForEach(u => HttpRuntime.Cache.Insert("User_" + u.Id, u));
                config.SetConfig(configType, configKey, "");
                log.Info("完成人员缓存");
            }

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                var dicts = queryFactory.Query<DictionaryData>().Where(p => p.ParentId == 100120 || p.ParentId == 100121).ToList();
                dicts.ForEach(d => HttpRuntime.Cache.Insert("DictionaryData_" + d.Id, d));
                config.SetConfig(configType, configKey, "");
                log.Info("完成字典数据缓存");
            }

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                // Products whose stock is zero are skipped; each product is cached with its own
                // StorageTotal rows out of the one full list.
                var prolist = queryFactory.Query<Product>().Where(p => p.CurrentStockNum != 0).ToList();
                var slist = queryFactory.Query<StorageTotal>().ToList();
                // Each product's list is filtered out of slist in memory, so a product with no
                // StorageTotal rows is cached with an empty list rather than left out. For
                // example, product 7 with two rows whose ProductId is 7 caches a two-item list
                // under ProductStock_7.
                prolist.ForEach(c => HttpRuntime.Cache.Insert("ProductStock_" + c.Id, slist.Where(s => s.ProductId == c.Id).ToList()));
                config.SetConfig(configType, configKey, "");
                log.Info("完成商品库存缓存");
            }

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                System.Text.StringBuilder hql = new System.Text.StringBuilder();
                hql.Append("from BasicData_SettingConfigs o where o.InRecycleBin=0");
                hql.Append("");
                hql.Append("");
                hql.Append("");
                repository.Execute(new string[] { hql.ToString() });
                config.SetConfig(configType, configKey, "");
                log.Info("完成枚举缓存");
            }

            configType = "";
            configKey = "";
            setting = config.GetConfig(configType, configKey);
            if (setting == null || setting.Value == "")
            {
                string sql = "";
                repository.Execute(new string[] { sql });
                config.SetConfig(configType, configKey, "");
                log.Info("");
            }

            // This is called once, after every block, so if any block throws, SubmitChange is
            // never reached.
            repository.SubmitChange();
        }


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void CustomerAndContactsUpdate(object sender, MELVABEX.Utils.InitTaskArgs e)
        {
            var repository = e.Repository;
            System.Text.StringBuilder str = null;
            str = new System.Text.StringBuilder();
            // Customers of type 0 that have no name get LastName followed by FirstName. A null
            // LastName becomes '空' and a null FirstName adds nothing, so a null LastName with
            // FirstName Ann gives 空Ann.
            str.Append(@"update Customer set CustomerName= isnull(LastName,'空')+isnull(FirstName,'')");
            str.Append(" where CustomerType=0 and CustomerName is null");
            // Customers with a null or blank Code take their Id as text, so Id 42 gets Code '42'.
            str.Append(" Update Customer Set Code = CONVERT(varchar(100), Id) where Code is null or Code='' ");
            str.Append(@"update Contact set ContactName= isnull(LastName,'空')+isnull(FirstName,'')");
            str.Append(" where  ContactName is null");

            // All the statements reach Execute as one batch string, followed by a single
            // SubmitChange.
            repository.Execute(new string[] { str.ToString() });
            repository.SubmitChange();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MarketCampaignUpdate(object sender, MELVABEX.Utils.InitTaskArgs e)
        {
            var repository = e.Repository;
            // Only campaigns with no actual start are touched. For those, ActualEndTime is
            // overwritten with PlannedEndTime even if it already held a value.
            string hql = "update MarketCampaign set ActualStartTime = PlannedStartTime , ActualEndTime = PlannedEndTime where ActualStartTime is null";
            repository.Execute(new string[] { hql });
            repository.SubmitChange();
        }
    }
}
