/*
 * Attaches two handlers to a SysActionResult so that entities are output with readable text in
 * place of foreign-key ids. Contracts, assets, receipts, bills and dictionary data are each loaded
 * once, without recycle-bin rows, and the handlers search these lists in memory. AccountBook
 * entities get an extra "roleModel" flag. Six relation and review types have their property value
 * swapped for a contract number, account name, receipt number, bill code or dictionary text.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using MELVABEX.Utils;
using Spring.Context.Support;
using NPOI;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        private SysActionResult GetEntityText(SysActionResult ret, bool isControl)
        {
            // ToList materializes each list here, so later lookups read this snapshot and run no
            // more queries; an id that points at a recycle-bin row resolves to "".
            var contracts = ret.Factory.Query<Contract>().Where(c => !c.InRecycleBin).ToList();
            var assets = ret.Factory.Query<Assets>().Where(c => !c.InRecycleBin).ToList();
            var receipt = ret.Factory.Query<ReceiptsBill>().Where(c => !c.InRecycleBin).ToList();
            var bills = ret.Factory.Query<Bill>().Where(c => !c.InRecycleBin).ToList();
            var dicts = ret.Factory.Query<DictionaryData>().Where(c => !c.InRecycleBin).ToList();

            ret.OnParseEntity += (sender, args) =>
            {
                // Only AccountBook entities get the extra "roleModel" key on their JSON object.
                if (args.Entity is AccountBook)
                {
                    args.JObject.Add("roleModel", true);
                }
            };


            // Returns the display text for one property. An id with no matching record becomes "",
            // while a property of an entity of an unlisted type keeps its value.
            ret.OnParseProp += (sender, args) =>
            {
                // Type checks run in order and the first match decides the result.
                string Text()
                {
                object o = args.Entity;
                string propName = args.PropName;
                if (o is ContractRelation)
                {
                    // long.Parse throws when the value is null or not an integer; for example "15"
                    // finds contract 15 and yields its ContractNum.
                    long cid = long.Parse(args.Val.ToString());
                    var con = contracts.FirstOrDefault(con2 => con2.Id == cid);
                    if (con != null)
                        return con.ContractNum;
                    else
                        return "";
                }
                if (o is TitleFundRelation)
                {
                    long aid = long.Parse(args.Val.ToString());
                    var assetss = assets.FirstOrDefault(con => con.Id == aid);
                    if (assetss != null)
                        return assetss.AccountName;
                    else
                        return "";

                }
                if (o is ReceiptsBill)
                {
                    long aid = long.Parse(args.Val.ToString());
                    var assetss = receipt.FirstOrDefault(con => con.Id == aid);
                    if (assetss != null)
                        return assetss.No;
                    else
                        return "";

                }
                // TitleExpenses and ReviewStartup both resolve against dictionary data and give
                // its Data text.
                if (o is TitleExpenses)
                {
                    long aid = long.Parse(args.Val.ToString());
                    var assetss = dicts.FirstOrDefault(con => con.Id == aid);
                    if (assetss != null)
                        return assetss.Data;
                    else
                        return "";

                }
                if (o is ReviewStartup)
                {
                    long aid = long.Parse(args.Val.ToString());
                    var assetss = dicts.FirstOrDefault(con => con.Id == aid);
                    if (assetss != null)
                        return assetss.Data;
                    else
                        return "";

                }
                // ReviewEnd ids are looked up among bills and give the BillCode.
                if (o is ReviewEnd)
                {
                    long aid = long.Parse(args.Val.ToString());
                    var assetss = bills.FirstOrDefault(con => con.Id == aid);
                    if (assetss != null)
                        return assetss.BillCode;
                    else
                        return "";

                }
                return null;
                }
                var text = Text();
                if (text != null) args.Val = text;
            };
            // The same object is returned with both handlers now attached.
            return ret;
        }
    }
}
