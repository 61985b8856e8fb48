using System;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        private sealed partial class asm
        {
            /// <summary>
            /// Maps one imported cell onto the customer or its first contact, chosen by arg.Member;
            /// lookups that miss either fall back to a default, leave the field unchanged, or add a
            /// row error, depending on the member.
            /// </summary>
            public void SetCustomerMember(object sender, SetMemberArgs arg)
            {
                // The scope object carries the row's customer and cell text so the predicates
                // passed to Find and Where can read them.
                var scope = new asn();
                scope.hsb = this;
                scope.hsc = hrl;
                var customer = sender as Customer;
                scope.c = customer;
                string value = arg.StrVal;
                scope.v = value;
                DictionaryData category = null;
                DictionaryData subCategory = null;
                DictionaryData item = null;
                // The owner defaults to curEmp, so an empty or unmatched owner cell still gives
                // the customer an owner.
                long owner = curEmp;

                switch (arg.Member)
                {
                    case "MEMBER_00":
                        int type = 0;
                        if (hrl.types.TryGetValue(value, out type))
                        {
                            customer.Type = type;
                        }
                        else
                        {
                            hrl.errors.Add(string.Format(hrl.typeErrorMsg, arg.RowIndex));
                        }
                        break;
                    case "MEMBER_01":
                        // An empty cell takes defsCat; a non-empty cell that matches nothing falls
                        // through to the first entry in sCats.
                        if (string.IsNullOrEmpty(value))
                        {
                            category = hrl.defsCat;
                        }
                        else
                        {
                            category = hrl.sCats.Find(scope.hsd);
                        }
                        if (category == null)
                        {
                            category = hrl.sCats.FirstOrDefault();
                        }
                        // If sCats is empty, SuperiorCategoryId is set to 0 rather than left
                        // unset.
                        customer.SuperiorCategoryId = category == null ? 0L : category.Id;
                        break;
                    case "MEMBER_02":
                        // The subcategory is looked up under the category found by this predicate,
                        // so with no matching category CategoryId ends up 0.
                        category = hrl.sCats.Find(scope.hse);
                        if (category != null)
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                subCategory = category.Child.FirstOrDefault(m => ynQ1Tx1xe9KOF3opD1I6(m));
                            }
                            else
                            {
                                subCategory = category.Child.FirstOrDefault(scope.hsf);
                            }
                            if (subCategory == null)
                            {
                                subCategory = category.Child.FirstOrDefault();
                            }
                        }
                        customer.CategoryId = subCategory == null ? 0L : subCategory.Id;
                        break;
                    case "MEMBER_03":
                        var state = hrl.states.Find(scope.hsg);
                        // Only the two exact state texts set State directly; any other text,
                        // including empty, uses defState for both State and StateGrade.
                        if (value == "STATE_VALUE_0")
                        {
                            customer.State = 0;
                            if (state != null)
                            {
                                // FirstOrDefault over the ids gives 0 when no child matches, so
                                // StateGrade becomes 0 rather than staying unset.
                                customer.StateGrade = state.Child.Where(m => ynQ1Tx1xe9KOF3opD1I6(m)).Select(m => m.Id).FirstOrDefault();
                            }
                        }
                        else if (value == "STATE_VALUE_1")
                        {
                            customer.State = 1;
                            if (state != null)
                            {
                                customer.StateGrade = state.Child.Where(m => ynQ1Tx1xe9KOF3opD1I6(m)).Select(m => m.Id).FirstOrDefault();
                            }
                        }
                        else
                        {
                            // State is 1 only when defState.Data equals the second state text;
                            // every other default value gives 0.
                            customer.State = hrl.defState.Data == "STATE_VALUE_1" ? 1 : 0;
                            customer.StateGrade = hrl.defState.Child.Where(m => ynQ1Tx1xe9KOF3opD1I6(m)).Select(m => m.Id).FirstOrDefault();
                        }
                        break;
                    case "MEMBER_04":
                        if (!string.IsNullOrEmpty(value))
                        {
                            var user = hrl.users.Find(scope.hsh);
                            if (user != null)
                            {
                                owner = user.Id;
                            }
                        }
                        customer.Owner = owner;
                        break;
                    case "MEMBER_05":
                        // An unmatched role falls back to defContactRole; an error is added only
                        // when that default is null too.
                        item = hrl.dictionaryContactRole.Where(scope.hsi).FirstOrDefault();
                        if (item == null)
                        {
                            item = hrl.defContactRole;
                        }
                        if (item != null)
                        {
                            // Contacts[0] must already exist; every contact field in this method
                            // writes to the first contact.
                            customer.Contacts[0].ContactRoleId = item.Id;
                        }
                        else
                        {
                            hrl.errors.Add(string.Format(hrl.roleErrorMsg, arg.RowIndex));
                        }
                        break;
                    case "MEMBER_06":
                        if (string.IsNullOrEmpty(value))
                        {
                            // This message uses RowIndex + 1, while the type and role messages
                            // pass RowIndex unchanged, so their row numbers differ by one.
                            hrl.errors.Add(string.Format("ROW_ERROR_TEXT {0}", arg.RowIndex + 1));
                        }
                        else
                        {
                            var contact = customer.Contacts[0];
                            contact.Name = value;
                            // Substring(0, 1) keeps the first character of the name; the empty
                            // check above ensures there is one.
                            contact.FirstName = value.Substring(0, 1);
                            ojpkXu1x7GhCHWjG0QRi(contact, fOTqXM1xujefUPkwfmuG(Vm9iZY1xBPMFN0CtN1Dy(contact)));
                        }
                        break;
                    case "MEMBER_07":
                        Yw8RJR1xRu7uxwKilLEi(customer.Contacts[0], value);
                        break;
                    case "MEMBER_08":
                        Yw8RJR1xRu7uxwKilLEi(customer.Contacts[0], value);
                        break;
                    case "MEMBER_09":
                        item = hrl.dicts.Find(scope.hsj);
                        // Industry, relation, scale and source have no default; when nothing
                        // matches, the existing id stays as it was.
                        if (item != null)
                        {
                            customer.IndustryId = item.Id;
                        }
                        break;
                    case "MEMBER_10":
                        item = hrl.dicts.Find(scope.hsk);
                        if (item != null)
                        {
                            customer.RelationId = item.Id;
                        }
                        break;
                    case "MEMBER_11":
                        item = hrl.dicts.Find(scope.hsl);
                        if (item != null)
                        {
                            customer.ScaleId = item.Id;
                        }
                        break;
                    case "MEMBER_12":
                        item = hrl.dicts.Find(scope.hsm);
                        if (item != null)
                        {
                            customer.SourceId = item.Id;
                        }
                        break;
                    case "MEMBER_13":
                        item = hrl.stages.Find(scope.hsn);
                        // An unmatched stage takes defStage; StageId is only written when one of
                        // the two is found.
                        if (item == null)
                        {
                            item = hrl.defStage;
                        }
                        if (item != null)
                        {
                            customer.StageId = item.Id;
                        }
                        break;
                    default:
                        // Members not listed above go to this call with the flag set to true.
                        QZpDRt1x2dbF4eZ56QsT(arg, true);
                        break;
                }
            }
        }
    }
}
