using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class MessageInterface : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual int Channel { get; set; }
        public virtual string Account { get; set; }
        public virtual string Password { get; set; }
        public virtual string CompanyNumber { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual bool IsEnable { get; set; }

        /// <summary>Makes this gateway the default one SmsTool loads, the others no longer default (SettingsController.SystemAdmin).</summary>
        public virtual void setDefault(MessageInterface entity)
        {
            var repository = GetRepository();
            foreach (var other in repository.Queryable<MessageInterface>().Where(m => m.IsDefault == true).ToList())
            {
                if (other.Id == entity.Id) continue;
                other.IsDefault = false;
                repository.Update(other);
            }
            entity.IsDefault = true;
        }
    }
}
