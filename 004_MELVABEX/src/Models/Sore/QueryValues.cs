using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Sore
{
    /// <summary>
    /// How the rows of a projection query (HRController.ReportCharts's ORMRepository) are handed back: the type a
    /// projected property's value is converted to, by its name; a property it doesn't name keeps its value.
    /// </summary>
    public class QueryValues
    {
        public IDictionary<string, Type> TypeMappings { get; set; } = new Dictionary<string, Type>();
    }
}
