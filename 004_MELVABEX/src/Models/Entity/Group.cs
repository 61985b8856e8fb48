using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Group : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string GroupName { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual int? NumberOfPeoples { get; set; }
        public virtual IList<Group> Children { get; set; }
        public virtual IList<Post> Posts { get; set; }
        public virtual IList<GroupPostEntry> GroupPosts { get; set; }
        /// <summary>The department's staff as shown with it (not stored).</summary>
        public List<dynamic> Emps;
        /// <summary>The number of child departments and the tree node's state ("open"/"closed") as shown in the tree (not stored).</summary>
        public int ChildrenNum;
        public string State;
        public virtual string Descrip { get; set; }

        public virtual IList<long> Parents { get; set; }
        public virtual long? ManagerId { get; set; }
        public virtual long? DeputyManagerId { get; set; }
        public virtual string EnterpriseSms { get; set; }
        public virtual int Level { get; set; }
        public virtual string RoleGroup { get; set; }
        public virtual string Path { get; set; }
        public virtual string Acl { get; set; }
        /// <summary>1 for a department that is final (HRController.ReportCharts's statistics over the organisation).</summary>
        public virtual int? IsFinal { get; set; }
        /// <summary>1 for a bottom department (HRController.ReportCharts).</summary>
        public virtual int? IsBottom { get; set; }
        public virtual string Number { get; set; }
        public virtual string ManagerSum { get; set; }
        /// <summary>1 for a department whose customers are assigned automatically (CustomerController.ListMergeImport).</summary>
        public virtual int AutoFlag { get; set; }
    }
}
