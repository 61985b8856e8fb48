/*
 * Builds SQL text for sign, contract and follow-up customer queries, and serves the category list
 * action with its brands. The string builders splice their arguments straight into the statement
 * text: time-range strings pass through SqlText first, while productId goes in as written. None of
 * the builders runs its query; each only returns the text. Category reads categories and brands
 * through the query factory and narrows both when an id is given. It then fills each category's
 * brand ids and names in memory and hands the list to ToJson, whose result callback attaches
 * ParseEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and concatenating null into the statement adds
        /// nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a clue query for one product whose SIGNTIME lies between bTime and eTime
        /// inclusive, keeping only rows with ISDEL 0, ISNEWEST 1 and OPERATETYPE other than 'D'.
        /// The signing manager and group are renamed MANAGERID and GROUPID, and the left join to
        /// V_GROUP adds GROUPNAME while keeping clues that have no matching group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string getContractOne(MemberShip user, long? productId, int state, string bTime, string eTime)
        {
            StringBuilder sql = null;
            sql = new StringBuilder();
            sql.Append(""
                + "SELECT "
                + "	 a.CLUEID"
                + "	 ,a.CLUENAME"
                + "	 ,a.APYSUM"
                + "	 ,a.MANAGERID"
                + "	 ,a.GROUPID"
                + "	 ,b.GROUPNAME"
                + " FROM"
                + " ("
                + " select "
                + " CLUEID as CLUEID"
                + " ,CLUENAME as CLUENAME"
                + " ,APYSUM as APYSUM"
                + " ,SIGNAMEM as MANAGERID"
                + " ,SIGNAGROUPID as GROUPID"
                + " from t_clue");
            // The time bounds are compared as quoted strings, so bTime and eTime must be in a form
            // the database can convert to the SIGNTIME type.
            sql.Append(" where isdel=0 and isnewest=1 and SIGNTIME >= '" + SqlText(bTime) + "' and SIGNTIME <='" + SqlText(eTime) + "' and PRODUCTID=" + productId
                + " AND OPERATETYPE <> 'D'"
                + " ) a"
                + " left join V_GROUP b"
                + " on a.GROUPID=b.GROUPID"
            );
            
            return sql.ToString();
        }
        /// <summary>
        /// Builds a T_CUSTOMER query for customers with CUSTSTATE 7 whose LASTCALLTIME is at or
        /// before now minus a span taken from productId: productId days when type is "day",
        /// otherwise productId times 30, so 3 reaches 90 days back. Rows whose LASTCALLTIME equals
        /// time are left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string getSQLDquery(DateTime time, long? productId, string type)
        {
            StringBuilder sql = null;
            sql = new StringBuilder();
            sql.Append(""
                + "select * from T_CUSTOMER where LASTCALLTIME <= getdate()-");
            // Only the exact lowercase string "day" picks this branch; any other value, null
            // included, takes the 30-day multiple.
            if (type == "day")
            {
                // time is written with DateTime.ToString() under the current culture, so the text
                // compared against LASTCALLTIME follows that culture's date format.
                sql.Append("" + productId + ""
                + " and LASTCALLTIME!='" + time + ""
                + "' and CUSTSTATE=7");
            }
            else
            {
                sql.Append("" + productId + ""
                + "*30 and LASTCALLTIME!='" + time + "' and CUSTSTATE=7");
            }
            
             
            return sql.ToString();
        }

        /// <summary>
        /// Same shape as getSQLDquery but over LASTCONTACTTIME and with no CUSTSTATE filter; the
        /// "day" branch appends "/24" after productId, the other branch "*30".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string getSQLCquery(DateTime time, long? productId, string type)
        {
            StringBuilder sql = null;
            sql = new StringBuilder();
            if (type == "day")
            {
                sql.Append("select * from T_CUSTOMER where LASTCONTACTTIME <= getdate()-" + productId + "" + "/24 and LASTCONTACTTIME!='" + time + "" + "'");
            }
            else
            {
                sql.Append("select * from T_CUSTOMER where LASTCONTACTTIME <= getdate()-" + productId + "" + "" + "" + "" + "*30 and LASTCONTACTTIME!='" + time + "" + "'");
            }
            return sql.ToString();
        }

        
        /// <summary>
        /// Picks one of five query shapes by state and returns the empty string for any other
        /// state, since nothing is appended then. States 0 and 2 build the same T_CLUE query
        /// bounded by SIGNTIME.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string getSqlSignOne(MemberShip user, long? productId, int state, string bTime, string eTime)
        {

            StringBuilder sql = null;
            sql = new StringBuilder();
            if (state == 0)
            {

                sql.Append("SELECT"
                    + " a.CLUEID"
                    + " ,a.CLUENAME"
                    + " ,a.APYSUM"
                    + " ,a.MANAGERID"
                    + " ,a.GROUPID"
                    + " ,b.GROUPNAME"
                    + " FROM ("
                    + " SELECT" +
                        " CLUEID AS CLUEID" +
                        " ,CLUENAME AS CLUENAME" +
                        " ,APYSUM AS APYSUM" +
                        " ,SIGNAMEM AS MANAGERID" +
                        " ,SIGNAGROUPID AS GROUPID" +
                        " FROM T_CLUE");
                sql.Append(" WHERE ISDEL = 0 AND ISNEWEST = 1 AND SIGNTIME >= '" + SqlText(bTime) + "" + "' AND SIGNTIME <= '" + SqlText(eTime) + "" + "' AND PRODUCTID=" + productId + "" +
                        " AND OPERATETYPE <> 'D'" +
                        " ) a LEFT JOIN V_GROUP b" +
                        " ON a.GROUPID = b.GROUPID"
                        );
            }
            else if (state == 1)
            {

                // State 1 reads t_REGIST, bounds rows by APPLYTIME instead of SIGNTIME, and takes
                // MANAGERID and GROUPID as stored rather than the signing columns.
                sql.Append("SELECT" +
                    " a.CLUEID" +
                    " ,a.CLUENAME" +
                    " ,a.APYSUM" +
                    " ,a.MANAGERID" +
                    " ,a.GROUPID" +
                    " ,b.GROUPNAME" +
                    " FROM (" +
                    " SELECT" +
                        " CLUEID AS CLUEID" +
                        " ,CLUENAME AS CLUENAME" +
                        " ,APYSUM AS APYSUM" +
                        " ,MANAGERID AS MANAGERID" +
                        " ,GROUPID AS GROUPID" +
                        " FROM t_REGIST");
                sql.Append(" WHERE ISDEL = 0 AND ISNEWEST = 1 AND APPLYTIME >= '" + SqlText(bTime) + "'AND APPLYTIME <= '" + SqlText(eTime) + "" +
                        "' AND PRODUCTID=" + productId + "" +
                        " AND OPERATETYPE <> 'D'" +
                        " ) a LEFT JOIN V_GROUP b" +
                        " ON a.GROUPID = b.GROUPID"
                        );
            }
            else if (state == 2)
            {
                sql.Append("SELECT" +
                    " a.CLUEID" +
                    " ,a.CLUENAME" +
                    " ,a.APYSUM" +
                    " ,a.MANAGERID" +
                    " ,a.GROUPID" +
                    " ,b.GROUPNAME" +
                    " FROM (" +
                    " SELECT" +
                        " CLUEID AS CLUEID" +
                        " ,CLUENAME AS CLUENAME" +
                        " ,APYSUM AS APYSUM" +
                        " ,SIGNAMEM AS MANAGERID" +
                        " ,SIGNAGROUPID AS GROUPID" +
                        " FROM T_CLUE");
                sql.Append(" WHERE ISDEL = 0 AND ISNEWEST = 1 AND SIGNTIME >= '" + SqlText(bTime) + "'AND SIGNTIME <= '" + SqlText(eTime) + "" +
                        "' AND PRODUCTID=" + productId + "" +
                        " AND OPERATETYPE <> 'D'" +
                        " ) a LEFT JOIN V_GROUP b" +
                        " ON a.GROUPID = b.GROUPID"
                        );
            }
            else if (state == 3)
            {
                // States 3 and 4 read their tables directly, without the V_GROUP join or the
                // ISNEWEST filter, taking GROUPNAME from the table itself.
                sql.Append("SELECT" +
                    " APYID AS APYID" +
                    " ,APYSUM # AS APYSUM#" +
                    " ,MANAGERID AS MANAGERID" +
                    " ,GROUPID AS GROUPID" +
                    " ,GROUPNAME AS GROUPNAME" +
                    " FROM D_APPLY");
                sql.Append(" WHERE ISDEL = 0 and APPLYTIME >= '" + SqlText(bTime) + "" + "' AND APPLYTIME <= '" + SqlText(eTime) + "" +
                    "' AND PRODUCTID = " + productId + "" +
                    " AND OPERATETYPE <> 'D'"
                    );
            }
            else if (state == 4)
            {
                // D_Clue is bounded by SIGNTIME, while D_APPLY above is bounded by APPLYTIME.
                sql.Append("SELECT" +
                    " CLUEID AS CLUEID" +
                    " ,CLUENAME AS CLUENAME" +
                    " ,APYSUM AS APYSUM" +
                    " ,MANAGERID AS MANAGERID" +
                    " ,GROUPID AS GROUPID" +
                    " ,GROUPNAME AS GROUPNAME" +
                    " FROM D_Clue");
                sql.Append(" WHERE ISDEL = 0 AND SIGNTIME >= '" + SqlText(bTime) + "" + "' AND SIGNTIME <= '" + SqlText(eTime) + "" +
                    "' AND PRODUCTID = " + productId + "" +
                    " AND OPERATETYPE <> 'D'"
                    );
            }

            return sql.ToString();
            
        }
        /// <summary>
        /// Returns categories outside the recycle bin in Sort order, each with the ids and names of
        /// the non-recycled brands that list it. With id 0 or less it returns all of them behind a
        /// synthetic root; with a positive id it returns at most that one category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看产品分类列表",0)]
        [HttpGet]
        public ActionResult Category(ICBCRMQueryFactory factory, MemberShip curr, long id = 0)
        {
            //所有分类列表
            IOrderedQueryable<Category> category = factory.Query<Category>(false, null).Where((Category x) => x.InRecycleBin == false).OrderBy((Category x) => x.Sort);
            List<Category> categorylist = null;
            // The query stays deferred until ToList, so the id filter is composed onto the ordered
            // query before it runs.
            if (id > 0L)
            {
                categorylist = category.Where((Category x) => x.Id == id).ToList();
            }
            else
            {
                categorylist = category.ToList();
                //根分类entity
                Category rootcategory = new Category();
                // The root is built in memory, not read. It is inserted at index 0 only after
                // ProcessCategoryIdName has run over the read categories, so it skips that call
                // but still gets brand fields from SetCategoryItem below.
                rootcategory.Id = 1;
                rootcategory.Path = "/1/Root";
                categorylist.ForEach(x => ProcessCategoryIdName(x, rootcategory));
                categorylist.Insert(0, rootcategory);
            }

            IQueryable<Brand> brands = factory.Query<Brand>(false, null).Where((Brand x) => x.InRecycleBin == false);
            string cid = null;
            if (id > 0L)
            {
                // cid is the found category's id as text, or "null" when no category matched; with
                // id 0 it stays null and brands are not narrowed.
                cid = categorylist.Count > 0 ? categorylist[0].Id.ToString() : "null";
                if (cid != "null")
                {
                    brands = brands.Where((Brand x) => x.CategoryIds != null && x.CategoryIds.Contains(cid));
                }
                else
                {
                    // With no matching category, only brands whose Id is 0 pass this filter.
                    brands = brands.Where((Brand x) => x.Id == 0L);
                }
            }
            //brand列表
            List<Brand> brandlist = brands.ToList();
            // Runs after the brand list is materialized, so each category, the root included, is
            // matched in memory against the same brand list.
            categorylist.ForEach(x => SetCategoryItem(x, id, cid, curr, brandlist));
            // The lambda is passed to ToJson together with categorylist, and SetCategoryResult
            // attaches the ParseEntity handler to the result r it receives.
            return ToJson(true, "", "", categorylist, r => SetCategoryResult(r, id, cid, curr, brandlist));
        }

        /// <summary>Hangs on the category the ids and names of the brands of brandlist whose CategoryIds hold its id, as AfterQuery does.</summary>
        private void SetCategoryItem(Category x, long id, string cid, MemberShip curr, List<Brand> brandlist)
        {
            // Splits CategoryIds on commas and trims each piece before an exact compare, so "3,
            // 12" matches categories 3 and 12 but not 1; brands with null CategoryIds are skipped.
            var bs = brandlist.Where(b => b.CategoryIds != null && b.CategoryIds.Split(',').Any(c => c.Trim() == x.Id + "")).ToList();
            // Ids and names are joined in the same brand order, so the n-th name belongs to the
            // n-th id; with no matching brand both become empty strings.
            x.BrandIds = string.Join(",", bs.Select(b => b.Id));
            x.BrandNames = string.Join(",", bs.Select(b => b.Name));
        }

        /// <summary>Writes a category with its parent id and the member's rights on categories (ParseEntity).</summary>
        private void SetCategoryResult(SysActionResult r, long id, string cid, MemberShip curr, List<Brand> brandlist)
        {
            // Each call adds ParseEntity as another handler on the given result's OnParseEntity
            // event.
            r.OnParseEntity += ParseEntity;
        }
    }
}
