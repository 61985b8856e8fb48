using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CusServices : Basic<long>
    {
        public virtual DateTime? ByTime { get; set; }
        public virtual string Title { get; set; }
        public virtual long? CustomerId { get; set; }
        public virtual DateTime? CustomerLostTime { get; set; }
        public virtual DateTime? FirstVisitTime { get; set; }
        public virtual DisposeDetail DisposeDetail { get { return postedDetail; } }
        public virtual List<DisposeDetail> DetailList { get { return shownDetails; } }
        public virtual List<Contacts> children { get { return shownContacts; } }
        private DisposeDetail postedDetail = new DisposeDetail();
        private List<DisposeDetail> shownDetails = new List<DisposeDetail>();
        private List<Contacts> shownContacts = new List<Contacts>();
        public virtual DictionaryData Finish { get; set; }
        public virtual DictionaryData Type { get; set; }
        public virtual DictionaryData Source { get; set; }
        public virtual string Comment { get; set; }
        public virtual DateTime? Time { get; set; }
        public virtual long? OriginalWay { get; set; }
        public virtual bool? RepeatCus { get; set; }
        public virtual long? ReceiveUser { get; set; }
        // The customer of CustomerId (not mapped; read where the service lists name it).
        internal virtual Customer Customer { get { return CustomerId == null ? null : (Customer)GetRepository().FindById(typeof(Customer), CustomerId.Value); } }

        /// <summary>删除客户服务：true 移入回收站（随后 Update 保存），false 直接删除</summary>
        public virtual void Delete(bool toRecycleBin)
        {
            if (toRecycleBin)
            {
                InRecycleBin = true;
            }
            else
            {
                GetRepository().Delete(this);
            }
        }
    }
}
