using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    /// <summary>A setting: a value filed under a category (Cname) and a name.</summary>
    public class SettingConfigs : Basic<long>
    {
        public virtual string Cname { get; set; }
        public virtual string Name { get; set; }
        public virtual string Value { get; set; }

        /// <summary>The setting filed under cname and name, or null; read through Repository.</summary>
        public virtual SettingConfigs GetConfig(string cname, string name)
        {
            return Repository.Queryable<SettingConfigs>().Where(c => c.Cname == cname && c.Name == name).FirstOrDefault();
        }

        /// <summary>Writes value under cname and name, adding the setting when there is none.</summary>
        public virtual void SetConfig(string cname, string name, string value)
        {
            var config = GetConfig(cname, name);
            if (config == null)
            {
                Repository.Save(new SettingConfigs { Cname = cname, Name = name, Value = value, AddTime = DateTime.Now });
                return;
            }
            config.Value = value;
            Repository.Update(config);
        }
    }
}
