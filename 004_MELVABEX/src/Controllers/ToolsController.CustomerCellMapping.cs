/*
 * Maps one imported cell value onto a Customer being built during a customer import. The caller
 * supplies the customer as the sender and the member key and cell text in the arguments. Each call
 * wraps the customer, the value and the shared importLists in a fresh CustomerCellScope, whose
 * match predicates are handed to the lookup searches. A switch on the member key then resolves the
 * value against the lookup lists, falls back to defaults, or appends a message to
 * importLists.errors, which collects messages across every call.
 */
using System;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        private sealed partial class CustomerImportScope
        {
            /// <summary>
            /// The sender must be a Customer: the `as` cast yields null otherwise, and the first
            /// member assignment then throws. Keys 05 through 08 write to Contacts[0], so the
            /// customer needs at least one contact before those cells arrive.
            /// </summary>
            public void SetCustomerMember(object sender, SetMemberArgs arg)
            {
                // The scope fields are filled before any Find or Where call, because the match
                // predicates passed to those searches are members of this scope.
                var scope = new CustomerCellScope();
                scope.importScope = this;
                scope.importLists = importLists;
                var customer = sender as Customer;
                scope.c = customer;
                string value = arg.StrVal;
                scope.v = value;
                DictionaryData category = null;
                DictionaryData subCategory = null;
                DictionaryData item = null;
                // This is the owner fallback: it is kept when the owner cell is empty or names no
                // known user.
                long owner = curEmp;

                switch (arg.Member)
                {
                    case "MEMBER_00":
                        int type = 0;
                        // An unknown type leaves Type unchanged and records an error instead of
                        // throwing.
                        if (importLists.types.TryGetValue(value, out type))
                        {
                            customer.Type = type;
                        }
                        else
                        {
                            importLists.errors.Add(string.Format(importLists.typeErrorMsg, arg.RowIndex));
                        }
                        break;
                    case "MEMBER_01":
                        // Resolution order: empty text picks defsCat, and other text is looked up
                        // with categoryMatch. If that gives null, the first entry of sCats is
                        // used, and if sCats is empty the ID becomes 0.
                        if (string.IsNullOrEmpty(value))
                        {
                            category = importLists.defsCat;
                        }
                        else
                        {
                            category = importLists.sCats.Find(scope.categoryMatch);
                        }
                        if (category == null)
                        {
                            category = importLists.sCats.FirstOrDefault();
                        }
                        customer.SuperiorCategoryId = category == null ? 0L : category.Id;
                        break;
                    case "MEMBER_02":
                        // The sub-category is searched only under the parent found by
                        // parentCategoryMatch. If no parent matches, subCategory stays null and
                        // CategoryId is set to 0.
                        category = importLists.sCats.Find(scope.parentCategoryMatch);
                        if (category != null)
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                // Empty text picks the parent's default child. Unmatched text
                                // falls back to its first child.
                                subCategory = category.Child.FirstOrDefault(m => IsDefaultEntry(m));
                            }
                            else
                            {
                                subCategory = category.Child.FirstOrDefault(scope.subCategoryMatch);
                            }
                            if (subCategory == null)
                            {
                                subCategory = category.Child.FirstOrDefault();
                            }
                        }
                        customer.CategoryId = subCategory == null ? 0L : subCategory.Id;
                        break;
                    case "MEMBER_03":
                        // The state entry is looked up before branching but is used only by the
                        // two recognised literal values.
                        var state = importLists.states.Find(scope.stateMatch);
                        if (value == "STATE_VALUE_0")
                        {
                            customer.State = 0;
                            if (state != null)
                            {
                                // Select(...).FirstOrDefault() on IDs gives 0 when no child is a
                                // default entry, so StateGrade becomes 0 rather than null.
                                customer.StateGrade = state.Child.Where(m => IsDefaultEntry(m)).Select(m => m.Id).FirstOrDefault();
                            }
                        }
                        else if (value == "STATE_VALUE_1")
                        {
                            customer.State = 1;
                            if (state != null)
                            {
                                customer.StateGrade = state.Child.Where(m => IsDefaultEntry(m)).Select(m => m.Id).FirstOrDefault();
                            }
                        }
                        else
                        {
                            // Any other text, including empty text, takes State and StateGrade
                            // from defState. This branch dereferences defState without a null
                            // check.
                            customer.State = importLists.defState.Data == "STATE_VALUE_1" ? 1 : 0;
                            customer.StateGrade = importLists.defState.Child.Where(m => IsDefaultEntry(m)).Select(m => m.Id).FirstOrDefault();
                        }
                        break;
                    case "MEMBER_04":
                        if (!string.IsNullOrEmpty(value))
                        {
                            var user = importLists.users.Find(scope.ownerMatch);
                            if (user != null)
                            {
                                owner = user.Id;
                            }
                        }
                        customer.Owner = owner;
                        break;
                    case "MEMBER_05":
                        // The default role is used only when no role matches. An error is logged
                        // only when both the match and the default are null.
                        item = importLists.dictionaryContactRole.Where(scope.contactRoleMatch).FirstOrDefault();
                        if (item == null)
                        {
                            item = importLists.defContactRole;
                        }
                        if (item != null)
                        {
                            customer.Contacts[0].ContactRoleId = item.Id;
                        }
                        else
                        {
                            importLists.errors.Add(string.Format(importLists.roleErrorMsg, arg.RowIndex));
                        }
                        break;
                    case "MEMBER_06":
                        if (string.IsNullOrEmpty(value))
                        {
                            // The row number reported here is RowIndex + 1. The contact is left
                            // untouched for an empty name.
                            importLists.errors.Add(string.Format("ROW_ERROR_TEXT {0}", arg.RowIndex + 1));
                        }
                        else
                        {
                            var contact = customer.Contacts[0];
                            contact.Name = value;
                            // The empty check above guarantees at least one character, so for "Xy"
                            // FirstName becomes "X".
                            contact.FirstName = value.Substring(0, 1);
                            // The letter is derived from GetFirstName's result, so it follows the
                            // FirstName just assigned.
                            SetFirstNameLetter(contact, GetSpellLetter(GetFirstName(contact)));
                        }
                        break;
                    case "MEMBER_07":
                        // Keys 07 and 08 both pass their text to the same helper for the first
                        // contact.
                        SetUnknownContactField(customer.Contacts[0], value);
                        break;
                    case "MEMBER_08":
                        SetUnknownContactField(customer.Contacts[0], value);
                        break;
                    case "MEMBER_09":
                        // Industry, relation, scale and source all come from the single dicts
                        // list, told apart only by their predicates. A miss leaves the field
                        // unchanged and logs nothing.
                        item = importLists.dicts.Find(scope.industryMatch);
                        if (item != null)
                        {
                            customer.IndustryId = item.Id;
                        }
                        break;
                    case "MEMBER_10":
                        item = importLists.dicts.Find(scope.relationMatch);
                        if (item != null)
                        {
                            customer.RelationId = item.Id;
                        }
                        break;
                    case "MEMBER_11":
                        item = importLists.dicts.Find(scope.scaleMatch);
                        if (item != null)
                        {
                            customer.ScaleId = item.Id;
                        }
                        break;
                    case "MEMBER_12":
                        item = importLists.dicts.Find(scope.sourceMatch);
                        if (item != null)
                        {
                            customer.SourceId = item.Id;
                        }
                        break;
                    case "MEMBER_13":
                        item = importLists.stages.Find(scope.stageMatch);
                        // If neither a match nor defStage exists, StageId is left as it was and no
                        // error is recorded.
                        if (item == null)
                        {
                            item = importLists.defStage;
                        }
                        if (item != null)
                        {
                            customer.StageId = item.Id;
                        }
                        break;
                    default:
                        // Keys not listed above are handed to SetUseDefault with true.
                        SetUseDefault(arg, true);
                        break;
                }
            }
        }
    }
}
