// What the customer add and edit of CustomerController.ValidateAndSave/.CreateEditApi call: the extended fields' check, the owner check, the update, the flow queue and the change notice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private static Func<ExpandoFields, bool> cachedPhoneFieldPredicate;

        /// <summary>Stand-in for the program's third hidden string table (its strings stay hidden): an entry is answered by its id as text.</summary>
        private static class EncryptedStrings
        {
            public static string Get(int id)
            {
                return e.s(id);
            }
        }

        /// <summary>The phone field among the customer's extended fields (its name chosen here).</summary>
        private static readonly Func<ExpandoFields, bool> isPhoneField = f => f.Name == "phone";

        /// <summary>The posted owner differs from the stored one.</summary>
        private bool IsOwnerChanged(Customer model)
        {
            var stored = new EntityBiz<Customer>().FindById(model.Id);
            return stored == null || stored.Owner != model.Owner;
        }

        /// <summary>Saves the edited customer and its contacts.</summary>
        private void CustomerUpdateHandler(Customer model)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Update(model);
            foreach (var contact in model.Contacts ?? new List<Contacts>())
            {
                contact.Customer = model;
                factory.Repository.SaveOrUpdate(contact);
            }
            factory.Repository.SubmitChange();
        }
    }

    /// <summary>A posted value of an extended field (the add actions take it and read nothing of it).</summary>
    public class ExpandoFieldValue
    {
    }

    public static class ExpandoFieldQueries
    {
        /// <summary>The module's extended fields outside the recycle bin (only the available ones).</summary>
        public static IEnumerable<ExpandoFields> FindExpandoField(this ICBCRMQueryFactory factory, string module, bool onlyAvailable)
        {
            return new EntityBiz<ExpandoFields>().FindAll().Where(f => f.Module == module && (!onlyAvailable || f.IsAvailable));
        }
    }

    public static class ValidateHelper
    {
        public static bool IsTelephone(string text)
        {
            return text != null && Regex.IsMatch(text, @"^(\d{3,4}-?)?\d{7,8}$");
        }

        public static bool IsMobile(string text)
        {
            return text != null && Regex.IsMatch(text, @"^1\d{10}$");
        }
    }

    /// <summary>Raises the change of a record (type name, id) to whoever listens.</summary>
    public static class NHibernateLib
    {
        public static event Action<string, long, Type> PropertyChanged;

        public static void NotifyPropertyChanged(string typeName, long id, Type source, object oldValue, object newValue)
        {
            if (PropertyChanged != null)
                PropertyChanged(typeName, id, source);
        }
    }

    /// <summary>
    /// The flows of a new customer, kept until Commit saves the customer, its contacts and then each flow (a flow of a
    /// record not saved yet names the customer or, in order, its contacts).
    /// </summary>
    public class FlowQueue
    {
        private readonly Customer customer;
        private readonly List<MessageFlow> flows = new List<MessageFlow>();

        public FlowQueue(Customer customer)
        {
            this.customer = customer;
        }

        public void Add(MessageFlow flow, object state, string remark)
        {
            flows.Add(flow);
        }

        public void Commit()
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Save(customer);
            var contacts = (customer.Contacts ?? new List<Contacts>()).ToList();
            foreach (var contact in contacts)
            {
                contact.Customer = customer;
                factory.Repository.Save(contact);
            }
            factory.Repository.SubmitChange();
            var next = contacts.GetEnumerator();
            foreach (var flow in flows)
            {
                if (flow.ModelId == 0)
                    flow.ModelId = flow.ModelName == customer.GetType().Name ? customer.Id : next.MoveNext() ? next.Current.Id : 0;
                factory.Repository.Save(flow);
            }
            factory.Repository.SubmitChange();
        }
    }
}
