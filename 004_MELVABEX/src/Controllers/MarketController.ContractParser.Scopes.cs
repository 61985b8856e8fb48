using System;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        /// <summary>The property handler of MarketController.ContractParser's parse context and the match rules of its filters.</summary>
        private sealed partial class ParseContext
        {
            /// <summary>
            /// Writes beside a contract's ids the names of the records loaded with it, as ProductController.ContractListParsing's handler
            /// does for its contract lines: the signer's full name, the campaign's theme, the activity's theme and the
            /// state's dictionary text; the customer is written as its id and name.
            /// </summary>
            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                if (!(args.Entity is Contract) || args.Val == null) return;
                switch (args.PropName)
                {
                    case "MySignPersion":
                        User signer = userSign.Find(u => u.Id == Convert.ToInt64(args.Val));
                        args.JObject.Add("MySignPersionName", signer == null ? "" : signer.FullName);
                        break;
                    case "Customer":
                        Customer customer = customers.Find(c => c.Id == ((Customer)args.Val).Id);
                        args.JObject.Add("Customer", new Newtonsoft.Json.Linq.JObject { { "Id", ((Customer)args.Val).Id }, { "Name", customer == null ? "" : customer.Name } });
                        args.Handled = true;
                        break;
                    case "MarketingCampaign":
                        MarketingCampaign campaign = campaigns.Find(c => c.Id == Convert.ToInt64(args.Val));
                        args.JObject.Add("MarketingCampaignName", campaign == null ? "" : campaign.CampaignTheme);
                        break;
                    case "MarketActivity":
                        MarketActivity activity = activitys.Find(a => a.Id == Convert.ToInt64(args.Val));
                        args.JObject.Add("MarketActivityName", activity == null ? "" : activity.ActivityTheme);
                        break;
                    case "State":
                        DictionaryData state = dicts.Find(d => d.Id == Convert.ToInt64(args.Val));
                        args.JObject.Add("StateName", state == null ? "" : state.Data);
                        break;
                }
            }

            internal sealed class AttachmentFilter
            {
                public ParseContext Owner;
                public long _fid;

                /// <summary>The attachment of the parsed id.</summary>
                public bool Matches(Attachmet f)
                {
                    return f.Id == _fid;
                }
            }

            internal sealed class DetailFilter
            {
                public ParseContext Owner;
                public Contract obj;

                /// <summary>A detail line of the parsed contract.</summary>
                public bool Matches(ContractDetails d)
                {
                    return d.Contract != null && d.Contract.Id == obj.Id;
                }
            }
        }
    }
}
