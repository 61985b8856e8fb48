// The posted forms of OfficeController.AssetUseRequests (fixed-asset use and scrap) and what its actions call on the controller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brivenex.QDF.IDAL;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public class FixedAssetsModel
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public decimal? BillMoney { get; set; }

        public DateTime? EntryTime { get; set; }
    }

    public class FixedAssetsUseModel
    {
        public long AssetsId { get; set; }

        public DateTime? LeaveData { get; set; }

        public string NewDept { get; set; }

        public string NewReason { get; set; }

        public string NewPlace { get; set; }

        public string OldDept { get; set; }

        public string OldReason { get; set; }

        public string OldPlace { get; set; }

        public string Pic { get; set; }

        public string NewStute { get; set; }

        public string ReMark { get; set; }
    }

    public class FixedAssetsScrapModel
    {
        public long? Id { get; set; }

        public string State { get; set; }

        public string BillNo { get; set; }

        public FixedAssetsModel Assets { get; set; }

        public DateTime? ScrapTime { get; set; }

        public string Pic { get; set; }

        public bool? iCloud { get; set; }

        public decimal? Qualitative { get; set; }

        public decimal? ScrapRate { get; set; }

        public string ReMark { get; set; }

        public bool? Result { get; set; }

        public bool? IsStopDepreciation { get; set; }
    }

    public partial class OfficeController
    {
        public enum ConditionType
        {
            Equal,
            NotEqual
        }

        public class Condition
        {
            public string Property { get; private set; }

            public object Value { get; private set; }

            public ConditionType Type { get; private set; }

            public Condition(string property, object value, ConditionType type)
            {
                Property = property;
                Value = value;
                Type = type;
            }

            public Expression<Func<T, bool>> ToPredicate<T>()
            {
                var row = Expression.Parameter(typeof(T), "c");
                var prop = Expression.Property(row, Property);
                var value = Expression.Constant(Value, prop.Type);
                var compared = Type == ConditionType.NotEqual ? Expression.NotEqual(prop, value) : Expression.Equal(prop, value);
                return Expression.Lambda<Func<T, bool>>(compared, row);
            }
        }

        private IRepository Repository { get { return MELVABEXAppContext.GetQueryFactory().NRepository; } }

        private object Execute<T>(string filter, SysActionResult ret)
        {
            throw new NotSupportedException();
        }

        private void SaveReturnResult(SysActionResult ret, bool keep)
        {
            throw new NotSupportedException();
        }
    }

    public static class OfficeRepositoryQueries
    {
        public static IList<T> FindAll<T>(this IRepository repository, params OfficeController.Condition[] conditions)
        {
            var query = repository.CreateObjQuery<T>();
            foreach (var condition in conditions)
                query = query.Where(condition.ToPredicate<T>());
            return query.ToList();
        }

        public static T FindFirst<T>(this IRepository repository, params OfficeController.Condition[] conditions)
        {
            return repository.FindAll<T>(conditions).FirstOrDefault();
        }
    }
}
