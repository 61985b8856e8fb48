using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class BooksReturn : Basic<long>
    {
        public virtual string BillNo { get; set; }

        // Not stored: the lines of the return as posted.
        public virtual List<BooksList> Bookslist { get { return postedLines; } }
        private List<BooksList> postedLines = new List<BooksList>();

        public virtual string BorrowBillNo { get; set; }

        public virtual int? OutOfDay { get; set; }

        public virtual User ReturnBy { get; set; }

        public virtual int? ReturnCount { get; set; }

        public virtual decimal? ReturnMoney { get; set; }

        public virtual DateTime? ReturnTime { get; set; }
    }
}
