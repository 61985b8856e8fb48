/*
 * Declares plain data holders with no behaviour: table rows whose caption, value and percent are
 * all strings, chart points of label and value, and per-category product counts.
 */
namespace MELVABEX.Controllers
{
    public class TableModel
    {
        public string Caption { get; set; }
        public string Value { get; set; }
        public string Percent { get; set; }
    }
    public class ChartModel
    {
        public object label { get; set; }
        public object value { get; set; }
    }
    public class ProdCatReport
    {
        public object Id { get; set; }
        public object CatName { get; set; }
        /// <summary>
        /// ProductCount is the only typed number here; the other members are object, so callers
        /// must cast them.
        /// </summary>
        public int ProductCount { get; set; }
        public object Parent { get; set; }
        public object Percent { get; set; }
    }
}
