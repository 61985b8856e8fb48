using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class DocumentaryOffer : Basic<long>
    {
        public virtual long Group { get; set; }
        public virtual int State { get; set; }
        public virtual string Title { get; set; }
        /// <summary>The quotation's kind, theme and body as MarketController.DynamicRecords keeps them.</summary>
        public virtual string Type { get; set; }
        public virtual string TheTheme { get; set; }
        public virtual string BodyFilling { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime? OfferDate { get; set; }
        public virtual int CommentCount { get; set; }
        public virtual long? DocumentaryEmployee { get; set; }
        public virtual bool IsSign { get; set; }
        public virtual long? SalesOpportunities { get; set; }
        public virtual int? DiscoverStatus { get; set; }

        // Not stored: the quotation's product lines as posted with it.
        public virtual List<DocumentaryOfferProducts> DocumentaryOfferProductList { get { return postedProducts; } }
        private List<DocumentaryOfferProducts> postedProducts = new List<DocumentaryOfferProducts>();

        /// <summary>Saves the posted product lines under this quotation.</summary>
        public virtual void SaveDocumentaryOfferProduct()
        {
            var repository = GetRepository();
            foreach (var line in postedProducts)
            {
                line.Id = 0;
                line.DocumentaryOffer = Id;
                line.AddTime = DateTime.Now;
                repository.Save(line);
            }
        }

        /// <summary>Deletes the quotation's stored product lines (before the posted ones are saved again).</summary>
        public virtual void DeleteDocumentaryOfferProduct()
        {
            var repository = GetRepository();
            long id = Id;
            foreach (var line in repository.Queryable<DocumentaryOfferProducts>().Where(p => p.DocumentaryOffer == id).ToList())
            {
                repository.Delete(line);
            }
        }

        /// <summary>Sets the customer's documentary date to the newest offer date of its quotations outside the recycle bin.</summary>
        public virtual void CustomerDocumentaryDateUpdate()
        {
            var repository = GetRepository();
            if (Customer == null || Customer.Id <= 0) return;
            long customerId = Customer.Id;
            var dates = repository.Queryable<DocumentaryOffer>().Where(o => o.Customer.Id == customerId && !o.InRecycleBin).ToList()
                .Where(o => o.OfferDate != null).Select(o => o.OfferDate.Value).ToList();
            var customer = repository.Queryable<Customer>().Where(c => c.Id == customerId).FirstOrDefault();
            if (customer == null) return;
            customer.DocumentaryDate = dates.Count == 0 ? (DateTime?)null : dates.Max();
            repository.Update(customer);
        }

        public virtual void CustomerDocumentaryDateUpdateBySql()
        {
            CustomerDocumentaryDateUpdate();
        }
    }
}
