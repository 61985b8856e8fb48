using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class DictionaryData : Basic<long>
    {
        public virtual long DictionaryId { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual string Data { get; set; }
        public virtual int Sort { get; set; }
        public virtual bool Enable { get; set; }
        public virtual int? Type { get; set; }
        public virtual IList<DictionaryData> Child { get; set; }

        public virtual bool IsDefault { get; set; }
        /// <summary>An entry of the system's own (CustomerController.DropdownData lists these first).</summary>
        public virtual bool IsSystem { get; set; }
        public virtual string Code { get; set; }
        /// <summary>The member a dictionary entry is found by (MarketController.ChannelAgents: its code).</summary>
        public const string DIC_KEY = "Code";
        public virtual int? Value { get; set; }
        public virtual Dictionaries Dictionary { get; set; }
        public virtual string Remarks { get; set; }
        /// <summary>The category (an entry's id) a channel entry counts under (MarketController.FormPages).</summary>
        public virtual long? Category { get; set; }
        public virtual string Attachment { get; set; }
        /// <summary>A code-table entry's linked codes and detail values (ProductController.StockManagement).</summary>
        public virtual string ChildID1 { get; set; }
        public virtual string ChildID2 { get; set; }
        public virtual string ChildID3 { get; set; }
        public virtual string DetailValue1 { get; set; }
        public virtual string DetailValue2 { get; set; }
        public virtual string DetailValue3 { get; set; }
        public static readonly DictionaryData Instance = new DictionaryData();
        /// <summary>The code of the entry's dictionary and the entry's text (CustomerController.ListMergeImport); not stored.</summary>
        internal virtual string DictDataKey { get { var type = GetRepository().FindById(typeof(DictionaryData), DictionaryId) as DictionaryData; return type == null ? null : type.Code; } }
        internal virtual string DictDataValue { get { return Data; } }
        /// <summary>The entry of that text in the dictionary of that code.</summary>
        public static DictionaryData TryGetDictionaryData(string key, string value)
        {
            return Instance.FindDataByTypeName(key).FirstOrDefault(d => d.Data == value);
        }
        /// <summary>The entries of the dictionary whose entry has that code.</summary>
        public virtual List<DictionaryData> FindDataByTypeName(string name)
        {
            var type = GetRepository().Queryable<DictionaryData>().Where(d => d.Code == name).ToList().FirstOrDefault();
            if (type == null) return new List<DictionaryData>();
            long id = type.Id;
            return GetRepository().Queryable<DictionaryData>().Where(d => d.DictionaryId == id && d.Id != id).ToList();
        }

        /// <summary>Makes the entry the default of its dictionary, the others no longer default (SettingsController.SystemAdmin).</summary>
        public virtual void SetDefault(DictionaryData data)
        {
            var repository = GetRepository();
            long dictionaryId = data.DictionaryId;
            foreach (var other in repository.Queryable<DictionaryData>().Where(d => d.DictionaryId == dictionaryId && d.IsDefault == true).ToList())
            {
                if (other.Id == data.Id) continue;
                other.IsDefault = false;
                repository.Update(other);
            }
            data.IsDefault = true;
            repository.Update(data);
        }
    }
}
