namespace MELVABEX.Controllers
{
    /// <summary>
    /// A point of the product statistics' line charts (`ProductController.ChartPoints.cs` builds them as
    /// <c>ProductChartPoint&lt;string, decimal, string&gt;(label, value, tooltext)</c>, a decompiled anonymous type): the x label,
    /// the value (the series' points are <c>{ value }</c>, `ProductSaleGrowUpLine`) and the hover text "date/series/value".
    /// </summary>
    internal sealed class ProductChartPoint<TLabel, TValue, TToolText>
    {
        public ProductChartPoint(TLabel label, TValue value, TToolText tooltext)
        {
            this.label = label;
            this.value = value;
            this.tooltext = tooltext;
        }

        public TLabel label { get; private set; }
        public TValue value { get; private set; }
        public TToolText tooltext { get; private set; }
    }
}
