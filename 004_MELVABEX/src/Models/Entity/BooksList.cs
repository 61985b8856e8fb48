using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class BooksList : Basic<long>
    {
        public virtual long? BelongId { get; set; }

        public virtual string BookNo { get; set; }

        public virtual long? BooksId { get; set; }

        public virtual string BooksName { get; set; }

        public virtual int? BorrowCount { get; set; }

        public virtual int? Direction { get; set; }

        public virtual int? NotReturnNumber { get; set; }

        public virtual int? Number { get; set; }

        public virtual int? InNum { get; set; }

        public virtual long ParentId { get; set; }

        public virtual decimal? Price { get; set; }

        public virtual int? ReturnNumber { get; set; }

        public virtual decimal? TotalMoney { get; set; }
    }
}
