/*
 * Turns a JSON array of filter conditions into an HQL condition fragment plus a parameter
 * dictionary. BuildQuery(alias, json) first deserializes the array into QueryEntity objects
 * through a JavaScriptSerializer carrying the SerializerHelper converter. It then walks the
 * entities in list order, appending each one's connective, alias-qualified property and operator
 * text, and storing its value under a parameter key in Parms. Operators are matched against a
 * fixed table of regular expressions, and values are converted to bool, date, Guid or lists of
 * them before binding. Every condition, the first included, is preceded by its connective, so the
 * fragment begins with AND or OR.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web.Script.Serialization;
using Brivenex.QDF.LinqToHqlProvider.Exceptions;
using Brivenex.QDF.LinqToHqlProvider.Entity;
namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 逆解析json树为HQL
    /// </summary>
    internal class QueryHelper
    {
        /// <summary>
        /// Set by Deserialize and read by BuildQuery(alias); the public overload calls them in that
        /// order.
        /// </summary>
        private IList<QueryEntity> _queryEntities;

        /// <summary>
        /// Maps operator patterns to HQL text. The part before a comma is the condition, with {0}
        /// standing for the parameter key; a part after the comma formats the value itself, so Like
        /// with value ab binds %ab%.
        /// </summary>
        private static readonly Dictionary<Regex, string> _operator;

        /// <summary>
        /// A property name must be word characters, optionally dot-separated as in Dept.Name,
        /// because it is written into the HQL text verbatim.
        /// </summary>
        private static readonly Regex _nameReg = new Regex(@"^\w+(?:\.\w+)*$", RegexOptions.Compiled);

        static QueryHelper()
        {
            // The first matching entry wins and the patterns are unanchored: Like also matches
            // StartsLike, Less matches LessOrEq, In matches NotIn and Eq matches NotEq. For that
            // reason the longer names are added before the shorter ones they contain.
            _operator = new Dictionary<Regex, string>(10);
            _operator.Add(new Regex(@"\s*(?:StartsLike|LeftLike)\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "LIKE :{0},%{0}");
            _operator.Add(new Regex(@"\s*(?:EndsLike|RightLike)\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "LIKE :{0},{0}%");
            _operator.Add(new Regex(@"\s*Like\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "LIKE :{0},%{0}%");
            _operator.Add(new Regex(@"\s*LessOrEq\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "<= :{0}");
            _operator.Add(new Regex(@"\s*Less\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "< :{0}");
            _operator.Add(new Regex(@"\s*GreaterOrEq\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), ">= :{0}");
            _operator.Add(new Regex(@"\s*Greater\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "> :{0}");
            _operator.Add(new Regex(@"\s*NotIn\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "Not IN (:{0})");
            _operator.Add(new Regex(@"\s*In\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "IN (:{0})");
            _operator.Add(new Regex(@"\s*NotEq\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "!= :{0}");
            _operator.Add(new Regex(@"\s*Eq\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase), "= :{0}");


            Serializer = new SerializerHelper();
        }


        /// <summary>
        /// Splits both the operator table's condition and value halves and multi-value inputs.
        /// </summary>
        private const char SEPARATOR = ',';
        private const string POINTER=".";
        private const string EQ = "Eq";

        /// <summary>
        /// Parameter values for the last query built, keyed by the placeholders in its text; a new
        /// dictionary is created whenever a list of entities is processed.
        /// </summary>
        internal Dictionary<string, object> Parms { get; set; }

        /// <summary>
        /// Parses the JSON array into _queryEntities with SerializerHelper registered, so each
        /// element becomes a QueryEntity. Empty input throws ArgumentNullException, and an
        /// InvalidOperationException from the serializer is rethrown as a new one naming the input.
        /// </summary>
        private void Deserialize(string jsonInput)
        {
            if (string.IsNullOrEmpty(jsonInput))
            {
                throw new ArgumentNullException("jsonInput");
            }
            JavaScriptSerializer js = new JavaScriptSerializer();
            js.RegisterConverters(new[] { Serializer });
            try
            {
                _queryEntities = js.Deserialize<List<QueryEntity>>(jsonInput);
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(string.Format("反序列化出错，字符串格式：{0} 不正确", jsonInput));
            }
        }

        /// <summary>
        /// Writes one " AND|OR alias.Name op :key" segment per entity and binds its value in Parms.
        /// With alias t and [{Name:"Age",Operator:"Greater",Value:5}], the text is " AND t.Age &gt;
        /// :k" with Parms[k] = 5, because "5" is neither bool, date nor Guid.
        /// </summary>
        private string BuildQuery(string alias)
        {
            StringBuilder sb = new StringBuilder(500);
            if (_queryEntities != null)
            {
                Parms = new Dictionary<string, object>(_queryEntities.Count);
                foreach (QueryEntity q in _queryEntities)
                {
                    // An entry with neither a name nor a value is skipped entirely.
                    if (string.IsNullOrEmpty(q.Name) && q.Value == null)
                    {
                        continue;
                    }
                    // A name outside the identifier pattern is rejected before anything is written
                    // to the text.
                    if (!string.IsNullOrEmpty(q.Name) && !_nameReg.IsMatch(q.Name))
                    {
                        throw new Exception(string.Format("不支持属性：{0}", q.Name));
                    }
                    string valStr = q.Value != null ? q.Value.ToString() : string.Empty;
                    // A missing operator means equality.
                    if (string.IsNullOrEmpty(q.Opertator))
                    {
                        q.Opertator = EQ;
                    }


                    //判断并增加操作符
                    sb.Append(q.Binary);

                    //处理属性
                    sb.AppendFormat("{0}.{1} ", alias, q.Name);

                    // The key starts from the name without dots (Dept.Name gives DeptName) and is
                    // passed through Utils.SameParameterNameHelper together with Parms.
                    string key = Utils.SameParameterNameHelper(q.Name.Replace(POINTER,""), Parms);
                    bool op = false;
                    bool flag = false;
                    foreach (KeyValuePair<Regex, string> reg in _operator)
                    {
                        if (reg.Key.IsMatch(q.Opertator))
                        {
                            op = true;
                            // ops[0] is the condition text with the key inserted; ops[1], when
                            // present, is the LIKE pattern around the value, so StartsLike with
                            // abc binds %abc.
                            string[] ops = reg.Value.Split(new[] { SEPARATOR });

                            sb.AppendFormat(ops[0], key);

                          

                            // Pattern operators bind the formatted string and skip all value
                            // typing.
                            if (ops.Length > 1)
                            {
                                Parms[key] = string.Format(ops[1], q.Value);
                                break;
                            }
                           
                            //多个值以逗号分隔时，使用集合类型参数
                            if (valStr.IndexOf(',') > -1)
                            {
                                // Each piece is tried as bool, then as a date when it is not a
                                // number, then as a Guid, and a piece matching none goes into no
                                // typed list. The first non-empty list in the order bool, date,
                                // Guid is bound, so "true,x" binds a one-item bool list, while
                                // "1,2,3" matches none and binds the string array.
                                string[] vals = valStr.Split(new[] { SEPARATOR });
                                List<bool> listBool = new List<bool>(vals.Length);
                                List<DateTime> listDate = new List<DateTime>(vals.Length);
                                List<Guid> ListGuid = new List<Guid>(vals.Length);
                                foreach (string val in vals)
                                {
                                    bool boolTemp = false;
                                    DateTime dateVal = DateTime.Now;
                                    Guid guidValue;
                                    if (bool.TryParse(val, out boolTemp))
                                    {
                                        listBool.Add(boolTemp);
                                        continue;
                                    }
                                    decimal numTemp;
                                    if (!decimal.TryParse(val, out numTemp) && DateTime.TryParse(val, out dateVal))
                                    {
                                        listDate.Add(dateVal);
                                        continue;
                                    }
                                    if (Guid.TryParse(val, out guidValue))
                                    {
                                        ListGuid.Add(guidValue);
                                    }
                                }
                                if (listBool.Count > 0)//布尔类型
                                {
                                    Parms[key] = listBool;
                                    break;
                                }
                                if (listDate.Count > 0)//日期类型
                                {
                                    Parms[key] = listDate;
                                    break;
                                }
                                if (ListGuid.Count > 0)
                                {
                                    Parms[key] = ListGuid;
                                    break;
                                }
                                Parms[key] = vals;
                                break;
                            }
                            bool bVal = false;
                            // A single value is tried as bool, then date (text that is no number), then Guid; if none
                            // matches, the original object is passed unchanged.
                            if (bool.TryParse(valStr, out bVal))//布尔类型
                            {
                                Parms[key] = bVal;
                                break;
                            }
                            DateTime dVal = DateTime.Now;
                            decimal numVal;
                            // A number is never read as a date: "12" falls through to the later
                            // checks, and only text that decimal rejects and DateTime.TryParse
                            // accepts becomes a DateTime.
                            if (!decimal.TryParse(valStr, out numVal) && DateTime.TryParse(valStr, out dVal))//日期类型
                            {
                                Parms[key] = dVal;
                                break;
                            }
                            Guid gVal;
                            if (Guid.TryParse(valStr, out gVal))
                            {
                                Parms[key] = gVal;
                                break;
                            }

                            // Nothing matched, so the deserialized object itself is bound, and
                            // numbers keep the type the serializer gave them.
                            Parms[key] = q.Value;
                            break;
                        }
                    }
                    // No table entry matched the operator text.
                    if (!op)
                    {
                        throw new Exception(string.Format("不支持运算符：{0}",q.Opertator));
                    }
                }
            }

            return sb.ToString();
        }

        internal string BuildQuery(string aliasName, string jsonInput)
        {
            Deserialize(jsonInput);
            return BuildQuery(aliasName);
        }

        #region 序列化操作

        /// <summary>
        /// A single converter instance, created in the static constructor and shared by all
        /// deserializations.
        /// </summary>
        private static readonly SerializerHelper Serializer;

        /// <summary>
        /// Maps a JSON object's keys onto QueryEntity properties for JavaScriptSerializer.
        /// </summary>
        internal class SerializerHelper : JavaScriptConverter
        {
            /// <summary>
            /// Key patterns are unanchored and case-insensitive, so "name", "FieldName" and "NAME"
            /// all set Name. Each key is tested against Name, Value, Operator and Binary in that
            /// order, and keys matching none are ignored.
            /// </summary>
            private static readonly Regex NAME = new Regex("Name", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private static readonly Regex VALUE = new Regex("Value", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private static readonly Regex OPERATOR = new Regex("Operator", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private static readonly Regex BINARY= new Regex("Binary", RegexOptions.Compiled | RegexOptions.IgnoreCase);


            public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
            {
                if (dictionary == null)
                {
                    throw new ArgumentNullException("dictionary");
                }

                QueryEntity queryEntity = new QueryEntity();

                foreach (KeyValuePair<string, object> keyVal in dictionary)
                {
                    if (NAME.IsMatch(keyVal.Key))
                    {
                        queryEntity.Name = keyVal.Value.ToString();
                        continue;
                    }
                    if (VALUE.IsMatch(keyVal.Key))
                    {
                        queryEntity.Value = keyVal.Value;
                        continue;
                    }
                    if (OPERATOR.IsMatch(keyVal.Key))
                    {
                        queryEntity.Opertator = keyVal.Value.ToString();
                        continue;
                    }
                    if (BINARY.IsMatch(keyVal.Key))
                    {
                        // Goes through the Binary setter, which keeps the default AND unless the
                        // text is And or Or.
                        queryEntity.Binary = keyVal.Value.ToString();
                        continue;
                    }
                }


                return queryEntity;
            }

            public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
            {
                // Serializing a QueryEntity back to JSON is not supported; only the Deserialize
                // direction is used.
                throw new NotSupportedException();
            }

            public override IEnumerable<Type> SupportedTypes
            {
                // Limits the converter to QueryEntity, the element type of the deserialized list.
                get { return new[] { typeof(QueryEntity) }; }
            }
        }

        #endregion

    }
}
