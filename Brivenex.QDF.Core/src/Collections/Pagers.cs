using System;
using System.Collections;
using System.Collections.Generic;

namespace Brivenex.QDF.Core.Collections
{
    public class Pagers<T> : IPagers<T>
    {
        private readonly IList<T> _list;

        public Pagers(IList<T> list, int pageIndex, int pageLimit, int total)
        {
            _list = list;
            PageIndex = pageIndex;
            PageLimit = pageLimit;
            RecordTotal = total;
            PageCount = pageLimit > 0 ? (int)Math.Ceiling(total / (double)pageLimit) : (list.Count > 0 ? 1 : 0);
            First = (pageIndex - 1) * pageLimit + 1;
            Last = First + list.Count - 1;
        }

        public Int32 RecordTotal { get; set; }

        public Int32 PageCount { get; set; }

        public Int32 First { get; set; }

        public Int32 Last { get; set; }

        public Int32 PageLimit { get; set; }

        public Int32 PageIndex { get; set; }

        public Int32 Count
        {
            get { return _list.Count; }
        }

        public IEnumerable<T> Source
        {
            get { return _list; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
