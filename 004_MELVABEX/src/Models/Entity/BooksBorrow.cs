using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class BooksBorrow : Basic<long>
    {
        public virtual string BillNo { get; set; }

        // Not stored: the lines of the loan as posted and listed with it.
        public virtual List<BooksList> Bookslist { get { return shownLines; } }
        private List<BooksList> shownLines = new List<BooksList>();

        public virtual User BorrowBy { get; set; }

        public virtual DateTime? BorrowTime { get; set; }

        public virtual int? BorrowTotalCount { get; set; }

        public virtual decimal? BorrowTotalMoney { get; set; }

        public virtual List<BooksList> Details { get { return postedLines; } }
        private List<BooksList> postedLines = new List<BooksList>();

        public virtual int? NotReturnCount { get; set; }

        public virtual decimal? NotReturnMoney { get; set; }

        public virtual DateTime? PlanReturnTime { get; set; }

        public virtual int? State { get; set; }
    }
}
