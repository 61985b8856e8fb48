using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class User : Basic<long>
    {
        public virtual string UserName { get; set; }
        public virtual string FullName { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual Group Belongs { get; set; }
        /// <summary>The member's documents as GetDocCategory reads them (not stored).</summary>
        public IList<Documents> Documentses;
        public virtual bool IsReviewed { get; set; }
        public virtual string Name { get; set; }
        public virtual string Password { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Mobile { get; set; }
        public virtual string Picture { get; set; }
        public virtual long? QQ { get; set; }
        public virtual string WeChat { get; set; }
        public virtual long? OrganizationId { get; set; }
        public virtual IList<EmployeeArchive> EmployeeArchives { get; set; }
        /// <summary>Not stored: the head image's path shown in HRController.ReportCharts's grids.</summary>
        public string HeadImg;
        /// <summary>Not stored: the archive whose personal data is posted (HRController.ReportCharts).</summary>
        public EmployeeArchive EmployeeArchive;
        /// <summary>Not stored: the member's role, department, organisation and granted resources as ProductController.AppProducts reads them (set when it runs), and its SLA authorisation model, which nothing here has.</summary>
        public long RoleId;
        public long DeptId;
        public long CompanyId;
        public List<long> FunIds;
        public dynamic AuthorizedResourceObjectModel;
        public virtual IList<EmployeeEducation> EmployeeEducations { get; set; }
        public virtual string Account { get; set; }
        public virtual int Sort { get; set; }
        public virtual bool IsAvailable { get; set; }
        public virtual bool IsInnerUser { get; set; }
        public virtual bool IsTryAccount { get; set; }
        /// <summary>Devices bound to the user: device serial number to its name.</summary>
        public virtual IDictionary<string, string> DeviceSnList { get; set; }
        public virtual string FirstNameLetter { get; set; }
        public virtual long? PositionId { get; set; }
        public virtual string PositionName { get; set; }
        /// <summary>The password's salt, the member's department area and post ids (SettingsController.SystemAdmin).</summary>
        public virtual string Salt { get; set; }
        public virtual long? AreaId { get; set; }
        public virtual string PostIds { get; set; }
        public virtual int? GenderResult { get; set; }
        public virtual int? StateResult { get; set; }
        public virtual int ClientModel { get; set; }
        public virtual Group Group { get; set; }
        /// <summary>The member's department of the product catalogue (ProductController.ProductMaintenance).</summary>
        public virtual Department Depart { get; set; }
        /// <summary>The member's places in group posts (KnowledgeController.HomeAndNodes).</summary>
        public virtual IList<UserPost> UserPosts { get; set; }
        public virtual IList<Group> Groups { get; set; }
        public virtual IList<Post> Posts { get; set; }
        public virtual User Parent { get; set; }
        public virtual Role Role { get; set; }
        public virtual Staff Staff { get; set; }
        public virtual IList<Role> Roles { get; set; }
        public virtual string Email { get; set; }
        public virtual bool IsJoin { get; set; }
        /// <summary>Id of the user's master role.</summary>
        public virtual long? MasterRole { get; set; }
        public virtual long? ArchiveId { get; set; }
        public virtual string OpenId { get; set; }
        public virtual MemberGrade Level { get; set; }
        public virtual string Nick { get; set; }
        public virtual string UnionId { get; set; }
        public virtual DateTime? Birthday { get; set; }
        /// <summary>The member's last activity, organisation level, province and city (CustomerController.SearchImportExport).</summary>
        public virtual DateTime? LastActiveTime { get; set; }
        public virtual OrganType OrganType { get; set; }
        public virtual string Provinces { get; set; }
        public virtual string Citys { get; set; }
        /// <summary>The code of the category the user works in, who last changed him, the copy's serial, his own note (SettingsController.UserAccounts).</summary>
        public virtual string WorkAreaCode { get; set; }
        public virtual long? UpdateBy { get; set; }
        public virtual Guid? Serial { get; set; }
        public virtual string Myinfo { get; set; }
        /// <summary>Not stored: whether reminders lead to the page, the names of his departments.</summary>
        public bool Remind;
        public string DepartmentNames;

        /// <summary>The ids of the user's department and of the groups he is in.</summary>
        public virtual List<long> GetDepartmentIds()
        {
            var ids = (Groups ?? new List<Group>()).Select(g => g.Id).ToList();
            if (Group != null) ids.Insert(0, Group.Id);
            return ids.Distinct().ToList();
        }

        /// <summary>Adds the given users to the address book (act true) or takes them out of it.</summary>
        public virtual void SetContact(List<long> ids, bool act)
        {
            foreach (var id in ids)
            {
                var user = GetRepository().FindById(typeof(User), id) as User;
                if (user == null) continue;
                user.IsJoin = act;
                GetRepository().Update(user);
            }
        }


        /// <summary>1 for a member customers are assigned to automatically (CustomerController.ListMergeImport).</summary>
        public virtual int AutoFlag { get; set; }
        public virtual string IdCard { get; set; }
        public virtual decimal? Wages { get; set; }
        /// <summary>The member's account on the instant-messaging server and the app's push channel.</summary>
        public virtual string EasemobUser { get; set; }
        public virtual string EasemobPassword { get; set; }
        public virtual string PushChannelId { get; set; }
        /// <summary>The personal archive's fields (OfficeController.ReportQueries).</summary>
        public virtual string Motto { get; set; }
        public virtual string Fax { get; set; }
        public virtual string RemoteAddress { get; set; }
        public virtual string Address { get; set; }
        public virtual string PhysicalAddress { get; set; }
        public virtual string AreaName { get; set; }
        public virtual string OrgAreaName { get; set; }
        public virtual string FName { get; set; }
        public virtual string MaillAddress { get; set; }
        public virtual string BackupsMail { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string AttPath { get; set; }

        /// <summary>Records a bound device: its serial and name (DeviceSnList).</summary>
        public virtual void AddDevice(string deviceSn, string deviceName)
        {
            if (DeviceSnList == null) DeviceSnList = new Dictionary<string, string>();
            DeviceSnList[deviceSn] = deviceName;
        }

        /// <summary>
        /// Saves imported records for the member's company: each record's new related records (its
        /// many-to-one references and the elements of its lists) first, then the record, then each
        /// related record's reference back to it. total is the number saved; the saved ids come back.
        /// </summary>
        public virtual List<long> CompanyImports<T>(IEnumerable<T> items, out int total) where T : Basic<long>
        {
            var repository = GetRepository();
            var ids = new List<long>();
            foreach (var item in items)
            {
                var related = new List<Basic<long>>();
                foreach (var prop in typeof(T).GetProperties())
                {
                    var val = prop.GetValue(item);
                    var list = val as System.Collections.IEnumerable;
                    if (val is Basic<long>) related.Add((Basic<long>)val);
                    else if (list != null && !(val is string)) related.AddRange(list.OfType<Basic<long>>());
                }
                related = related.Where(r => r.Id == 0).Distinct().ToList();
                related.ForEach(r => repository.Save(r));
                repository.Save(item);
                foreach (var r in related)
                {
                    foreach (var back in r.GetType().GetProperties().Where(p => p.PropertyType == typeof(T) && p.CanWrite))
                    {
                        back.SetValue(r, item);
                        repository.Update(r);
                    }
                }
                ids.Add(item.Id);
            }
            total = ids.Count;
            return ids;
        }

        /// <summary>A disabled account is frozen.</summary>
        public virtual bool IsLocked()
        {
            return !IsAvailable;
        }

    }
}
