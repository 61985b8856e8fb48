using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class ExpandoFields : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
        public virtual string Html { get; set; }
        public virtual string DefaultVal { get; set; }
        public virtual bool IsInner { get; set; }
        public virtual bool IsRequire { get; set; }
        public virtual bool IsSignalLine { get; set; }
        /// <summary>Choices of a select, radio or check field: value to text.</summary>
        public virtual IDictionary<string, string> Options { get; set; }
        public virtual string Module { get; set; }
        public virtual int Tab { get; set; }
        public virtual int Order { get; set; }
        public virtual bool IsAvailable { get; set; }
        public virtual bool IsUniqueField { get; set; }
        public virtual bool IsNameField { get; set; }

        /// <summary>
        /// Saves a new field, first giving the named property (e.g. "Name") a value no other field
        /// of the same module holds (a number is appended while it is taken); returns the module.
        /// </summary>
        public virtual string Rename(string propName, MELVABEX.Utils.ICBCRMQueryFactory factory)
        {
            var prop = typeof(ExpandoFields).GetProperty(propName);
            var value = (string)prop.GetValue(this, null) ?? "";
            var repository = factory.NRepository;
            var module = Module;
            var taken = new HashSet<string>(repository.Queryable<ExpandoFields>()
                .Where(f => f.Module == module && f.InRecycleBin == false).ToList()

                .Select(f => (string)prop.GetValue(f, null)));
            var name = value;
            for (var i = 1; taken.Contains(name); i++)
                name = value + i;
            prop.SetValue(this, name, null);
            if (AddTime == null) AddTime = DateTime.Now;
            repository.Save(this);
            return Module;
        }

        /// <summary>Moves the fields with the given ids to the recycle bin.</summary>
        public virtual void MoveToRecycleBin(IList<long> ids)
        {
            foreach (var id in ids ?? new List<long>())
            {
                var field = GetRepository().FindById(typeof(ExpandoFields), id) as ExpandoFields;
                if (field == null) continue;
                field.InRecycleBin = true;
                GetRepository().Update(field);
            }
        }
    }
}

