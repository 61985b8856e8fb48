using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    public class Calls : Basic<long>
    {
        public virtual string CallsMobile { get; set; }
        public virtual long? TransformId { get; set; }
        public virtual long? Cid { get; set; }
        public virtual long? ContactsId { get; set; }
        public virtual string CallNum { get; set; }
        public virtual string Name { get; set; }
        public virtual long? EmployeeId { get; set; }
        public virtual DateTime? CallsTime { get; set; }
        public virtual string EmployeeName { get; set; }
        public virtual bool? isLoseCustomer { get; set; }
        public virtual List<Contacts> children { get { return shownContacts; } }
        private List<Contacts> shownContacts = new List<Contacts>();

        /// <summary>来电带有来电人（已选客户或来电人名称），来电要归到客户名下</summary>
        public virtual bool HasValue()
        {
            return Cid > 0 || !string.IsNullOrEmpty(Name);
        }

        /// <summary>修改来电</summary>
        public virtual void SoftSaveModel()
        {
            GetRepository().Update(this);
            ((ITranRepository)Repository).SubmitChange();
        }

        /// <summary>删除来电：移入回收站</summary>
        public virtual void SoftDelModel()
        {
            InRecycleBin = true;
            GetRepository().Update(this);
            ((ITranRepository)Repository).SubmitChange();
        }

        /// <summary>来电转为客户服务或投诉后，记下转成的记录 Id</summary>
        public static void UpdateTransformId(ITranRepository repository, long? callId, long transformId)
        {
            var id = callId ?? 0;
            var call = repository.Queryable<Calls>("Calls", "Calls", "").FirstOrDefault(c => c.Id == id);
            if (call != null)
            {
                call.TransformId = transformId;
                repository.Update(call);
            }
        }
    }
}
