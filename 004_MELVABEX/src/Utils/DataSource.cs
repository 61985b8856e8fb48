using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>A grid's or tree's data request: the page asked for (from 1) and its size (0: all rows).</summary>
    public class DataSourceRequest
    {
        public int Page { get; set; }

        public int PageSize { get; set; }

        /// <summary>The rows of the page asked for.</summary>
        public IEnumerable<T> Take<T>(IEnumerable<T> rows)
        {
            return PageSize > 0 ? rows.Skip((Math.Max(Page, 1) - 1) * PageSize).Take(PageSize) : rows;
        }
    }

    /// <summary>A page of rows with the count of all rows.</summary>
    public interface IFastDataSourceResult
    {
        IEnumerable Data { get; }

        int Total { get; }
    }

    public class DataSourceResult : IFastDataSourceResult
    {
        public IEnumerable Data { get; set; }

        public int Total { get; set; }

        public object Errors { get; set; }
    }

    /// <summary>A row of a tree's page: its id, its parent's id, whether rows hang under it, and the row.</summary>
    public class TreeNode
    {
        public object id { get; set; }

        public object parentId { get; set; }

        public bool hasChildren { get; set; }

        public object data { get; set; }
    }

    public class TreeNodeDataSourceResult : DataSourceResult
    {
    }

    public static class DataSourceExtensions
    {
        /// <summary>The requested page of the rows, each as the selector makes it.</summary>
        public static IEnumerable<TResult> ToDataSourceResult<T, TResult>(this IEnumerable<T> source, DataSourceRequest request, Func<T, TResult> selector)
        {
            return (request ?? new DataSourceRequest()).Take(source).Select(selector).ToList();
        }

        public static IFastDataSourceResult ToFastDataSourceResult<T>(this IEnumerable<T> source, DataSourceRequest request)
        {
            return source.ToFastDataSourceResult(request, x => x);
        }

        public static IFastDataSourceResult ToFastDataSourceResult<T, TResult>(this IEnumerable<T> source, DataSourceRequest request, Func<T, TResult> selector)
        {
            var rows = source.ToList();
            return new DataSourceResult { Data = (request ?? new DataSourceRequest()).Take(rows).Select(selector).ToList(), Total = rows.Count };
        }

        /// <summary>The requested page of the rows as tree nodes: a row has children when another row names it as its parent.</summary>
        public static TreeNodeDataSourceResult ToFastTreeDataSourceResult<T, TKey, TResult>(this IEnumerable<T> source, DataSourceRequest request, Func<T, TKey> id, Func<T, TKey?> parentId, Func<T, TResult> selector) where TKey : struct
        {
            var rows = source.ToList();
            var parents = new HashSet<TKey>(rows.Select(parentId).Where(p => p.HasValue).Select(p => p.Value));
            return new TreeNodeDataSourceResult
            {
                Data = (request ?? new DataSourceRequest()).Take(rows).Select(r => new TreeNode { id = id(r), parentId = parentId(r), hasChildren = parents.Contains(id(r)), data = selector(r) }).ToList(),
                Total = rows.Count
            };
        }
    }

    /// <summary>Reads a JSON object into the object <see cref="Create"/> makes for the type asked for.</summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        /// <summary>An instance of the type, made with the given constructor arguments.</summary>
        public virtual T Create(Type objectType, object[] args)
        {
            return (T)Activator.CreateInstance(objectType, args);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var target = Create(objectType, new object[0]);
            serializer.Populate(json.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
