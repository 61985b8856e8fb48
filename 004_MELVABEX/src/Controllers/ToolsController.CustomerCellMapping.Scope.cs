// The captured state of ToolsController.CustomerCellMapping's decompiled closure (the import's lists, the default owner, the cell's scope) and the accessors its obfuscated names stand for.
using System;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class ToolsController
    {
        private sealed partial class CustomerImportScope
        {
            public Lists importLists;
            public long curEmp;

            /// <summary>The default entry (as ToolsController.AddressBookImport picks one).</summary>
            private static bool IsDefaultEntry(DictionaryData m) { return m.IsDefault; }
            private static string GetFirstName(Contacts contact) { return contact.FirstName; }
            private static string GetSpellLetter(string name) { return GetFirstChineseSpell.getSpell2(name); }
            private static void SetFirstNameLetter(Contacts contact, string letter) { contact.FirstNameLetter = letter; }
            /// <summary>Which contact field two columns set no file says: not written.</summary>
            private static void SetUnknownContactField(Contacts contact, string value) { throw new NotSupportedException(); }
            private static void SetUseDefault(SetMemberArgs arg, bool value) { arg.UseDefault = value; }

            public sealed class Lists
            {
                public Dictionary<string, int> types;
                public List<string> errors;
                public string typeErrorMsg, roleErrorMsg;
                public DictionaryData defsCat, defState, defContactRole, defStage;
                public List<DictionaryData> sCats, states, dictionaryContactRole, dicts, stages;
                public List<User> users;
            }
        }

        private sealed class CustomerCellScope
        {
            public CustomerImportScope importScope;
            public CustomerImportScope.Lists importLists;
            public Customer c;
            public string v;
            public Predicate<DictionaryData> categoryMatch, parentCategoryMatch, stateMatch, industryMatch, relationMatch, scaleMatch, sourceMatch, stageMatch;
            public Func<DictionaryData, bool> subCategoryMatch, contactRoleMatch;
            public Predicate<User> ownerMatch;
        }
    }
}
