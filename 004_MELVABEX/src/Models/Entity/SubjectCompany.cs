// A subject company (competition analysis), listed in pages by ToolsController.CorrespondenceImport's name suggestions.
using System;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Utils;

namespace MELVABEX.Models.Entity
{
    public class SubjectCompany : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual Group Department { get; set; }
        public virtual decimal Debt { get; set; }
        public virtual string ContractNo { get; set; }
        public virtual decimal Paid { get; set; }
        public virtual string EnterpriseCode { get; set; }

        /// <summary>The page of records meeting the condition, in the order given (desc: largest first).</summary>
        public static Paging<Binding> Page<TKey>(int offset, int limit, Expression<Func<SubjectCompany, bool>> predicate, Expression<Func<SubjectCompany, TKey>> order, bool desc)
        {
            var query = MELVABEXAppContext.GetQueryFactory().Query<SubjectCompany>();
            var body = new DropTrue().Visit(predicate.Body);
            var all = (body is ConstantExpression ? query : query.Where(Expression.Lambda<Func<SubjectCompany, bool>>(body, predicate.Parameters))).ToList();
            var sorted = desc ? all.OrderByDescending(order.Compile()) : all.OrderBy(order.Compile());
            return new Paging<Binding>
            {
                Total = all.Count,
                Items = sorted.Skip(offset).Take(limit).Select(d => new Binding { Id = d.Id, Name = d.Name, EnterpriseCode = d.EnterpriseCode, ContractNo = d.ContractNo, Debt = d.Debt, Paid = d.Paid }).ToList()
            };
        }

        /// <summary>Drops the leading "true &&" of a composed predicate, a literal the query provider can't write.</summary>
        private class DropTrue : ExpressionVisitor
        {
            protected override Expression VisitBinary(BinaryExpression node)
            {
                var left = node.Left as ConstantExpression;
                return node.NodeType == ExpressionType.AndAlso && left != null && true.Equals(left.Value) ? Visit(node.Right) : base.VisitBinary(node);
            }
        }

        /// <summary>A record's own fields, without its references.</summary>
        public class Binding
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string EnterpriseCode { get; set; }
            public string ContractNo { get; set; }
            public decimal Debt { get; set; }
            public decimal Paid { get; set; }
        }
    }
}
