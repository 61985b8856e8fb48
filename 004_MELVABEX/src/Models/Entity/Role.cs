using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class Role : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual bool IsAvailable { get; set; }
        public virtual bool IsInnerRole { get; set; }
        public virtual string Description { get; set; }
        public virtual int? RoleType { get; set; }

        /// <summary>Replaces the role's stored rights (and their data authorities) by the given ones.</summary>
        public virtual void SetRoleAuthorize(IList<RoleAuths> roleAuths)
        {
            var repository = GetRepository();
            long id = Id;
            foreach (var old in repository.Queryable<RoleAuths>().Where(a => a.Role == id).ToList())
            {
                repository.Delete(old);
                if (old.RoleDataAuth != null) repository.Delete(old.RoleDataAuth);
            }
            foreach (var auth in roleAuths ?? new List<RoleAuths>())
            {
                auth.Role = id;
                if (auth.RoleDataAuth != null) repository.Save(auth.RoleDataAuth);
                repository.Save(auth);
            }
        }

        /// <summary>Disables (isLock) or enables this stored role, or, when it has no id, the roles of ids.</summary>
        public virtual void SetStatus(bool isLock, IList<long> ids)
        {
            var repository = GetRepository();
            foreach (var id in Id > 0 ? new List<long> { Id } : ids ?? new List<long>())
            {
                var stored = repository.FindById(typeof(Role), id) as Role;
                if (stored == null) continue;
                stored.IsAvailable = !isLock;
                repository.Update(stored);
            }
        }

        /// <summary>Writes the edited name and description onto the stored role; false when there is none.</summary>
        public virtual bool udpateRole(Role role)
        {
            var stored = GetRepository().FindById(typeof(Role), role.Id) as Role;
            if (stored == null) return false;
            stored.Name = role.Name;
            stored.Description = role.Description;
            GetRepository().Update(stored);
            return true;
        }
    }
}
