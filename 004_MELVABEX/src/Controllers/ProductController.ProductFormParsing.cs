/*
 * Callbacks used while a product is turned into JSON: OnParseEntity adds permission flags and, for
 * a saved product, links to its neighbours, while OnParseProp swaps or adds display text for
 * selected properties. Both read state that must be set on the instance before the parser raises
 * them: the current member, the query factory, the product id and the preloaded category and
 * dictionary lists. PropClosure carries the current property's arguments so that the lookup
 * predicates can compare against its value.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using StringTable = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx;


namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        private sealed partial class ParseHandlers
        {
            public MemberShip curr;
            public ICBCRMQueryFactory factory;
            /// <summary>
            /// Id of the product being serialized; zero or less means no neighbour lookup is made.
            /// </summary>
            public long id;
            public List<Category> categorys;
            /// <summary>
            /// Searched by both dictionary branches of OnParseProp; when null, their name fields
            /// are written as empty strings.
            /// </summary>
            public List<DictionaryData> dicts;

            /// <summary>The property being parsed: the category or dictionary entry whose id is its value.</summary>
            private sealed class PropClosure
            {
                public ParseHandlers parent;
                public ParsePropEventArgs args;
                /// <summary>
                /// Ids are compared as strings, so a value of long 12 or string "12" both match a
                /// category with Id 12.
                /// </summary>
                public bool IsCategoryMatch(Category c) { return c.Id.ToString() == args.Val.ToString(); }
                public bool IsDictMatch(DictionaryData d) { return d.Id.ToString() == args.Val.ToString(); }
                public bool IsOtherDictMatch(DictionaryData d) { return d.Id.ToString() == args.Val.ToString(); }
            }

            /// <summary>
            /// Each branch fires only when the entity's PropName equals its lookup key, and each
            /// writes extra keys onto the output object.
            /// </summary>
            public void OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == StringTable.Get(89878))
                {
                    // Each key receives the result of a permission check for the current member;
                    // key 19944 is also written by the second branch from the same check.
                    args.JObject[StringTable.Get(20014)] = curr.HasAuthorize(5020002L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(19944)] = curr.HasAuthorize(5020004L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(309094)] = curr.HasAuthorize(5020005L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(309102)] = curr.HasAuthorize(5020006L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(309114)] = curr.HasAuthorize(5020003L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(309136)] = curr.HasAuthorize(5020007L, 0L, AuthCheckBehavior.Return);
                    // For an unsaved product the navigation keys are left out entirely rather than
                    // set to false.
                    if (id > 0L)
                    {
                        // Next is the smallest id above this one and previous the largest below
                        // it, skipping recycled rows and filtered by the data-authorization
                        // metadata; with ids 3, 5, 7 (recycled) and 9 and id 5, next is 9 and
                        // previous is 3.
                        Product next = factory.Query<Product>(true, new DataAuthAdapterMetaData(5070000L, StringTable.Get(38112), "")).Where(y => y.Id > id && y.InRecycleBin == false).OrderBy(y => y.Id).Take(1).FirstOrDefault();
                        Product previous = factory.Query<Product>(true, new DataAuthAdapterMetaData(5070000L, StringTable.Get(38112), "")).Where(y => y.Id < id && y.InRecycleBin == false).OrderByDescending(y => y.Id).Take(1).FirstOrDefault();
                        args.JObject[StringTable.Get(293558)] = next != null;
                        // A missing neighbour yields id 0 and an empty name, alongside a false
                        // exists flag.
                        args.JObject[StringTable.Get(293584)] = next == null ? 0L : next.Id;
                        args.JObject[StringTable.Get(293608)] = next == null ? "" : next.Name;
                        args.JObject[StringTable.Get(293638)] = previous != null;
                        args.JObject[StringTable.Get(293656)] = previous == null ? 0L : previous.Id;
                        args.JObject[StringTable.Get(293672)] = previous == null ? "" : previous.Name;
                    }
                }
                if (args.PropName == StringTable.Get(37638))
                {
                    args.JObject[StringTable.Get(19932)] = curr.HasAuthorize(5020003L, 0L, AuthCheckBehavior.Return);
                    args.JObject[StringTable.Get(19944)] = curr.HasAuthorize(5020004L, 0L, AuthCheckBehavior.Return);
                }
            }

            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                PropClosure scope = new PropClosure();
                scope.parent = this;
                scope.args = args;
                string propName = scope.args.PropName;
                // A property without a name gets no output from these handlers.
                if (propName == null)
                {
                    return;
                }
                // Both null and an empty string count as having no value.
                bool hasValue = args.Val != null && args.Val.ToString() != "";
                if (propName == StringTable.Get(239242))
                {
                    JObject brandJson = new JObject();
                    // A value that is not a Brand also falls through to the empty name/id pair.
                    Brand brand = hasValue ? args.Val as Brand : null;
                    if (brand != null)
                    {
                        brandJson[StringTable.Get(2646)] = brand.Name;
                        brandJson[StringTable.Get(2658)] = brand.Id;
                    }
                    else
                    {
                        brandJson[StringTable.Get(2646)] = "";
                        brandJson[StringTable.Get(2658)] = "";
                    }
                    args.JObject[args.PropName] = brandJson;
                    // Handled keeps the raw Brand object out of the output; only the name/id pair
                    // built above is emitted. With no brand both fields are empty strings, not
                    // null.
                    args.Handled = true;
                }
                else if (propName == StringTable.Get(33124))
                {
                    string categoryName = "";
                    if (hasValue)
                    {
                        // Handled is not set here, so the raw category value is still written and
                        // the name goes under a separate key; the first matching category wins.
                        var category = categorys.Where(scope.IsCategoryMatch).FirstOrDefault();
                        if (category != null)
                        {
                            categoryName = category.Name;
                        }
                    }
                    args.JObject[StringTable.Get(124954)] = categoryName;
                }
                else if (propName == StringTable.Get(309164))
                {
                    string dictName = "";
                    // Unlike the category branch, this one also guards against a null dictionary
                    // list.
                    if (args.Val != null && dicts != null && args.Val.ToString() != "")
                    {
                        DictionaryData dict = dicts.Where(scope.IsDictMatch).FirstOrDefault();
                        if (dict != null)
                        {
                            dictName = dict.Data;
                        }
                    }
                    args.JObject[StringTable.Get(289470)] = dictName;
                }
                else if (propName == StringTable.Get(309178))
                {
                    string dictName = "";
                    if (args.Val != null && dicts != null && args.Val.ToString() != "")
                    {
                        DictionaryData dict = dicts.Where(scope.IsOtherDictMatch).FirstOrDefault();
                        if (dict != null)
                        {
                            dictName = dict.Data;
                        }
                    }
                    args.JObject[StringTable.Get(309206)] = dictName;
                }
            }
        }
    }
}
