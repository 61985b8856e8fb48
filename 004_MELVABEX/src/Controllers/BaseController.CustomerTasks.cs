//============================================================
//系统名称：企业进销存CRM管理系统
//子系统名称：Controllers 
//功能描述：Controller基类
//-----------------------------------------
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using FluentValidation;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using NHibernate.Criterion;
using Spring.Context.Support;
using Spring.Objects.Factory;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class BaseController : Controller
    {
        #region 更新查看该客户的客服
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateCustomerServiceInfo(object sender, object args)
        {
            // The first statement refreshes LastVisitTime on existing service rows, setting it to
            // that customer's latest visit time, but only for customers with at least one visit
            // between now and VistExeIntervalDays days back, a value read from the customer
            // settings table inside the SQL itself.
            StringBuilder strUpdate = new StringBuilder();
            strUpdate.Append("update S set S.LastVisitTime=( select max(CreatedTime) from MELVABEX_Customer_Visit ");
            strUpdate.Append(" where CustomerId = S.CustomerId ");
            strUpdate.Append(" )   from MELVABEX_Customer_Service S  ");
            strUpdate.Append(" where S.CustomerId in ");
            strUpdate.Append(" (select CustomerId from MELVABEX_Customer_Visit");
            strUpdate.Append(" where CreatedTime between  DATEADD(DAY,-(select VistExeIntervalDays from MELVABEX_Setting_Customer),GETDATE()) and GETDATE() ");
            strUpdate.Append(" ) ");
            ((BackgroundServicesArgs)args).QueryFactory.NRepository.Execute(new string[] { strUpdate.ToString() });

            // The second statement then adds a service row for each owner/customer pair that has
            // none yet, so it must run after the update: rows inserted here already carry their
            // latest visit time.
            StringBuilder strInsert = new StringBuilder();
            strInsert.Append("insert into MELVABEX_Customer_Service ");
            strInsert.Append(" (OperatorId,CustomerId,ClaimDate,RecycleTime,LastVisitTime,IsRead,Basic_AppId,Basic_CreatedBy,Basic_CreatedDate) ");
            strInsert.Append(" select OwnerId,c.CustomerId,GETDATE(),NULL,cv.CreatedTime,0,Basic_AppId,Basic_CreatedBy,GETDATE() from LqMELVABEX_Customer c ");
            strInsert.Append(" left join ");
            strInsert.Append(" ( ");
            // Numbering each customer's visits newest first and joining on rn=1 gives one row per
            // customer with its most recent visit, and the left join keeps customers that have no
            // visit, with a NULL LastVisitTime.
            strInsert.Append(" select CreatedTime,CustomerId,ROW_NUMBER() over(partition by CustomerId order by CreatedTime desc)rn ");
            strInsert.Append("  ");
            strInsert.Append(" from LqMELVABEX_Customer_Visit ");
            strInsert.Append(" )cv on c.CustomerId=cv.CustomerId and cv.rn=1 ");
            strInsert.Append("  ");
            strInsert.Append("  ");
            strInsert.Append(" WHERE NOT EXISTS(SELECT * FROM MELVABEX_Customer_Service WHERE c.OwnerId=MELVABEX_Customer_Service.OperatorId and c.CustomerId=MELVABEX_Customer_Service.CustomerId) ");
            // Only customers with OwnerType 2 and non-null FirstSign and LastVisit are inserted,
            // and the NOT EXISTS check keeps a pair from being added twice across runs.
            strInsert.Append(" AND OwnerType=2 AND FirstSign IS NOT NULL AND LastVisit IS NOT NULL order BY LastVisit DESC,FirstSign DESC ");
            ((BackgroundServicesArgs)args).QueryFactory.NRepository.Execute(new string[] { strInsert.ToString() });
        }
        #endregion

        #region 核定客户归属
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CenterExpertBackgroundServices(object sender, object args)
        {
            // Only the first settings row is used, and nothing is done unless both day counts are
            // present and greater than zero.
            var settingCustomer = ((BackgroundServicesArgs)args).QueryFactory.Query<SettingCustomer>()
                .FirstOrDefault();
            if (settingCustomer != null)
            {
                if (settingCustomer.NoVisitRecoveryDays != null && settingCustomer.NoVisitRecoveryDays > 0
                    && settingCustomer.CustomerVisitInterval != null && settingCustomer.CustomerVisitInterval > 0)
                {
                    // Both day counts are added up for the cut-off, e.g. NoVisitRecoveryDays 30
                    // and CustomerVisitInterval 15 select customers whose LastVisit is at least 45
                    // days before now.
                    DateTime expireDate = DateTime.Now.AddDays(-(settingCustomer.NoVisitRecoveryDays.Value + settingCustomer.CustomerVisitInterval.Value));

                    var customers = ((BackgroundServicesArgs)args).QueryFactory.Query<Customer>()
                        .Where(c => c.InRecycleBin == false && c.OwnerType != 0 && c.FirstSign != null
                            && c.LastVisit != null && c.LastVisit <= expireDate).ToList();

                    // Each customer is passed to Repository.Update before MoveToCenterExpert is
                    // called on it, and one SubmitChange after the loop commits every customer
                    // together.
                    foreach (Customer customer in customers)
                    {
                        ((BackgroundServicesArgs)args).Repository.Update(customer);
                        customer.MoveToCenterExpert(null, "");
                    }
                    ((BackgroundServicesArgs)args).Repository.SubmitChange();

                    // The whole list of moved customers is logged as JSON, and it is empty when no
                    // customer matched.
                    log.Info("核定客户归属:" + JsonConvert.SerializeObject(customers));
                }
            }
        }
        #endregion

        #region 联系人更新
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ContactsUpdate(object sender, object args)
        {
            // Only live contacts flagged isMultiSourced=1 are read, and each one produces its own
            // UPDATE statement in a single batch string.
            string strSql = "select * from LqMELVABEX_Contacts where isDel=0 and isMultiSourced=1";
            DataTable da = ((BackgroundServicesArgs)args).QueryFactory.NRepository.Find(strSql).Tables[0];
            StringBuilder sbSQL = new StringBuilder();
            string tel;
            string mobile;
            string fax;
            // i counts the statements in the current batch, so a batch is executed and cleared at
            // 10000 statements; 25000 rows give runs of 10000, 10000 and a final 5000.
            int i = 0;
            if (da.Rows.Count > 0)
            {

                foreach (DataRow item in da.Rows)
                {
                    i++;
                    tel = item["Tel"].ToString();
                    mobile = item["Mobile"].ToString();
                    fax = item["Fax"].ToString();


                    // Every statement stamps Basic_Modified and sets Basic_ModifiedBy to 0, even
                    // when Tel, Mobile and Fax are all empty and nothing else changes.
                    sbSQL.Append("update LqMELVABEX_Contacts set Basic_Modified=GETDATE(),Basic_ModifiedBy=0 ");
                    if (!string.IsNullOrEmpty(tel))
                    {
                        // The first character is kept and every digit 0 to 9 is taken out of the
                        // rest, then single quotes are doubled for the SQL literal; for example
                        // "010-1234" becomes "0-".
                        sbSQL.Append(" ,Tel= '" + (tel.Substring(0, 1) + "" + tel.Substring(1).Replace("1", "").Replace("2", "").Replace("3", "").Replace("4", "").Replace("5", "").Replace("6", "").Replace("7", "").Replace("8", "").Replace("9", "").Replace("0", "")).Replace("'", "''") + "'");
                    }

                    if (!string.IsNullOrEmpty(mobile))
                    {
                        sbSQL.Append(" ,Mobile= '" + (mobile.Substring(0, 1) + "" + mobile.Substring(1).Replace("1", "").Replace("2", "").Replace("3", "").Replace("4", "").Replace("5", "").Replace("6", "").Replace("7", "").Replace("8", "").Replace("9", "").Replace("0", "")).Replace("'", "''") + "'");
                    }

                    if (!string.IsNullOrEmpty(fax))
                    {
                        sbSQL.Append(" ,Fax= '" + (fax.Substring(0, 1) + "" + fax.Substring(1).Replace("1", "").Replace("2", "").Replace("3", "").Replace("4", "").Replace("5", "").Replace("6", "").Replace("7", "").Replace("8", "").Replace("9", "").Replace("0", "")).Replace("'", "''") + "'");
                    }
                    sbSQL.Append(" where Contactsid= " + item["Contactsid"] + ";");

                    if (i == 10000)
                    {
                        ((BackgroundServicesArgs)args).QueryFactory.NRepository.Execute(new string[] { sbSQL.ToString() });
                        sbSQL = new StringBuilder();

                        i = 0;
                    }
                }
            }

            // Whatever is left after the last full batch of 10000 is sent here; if there are no
            // rows, the builder is empty and nothing is executed.
            if (sbSQL.ToString().Length > 0)
            {
                ((BackgroundServicesArgs)args).QueryFactory.NRepository.Execute(new string[] { sbSQL.ToString() });
            }

        }
        #endregion
        #region 清除导出过期excel
        /// <summary>
        /// Called with untyped sender and event arguments; it clears the export folder at most once
        /// while the cached marker lives.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveExportFile(object sender, object e)
        {
            #region 清除缓存
            System.Web.Caching.Cache cache;
            string cacheKey;
            string exportPath;
            string[] fileInfos;

            cacheKey = "ExportPath";
            cache = HttpRuntime.Cache;

            // A cached "ExportPath" entry means a sweep ran less than a day ago, so the method
            // returns at once without touching the disk.
            if (cache.Get(cacheKey) != null)
            {
                return;
            }
            #endregion

            exportPath = MELVABEXAppContext.EXPORTPATH;
            if (!Directory.Exists(exportPath))
            {
                return;
            }
            // Files in every subfolder of the export path are gathered, not only the top level.
            fileInfos = Directory.GetFiles(exportPath, "*", SearchOption.AllDirectories);
            FileInfo fileInfo;
            DateTime dateAbs;

            dateAbs = DateTime.Now;
            MELVABEXAppContext.log.Info("导出文件路径为空");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                string path = fileInfos[i];
                fileInfo = new FileInfo(path);
                // The cut-off is the moment the sweep started, so any file written before it,
                // which is every file found, is deleted.
                if (fileInfo.LastWriteTime < dateAbs)
                {
                    fileInfo.Delete();
                }

            }
            // The marker expires one day after this run with no sliding expiration, which sets
            // when the next sweep can start.
            cache.Add(cacheKey, dateAbs, null, dateAbs.AddDays(1), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);//添加新的删除时间
        }
        #endregion


        #region TryValidate
        /// <summary>
        /// 实体验证
        /// </summary>
        /// <param name="app"></param>
        /// <param name="errors"></param>
        /// <param name="param"></param>
        /// <param name="validatorName"></param>
        /// <param name="perrors"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryValidate(object app, List<string> errors, object param, object validatorName, List<string> perrors)
        {
            // False is returned when the validator name isn't registered in the object factory,
            // when param is null, or when the registered object isn't an IValidator.
            if ((app as IObjectFactory).ContainsObject(validatorName as string) && param != null)
            {
                var validator = (app as IObjectFactory).GetObject(validatorName as string) as IValidator;
                if (validator != null)
                {
                    // Once a validator runs, true is returned even if it reports errors, so
                    // callers must look at errors rather than at the return value.
                    var result = validator.Validate(new ValidationContext<object>(param));
                    foreach (var error in result.Errors)
                    {
                        // perrors and errors are filled in the same order, one entry each per
                        // failure; "CustomerValidator" with property "Name" yields
                        // "Customer.PropertyName.Name", and Replace removes every "Validator" in
                        // the name.
                        perrors.Add((validatorName as string).Replace("Validator", "") + ".PropertyName." + error.PropertyName);
                        errors.Add(error.ErrorMessage);
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion



    }

}
