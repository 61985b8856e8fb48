// The helpers ToolsController.BulkImports calls: product states, enum items, contact adding, list items, files, record commits, and the parts no file describes.
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    public class ProductState
    {
        public static readonly ProductState 在售 = new ProductState { Name = "在售" };
        public string Name { get; private set; }
    }

    public static class EnumBase
    {
        public class Item
        {
            public int Pro { get; set; }
            public string Name { get; set; }
        }

        /// <summary>Each value of the enum: its number and its name.</summary>
        public static List<Item> GetItems<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<object>().Select(v => new Item { Pro = Convert.ToInt32(v), Name = v.ToString() }).ToList();
        }
    }

    public static class ReceiptFiles
    {
        /// <summary>The kinds of received files: no file names them.</summary>
        public enum Type { }
    }

    public static class ContactBLL
    {
        /// <summary>Adds the contact.</summary>
        public static void AddContactLogic(Contacts item)
        {
            item.Save();
        }
    }

    public class FileItemWrapper
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string Url { get; set; }
    }

    public static class EntityCommits
    {
        /// <summary>Runs the commit on the record and gives the record.</summary>
        public static T Commit<T>(this T item, Action<T> commit)
        {
            commit(item);
            return item;
        }

        /// <summary>Runs the given SQL through the application's repository.</summary>
        public static void BySql(this Basic<long> item, string sql)
        {
            MELVABEXAppContext.GetQueryFactory().NRepository.Execute(sql);
        }

        /// <summary>The stored customer of this name (none: null).</summary>
        public static Customer ToCustomer(this string name)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<Customer>().Where(d => d.Name == name).ToList().FirstOrDefault();
        }
    }

    /// <summary>The notify-file and repair tool of ToolsController.BulkImports: no file describes what it does, so each step is not written.</summary>
    public class ExcuteTool
    {
        public ExcuteTool(string path, int id = 0) { }
        public void ExcuteLines(int limit, int offset) { throw new NotSupportedException(); }
        public void ExcuteUsers() { throw new NotSupportedException(); }
        public void ExcuteCompanys() { throw new NotSupportedException(); }
        public void ExcuteDeparts() { throw new NotSupportedException(); }
        public void ExcuteApplys() { throw new NotSupportedException(); }
        public void ExcuteApplyProcess() { throw new NotSupportedException(); }
        public void ExecutePo() { throw new NotSupportedException(); }
        public void ExecuteSubApply() { throw new NotSupportedException(); }
        public void ExecutePN() { throw new NotSupportedException(); }
        public void ExecuteRe() { throw new NotSupportedException(); }
        public void ExecuteNotifys() { throw new NotSupportedException(); }
        public void ExecuteAgents() { throw new NotSupportedException(); }
        public void ExecutePapers() { throw new NotSupportedException(); }
        public void ExecuteFiles() { throw new NotSupportedException(); }
        public void ExecuteFees() { throw new NotSupportedException(); }
    }

    /// <summary>A purchase-order file handed to MIDELIN.</summary>
    public class PORequest
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
        public string XmlFilePath { get; set; }
    }
}

namespace MELVABEX.Concretes
{
    /// <summary>The MIDELIN order service of ToolsController.BulkImports: no file describes its order update, so it is not written.</summary>
    public class MIDELINServiceBLL
    {
        public class Handler
        {
            public Handler Logic { get { return this; } }
            public void BeginUpdateOrder(MELVABEX.Utils.PORequest request) { throw new NotSupportedException(); }
        }

        private string[] clearCache;

        public void SetClearCache(params string[] names) { clearCache = names; }

        public void LogicHandler(Action<Handler> logic) { logic(new Handler()); }
    }
}

namespace MD.Entity
{
    public class CustomerListItem
    {
        public long Value { get; set; }
        public string Label { get; set; }
    }

    public class CustomerContacter
    {
        public long Value { get; set; }
        public string Label { get; set; }
    }
}
