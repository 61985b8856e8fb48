using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    // The result of the material-use pages (MarketController.MarketUseInfo): posted MarketUseInfo records stored, each written through the property handlers.
    public class MarketUseResult : SysActionResult
    {
        public new JArray Data { get { return base.Data as JArray; } set { base.Data = value; } }

        public bool Succeeded { get { return Result; } set { Result = value; } }

        public QueryParam QueryParamInfo { get; set; }

        public class QueryParam
        {
            public object Filter { get; set; }
        }

        /// <summary>The posted records written through the handlers.</summary>
        public string Format(string json)
        {
            Data = Parse(JArray.Parse(json));
            Result = true;
            return ToString();
        }

        public string Read(string json)
        {
            throw new NotSupportedException();
        }

        public string Query(string json)
        {
            throw new NotSupportedException();
        }

        /// <summary>Saves each posted record as a new one; the answer's data are the records with their ids.</summary>
        public bool Add(string json)
        {
            var items = JArray.Parse(json);
            var factory = Factory;
            foreach (JObject item in items)
            {
                var model = Populate(new MarketUseInfo(), item);
                model.AddTime = DateTime.Now;
                factory.Repository.Save(model);
                factory.Repository.SubmitChange();
                item["Id"] = model.Id;
            }
            Data = Parse(items);
            return Result = true;
        }

        /// <summary>Stores the posted records (those flagged LogicDelete = 1 go to the recycle bin); false when an id is unknown.</summary>
        public bool Edit(string json)
        {
            var items = JArray.Parse(json);
            if (!Store(items)) return false;
            Data = Parse(items);
            return Result = true;
        }

        public bool DeleteReplace(string entityName, string json)
        {
            if (entityName != typeof(MarketUseInfo).Name) throw new NotSupportedException();
            return Result = Store(JArray.Parse(json));
        }

        private bool Store(JArray items)
        {
            var biz = new EntityBiz<MarketUseInfo>();
            var stored = items.Children<JObject>().Select(i => biz.FindById(i.Value<long?>("Id"))).ToList();
            if (stored.Count == 0 || stored.Contains(null)) return false;
            var factory = Factory;
            for (int i = 0; i < stored.Count; i++)
            {
                var item = (JObject)items[i];
                if (item["LogicDelete"] != null && item.Value<int>("LogicDelete") == 1) stored[i].InRecycleBin = true;
                else Populate(stored[i], item);
                factory.Repository.Update(stored[i]);
            }
            factory.Repository.SubmitChange();
            return true;
        }

        private static MarketUseInfo Populate(MarketUseInfo model, JObject item)
        {
            var values = (JObject)item.DeepClone();
            values.Remove("Id");
            var customers = values["Customers"] as JArray;
            if (customers != null) values["Customers"] = string.Join(",", customers.Select(c => c.ToString()));
            JsonSerializer.CreateDefault().Populate(values.CreateReader(), model);
            return model;
        }

        private JArray Parse(JArray items)
        {
            var rows = new JArray();
            foreach (JObject item in items)
            {
                var row = new JObject();
                foreach (var prop in item.Properties())
                {
                    var val = prop.Value.Type == JTokenType.Null ? null : prop.Value is JValue ? ((JValue)prop.Value).Value : (object)prop.Value;
                    var args = new ParsePropEventArgs(item, row, val, prop.Name, null);
                    ParseRequestProp(args);
                    if (!args.Handled && row[prop.Name] == null) row.Add(prop.Name, prop.Value);
                }
                rows.Add(row);
            }
            return rows;
        }

        public override string ToString()
        {
            return new JObject(new JProperty(RESULT, Result), new JProperty(CODE, Code), new JProperty(MESSAGE, Message), new JProperty(DATA, Data)).ToString(Formatting.None);
        }
    }

    /// <summary>The log types of the customer activity log (the value is chosen).</summary>
    public static class CusLogColumn
    {
        public const int MarketUseInfo = 1;
    }

    public class MarketCensusQuery
    {
        public MarketCensusFilter MarketCensus { get; set; }

        public class MarketCensusFilter
        {
            public long? GiftId { get; set; }
        }
    }

    /// <summary>The gift block of the census list: stock counts and the material types.</summary>
    public class GiftFormData
    {
        public object count { get; set; }
        public List<string> types { get; set; }
        public List<long> listTypeId { get; set; }

        public JProperty[] ToKvArray()
        {
            return new[] { new JProperty("count", JToken.FromObject(count)), new JProperty("types", new JArray(types)), new JProperty("listTypeId", new JArray(listTypeId)) };
        }
    }
}
