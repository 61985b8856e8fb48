using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using Common.Logging;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>The names MarketController.CouponPages (the coupon pages) reads that no piece held: the member, the record services, the messages, the coupon kinds, the coupon list and the lost save bodies.</summary>
    public partial class MarketController
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MarketController));

        private MemberShip CurrentMembership { get { return MELVABEXSessionManager.Identity(); } }

        private readonly CampaignRecords marketingCampaignService = new CampaignRecords();
        private readonly Records<MarketActivity> MarketActivityService = new Records<MarketActivity>();
        private readonly Records<User> userService = new Records<User>();
        private readonly Records<MaterialsCoupon> materialsService = new Records<MaterialsCoupon>();
        private readonly Records<CouponDefinitionDetail> tagService = new Records<CouponDefinitionDetail>();

        private class Records<T> : EntityBiz<T> where T : Basic<long>
        {
            public List<T> GetAll() { return FindAll(); }
            public T Load(long id) { return FindById(id); }
            public List<T> Query(List<long> ids) { return FindAll().Where(x => ids.Contains(x.Id)).ToList(); }
            public IQueryable<TRecord> Queryable<TRecord>() { return MELVABEXAppContext.GetQueryFactory().Query<TRecord>(); }
        }

        private class CampaignRecords
        {
            public List<MarketingCampaign> GetAllMarketingCampaigns() { return new EntityBiz<MarketingCampaign>().FindAll(); }

            public List<Customer> GetAllSuppliers() { return new EntityBiz<Customer>().FindAll().Where(c => c.SupplierLevel != null).ToList(); }
        }

        private static class ResourceCommon
        {
            public const string BU_Invalid_Param = "参数错误";
            public const string BU_NO_Authorization = NOAUTHMESSAGE;
            public const string BU_Not_Found_Activitys = "";
        }

        private enum EnumMaterialsCouponType
        {
            优惠券 = 1,
            特业代金券_消费量达额_发代金券 = 2,
            特业代金券_特业消费满额_发代金券 = 3,
            电子优惠券 = 4,
            特业代金券_特业或非特业消费满额_发代金券 = 5,
            特业代金券_特业消费金额满额_核销享受优惠 = 6,
        }

        private class ValueNames
        {
            public static string FindNameByValue(IDictionary<int, string> values, int? value)
            {
                string name;
                return value == null ? "" : values.TryGetValue(value.Value, out name) ? name : value.Value.ToString();
            }
        }

        private class EnumMaterialsCouponTypeExt : ValueNames
        {
            public static IDictionary<int, string> GetValues() { return Enum.GetValues(typeof(EnumMaterialsCouponType)).Cast<EnumMaterialsCouponType>().ToDictionary(v => (int)v, v => v.ToString()); }
        }

        private class EnumWriteOffTypeExt : ValueNames
        {
            public static IDictionary<int, string> GetValues() { return new Dictionary<int, string>(); }
        }

        private class EnumGetRewardTypeExt : ValueNames
        {
            public static IDictionary<int, string> GetValues() { return new Dictionary<int, string>(); }
        }

        private static class EnumCouponNumberGenerateRule
        {
            public static string CodeTypeFindNameByValue(int value) { return ValueNames.FindNameByValue(new Dictionary<int, string>(), value); }
        }

        private static class CatalogData
        {
            /// <summary>A page of the coupons outside the recycle bin whose name holds the query, as the result's data.</summary>
            public static object _QueryCoupons(int page, int rows, string query, SysActionResult ret)
            {
                var coupons = MELVABEXAppContext.GetQueryFactory().Create<MaterialsCoupon>().Where(c => c.InRecycleBin == false);
                if (!string.IsNullOrEmpty(query)) coupons = coupons.Where(c => c.CouponName.Contains(query));
                ret.Data = coupons.OrderByDescending(c => c.Id).ToPagers(page, rows);
                ret.Result = true;
                return ret;
            }
        }

        private object _EditMaterialsCoupon(SysActionResult result) { throw new NotSupportedException(); }

        private object _OnOrOffMaterialsCoupon(long id, int val) { throw new NotSupportedException(); }

        private object _DeleteMaterialsCoupons(List<MaterialsCoupon> coupons, int mode)
        {
            materialsService.Deletes(coupons);
            return new { IsSuccess = true };
        }
    }
}
