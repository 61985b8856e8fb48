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
        /// <summary>A setting's second row (shown in a view) and the setting's name and value it keeps.</summary>
        public virtual bool? IsView { get; set; }
        public virtual string Attr1 { get; set; }
        public virtual string Attr2 { get; set; }

        /// <summary>The setting filed under cname and name, or null; read through Repository.</summary>
        public virtual SettingConfigs GetConfig(string cname, string name)
        {
            return GetRepository().Queryable<SettingConfigs>().Where(c => c.Cname == cname && c.Name == name).FirstOrDefault();
        }

        /// <summary>Every setting filed under cname; read through Repository.</summary>
        public virtual List<SettingConfigs> Get(string cname)
        {
            return GetRepository().Queryable<SettingConfigs>().Where(c => c.Cname == cname).ToList();
        }

        /// <summary>Writes each given setting under its own Cname and Name.</summary>
        public virtual void Set(List<SettingConfigs> configs)
        {
            foreach (var item in configs ?? new List<SettingConfigs>())
            {
                SetConfig(item.Cname, item.Name, item.Value);
            }
        }

        /// <summary>Writes value under cname and name, adding the setting when there is none.</summary>

        public virtual void SetConfig(string cname, string name, string value)
        {
            var config = GetConfig(cname, name);
            if (config == null)
            {
                GetRepository().Save(new SettingConfigs { Cname = cname, Name = name, Value = value, AddTime = DateTime.Now });
                return;
            }
            config.Value = value;
            GetRepository().Update(config);
        }

        /// <summary>True when configs holds a whole number under name, which is then written to value; value is left as it was otherwise.</summary>
        public virtual bool ParseInt(string name, Dictionary<string, string> configs, ref int value)
        {
            string text;
            int parsed;
            if (configs == null || !configs.TryGetValue(name, out text) || !int.TryParse(text, out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }
    }
}
