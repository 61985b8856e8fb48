/*
 * Serves product, category, department, city and competitor-price data as JSON actions on a
 * partial MVC controller. Public actions pass an anonymous delegate to InvokeFunction. The
 * delegate reads the signed-in user from ret.item, calls the SysProduct, SysOrgan or
 * ServiceContract services, and puts its output in ret.result, adding ret.back_args, ret.ViewBag
 * or serialization handlers where needed. The private Set...Prop helpers attach OnParseProp
 * handlers that rewrite or skip the "User", "Props", "ApplyUserCN" and list keys when a result is
 * turned into JSON. Which data a caller gets often depends on the user's RoleId and DeptId, tested
 * branch by branch in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品Controller
    /// </summary>
    public partial class ProductController : BaseController
    {
        #region 产品列表

        /// <summary>
        /// 构造序列化JSON属性
        /// </summary>
        private static void SetProductProp(MELVABEX.Utils.SysActionResult ret)
        {
            // Each call adds one more handler to OnParseProp, so calling this twice on the same
            // result subscribes it twice. Keys other than the two tested below are left unhandled,
            // and the handler does not change them.
            ret.OnParseProp += delegate(object sender, Utils.ParsePropEventArgs args)
            {
                JObject jo;
                // The list key always becomes an object with the fields v_i and v_r, so the client
                // gets the same shape whether or not a Category is present.
                if (args.CurrKey == BaseCinfo.FormMap_List)
                {
                    object prodCate = args.Value;
                    jo = new JObject();
                    // A Category supplies its Id and Name. Any other value, including null, takes
                    // the else branch and gives two empty strings.
                    if (prodCate is Category)
                    {
                        jo.Add(new JProperty("v_i", (prodCate as Category).Id));
                        jo.Add(new JProperty("v_r", (prodCate as Category).Name));
                    }
                    else
                    {
                        jo.Add(new JProperty("v_i", ""));
                        jo.Add(new JProperty("v_r", ""));
                    }
                    args.TargetObject.Add(new JProperty(BaseCinfo.FormMap_List, jo));
                    // The key is marked handled after the replacement object has been added under
                    // BaseCinfo.FormMap_List.
                    args.Handled = true;
                }
                else if (args.CurrKey == "User")
                {
                    // The as-cast gives null for a null value or for any object that is not a
                    // User, so both cases skip the object that is built below.
                    var prodUsr = args.Value as User;
                    if (prodUsr != null)
                    {
                        jo = new JObject();
                        jo["v_n"] = prodUsr.Name;
                        jo["v_cn"] = prodUsr.FullName;
                        jo["v_i"] = prodUsr.Id;
                        args.TargetObject[args.CurrKey] = jo;
                    }
                    // Handled is set even when no User was found, so in that case this handler
                    // writes nothing for the "User" key.
                    args.Handled = true;
                }
            };

        }

        /// <summary>
        /// 构造序列化JSON属性
        /// </summary>
        private static void SetPropsProp(MELVABEX.Utils.SysActionResult ret)
        {
            // The "User" key is marked handled with nothing written. The "Props" key is written as
            // a plain string.
            ret.OnParseProp += delegate(object sender, Utils.ParsePropEventArgs args)
            {
                if (args.CurrKey == "User")
                {
                    args.Handled = true;
                }
                else if (args.CurrKey == "Props")
                {
                    // A null Props value becomes the empty string. Any other value is written
                    // through its ToString result.
                    string props = args.Value == null ? "" : args.Value.ToString();
                    args.TargetObject[args.CurrKey] = props;
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 构造序列化JSON属性
        /// </summary>
        private void SetUserProp(MELVABEX.Utils.SysActionResult ret)
        {
            // The handler for the "User" key is built by OnParseUser. The two null arguments are
            // passed through as they are.
            ret.OnParseProp += OnParseUser("User", null, null);
        }

        /// <summary>
        /// 序列化时忽略用户属性
        /// </summary>
        private static void SetSkipUserProp(MELVABEX.Utils.SysActionResult ret)
        {
            // Only the "User" key is marked handled, and nothing is written for it. All other keys
            // are left to the default handling.
            ret.OnParseProp += delegate(object sender, Utils.ParsePropEventArgs args)
            {
                if (args.CurrKey == "User")
                    args.Handled = true;
            };
        }

        /// <summary>
        /// 构造序列化JSON属性(用户及申请人)
        /// </summary>
        private static void SetApplyUserProp(MELVABEX.Utils.SysActionResult ret)
        {
            // Both "User" and "ApplyUserCN" are turned into the same v_n, v_cn and v_i object when
            // their value is a User.
            ret.OnParseProp += delegate(object sender, Utils.ParsePropEventArgs args)
            {
                if (args.CurrKey == "User" || args.CurrKey == "ApplyUserCN")
                {
                    // A null value, or a value whose ToString is empty, is left unhandled, so
                    // those keys go through the default handling.
                    if (args.Value != null && args.Value.ToString() != "")
                    {
                        var prodUsr = args.Value as User;
                        if (prodUsr != null)
                        {
                            JObject jo = new JObject();
                            jo["v_n"] = prodUsr.Name;
                            jo["v_cn"] = prodUsr.FullName;
                            jo["v_i"] = prodUsr.Id;
                            args.TargetObject[args.CurrKey] = jo;
                        }
                        // A non-empty value that is not a User is still marked handled, even
                        // though no object was written for it.
                        args.Handled = true;
                    }
                }
            };
        }

        /// <summary>
        /// 获取产品列表（派工选择产品主推品牌时使用）
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="id"></param>
        /// <param name="pageIndex"></param>
        /// <param name="len"></param>
        /// <param name="cateids"></param>
        /// <param name="deptid"></param>
        /// <returns></returns>
        public JsonResult ProductListByBrand(string cookies, long id, int pageIndex, int len, string cateids, long deptid)
        {
            // The parameter is replaced with the principal parent department before the delegate
            // captures it. A result of 0 returns an error JSON, and the query never runs.
            if ((deptid = GetPrincipalDeptParent(deptid)) == 0) return JsonGFmt(null, "主部门信息不存在.", null);

            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                // The result of the ProductListByBrand service call is projected into rows of id,
                // name and the ProviderIds string.
                User user = ret.item as User;
                var htm = from m in SysProduct.ProductListByBrand(user.Id, id, pageIndex, len, cateids, deptid)
                          select new BrandProductRow<long, string, string>(m.Id, m.Name, m.ProviderIds);
                /*******4.0说明：var htm中:m.ProviderIds是str类型数据，m.ProviderIds != "" 为empty，
                 * m.ProviderIds为null*****/
                int dataTotal = htm.Count();
                // Rows are dropped when their ProviderIds is null or empty. dataTotal was counted
                // before this step, so it still includes those rows.
                htm = htm.Where(m => m.ProviderIds != null && m.ProviderIds != "");
                // Only role 7 goes through the per-customer ratio filtering below. All other roles
                // get the filtered htm as it stands.
                if (user.RoleId == 7)
                {
                    List<dynamic> a = new List<dynamic>();
                    // The related records are read from s.Data, cast to a list of dynamic, and
                    // indexed through their Id member.
                    var s = ServiceContract.Users(user.Id);
                    a = s.Data as List<dynamic>;

                    // The customers are processed one after another. A row removed while handling
                    // an earlier customer stays out of htm for the later ones.
                    for (int i = 0; i < a.Count; i++)
                    {
                        //正常找出A客户相关所有的(Type:4)价格备案产品id列表
                        List<SpecialPrice> Lst = ServiceContract.GetLstBasic<SpecialPrice>(m => m.CustomerId == a[i].Id && m.Type == 4).ToList();
                        // Lst is already limited to one CustomerId, so the grouping gives at most
                        // one group. The nested loops only collect every ProductId as a long.
                        var LstGroups = Lst.GroupBy(g => g.CustomerId).ToList();
                        List<long> lprodlist = new List<long>();
                        for (int j = 0; j < LstGroups.Count; j++)
                        {
                            foreach (var itemPrice in LstGroups[j])
                            {
                                lprodlist.Add(Convert.ToInt64(itemPrice.ProductId));
                            }
                        }
                        // A new ProvGats instance is created for each customer and used for both
                        // cost lookups below.
                        ProvGats GatsServ = new ProvGats();

                        // A customer with fewer than three Type 4 price records is skipped, and
                        // htm is left as it is. For example, two records skip the cost checks,
                        // while three records run them.
                        if (lprodlist.Count >= 3) //客户备案产品数>足
                        {
                            //按照八项费用
                            var lstAtomCosts = GatsServ.GetProdAtomCostData(user.CompanyId, lprodlist, 0);
                            //按照总利润率
                            var lstTotal = GatsServ.GetProdTotalProfitRatio(user.CompanyId, lprodlist, 0);

                            // This selects the rows that are hidden from the role-7 user. A row
                            // is dropped only when its atom fee ratio is above 26 and its total
                            // profit ratio is at most 7. Products with no atom-cost or no
                            // total-profit record are never dropped here. A null atom fee ratio
                            // counts as not above 26.
                            var htm_Final = from m in htm
                                            let ac = lstAtomCosts.Where(x => x.ProdId == m.id).FirstOrDefault()
                                            let tc = lstTotal.Where(y => y.ProdId == m.id).FirstOrDefault()
                                            where ac != null && tc != null
                                            let temp_con = ac.AtomFeeRatio != null ? ac.AtomFeeRatio > 26 : 0 > 26
                                            let temp_con2 = tc.TotalProfitRatio != null ? tc.TotalProfitRatio <= 7 : 0 < 7
                                            let resultBoolean = temp_con && temp_con2 
                                            let resultInt = resultBoolean == true ? 1 : 0
                                            where resultInt == 1
                                            select m;

                            // Count() runs the selection query. Nothing is subtracted or removed
                            // unless at least one row was selected.
                            if (htm_Final != null && htm_Final.Count() > 0)
                            {
                                // The total count is reduced by the rows selected by this query. It
                                // starts from the count taken before the empty-ProviderIds filter
                                // was applied.
                                dataTotal = dataTotal - htm_Final.Count();
                                // Except removes the selected rows from the result set. The removed
                                // rows are the ones that failed the ratio test.
                                htm = htm.Except(htm_Final);
                            }

                        }
                    }
                }

                // The total count goes back to the client as a single string in back_args, next to
                // the row set in ret.result.
                ret.back_args = new[] { dataTotal.ToString() };
                ret.result = htm;
            });
        }

        /// <summary>
        /// 获取竞品数量(多个)
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="product_ids"></param>
        /// <returns></returns>
        public JsonResult CompetitorList(string cookies, string product_ids)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                // product_ids is passed to the service exactly as the client sent it, so the
                // service parses that string.
                ret.result = SysProduct.CompetitorList(product_ids);
            });
        }

        /// <summary>
        /// 获取竞品数量(单个)
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public JsonResult Competitor(string cookies, long pid)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                // Only the single product id is passed on. The signed-in user is not read here.
                ret.result = SysProduct.Competitor(pid);
            });
        }

        /// <summary>
        /// 产品信息列表(查询Dropdownlist供应商对应的产品)
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="providerid">供应商</param>
        /// <param name="deptid">部门</param>
        /// <returns></returns>
        public JsonResult ProductListBySupplierDeptIdUserId(string cookies, long providerid, long deptid,long id,string prodname, int pageIndex, int len)
        {
            // As in ProductListByBrand, a principal parent department of 0 ends the request with
            // an error JSON.
            if ((deptid = GetPrincipalDeptParent(deptid)) == 0) return JsonGFmt(null, "主部门信息不存在.", null);
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // The record returned here supplies the RoleId that sets the flag passed to
                    // ProdSupportts below.
                    var userProd = ServiceContract.Users(user.Id);

                   // The role is looked up for the given department, not for the user's own
                   // DeptId.
                   bool isGM = SysOrgan.GetUserRoleIdByDeptId(user.Id, deptid) == ROLEID.总经理;
                   List<long> deptIds = new List<long> { deptid };
                   // A general manager's department list widens to the Id of every department in
                   // the tree returned for deptid. Any other role keeps the single department.
                   if (isGM) deptIds = SysDepartment.GetDeptTreeById(user.CompanyId,deptid).Select(m=>m.Id).ToList();

                    // The flag is true only for RoleId 3 or 1008. The remaining boolean arguments
                    // are fixed at false, true, true.
                    var htm = SysProduct.ProdSupportts(providerid, deptIds, id, prodname, 0, pageIndex, len
                        , userProd.RoleId == 3 || userProd.RoleId == 1008, false, true,true);
                    ret.result = htm;
                }

            });
        }

        /// <summary>
        /// 增加调价备案产品后，重新合成菜单
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public JsonResult ProductMenu(string cookies, long pid, long cid)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // An unknown product id leaves ret.result unset.
                    var prod = SysProduct.Product(pid);
                    if (prod != null)
                    {
                        List<Prod2MenuFormat> RetList = new List<Prod2MenuFormat>();
                        // RetList starts with the product's own name as its first entry. The
                        // second argument is the current count, which is 0 here.
                        RetList.Add(new Prod2MenuFormat(prod.Name, RetList.Count));
                        // RecursionProdRoute fills RetList, and the route string is built from
                        // that list afterwards.
                        var route = SysProduct.RecursionProdRoute(prod.Id, RetList, 0);
                        string Strroute = "";
                        var prodlevel = SysProduct.GetProdLevel(prod.CategoryId, 1, 4, 34);
                        // RetList is read from its last entry back to its first and joined with
                        // "--". For example, entries [Phone, Mobile, Digital] give
                        // "Digital--Mobile--Phone".
                        for (int i = RetList.Count - 1; i >= 0; i--)
                        {
                            if (Strroute != "")
                                Strroute = Strroute + "--" + RetList[i].Name;
                            else
                                Strroute = RetList[i].Name;
                        }
                        // The user's role decides the last argument to Serialize, which is true
                        // only for RoleId 1008.
                        ret.result = new ProductStandardParameter().Serialize(prod, Strroute, user.RoleId == 1008);
                    }
                }
            });
        }

        /// <summary>
        /// 打开渠道产品菜单
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ProductMenu(string cookies, long pid, string isready)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // An isready value of "2" reads the record through GetExcelProductInfoById.
                    // Every other value, including null, uses the regular product table.
                    if (isready == "2")// 渠道产品
                    {
                        var excel = SysProduct.GetExcelProductInfoById(pid);
                        if (excel != null)
                        {
                            List<Prod2MenuFormat> RetList = new List<Prod2MenuFormat>();
                            RetList.Add(new Prod2MenuFormat(excel.ProdName, RetList.Count));
                            // Same route construction as in the other overload, but it walks
                            // RecursionExcelProdRoute from the Excel record's Id.
                            var route = SysProduct.RecursionExcelProdRoute(excel.Id, RetList, 0);
                            string Strroute = "";
                            for (int i = RetList.Count - 1; i >= 0; i--)
                            {
                                if (Strroute != "")
                                    Strroute = Strroute + "--" + RetList[i].Name;
                                else
                                    Strroute = RetList[i].Name;
                            }
                            // The formatter is built from the record's ProdName and the final
                            // entry count. It is also given the market-standard flag and the
                            // user's DeptId.
                            ret.result = new Prod2MenuFormat(excel.ProdName, RetList.Count).ProductQueryOutput(excel, Strroute, SysProduct.IsMarketStandar(user.Id), user.DeptId);
                        }
                    }
                    else
                    {
                        // The regular product path builds its route the same way and returns it
                        // through Parse instead of ProductQueryOutput.
                        var prod = SysProduct.Product(pid);
                        if (prod != null)
                        {
                            List<Prod2MenuFormat> RetList = new List<Prod2MenuFormat>();
                            RetList.Add(new Prod2MenuFormat(prod.Name, RetList.Count));
                            var route = SysProduct.RecursionProdRoute(prod.Id, RetList, 0);
                            string Strroute = "";
                            for (int i = RetList.Count - 1; i >= 0; i--)
                            {
                                if (Strroute != "")
                                    Strroute = Strroute + "--" + RetList[i].Name;
                                else
                                    Strroute = RetList[i].Name;
                            }
                            ret.result = new Prod2MenuFormat(prod.Name, RetList.Count).Parse(prod, Strroute, SysProduct.IsMarketStandar(user.Id), user.DeptId);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 查询产品列表基本数据
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="pageIndex"></param>
        /// <param name="len"></param>
        /// <param name="filStr"></param>
        /// <returns></returns>
        public JsonResult ProductList(string cookies, int pageIndex, int len, string filStr, int orderType = 0, string sortItem = "")
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                // Without an authorized-resource model carrying SLA data, the else branch returns
                // an empty page with total 0.
                if (user != null && user.AuthorizedResourceObjectModel != null && user.AuthorizedResourceObjectModel.SLA != null)
                {
                    List<long> deptids = new List<long>();
                    // The two market roles take their department scope from the SLA product-query
                    // read scope. All other roles use the parent ids of their own department.
                    if (user.RoleId == ROLEID.市场专员 || user.RoleId == ROLEID.市场副经理)
                    {
                        deptids = user.AuthorizedResourceObjectModel.SLA.ProdQuery.DeptIdReadScoop;
                    }
                    else {
                        deptids = SysOrgan.GetDeptParentIdById(user.DeptId);
                    }

                    ret.ViewBag = new { DeptIds = deptids };
                    // The filter arrives URL-encoded. It is decoded as UTF-8 and then cast from
                    // JSON into a BCFilterModel.
                    filStr = BaseCommonHelper.UrlDecodeByUTF8(filStr);

                    var filterMdl = (filStr).JsonCast<BCFilterModel>();
                    // A user with DeptId 0 has the filter's DeptId set to 39 before the table
                    // query runs.
                    if (user.DeptId == 0) filterMdl.DeptId = 39;

                    // orderType is converted with Convert.ToBoolean, so 0 gives false and any
                    // other value gives true.
                    var htm = SysProduct.ProductTable(user, pageIndex, len, filterMdl, sortItem, Convert.ToBoolean(orderType));
                    // Unlike ProductListByBrand, no total is returned through back_args. An empty
                    // array is set instead.
                    ret.back_args = new string[0];
                    ret.result = htm;
                    // The "User" handler is attached only on this branch, so the empty result from
                    // the else branch is serialized without it.
                    SetUserProp(ret);
                }
                else {
                    // Fallback shape for a user without SLA data: a total of 0 and an empty values
                    // list.
                    ret.result = new { total = 0, values = new List<object>() };
                }
            });
        }
        #endregion

        #region 产品标准参数和产品库
        /// <summary>
        /// 获取产品库中标准参数树
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="cateid"></param>
        /// <returns></returns>
        public JsonResult ProductParas(string cookies, long cateid)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // The stored standard-parameter data for the category is deserialized into a
                    // ProductparsTree, and the tree is serialized again for the response.
                    ProductparsTree _parent = SysProduct.RelatStandParams(cateid).Deserialize<ProductparsTree>();
                    ret.result = _parent.Serialize();
                }
            });
        }
        #endregion

        #region 获取我的下属人
        /// <summary>
        /// 获取我的下属人
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public JsonResult GetMyUser(string cookies)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // Only the signed-in user's Id is passed on. A missing user leaves ret.result
                    // unset.
                    var htm = SysProduct.GetMyUserNames(user.Id);
                    ret.result = htm;
                }
            });
        }
        #endregion

        #region 获取当前用户有权查阅的城市
        /// <summary>
        /// 获取当前用户有权查阅的城市
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public JsonResult CityListByUser(string cookies)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // Only roles 7, 2, 1008, 15, 3, 4 and 19 can reach a branch that fills
                    // ret.result. For any other role the result stays unset.
                    if (user.RoleId == 7)
                    {
                        long deptparentid;
                        // Department 44 is looked up as department 24. All other departments are
                        // used as they are.
                        if (user.DeptId == 44)
                        {
                            deptparentid = 24;//如果是3C移动分销部(终端支持)，查看下面的3C数码办公支持部、3C家电系统部、手机系统部三个的权限
                        }
                        else
                        {
                            deptparentid = user.DeptId;
                        }
                        var deptinfo = SysOrgan.Department(deptparentid);
                        // When the department's parent is 13, the cities come straight from that
                        // department. Each city's field_value_num becomes vnum, with null giving
                        // 0.
                        if (deptinfo.ParentId == 13)//三级部门直接返回部门(父级部门为3C系统支持部);
                        {
                            var htm = from m in SysOrgan.GetCitysByDeptId(deptparentid)
                                      select new { Id = m.Id, Name = m.Name, vnum = m.field_value_num == null ? 0 : (int)m.field_value_num };
                            ret.result = htm;
                        }
                        else
                        {
                            //其他级别的部门 忽略exceptId部门 系统管理员可以忽略 客服部可以忽略青海部
                            long exceptId = 0;
                            // A user whose FunIds contains 134 passes -1 as the excluded id. All
                            // other users pass exceptId, which is 0 here.
                            var htm = SysOrgan.GetCitys(deptparentid, user.FunIds.Contains(134) ? -1 : exceptId);
                            ret.result = from m in htm
                                         select new
                                         {
                                             Id = m.Id,
                                             Name = m.Name,
                                             vnum = m.field_value_num == null ? 0 : (int)m.field_value_num
                                         };
                        }
                    }
                    else if (user.RoleId == 2 || user.RoleId == 1008)//超级管理员
                    {
                        // This branch lists the cities under department 13 in the same Id, Name
                        // and vnum shape.
                        var htm = SysOrgan.GetCitys(13);
                        ret.result = from m in htm select new { Id = m.Id, Name = m.Name, vnum = m.field_value_num == null ? 0 : (int)m.field_value_num };
                    }
                    else if (user.RoleId == 15)//客服专员
                    {
                        // Role 15 gets the city list from SysProduct, keyed by user id, without
                        // the vnum projection.
                        var htm = SysProduct.CityListByUser(user.Id);
                        ret.result = htm;
                    }
                    else if (user.RoleId == 3 || user.RoleId == 1008) //系统管理员
                    {
                        // This branch lists areas by company, projected to the same Id, Name and
                        // vnum shape.
                        var htm = SysOrgan.GetAreaByCompanyId(user.CompanyId);
                        ret.result = from m in htm select new { Id = m.Id, Name = m.Name, vnum = m.field_value_num == null ? 0 : (int)m.field_value_num };
                    }
                    else
                     if (user.RoleId == 4 || user.RoleId == 19)
                    {
                        // Roles 4 and 19 get areas tied to their own user id, in the same shape.
                        var htm = SysOrgan.GetAreaByBeneUsrId(user.Id);
                        ret.result = from m in htm select new { Id = m.Id, Name = m.Name, vnum = m.field_value_num == null ? 0 : (int)m.field_value_num };
                    }
                }
            });
        }
        #endregion

        #region 获取当前用户有权查阅的部门
        /// <summary>
        /// 获取当前用户有权查阅的部门
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public JsonResult DepartmentListByUser(string cookies)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // The user's own department record supplies both the Id tested below and the
                    // ParentId used to list sibling departments.
                    var depinfo = SysOrgan.Department(user.DeptId);
                    // The branches are tested in order, and the first match wins. Roles 2 and 1008
                    // always get the whole company organization. Roles 15 and 1022 get it only in
                    // departments 8, 6, 14 or 27.
                    if (user.RoleId == 2 || user.RoleId == 1008 || ((user.RoleId == 15 || user.RoleId == 1022) && (depinfo.Id == 8 || depinfo.Id == 6 || depinfo.Id == 14 || depinfo.Id == 27)))//超级管理员 客服专员
                    {
                        ret.result = SysOrgan.Organ(user.CompanyId);
                    }
                    else if ((user.RoleId == 7 && depinfo.Id != 46) || (user.RoleId == 244 && depinfo.Id != 46))
                    {
                        ret.result = SysOrgan.GetDeptByParentId(user.CompanyId, depinfo.ParentId);
                    }
                    else if (user.RoleId == 7 && depinfo.Id == 46)//市场专员++屏蔽此部门+App应用部
                    {
                        ret.result = SysOrgan.GetDeptByParentId(user.CompanyId, depinfo.ParentId, 46);
                    }
                    else if (user.RoleId == 15 || user.RoleId == 1022)
                    {
                        var htm = SysProduct.DepartmentListByUser(user.Id);
                        ret.result = htm;
                    }
                    else if (user.RoleId == 3 || user.RoleId == 1008 || user.RoleId == 30 || user.RoleId == 1016 || user.RoleId == 31 || user.RoleId == 1017) //系统管理员，经理，财务
                    {
                        var htm = SysOrgan.GetDeptByParentId(user.CompanyId, -1);
                        ret.result = htm;
                    }
                    else if (user.RoleId == 1) //行政
                    {
                        ret.result = SysOrgan.GetDeptByParentId(user.CompanyId, -1);
                    }
                }
            });
        }
        #endregion

        #region 获取部门维护的用户名
        /// <summary>
        /// 获取部门维护的用户名
        /// </summary>
        /// <param name="cookies">登录凭证</param>
        /// <param name="did">部门ID</param>
        /// <returns></returns>
        public JsonResult MaintainsUserNames(string cookies, long did)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // The signed-in user's Id and the requested department id are both passed to
                    // the service.
                    var htm = SysProduct.GetMaintainsUserNames(user.Id, did);
                    ret.result = htm;
                }
            });
        }
        #endregion

        #region 产品详情
        /// <summary>
        /// 获取产品详情
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="pid">产品ID</param>
        /// <param name="pbjCatgs"></param>
        /// <returns></returns>
        public JsonResult ProductShow(string cookies, long pid, string pbjCatgs, string exceptprice)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // Only one fixed user id sets the all-price flag, and RefuseToViewPartDatas is
                    // always true in this action.
                    bool isCanCheckAllPrice = user.Id == 202313;
                    bool RefuseToViewPartDatas = true;
                    // Each parenthesis in pbjCatgs gets two backslash characters in front of it,
                    // and the result is wrapped as "pb:...;CATEG:" with an empty CATEG part. For
                    // example, "A(B)" becomes "pb:A\\(B\\);CATEG:".
                    pbjCatgs = String.Format("pb:{0};CATEG:{1}", pbjCatgs.Replace("(", "\\\\(").Replace(")", "\\\\)"), "");
                    var htm = SysProduct.ProductShow(user.Id, pid, pbjCatgs);
                    // exceptprice is stored on the returned detail's User before the detail goes
                    // into both ViewBag and result.
                    htm.User.ExceptPrice = exceptprice;
                    // RefuseToViewMyMemo is false only for roles 15, 21, 22 and 23.
                    ret.ViewBag = new { Product = htm, RefuseToViewMyMemo = (user.RoleId != 15 && user.RoleId != 22 && user.RoleId != 21 && user.RoleId != 23), RefuseToViewPartDatas = RefuseToViewPartDatas, IsCanCheckAllPrice = isCanCheckAllPrice };
                    ret.result = htm;
                }
            });
        }
        #endregion

        #region 获取所有品牌
        public JsonResult Brands(string cookies, string categoryIds)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                // Without a signed-in user, the brands are queried with user id 0 instead of
                // ending the request.
                IEnumerable<Brand> bbs = null;
                if (user != null)
                    bbs = SysProduct.Brands(user.Id, categoryIds);
                else bbs = SysProduct.Brands(0, categoryIds);
                // The same brand sequence is set as both ViewBag and result.
                ret.ViewBag = bbs;
                ret.result = bbs;
            });
        }
        #endregion

        #region 获取供应商
        public JsonResult Supportts(string cookies, int categoryId)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                // This action throws when no user is found, where most other actions here leave
                // the result unset.
                if (user == null) throw new Exception("用户信息异常.");
                /*供应商筛选添加部门限制*/
                int deptid = (int)SysOrgan.GetPDeptIdById(user.DeptId);
                // The supplier query is limited to the parent department of the user's department,
                // cast to int.
                var htm = SysProduct.Supportts(categoryId, deptid);
                ret.result = htm;
            });
        }
        #endregion

        #region 淘汰废旧产品
        public JsonResult ScrapProduct(string cookies, long pid, bool auto)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                if (user != null)
                {
                    // The auto flag is passed straight to the service together with the user id
                    // and product id.
                    ret.result = SysProduct.ScrapProduct(user.Id, pid, auto);
                }
            });
        }
        #endregion

        #region 我的竞争品
        /// <summary>
        /// 自己负责品牌的竞品 增加竞争价格
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public JsonResult CompetitorPriceAdd(string cookies, DateTime date, decimal money, decimal actual)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                // This overload passes an empty product name and gives no spec. The POST overload
                // below passes both.
                var htm = SysProduct.CompetitorPriceAdd(user.Id, "", money, actual, date);
                // Every competitor-price action here registers the event from RetIsUserProp(2) on
                // ret before returning its result.
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
            });
        }
        #endregion

        #region

        public JsonResult CompetitorPrice(string cookies, long CategoryId = -1, long ProductId = -1, DateTime? beginTime = null, DateTime? endTime = null, int pageIndex = 1, int len = 30, string dostr = "")
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // A CategoryId or ProductId of -1, null dates, page 1, 30 rows and an empty dostr
                // are the defaults used when the client omits them.
                var htm = SysProduct.CompetitorPrice(user.Id, CategoryId, ProductId, beginTime, endTime, pageIndex, len, dostr);
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
                #endregion
            });
        }

        public JsonResult CompetitorPriceIn(string cookies, string strJson, DateTime date)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                User user = ret.item as User;
                // An empty strJson leaves ret.result unset, and nothing is imported.
                if (strJson.IsNotNullOrEmpty())
                {
                    // The JSON arrives URL-encoded. It is decoded as UTF-8 and then parsed into a
                    // list of CompetitorPrice rows.
                    strJson = BaseCommonHelper.UrlDecodeByUTF8(strJson);
                    List<CompetitorPrice> lstPriceExcel = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CompetitorPrice>>(strJson);
                    // A single VerifyId from the competitor-price review logic is stamped on every
                    // imported row.
                    int VerifyId = RetLogic(LOGICID.SLA_竞争价格审核);
                    //组装累计实际竞争价格
                    string errprodname = "";
                    // Earlier records up to the day before the import date are read in one page of
                    // up to 100000 rows, with dostr "1". These records are the base for the
                    // running totals.
                    List<CompetitorPrice> CompetitorPriceTemp = SysProduct.CompetitorPrice(user.Id, -1, -1, null, date.Date.AddDays(-1), 1, 100000, "1").Data as List<CompetitorPrice>;


                    // Each row's product is found by exact name match after trimming both sides.
                    // The first match's Id is used, and a name with no match gives ProductId 0.
                    List<CompetitorPrice> LstPrice = (from l in lstPriceExcel
                                                      let lpa = from m in SysProduct.LstBasic<Product>()
                                                                where m.Name.Trim() == l.ProductName.Trim()
                                                                select m.Id
                                                      select new CompetitorPrice()
                                                      {
                                                          // Rows with ProductId 0 sum with any earlier records
                                                          // that also have ProductId 0.
                                                          ProductId = lpa.Count() == 0 ? 0 : lpa.First(),
                                                          ProductName = l.ProductName,
                                                          Name = l.Name,
                                                          ProductSpec = l.ProductSpec,
                                                          Money = l.Money,
                                                          ActualMoney = l.ActualMoney,
                                                          Date = date,
                                                          UserId = user.Id,
                                                          Status = 5,
                                                          VerifyId = VerifyId,
                                                          AccActualMoney = -1

                                                      }).ToList();
                    // AccActualMoney starts at -1 as a marker for a row that has not been summed
                    // yet.
                    LstPrice.ForEach(l =>
                    {
                        CompetitorPriceTemp.ForEach(m =>
                        {
                            if (l.ProductId == m.ProductId)
                            {
                                // Each new row adds the ActualMoney of every earlier record with
                                // the same ProductId. The return exits only this inner lambda.
                                // Example: new 50 with earlier 30 then 20 gives 100.
                                l.AccActualMoney = (l.AccActualMoney == -1 ? l.ActualMoney : l.AccActualMoney) + m.ActualMoney;
                                return;
                            }
                        });
                        // A row with no earlier record keeps the marker, so its total becomes its
                        // own ActualMoney. For example, a new 50 with no history gives 50.
                        if (l.AccActualMoney == -1)
                        {
                            l.AccActualMoney = l.ActualMoney;
                        }
                    });

                    // Any row whose running total is still negative counts as an error, for
                    // example a row of -10 with no history.
                    List<CompetitorPrice> lpaacc = (from l in LstPrice
                                                    where l.AccActualMoney < 0
                                                    select l).ToList();

                    // When any row is in error, nothing is saved. The result is "2," followed by
                    // the comma-joined product names, such as "2,A,B".
                    if (lpaacc.Count > 0)
                    {
                        foreach (CompetitorPrice ll in lpaacc)
                        {
                            if (errprodname != "")
                            {
                                errprodname += ",";
                            }
                            errprodname += ll.ProductName;
                        }
                        ret.result = 2 + "," + errprodname;
                        return;
                    }


                    // Only the Excel product name, Money.Value, ActualMoney and the import date
                    // are saved. The computed ProductId, AccActualMoney, Status and VerifyId are
                    // not passed on here.
                    foreach (var price in LstPrice)//竞争产品价格表导入竞争价格临时表
                    {
                        SysProduct.CompetitorPriceAdd(price.UserId, price.ProductName, price.Money.Value, price.ActualMoney, date);
                    }
                    SetRetEvent(RetIsUserProp(2), ref ret);
                    // A result of 1 means every row was saved. The error path above returns a
                    // string that starts with 2.
                    ret.result = 1;
                }
            });
        }
        #endregion

        #region
        public JsonResult GetPersonalProductNum(string cookies, DateTime date)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // The user id and the requested date are passed on, and the service result is
                // returned unchanged.
                var htm = SysProduct.GetPersonalProductNum(user.Id, date);
                ret.result = htm;
                #endregion
            });
        }


        public JsonResult GetCompetitorPrice(string cookies, int pageIndex)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // The caller's page of competitor prices is returned with the same
                // RetIsUserProp(2) event attached.
                var htm = SysProduct.GetCompetitorPrice(user.Id, pageIndex);
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
                #endregion
            });
        }

        [HttpPost]
        public JsonResult CompetitorPriceAdd(string cookies, string name, string Spec, decimal money, decimal actual, DateTime date)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // This POST overload passes the name and spec given by the client, unlike the
                // overload above, which passes an empty name.
                var htm = SysProduct.CompetitorPriceAdd(user.Id, name, Spec, money, actual, date);
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
                #endregion
            });
        }

        public JsonResult CompetitorPriceUpdata(string cookies, string prodname, decimal bay, decimal act, DateTime date)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // The record is matched by the product name and date given by the client. bay and
                // act are passed as the two amounts.
                var htm = SysProduct.CompetitorPriceUpdate(user.Id, prodname, bay, act, date);
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
                #endregion
            });
        }
        #endregion

        #region 部门竞品
        public JsonResult OtherCompetitorPrice(string cookies, long prodid, long minDip, long maxDip, DateTime date, int pageIndex)
        {
            return InvokeFunction(delegate(ref SysActionResult ret)
            {
                #region
                User user = ret.item as User;
                // The user's own DeptId is passed together with the min and max range values and
                // the page index.
                var htm = SysProduct.OtherCompetitorPrice(user.Id, user.DeptId, prodid, minDip, maxDip, date, pageIndex);
                SetRetEvent(RetIsUserProp(2), ref ret);
                ret.result = htm;
                #endregion
            });
        }
        #endregion
    }
}
