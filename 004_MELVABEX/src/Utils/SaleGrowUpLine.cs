using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility
{
    /// <summary>
    /// One series of a yearly line chart: a point per month, each zero until CommonMethod.SetValues
    /// puts a row's value at its month.
    /// </summary>
    public class SaleGrowUpLine
    {
        public SaleGrowUpLine()
        {
            data = Enumerable.Range(1, 12).Select(month => (object)new { Value = 0m }).ToList();
        }

        public string seriesname { get; set; }
        public string color { get; set; }
        public string type { get; set; }
        public List<object> data { get; set; }
    }
}
