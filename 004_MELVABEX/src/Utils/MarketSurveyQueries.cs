using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;

namespace MELVABEX.Utils
{
    /// <summary>A grid's request (flexigrid's names): sort column and order, page, rows per page.</summary>
    public class Pagination
    {
        public string sortname { get; set; }
        public string sortorder { get; set; }
        public int page { get; set; }
        public int rp { get; set; }
    }

    public class Pager
    {
        public string SortName { get; set; }
        public string SortOrder { get; set; }
        public int CurrentPage { get; set; }
        public int PagerSize { get; set; }
        // Paged by FinancialAffairsController.ContractsAndCollections: page index from 0, rows per page, rows in all.
        public int Index { get; set; }
        public int Size { get; set; }
        public int TotalRows { get; set; }
    }

    /// <summary>One page of records as a grid reads it: page, total and rows.</summary>
    public class PageViewer<T>
    {
        public int page { get; set; }
        public int total { get; set; }
        public IList<T> rows { get; set; } = new List<T>();
    }

    /// <summary>A named value of an HQL condition.</summary>
    public class FV
    {
        public FV(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>A department or user filter item of the member's data authority.</summary>
    public class ItemInfo
    {
        public string DataType { get; set; }
        public string Value { get; set; }
    }

    public class DictionaryDataService
    {
        public DictionaryData Load(long? id)
        {
            return Dictionary.GetDictionaryByID(id.Value);
        }

        /// <summary>The entries outside the recycle bin; those the condition takes; the entry of a code in the dictionary of a key (CustomerController.ListMergeImport).</summary>
        public IEnumerable<DictionaryData> Search()
        {
            return new EntityBiz<DictionaryData>().FindAll();
        }

        public IEnumerable<DictionaryData> Find(Func<DictionaryData, bool> predicate)
        {
            return Search().Where(predicate);
        }

        public DictionaryData DictionaryDatas(string key, int code)
        {
            return Search().FirstOrDefault(d => d.DictDataKey == key && d.Value == code);
        }
    }

    /// <summary>Writes an entity as its own values (text, numbers, dates, flags), not the records it links to.</summary>
    public class EntityValuesConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var prop in typeof(T).GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
            {
                writer.WritePropertyName(prop.Name);
                serializer.Serialize(writer, prop.GetValue(value, null));
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class DictionaryEventRptItemConverter : EntityValuesConverter<DictionaryData>
    {
    }

    public class MarketingCampaignConverter : EntityValuesConverter<MarketingCampaign>
    {
    }
}

namespace MELVABEX.Models.EntityEx
{
    public class MarketSurveyTemplateConverter : MELVABEX.Utils.EntityValuesConverter<MELVABEX.Models.Entity.MarketSurveyTemplate>
    {
    }
}
