using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Utils
{
    /// <summary>
    /// The customer import's posted Excel file (the first sheet; its first non-blank row names the
    /// customer's properties, a heading "Contacts.X" a property of the customer's first contact),
    /// read through part 001's Excel reader. Each row's customer is handed to
    /// <see cref="SetCustomColumnValue"/> before its cells are read and to <see cref="CheckValidity"/>
    /// after; a row that either handler marks ignored is left out.
    /// </summary>
    public class SetParams
    {
        private const string ContactPrefix = "Contacts.";

        /// <summary>The posted file.</summary>
        public HttpPostedFileBase File { get; set; }

        public event EventHandler<SetArgs> SetCustomColumnValue;

        public event EventHandler<SetArgs> CheckValidity;

        /// <summary>The file's customers; none without a file.</summary>
        public List<Customer> Get()
        {
            if (File == null)
                return new List<Customer>();
            var path = Path.GetTempFileName();
            try
            {
                using (var file = System.IO.File.Create(path))
                {
                    File.InputStream.CopyTo(file);
                }
                var names = typeof(Customer).GetProperties().Select(p => p.Name)
                    .Concat(typeof(Contacts).GetProperties().Select(p => ContactPrefix + p.Name))
                    .Distinct().ToDictionary(n => n, n => n);
                var excel = new Excel();
                excel.OnSet += (sender, args) =>
                {
                    if (SetCustomColumnValue != null)
                        SetCustomColumnValue(sender, args);
                };
                excel.OnSetMember += (sender, args) =>
                {
                    // A customer's own column takes the reader's default conversion.
                    args.UseDefault = !args.Member.StartsWith(ContactPrefix);
                    if (args.UseDefault)
                        return;
                    args.Handled = true;
                    var contact = ((Customer)sender).Contacts == null ? null : ((Customer)sender).Contacts.FirstOrDefault();
                    var prop = typeof(Contacts).GetProperty(args.Member.Substring(ContactPrefix.Length));
                    var val = excel.getCellValue(args.Cell, prop);
                    if (contact != null && prop != null && prop.CanWrite && val != null)
                        prop.SetValue(contact, val);
                };
                excel.OnSetAfter += (sender, args) =>
                {
                    if (CheckValidity != null)
                        CheckValidity(sender, args);
                };
                return excel.Read<Customer>(path, names).ToList();
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
