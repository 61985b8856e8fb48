/*
 * Builds the data for a category chart: an x-axis of labels, a parallel list of lookup keys, and
 * named series whose value slots line up with those labels. A static factory (or
 * initTime/initCustom) picks a time interval, and init fills the axis keys, the labels and
 * zero-valued series, and maps each series name to its position. The setData overloads take
 * statistics as DataSet tables or lists of SimpleAnalysisData and pass each list to _setData.
 * _setData finds each record's slot by matching its time or category field against the axis keys,
 * then writes the value and tooltip. init has to run before setData; until then dataset is null
 * and every setData call leaves the model unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MELVABEX.Utility
{
    public class ChartDataModel
    {
        /// <summary>
        /// Maps each series name given to init to its position in dataset; getData(string) and
        /// setData(string, …) look names up here, and init fills it with Dictionary.Add, so a
        /// repeated name throws.
        /// </summary>
        private Dictionary<string, int> _indexs;
        /// <summary>
        /// Axis keys in the same order as the category labels; _setData finds a record's slot with
        /// IndexOf on this list, so a key must equal the record field's string form (month 3
        /// matches "3").
        /// </summary>
        private List<string> _xArr;
        /// <summary>
        /// Unit text appended to week and quarter numbers in tooltips, taken from init's xUnit.
        /// </summary>
        private string _xUnit;

        /// <summary>
        /// 时间间隔
        /// </summary>
        public ChartTimeInterval timeInterval { get; set; }

        /// <summary>
        /// 图表参数
        /// </summary>
        public ChartDataChart chart { get; set; }

        /// <summary>
        /// 坐标轴x轴值
        /// </summary>
        public List<ChartDataCategorie> categories { get; set; }

        /// <summary>
        /// 数据集
        /// </summary>
        public List<ChartDataData> dataset { get; set; }


        /// <summary>
        /// 获取指定下标的数据
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public ChartDataData getData(int i) 
        {
            // Gives null when init has not run or i is at or past the last series.
            if (dataset == null) return null;
            if (i >= dataset.Count) return null;

            return dataset[i];
        }

        /// <summary>
        /// 获取指定数据集名称的数据
        /// </summary>
        /// <returns></returns>
        public ChartDataData getData(string dname)
        {
            if (dataset == null) return null;
            // A name not registered by init gives null rather than an exception.
            if (!_indexs.ContainsKey(dname)) return null;

            return dataset[_indexs[dname]];
        }

        /// <summary>
        /// 设置指定数据集名称的值
        /// </summary>
        /// <param name="cname"></param>
        /// <param name="ds"></param>
        public void setData(List<string> cnames, DataSet ds)
        {
            // Table i feeds the series named cnames[i], so ds needs at least cnames.Count tables;
            // names unknown to init are skipped inside setData(string, …).
            for (int i = 0, l = cnames.Count; i < l; i++)
            {
                var list = ds.Tables[i].ToList<SimpleAnalysisData>();
                this.setData(cnames[i], list);
            }
        }

        /// <summary>
        /// 设置表格形式统计数据
        /// </summary>
        /// <param name="listDatas"></param>
        public void setData(DataSet ds)
        {
            // Table i feeds series i by position; tables beyond the number of series find no
            // series and are ignored.
            for (int i = 0, l = ds.Tables.Count; i < l; i++)
            {
                var list = ds.Tables[i].ToList<SimpleAnalysisData>();
                this.setData(i, list);
            }
        }

        /// <summary>
        /// Same positional mapping as the DataSet overload, with the lists already converted.
        /// </summary>
        public void setData(List<List<SimpleAnalysisData>> listDatas)
        {
            for (int i = 0, l = listDatas.Count; i < l; i++)
            {
                this.setData(i, listDatas[i]);
            }
        }

        /// <summary>
        /// 设置列表形式统计数据
        /// </summary>
        /// <param name="listDatas"></param>
        public void setData(int cindex, List<SimpleAnalysisData> listData)
        {
            // 得到指定统计数据
            ChartDataData data = this.getData(cindex);
            // A null data from an out-of-range index is passed on and makes _setData return
            // without changes.
            this._setData(data, listData, cindex);
        }

        public void setData(string dname, List<SimpleAnalysisData> listData)
        {
            // An unregistered name is ignored without error.
            if (!_indexs.ContainsKey(dname)) return;
            var cindex = _indexs[dname];
            this.setData(cindex, listData);
        }

        /// <summary>
        /// Writes each record into the slot whose axis key equals the record's field for the
        /// current interval; a record matching no key is dropped, and a later record for the same
        /// slot overwrites an earlier one.
        /// </summary>
        private void _setData(ChartDataData data, List<SimpleAnalysisData> listData, int cindex)
        {
            if (data == null || data.data == null) return;
            int count = this.categories[0].category.Count;

            // A return inside this lambda only skips the current record; ForEach goes on with the
            // next one.
            listData.ForEach(m =>
            {
                // Tooltip value: the value's string form with every ".00" removed plus
                // chart.numberSuffix (the yUnit from init), so a value shown as "12.00" with
                // suffix "kg" becomes "12kg".
                var value = m.value.ToString().Replace(".00", "") + chart.numberSuffix;
                switch (timeInterval)
                {
                    case ChartTimeInterval.m:
                        // IndexOf returns the first match, so when a multi-year month axis repeats
                        // a month number, records for that month go to its first slot.
                        var index = _xArr.IndexOf(m.m + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        // The value is stored even when zero, but a zero stops before displayValue
                        // and toolText, so those keep what they already held.
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        data.data[index].toolText = data.seriesname + ": " + m.y + "年" + m.m + ": " + value;
                        break;
                    case ChartTimeInterval.d:
                        index = _xArr.IndexOf(m.d + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        data.data[index].toolText = data.seriesname + ": " + m.y + "年" + m.m + "月" + m.d + ": " + value;
                        break;
                    case ChartTimeInterval.h:
                        // Hour slots are keyed "1" to "24", so a record with hour 0 matches
                        // nothing and is dropped.
                        index = _xArr.IndexOf(m.h + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        data.data[index].toolText = data.seriesname + ": " + m.y + "年" + m.m + "月" + m.d + "日" + m.h + ": " + value;
                        break;
                    // Year and custom slots get the value and an empty displayValue but no
                    // tooltip, and zero gets no special handling.
                    case ChartTimeInterval.y:
                        index = _xArr.IndexOf(m.y + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        data.data[index].displayValue = "";
                        break;
                    case ChartTimeInterval.w:
                        // Matched by the record's week number against keys "1" to count laid out
                        // by init, not by its date.
                        index = _xArr.IndexOf(m.w + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        data.data[index].toolText = data.seriesname + ": " + m.w + _xUnit + ": " + value;
                        break;
                    case ChartTimeInterval.q:
                        // Quarter keys are "1" to "4", regardless of the record's year.
                        index = _xArr.IndexOf(m.q + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        data.data[index].toolText = data.seriesname + ": " + m.y + "年" + m.q + _xUnit + ": " + value;
                        break;
                    case ChartTimeInterval.day:
                        // The date is built from y, m and d, so an impossible combination throws
                        // ArgumentOutOfRangeException; the DayOfWeek integer (Sunday 0 to Saturday
                        // 6) serves as the key.
                        var dt = new DateTime(m.y, m.m, m.d);
                        var index2 = (int)dt.DayOfWeek;
                        index = _xArr.IndexOf(index2 + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        if (m.value == 0) return;
                        data.data[index].displayValue = "";
                        // The date prints as year年month月day日 without zero padding, followed by the
                        // enum name of the weekday.
                        data.data[index].toolText = data.seriesname + ": " + dt.ToString("yyyy年M月d日") + " " + dt.DayOfWeek + ": " + value;
                        break;
                    case ChartTimeInterval.c:
                        // Custom slots match the record's c field against the strings given to
                        // initCustom.
                        index = _xArr.IndexOf(m.c + "");
                        if (index == -1) return;
                        data.data[index].value = m.value;
                        data.data[index].displayValue = "";
                        break;
                    default:
                        break;
                }
            });

        }

        /// <summary>
        /// categories, dataset and timeInterval stay unset until init; the chart starts with its
        /// three display flags set to the string "0".
        /// </summary>
        public ChartDataModel()
        {
            _indexs = new Dictionary<string, int>();
            _xArr = new List<string>();
            _xUnit = "";
            chart = new ChartDataChart();
            chart.showZeroPies = "0";
            chart.showLabels = "0";
            chart.showValues = "0";
        }

        /// <summary>
        /// 得到指定年份内容的数据（以年为单位）
        /// </summary>
        /// <param name="yStart"></param>
        /// <param name="yEnd"></param>
        /// <returns></returns>
        public static ChartDataModel GetYears(int yStart, int yEnd, List<string> datasets, string yUnit = "", string xUnit = "年")
        {
            // Only the years matter for the y interval: yEnd − yStart + 1 slots keyed by year
            // number, so yEnd = yStart + 2 gives three slots.
            var cdm = new ChartDataModel();
            var tStart = new DateTime(yStart, 1, 1);
            var tEnd = new DateTime(yEnd, 1, 1);
            cdm.initTime(ChartTimeInterval.y, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        /// <summary>
        /// 获取指定年份的数据（以年为单位）
        /// </summary>
        /// <param name="yStart"></param>
        /// <param name="yEnd"></param>
        /// <param name="cname"></param>
        /// <returns></returns>
        public static ChartDataModel GetYears(int yStart, int yEnd, string cname, string yUnit = "", string xUnit = "年")
        {
            // Wraps the single series name in a list; the other single-name overloads below do the
            // same.
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetYears(yStart, yEnd, datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定年内的数据（以季度为单位）
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetQuartersOfYear(List<string> datasets, string yUnit = "", string xUnit = "季度")
        {
            var cdm = new ChartDataModel();

            // Always the current year from the local clock; the q interval ignores these dates
            // anyway and lays out four quarters.
            var o = DateTime.Now;
            var tStart = new DateTime(o.Year, 1, 1);
            var tEnd = tStart.AddYears(1).AddDays(-1);

            cdm.initTime(ChartTimeInterval.q, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        /// <summary>
        /// 得到指定年内的数据（以季度为单位）
        /// </summary>
        /// <param name="cname"></param>
        /// <returns></returns>
        public static ChartDataModel GetQuartersOfYear(string cname, string yUnit = "", string xUnit = "季度")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetQuartersOfYear(datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定轻自定义时间内的数据（以周为单位）
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetWeeksOfCustom(DateTime tStart, DateTime tEnd, List<string> datasets, string yUnit = "", string xUnit = "周")
        {
            // Week slots are numbered from 1, and their count comes from the span between tStart
            // and tEnd.
            var cdm = new ChartDataModel();
            cdm.initTime(ChartTimeInterval.w, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        public static ChartDataModel GetWeeksOfCustom(DateTime tStart, DateTime tEnd, string cname, string yUnit = "", string xUnit = "周")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetWeeksOfCustom(tStart, tEnd, datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定月内的数据
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetWeeksOfMonth(int y, int m, List<string> datasets, string yUnit = "", string xUnit = "周")
        {
            // First to last day of month m; GetWeeksOfCustom derives the week count from this
            // span.
            var tStart = new DateTime(y, m, 1);
            var tEnd = tStart.AddMonths(1).AddDays(-1);

            return GetWeeksOfCustom(tStart, tEnd, datasets, yUnit, xUnit);
        }

        public static ChartDataModel GetWeeksOfMonth(int y, int m, string cname, string yUnit = "", string xUnit = "周")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetWeeksOfMonth(y, m, datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定年内的数据
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetMonthsOfYear(int year, List<string> datasets, string yUnit = "", string xUnit = "月")
        {
            var cdm = new ChartDataModel();

            // Spans the whole year, so the m interval gives 0 × 12 + 12 − 1 + 1 = 12 month slots.
            var tStart = new DateTime(year, 1, 1);
            var tEnd = tStart.AddYears(1).AddDays(-1);

            cdm.initTime(ChartTimeInterval.m, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        public static ChartDataModel GetMonthsOfYear(int year, string cname, string yUnit = "", string xUnit = "月")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetMonthsOfYear(year, datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定月内的数据（以天为单位）
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetDaysOfMonth(int y, int m, List<string> datasets, string yUnit = "", string xUnit = "")
        {
            var cdm = new ChartDataModel();

            var tStart = new DateTime(y, m, 1);
            // The d interval always lays out 31 slots keyed "1" to "31", so shorter months still
            // get 31 and these dates are not read.
            var tEnd = tStart.AddMonths(1).AddDays(-1);

            cdm.initTime(ChartTimeInterval.d, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        public static ChartDataModel GetDaysOfMonth(int y, int m, string cname, string yUnit = "", string xUnit = "")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetDaysOfMonth(y, m, datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 得到指定天范围内的数据（以天为单位）
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetDays(DateTime tStart, DateTime tEnd, List<string> datasets, string yUnit = "", string xUnit = "")
        {
            var cdm = new ChartDataModel();
            // The range is not read by the d interval; records are placed by day of month, so days
            // with the same number in different months share a slot.
            cdm.initTime(ChartTimeInterval.d, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        /// <summary>
        /// 得到今日的数据（以小时为单位）
        /// </summary>
        /// <returns></returns>
        public static ChartDataModel GetHoursOfDay(List<string> datasets, string yUnit = "", string xUnit = "点")
        {
            var cdm = new ChartDataModel();

            var o = DateTime.Now;
            // Today from midnight to one second before the next midnight; the h interval ignores
            // these and builds 24 slots.
            var tStart = o.Date;
            var tEnd = tStart.AddDays(1).AddSeconds(-1);

            cdm.initTime(ChartTimeInterval.h, tStart, tEnd, datasets, yUnit, xUnit);
            return cdm;
        }

        /// <summary>
        /// Its default xUnit differs from the list overload's, so the hour labels depend on which
        /// overload is called.
        /// </summary>
        public static ChartDataModel GetHoursOfDay(string cname, string yUnit = "", string xUnit = "时")
        {
            var datasets = new List<string>();
            datasets.Add(cname);
            return GetHoursOfDay(datasets, yUnit, xUnit);
        }

        /// <summary>
        /// 初始化时间类型的参数
        /// </summary>
        /// <param name="ti"></param>
        /// <param name="tStart"></param>
        /// <param name="tEnd"></param>
        public void initTime(ChartTimeInterval ti, DateTime tStart, DateTime tEnd, List<string> datasets, string yUnit = "", string xUnit = "")
        {
            // Passes null categories, which only the c interval reads.
            init(ti, tStart, tEnd, datasets, null, yUnit, xUnit);
        }

        /// <summary>
        /// 初始化自定义类型的参数
        /// </summary>
        /// <param name="datasets"></param>
        /// <param name="categorys"></param>
        public void initCustom(List<string> datasets, List<string> categorys, string yUnit = "", string xUnit = "")
        {
            // Uses the custom interval, whose dates are unused; categorys must not be null because
            // init reads its Count.
            init(ChartTimeInterval.c, DateTime.MinValue, DateTime.MinValue, datasets, categorys, yUnit, xUnit);
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="ti"></param>
        /// <param name="tStart">开始时间</param>
        /// <param name="tEnd">结束时间</param>
        /// <param name="datasets"></param>
        /// <param name="categorys">x轴的值</param>
        public void init(ChartTimeInterval ti, DateTime tStart, DateTime tEnd, List<string> datasets, List<string> categorys, string yUnit = "", string xUnit = "")
        {
            // Stored first because _setData later reads _xUnit and chart.numberSuffix to build
            // tooltips.
            _xUnit = xUnit;
            chart.numberSuffix = yUnit;
            this.timeInterval = ti;
            var count = 0;

            // 初始化x轴的值
            categories = new List<ChartDataCategorie>();
            // A single category group holds every label; _setData reads it back as categories[0].
            var m = new ChartDataCategorie() { category = new List<ChartDataCategorieObj>() };
            var d = 0;
            var tNow = tStart;
            // Each case sets count and appends one key to _xArr and one label per slot; an
            // interval without a case here leaves count at 0, so the axis and every series stay
            // empty.
            switch (ti)
            {
                case ChartTimeInterval.d:
                    count = 31;
                    for (d = 0; d < count; d++)
                    {
                        _xArr.Add((d + 1) + "");
                        m.category.Add(new ChartDataCategorieObj() { label = (d + 1) + xUnit });
                    }
                    break;
                case ChartTimeInterval.m:
                    // Counts months inclusively across years: month 11 to month 2 of the next year
                    // gives 1 × 12 + 2 − 11 + 1 = 4 slots keyed "11", "12", "1", "2".
                    count = (tEnd.Year - tStart.Year) * 12 + tEnd.Month - tStart.Month + 1;
                    for (d = 0; d < count; d++)
                    {
                        _xArr.Add(tNow.Month + "");
                        m.category.Add(new ChartDataCategorieObj() { label = tNow.Month + xUnit });
                        tNow = tNow.AddMonths(1);
                    }
                    break;
                case ChartTimeInterval.h:
                    count = 24;
                    for (d = 1; d <= count; d++)
                    {
                        _xArr.Add(d + "");
                        m.category.Add(new ChartDataCategorieObj() { label = d + xUnit });
                    }
                    break;
                case ChartTimeInterval.y:
                    count = tEnd.Year - tStart.Year + 1;
                    var end = tEnd.Year;
                    for (d = tStart.Year; d <= end; d++)
                    {
                        _xArr.Add(d + "");
                        m.category.Add(new ChartDataCategorieObj() { label = d + xUnit });
                    }
                    break;
                case ChartTimeInterval.w:
                    var weekDayCount = (int)tStart.DayOfWeek;
                    // Week count: the first partial week takes 7 − DayOfWeek − 1 days off the
                    // span, then every 7 days or remainder adds one. Example: tStart on a
                    // Wednesday (3), tEnd 30 days later: spanDay = 30 − 3 = 27, 27 / 7 = 3, +1 =
                    // 4, remainder 6 adds one, so 5 weeks.
                    var spanDay = (tEnd - tStart).TotalDays - (7 - weekDayCount - 1);
                    // TotalDays is fractional, so a time-of-day difference between tStart and tEnd
                    // also leaves a remainder and adds a week.
                    count = (int)(spanDay / 7) + 1;
                    if (spanDay % 7 != 0) count += 1;
                    for (d = 1; d <= count; d++)
                    {
                        _xArr.Add(d + "");
                        m.category.Add(new ChartDataCategorieObj() { label = "第" + d + xUnit });
                    }
                    break;
                case ChartTimeInterval.q:
                    count = 4;
                    for (d = 1; d <= count; d++)
                    {
                        _xArr.Add(d + "");
                        m.category.Add(new ChartDataCategorieObj() { label = d + xUnit });
                    }
                    break;
                case ChartTimeInterval.day:
                    count = 7;
                    var ts = new string[] { "周天", "周一", "周二", "周三", "周四", "周五", "周星期六" };
                    for (d = 1; d <= count; d++)
                    {
                        // The seventh key is "0", so keys run "1" to "6" and then "0", the
                        // DayOfWeek integers Monday to Saturday followed by Sunday.
                        _xArr.Add(d < 7 ? d + "" : "0");
                        m.category.Add(new ChartDataCategorieObj() { label = ts[d - 1] });
                    }
                    break;
                case ChartTimeInterval.c:
                    // Keys and labels are both the given strings, so a repeated string only ever
                    // receives data in its first slot.
                    count = categorys.Count;
                    foreach (var si in categorys)
                    {
                        _xArr.Add(si);
                        m.category.Add(new ChartDataCategorieObj() { label = si });
                    }
                    break;
            }
            this.categories.Add(m);

            // 初始化数据集
            var scount = datasets == null ? 0 : datasets.Count;
            // datasets may be null, which yields an empty series list.
            this.dataset = new List<ChartDataData>();
            for (d = 0; d < scount; d++)
            {
                var name = datasets[d];
                // Dictionary.Add throws on a name already present, including one left by an
                // earlier init on the same instance.
                this._indexs.Add(name, d);

                var v = new ChartDataData()
                {
                    seriesname = name,
                    data = new List<ChartDataValue>()
                };
                // One zero slot per axis key, so an index found in _xArr addresses the matching
                // slot in data.
                for (var h = 0; h < count; h++)
                {
                    v.data.Add(new ChartDataValue() { value = 0, displayValue = "" });
                }
                this.dataset.Add(v);
            }
        }
    }
}
