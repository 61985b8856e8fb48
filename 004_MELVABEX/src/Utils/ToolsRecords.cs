// The helpers ToolsController.CorrespondenceImport calls: a page of records, the received mail files, a labelled predicate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    public class Paging<T>
    {
        public int Total { get; set; }
        public List<T> Items { get; set; }
    }

    public static class MailReceiptFileHelper
    {
        /// <summary>The stored received mail files (a reading chosen here: no file says where they are kept).</summary>
        public static List<MailReceiptFile> Items
        {
            get { return MELVABEXAppContext.GetQueryFactory().Query<MailReceiptFile>().ToList(); }
        }
    }

    public static class PredicateLabels
    {
        /// <summary>Names the query; nothing reads the name.</summary>
        public static Expression<Func<T, bool>> Label<T>(this Expression<Func<T, bool>> predicate, string name)
        {
            return predicate;
        }
    }
}
