/*
 * Holds one filter condition read from JSON: operator text, property name and value, plus the
 * connective written before it.
 */
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
namespace Brivenex.QDF.LinqToHqlProvider.Entity
{
    public class QueryEntity
    {

        /// <summary>
        /// 查询运算符
        /// </summary>
        public string Opertator { get; set; }
        /// <summary>
        /// 查询属性
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 查询值
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The connective defaults to AND and is padded with spaces so it can be appended directly.
        /// </summary>
        private string _binaryOperator = " AND ";
        private static readonly Regex _binaryReg = new Regex(@"^\s*(And|Or)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only And or Or (any case, optional surrounding spaces) is accepted; null, empty or other
        /// text is ignored and the current connective kept.
        /// </summary>
        public string Binary { get { return _binaryOperator; } set { if (!string.IsNullOrEmpty(value) && _binaryReg.IsMatch(value)) { _binaryOperator = string.Format(" {0} ", value); }} }
    }
}
