/*
 * Builds the mobile sales-breakdown data for the signed-in member. SalesItem runs a stored
 * procedure for one year and month, maps its first result table to SaleItemModel rows, sets each
 * row's share of the summed amount, and returns the rows as JSON. ExistData separately builds and
 * returns a fixed list of table and view names, in a fresh list on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using MELVABEX.Models.Entity;
using System.Text;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using MELVABEX.Utils;
using System.Transactions;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Dynamic;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;


namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        #region 移动端业绩构成
        [SysLogFilter("移动端查看业绩构成")]
        public ActionResult SalesItem(ICBCRMQueryFactory factory,MemberShip memberShip, int? year,int? month)
        {
            // The member id comes from the current session identity, not from the request, so the
            // breakdown is always for the caller.
            long meId = memberShip.Current.Id;
            DateTime today = DateTime.Now;
            if (year == null)
            {
                year = today.Year;
            }
            if (month == null)
            {
                month = today.Month;
            }
           
            StringBuilder sb = new StringBuilder();
            // The procedure takes year, month and member id in that order, formatted straight into
            // the command text. All three are numeric values.
            sb.AppendFormat(@"exec Sales_Salesitem_member  {0},{1},{2}", year, month, meId);
            DataTableCollection dataTable = factory.Repository.Find(sb.ToString()).Tables;
           
            // Only the first table of the result set is read. Any further tables the procedure
            // returns are ignored.
            List<SaleItemModel> listItem = dataTable[0].ToList<SaleItemModel>();
            // Sum over nullable decimals skips null amounts and gives 0 for an empty list.
            decimal? AllAmount = listItem.Sum(x => x.amount);
            // This guard prevents dividing by zero. With no rows or an all-zero total, every
            // percent stays at its default.
            if (AllAmount != 0)
            {
                // Each share is amount divided by total, rounded to two places. For amounts 1 and
                // 2 the total is 3, giving 0.33 and 0.67. A null amount converts to 0 and gets
                // share 0. Rounded shares need not add to 1: three equal rows each get 0.33.
                listItem.ForEach(x => x.percent = (double)Math.Round(Convert.ToDecimal(x.amount) / Convert.ToDecimal(AllAmount), 2));
            }
            var re = new
            {
                list = listItem
            };
            // The executed command text is passed back alongside the list.
            return ToJson2(true, "", sb.ToString(), re);

        }
        #endregion

        #region 移动端加载客户

        /// <summary>
        /// Names are returned in insertion order and duplicates are kept. The list holds several
        /// repeated entries, such as dt_catalogs three times and Customer_Creditability twice.
        /// </summary>
        static List<string> ExistData()
        {
            List<string> listTble = new List<string>();
             listTble.Add("VIEW_BizCore_Vertical_Customer");     //客户表
	        listTble.Add("OM_BIZUNIT");                         //机构表
	        listTble.Add("OM_EMPLOYEE");                        //用户表
            listTble.Add("AU_USER");                            //用户表
            listTble.Add("OM_ORGAREA");                         //组织地区表
	        listTble.Add("OM_JOBTITLE");                        //用户职务
	        listTble.Add("OM_POST");                            //用户岗位
	        listTble.Add("OM_RANK");                            //用户职级
	        listTble.Add("OM_JOB");                             //用户职位
	        listTble.Add("AU_ROLE");                            //角色
	        listTble.Add("OM_BIZGROUP");                        //部门
	        listTble.Add("OM_BIZGROUPDIC");                     //部门类型
	        listTble.Add("Customer_Card"); 	                    //客户证件表
	        listTble.Add("BizRule_CustomerRepeat");             //重复客户表
	        listTble.Add("Customer_Telephone");                 //客户号码
	        listTble.Add("SYS_CODELOOKUP");                     //通用下拉框表	
	        listTble.Add("Customer_Balance_Card");              //客户借记卡
	        listTble.Add("Customer_Balance_Account");           //客户核心账户
	        listTble.Add("Customer_Balance_Credit");            //客户贷记卡账户
	        listTble.Add("Customer_Balance_Savings");           //客户储蓄账户
	        listTble.Add("Customer_Balance_Financialproduct");  //客户理财账户
	        listTble.Add("Customer_Loan");                      //客户贷款账户
            // This repeats the first entry, so the customer view appears twice in the result.
            listTble.Add("VIEW_BizCore_Vertical_Customer");     //客户表
            listTble.Add("Customer_Inspection");                    //证件表
            listTble.Add("Base_Country"); 	                    //国家表

	        // The dt_ entries and the catalog detail table that follow are the custom-field group.
	        // Their names differ in letter case, for example dt_informationdefinition and
	        // dt_InformationDefinition, and both spellings are kept.
	        listTble.Add("dt_informationdefinition");           //个性化字段表
	        listTble.Add("dt_catalogs");                        
	        listTble.Add("dt_InformationValue");                
	        listTble.Add("A_InformationTreeCatlogDetail");      
	        listTble.Add("dt_catalogs");                        
	        listTble.Add("dt_Item");                            
	        listTble.Add("dt_itemValues");                      
	        listTble.Add("dt_InformationValue");                
	        listTble.Add("dt_InformationDefinition");           
	        listTble.Add("dt_catalogs");                        
	        listTble.Add("dt_Item");                            
	        listTble.Add("dt_itemValues");                      
	        listTble.Add("Business_Document");                  
	        listTble.Add("Customer_Attachment");
            listTble.Add("BizRule_CustomerRepeat");
            listTble.Add("BizRule_CustomerChange");             //转出转入
            listTble.Add("BizRule_TimeSharing");                //分段表  
            listTble.Add("Customer_Occupation");                //职业表
            listTble.Add("BizSet_Product_Business");            //客户的主营业务类型
            listTble.Add("Customer_CustomerOccupation");        //客户的职业类型
            listTble.Add("Customer_Creditability");             //客户信用等级历史表
            listTble.Add("Customer_Creditability");             
            listTble.Add("Customer_RiskAssessHistory");         //客户风险评估历史表
            listTble.Add("Customer_RiskCurrent");               // 客户风险评估表
            listTble.Add("Base_SWIFT");                         //Swift
            return listTble;
        } 
        #endregion

    }
}
