using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Carries the name and reflection info of one property being parsed. Both are fixed at
    /// construction, and only Handled can change afterwards.
    /// </summary>
    public class ParseEventArgs : EventArgs
    {
        /// <summary>Names the MarketController.FormPages handlers match and write (no file gives them: each its own name; a record's
        /// own property by this program's name, the written entity as the result's data).</summary>
        public const string Entity = "Data", id = "Id", sponsor = "Sponsor", year = "Year", marketingCampaign = "MarketingCampaign", AddTime = "AddTime",
            isSaveAs = "isSaveAs", isNew = "isNew", addBy = "addBy", addEmpId = "addEmpId", lastSaveBy = "lastSaveBy", lastSaveEmpId = "lastSaveEmpId",
            isEdit = "isEdit", sponsorid = "sponsorid", category = "category", campaignType = "campaignType", name = "name", relevance = "relevance",
            sponsorslabel = "sponsorslabel", lastSaveDate = "lastSaveDate", isSigned = "isSigned", startDateTime = "startDateTime", title = "title";

        public string PropName { get; private set; }
 
        public Boolean Handled { get; set; }

        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Neither argument is checked. ParseEntityEventArgs() passes null for both.
        /// </summary>
        public ParseEventArgs(string propName,PropertyInfo propInfo)
        {
            PropName = propName;
            Property = propInfo;
        }
    }


    /// <summary>
    /// Adds the collection to parse and the JSON object or array it is written into.
    /// </summary>
    public class ParseArrayEventArgs : ParseEventArgs
    {
        /// <summary>
        /// 需要解析的集合
        /// </summary>
        public System.Collections.IEnumerable Source { get; set; }
         public JObject Wrapper { get; set; }
        public JArray WrapperArr { get; set; }

        public ParseArrayEventArgs(string propName, PropertyInfo propInfo)
            : base(propName, propInfo)
        { 
                
        }

    }

    /// <summary>
    /// This Entity property hides the base const Entity, so the name string stays reachable only as
    /// ParseEventArgs.Entity.
    /// </summary>
    public class ParseArrayEntityEventArgs : ParseEventArgs
    {
        /// <summary>
        /// 获取或设置做为集合成员的实体对象，可能是JobjectExt.如重载GetValue()函数，返回一个实体类类型
        /// </summary>
        public object Entity { get; set; }
        /// <summary>
        /// 父节点
        /// </summary>
        public JObject JObject { get; set; }
        /// <summary>
        /// 如果是集合属性时，为集合属性值
        /// </summary>
        public JArray JArray { get; set; }

        public ParseArrayEntityEventArgs(string propName,PropertyInfo propInfo)
            : base(propName, propInfo)
        {
        }

    }

    /// <summary>
    /// The Entity property hides the base const Entity in the same way, so EntityId and Id read the
    /// property.
    /// </summary>
    public class ParseEntityEventArgs : ParseEventArgs
    {
        /// <summary>
        /// 需要解析的实体类
        /// </summary>
        public object Entity { get; set; }
        /// <summary>
        /// 父节点
        /// </summary>
        public JObject JObject { get; set; }
        /// <summary>The name of the page event the entity is parsed for, set by the action that raises it.</summary>
        public string Event { get; set; }
        /// <summary>The name of the parsed entity's class (a proxy's entity class), which handlers tell the entities apart by.</summary>
        public string EntityId { get { return Entity == null ? null : NHibernate.NHibernateUtil.GetClass(Entity).Name; } }
        /// <summary>The name of the set the entity is read from, set by the action service that reads it (FinancialAffairsController.AllContracts).</summary>
        public string EntityName { get; set; }
        /// <summary>The key of the entity parsed (FinancialAffairsController.ArapLedger).</summary>
        public long? Id { get { var entity = Entity as MELVABEX.Models.Entity.Basic<long>; return entity == null ? (long?)null : entity.Id; } }

        /// <summary>
        /// Leaves PropName and Property null. Entity and JObject stay null until they are set.
        /// </summary>
        public ParseEntityEventArgs()
            : base(null, null)
        {
        }

        public ParseEntityEventArgs(string propName, PropertyInfo propInfo)
            : base(propName, propInfo)
        {
        }

        /// <summary>
        /// Only this constructor fills Entity and JObject. The others leave both null until they
        /// are set.
        /// </summary>
        public ParseEntityEventArgs(object entity, JObject jobject, string propName, PropertyInfo propInfo)
            : base(propName, propInfo)
        {
            Entity = entity;
            JObject = jobject;
        }

    }

   

}
