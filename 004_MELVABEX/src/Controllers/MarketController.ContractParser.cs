/*
 * Shapes the JSON produced for a contract result: a context object holds preloaded lookup lists
 * and query settings, and once Subscribe attaches its handlers to a SysActionResult2, the parser
 * calls back into it during serialization. Attachment array items become objects describing a
 * stored file or a raw path. Contract objects gain permission flags and links to neighbouring
 * contracts. Detail objects gain add and delete flags plus whether any preloaded detail row
 * matches. The fields files, des, curr and factory are read without null checks, so they must be
 * set before parsing starts.
 */
namespace MELVABEX.Controllers
{
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public partial class MarketController : BaseController
    {
        private sealed partial class ParseContext
        {
            public long uid;
            public List<long> usBelongIds;
            public List<long> usSignIds;
            public List<long> cusIds;
            public List<long> conIds;
            public List<long> camIds;
            public List<long> actIds;
            public List<long> saleIds;
            public List<long> decIds;
            public List<long> Ids;
            public List<string> fileIds;
            public List<DictionaryData> dicts;
            public List<User> userBelongs;
            public List<User> userSign;
            public List<Customer> customers;
            public List<Contacts> contacts;
            public List<MarketingCampaign> campaigns;
            public List<MarketActivity> activitys;
            public List<SalesOpportunities> salesOpportunitiess;
            public List<DocumentaryOffer> documentaryOffers;
            /// <summary>
            /// Detail rows checked against the contract being serialized to decide hasDetails.
            /// </summary>
            public List<ContractDetails> des;
            public List<MemberGrade> gradeList;
            /// <summary>
            /// Attachments searched when an attachment array item holds a numeric id.
            /// </summary>
            public List<Attachmet> files;
            public ICBCRMQueryFactory factory;
            public MemberShip curr;
            public long? contracttype;
            public long? customercategory;
            public long marketingcampaignid;
            public string key;
            public long customerid;
            /// <summary>
            /// Current contract id; only when positive do contract objects get previous and next
            /// neighbours.
            /// </summary>
            public long id;
            public long salesid;
            public long marketActivity;
            public long? state;
            public long? stage;

            /// <summary>
            /// Must run before the result is parsed, otherwise none of the handlers fire.
            /// </summary>
            public void Subscribe(SysActionResult2 ret)
            {
                ret.OnParseArrayEntity += new EventHandler<ParseArrayEntityEventArgs>(OnParseArrayEntity);
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseEntity);
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseProp);
            }

            public void OnParseArrayEntity(object sender, ParseArrayEntityEventArgs args)
            {
                string key = args.PropName;
                // Matching is a case-sensitive substring test, so any property name containing
                // attachment is handled here, while other arrays are left untouched with Handled
                // still false.
                if (key.Contains("attachment"))
                {
                    AttachmentFilter filter = new AttachmentFilter();
                    filter.Owner = this;
                    JObject jObj = args.JObject;
                    // A null entity becomes an empty string, which fails the numeric parse and
                    // ends up as a path entry with empty name and url.
                    string obj = args.Entity == null ? "" : args.Entity.ToString();
                    // TryParse writes straight into the filter's _fid, so the filter holds the
                    // number before Find runs; for example, entity 42 makes Find return the first
                    // attachment that Matches accepts for 42.
                    if (long.TryParse(obj, out filter._fid))
                    {
                        Attachmet file = files.Find(filter.Matches);
                        if (file != null)
                        {
                            jObj.Add("id", file.Id.ToString());
                            jObj.Add("name", file.FileName);
                            jObj.Add("url", "/Upload/" + file.Path);
                            jObj.Add("extension", Path.GetExtension(file.FileName));
                            jObj.Add("size", file.Size);
                        }
                        else
                        {
                            // A numeric id with no loaded attachment still yields an item, with id
                            // 0 and a placeholder name.
                            jObj.Add("id", 0);
                            jObj.Add("name", "文件不存在");
                            jObj.Add("url", "");
                            jObj.Add("extension", "");
                            jObj.Add("size", "");
                        }
                    }
                    else
                    {
                        // Non-numeric values are taken as a path already and marked with id -1;
                        // for example, docs/a.pdf gives name a.pdf and url docs/a.pdf.
                        jObj.Add("id", -1);
                        jObj.Add("name", Path.GetFileName(obj));
                        jObj.Add("url", obj);
                        jObj.Add("extension", "");
                        jObj.Add("size", "");
                    }
                    args.JArray.Add(jObj);
                    args.Handled = true;
                }
            }

            public void OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName.Contains("Contract"))
                {
                    args.JObject.Add("canEdit", curr.HasAuthorize(2020602L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("canDelete", curr.HasAuthorize(2020604L, 0L, AuthCheckBehavior.Return));
                    // Audit is also denied to trial (read-only) accounts, even when the permission is
                    // granted.
                    args.JObject.Add("canAudit", !curr.Current.IsTryAccount && curr.HasAuthorize(2020609L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("canLinkSchedule", curr.HasAuthorize(5020007L, 0L, AuthCheckBehavior.Return));
                    if (id > 0)
                    {
                        // Neighbours are found by id order among contracts the data-auth query
                        // exposes outside the recycle bin; id 10 with visible ids 7, 9 and 12
                        // gives next 12 and prev 9.
                        Contract next = (from w in factory.Query<Contract>(true, new DataAuthAdapterMetaData(2020601L, "Contract", "")) where w.Id > id && w.InRecycleBin == false orderby w.Id select w).Take(1).FirstOrDefault();
                        Contract prev = (from w in factory.Query<Contract>(true, new DataAuthAdapterMetaData(2020601L, "Contract", "")) where w.Id < id && w.InRecycleBin == false orderby w.Id descending select w).Take(1).FirstOrDefault();

                        // Missing neighbours give id 0 and an empty title, so every key is present
                        // either way.
                        args.JObject.Add("hasNext", next != null);
                        args.JObject.Add("nextId", next == null ? 0L : next.Id);
                        args.JObject.Add("nextTitle", next == null ? "" : next.ContractName);
                        args.JObject.Add("hasPrev", prev != null);
                        args.JObject.Add("prevId", prev == null ? 0L : prev.Id);
                        args.JObject.Add("prevTitle", prev == null ? "" : prev.ContractName);
                    }
                }
                // Not an else: a name containing both words, such as ContractDetails, passes both
                // branches.
                if (args.PropName.Contains("Details"))
                {
                    DetailFilter filter = new DetailFilter();
                    filter.Owner = this;
                    filter.obj = args.Entity as Contract;
                    if (filter.obj != null)
                    {
                        args.JObject.Add("canAdd", curr.HasAuthorize(2020603L, 0L, AuthCheckBehavior.Return));
                        // The indexer is used because the Contract branch may already have added
                        // canDelete, and JObject.Add would throw on the duplicate key.
                        args.JObject["canDelete"] = curr.HasAuthorize(2020604L, 0L, AuthCheckBehavior.Return);
                        // No query runs here; rows must already be in des for hasDetails to be
                        // true.
                        bool hasDetails = des.Where(filter.Matches).Count() > 0;
                        args.JObject.Add("hasDetails", hasDetails);
                    }
                }
            }
        }
    }
}
