// What OfficeController.BookSaves's book saves call: the generic save service and the book services its handlers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public delegate void SaveHandler<T>(SysActionResult result, T entity, ref bool handled);

    public class CommServiceT
    {
        public static readonly CommServiceT Op = new CommServiceT();

        public object Save<T, TChild>(MemberShip user, string module, JObject parent, string children, SaveHandler<T> onSave = null, SaveHandler<T> onDelete = null)
        {
            throw new NotSupportedException();
        }
    }

    public static class ConstVal
    {
        public static class OprState
        {
            public const int Create = 1;
            public const int Modify = 2;
        }
    }

    public partial class OfficeController
    {
        private class EntityService<T>
        {
            public bool EnableIgnoreVersion { get; set; }

            private static IRepository Repository { get { return MELVABEXAppContext.GetQueryFactory().NRepository; } }

            public IList<T> GetByHQL(string hql, params object[] values)
            {
                var parameters = new Dictionary<string, object>();
                var index = 0;
                hql = System.Text.RegularExpressions.Regex.Replace(hql, @"\?", m => ":p" + index++);
                for (var i = 0; i < values.Length; i++) parameters["p" + i] = values[i];
                return Repository.Find<T>(hql, parameters).ToList();
            }

            public void SaveOrUpdate(T entity)
            {
                Repository.SaveOrUpdate(entity);
            }

            public void Remove(object entities)
            {
                foreach (var entity in entities as IEnumerable ?? new[] { entities })
                    Repository.Delete(entity);
            }
        }

        private static class DbService
        {
            public static IQueryable<T> GetQueryableEntities<T>()
            {
                return MELVABEXAppContext.GetQueryFactory().Query<T>();
            }
        }

        private readonly EntityService<Books> IBooksService = new EntityService<Books>();
        private readonly EntityService<BooksList> IBookListService = new EntityService<BooksList>();
        private readonly EntityService<BooksIC> IBooksICService = new EntityService<BooksIC>();

        private MemberShip user { get { return MELVABEXSessionManager.Identity(); } }

        private bool CloaeBorrowICRE;
        private long ICID;

        private string GetCode<T>(Func<T, string> code)
        {
            throw new NotSupportedException();
        }

        private void SaveLog<T>(string message, T entity)
        {
            throw new NotSupportedException();
        }
    }
}
