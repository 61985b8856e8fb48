// The captured state of ToolsController.CustomerCellMapping's decompiled closure (the import's lists, the default owner, the cell's scope) and the accessors its obfuscated names stand for.
using System;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class ToolsController
    {
        private sealed partial class asm
        {
            public Lists hrl;
            public long curEmp;

            /// <summary>The default entry (as ToolsController.AddressBookImport picks one).</summary>
            private static bool ynQ1Tx1xe9KOF3opD1I6(DictionaryData m) { return m.IsDefault; }
            private static string Vm9iZY1xBPMFN0CtN1Dy(Contacts contact) { return contact.FirstName; }
            private static string fOTqXM1xujefUPkwfmuG(string name) { return GetFirstChineseSpell.getSpell2(name); }
            private static void ojpkXu1x7GhCHWjG0QRi(Contacts contact, string letter) { contact.FirstNameLetter = letter; }
            /// <summary>Which contact field two columns set no file says: not written.</summary>
            private static void Yw8RJR1xRu7uxwKilLEi(Contacts contact, string value) { throw new NotSupportedException(); }
            private static void QZpDRt1x2dbF4eZ56QsT(SetMemberArgs arg, bool value) { arg.UseDefault = value; }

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

        private sealed class asn
        {
            public asm hsb;
            public asm.Lists hsc;
            public Customer c;
            public string v;
            public Predicate<DictionaryData> hsd, hse, hsg, hsj, hsk, hsl, hsm, hsn;
            public Func<DictionaryData, bool> hsf, hsi;
            public Predicate<User> hsh;
        }
    }
}
