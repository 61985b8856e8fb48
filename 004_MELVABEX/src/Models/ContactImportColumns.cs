using System.Collections.Generic;

namespace MELVABEX.Models
{
    // The columns each contact import of ToolsController.AddressBookImport needs: no file gives their headings, so each is the
    // contact property it fills (the members the import reads), as the sheet reader takes them.

    /// <summary>The address-book import's columns.</summary>
    public class BaiduContacts : List<string>
    {
        public BaiduContacts() : base(new[] { "Name" }) { }
    }

    /// <summary>The contact import's columns.</summary>
    public class MemberCvtor : List<string>
    {
        public MemberCvtor() : base(new[] { "Name", "Sex", "IdCardType", "ContactRoleId" }) { }
    }

    /// <summary>The hospital contact import's columns.</summary>
    public class BaiduXContacts : List<string>
    {
        public BaiduXContacts() : base(new[] { "Name" }) { }
    }
}
