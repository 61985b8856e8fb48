/*
 * Serves JSON endpoints for office goods. They save a goods record, record inventory counts
 * against goods, delete inventory entries, and run filtered queries over purchases and goods. Each
 * action follows the same path: it reads or changes entities through MELVABEXQueryFactory
 * instances, registers per-type or per-property hooks on the shared EventMonitor.Instance(), then
 * passes a result object to BindEvent and wraps it with Json. The hooks reshape the JSON output.
 * They turn user references into text/value pairs, add type text, label numeric review states and
 * attach permission tokens. Type names come from the enabled entries found through goodsDids under
 * the 计算机 key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using System.Xml.Xsl;
using Brivenex.QDF.Core;
using System.Web.UI;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using System.Data.Common;
using System.Collections;
using System.Data;
using Ionic.Zip;
using System.Data.OleDb;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utility;
namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Binds property hooks for Goods, then returns the posted field dictionary as the one-item
        /// Goods list of the result; the index argument is not read.
        /// </summary>
        [ValidateInput(false)]
        public ContentResult SaveGoods(IDictionary<string, string> model, int index)
        {
            // Loaded once before the hook is bound, so every type lookup inside the closure reuses
            // the same entry list.
            var dicts = DictionaryEntries.Enabled(goodsDids["计算机"]);
            EventMonitor.Instance().Bind(typeof(Goods))
                 .OnParseProp((sender, args) =>
                 {
                     // A User value under act becomes {text: FullName, val: Id}; Handled is set
                     // whether or not the value is a User.
                     if (args.PropName.Equals("act"))
                     {
                         var m = args.Val as User;
                         if (m != null)
                         {
                             JObject jobj = new JObject();
                             jobj.Add("text", m.FullName);
                             jobj.Add("val", m.Id);
                             args.JObject.Add(args.PropName, jobj);
                         }
                         args.Handled = true;
                     }
                     // Handled is not set for type; the hook only adds a sibling typeText
                     // property, which is empty when the value is null or an empty string.
                     if (args.PropName.Equals("type"))
                     {
                         string type = "";
                         if (args.Val != null && args.Val.ToString() != "")
                         {
                             // If no enabled entry has this id, FirstOrDefault returns null and
                             // reading Data throws.
                             type = dicts.Where(c => c.Id.Equals(args.Val)).FirstOrDefault().Data;
                         }
                         args.JObject.Add("typeText", type);
                     }
                 });
            var res = Json(BindEvent(model, (ret) => { ret.Goods = new List<object>() { model }; }));
            return res;
        }

        /// <summary>
        /// Writes one GoodsInventory row per posted item, with the posted InventoryQuantity as
        /// FirstNumber and LastNumber as given, then sets the matching stored Goods quantity to
        /// LastNumber. Example: posted InventoryQuantity 10 and LastNumber 7 give a row 10 to 7,
        /// and the stored goods quantity becomes 7.
        /// </summary>
        [ValidateInput(false)]
        public ContentResult SaveGoodsInventory(List<Goods> model, int index)
        {
            EventResult res;
            var user = MELVABEXSessionManager.Identity();
            // The goods updates below are given this factory's Repository, so inventory saves and
            // goods updates both go through the one SubmitChange call at the end.
            ICBCRMQueryFactory goodsIvtFactory = new MELVABEXQueryFactory<GoodsInventory.Query>();
            var goodsFactory = new MELVABEXQueryFactory<Goods.Query>();
            var types = DictionaryEntries.Enabled(goodsDids["计算机"]);
            var gids = new List<long>();

            model.ForEach(m => gids.Add(m.Id));
            // Stored goods for all posted ids are fetched in a single query instead of one lookup
            // per item.
            var glist = goodsFactory.Find<Goods>().Where(g => g.Id.In(gids)).ToList();
            model.ForEach(m =>
            {
                var now = new GoodsInventory();
                now.Repository = goodsIvtFactory.Repository;
                // Type stays empty when no enabled entry matches the item's TypeId.
                now.Type = "";
                now.GoodsNo = m.GoodsNo;
                now.Name = m.Name;
                now.Specification = m.Specification;
                now.Unit = m.Unit;
                now.FirstNumber = m.InventoryQuantity;
                now.LastNumber = m.LastNumber;
                now.AddBy = user.Current;
                now.AddTime = DateTime.Now;
                now.InRecycleBin = false;
                GoodsInventory inv = now;
                foreach (var d in types)
                {
                    // TypeId.Value throws when a posted item has no TypeId, so every item must
                    // carry one.
                    if (d.Id == m.TypeId.Value)
                    {
                        inv.Type = d.Data;
                        break;
                    }
                }
                inv.Save(null);
                // A posted id with no stored goods still gets an inventory row but updates nothing
                // here.
                foreach (var item in glist)
                {
                    if (item.Id == m.Id)
                    {
                        item.InventoryQuantity = m.LastNumber;
                        item.Repository = goodsIvtFactory.Repository;
                        item.Update();
                        break;
                    }
                }
            });
            // Called once after the loop, after every Save and Update above has run.
            goodsIvtFactory.Repository.SubmitChange();
            // The Goods list returned is glist, the stored entities with their new quantities, not
            // the posted model.
            res = BindEvent(model, (ret) => { ret.Goods = glist; });
            var add = Json(res);
            return add;
        }

        /// <summary>
        /// Deletes inventory rows named by id strings. Empty strings are skipped; any other
        /// non-numeric string makes Convert.ToInt64 throw.
        /// </summary>
        [ValidateInput(false)]
        public ContentResult DeleteGoodsInventory(string[] invIds)
        {
            var deleteIds = invIds.Where(c => !c.Equals("")).ToList().ConvertAll<long>(s => Convert.ToInt64(s));
            var goodsIvtFactory = new MELVABEXQueryFactory<GoodsInventory.Query>();
            var goodsFactory = new MELVABEXQueryFactory<Goods.Query>();
            var goodsIvt = goodsIvtFactory.Find<GoodsInventory>();
            // Ids that match no stored row are simply absent from goodsIvts and are ignored.
            var goodsIvts = goodsIvt.Where(g => g.Id.In(deleteIds)).ToList();
            var goods = goodsFactory.Find<Goods>();
            // gids holds the ids of the found inventory rows, and glist is read before the deletes
            // run.
            var gids = goodsIvts.ConvertAll<long>(gi => gi.Id);
            goods = goods.Where(g => g.Id.In(gids));
            var glist = goods.ToList();
            goodsIvts.ForEach(ivt =>
            {
                ivt.Delete();
            });
            var res = BindEvent(new { Result = true }, (ret) =>
            {
                ret.Goods = glist;
            });
            var add = Json(res);
            return add;
        }

        /// <summary>
        /// Returns purchases reached through the current user's FindPowerToken, filtered by bill
        /// number, name pattern, state and a purchase date range.
        /// </summary>
        [ValidateInput(false)]
        public ContentResult PurchaseQuery(int? state, DateTime? purchaseDate1, DateTime? purchaseDate2, string billNo, string name)
        {
            var user = MELVABEXSessionManager.Identity();
            // Entity hooks for User and GoodsPurchase drop every property whose name contains
            // Goods and add a permission token; GoodsPurchase tokens are scoped to
            // Permission.Purchase.
            EventMonitor.Instance()
                .Bind(typeof(User)).OnParseEntity((sender, args) =>
                {
                    var m = (User)args.Entity;
                    foreach (var pur in args.JObject.Properties().ToList())
                    {
                        if (pur.Name.Contains("Goods"))
                        {
                            args.JObject.Remove(pur.Name);
                        }
                    }
                    args.JObject.Add("token", AccountInfoUtil.GetPowerToken(m.Id));
                })
            .Bind(typeof(GoodsPurchase)).OnParseEntity((sender, args) =>
                {
                    var m = (GoodsPurchase)args.Entity;
                    foreach (var pur in args.JObject.Properties().ToList())
                    {
                        if (pur.Name.Contains("Goods"))
                        {
                            args.JObject.Remove(pur.Name);
                        }
                    }
                    // State becomes {text: 审核状态：label, val: code}. Codes 0, 2 and 4 share 待审核, 1
                    // is 审核失败 and 16 is 已审核; any other code leaves the label null, so the text is
                    // only the prefix.
                    if (m.State != null)
                    {
                        JObject jobj = new JObject();
                        string stateText = null;
                        if (m.State.Value == 0)
                        {
                            stateText = "待审核";
                        }
                        else if (m.State == 1)
                        {
                            stateText = "审核失败";
                        }
                        else if (m.State == 2)
                        {
                            stateText = "待审核";
                        }
                        else if (m.State == 4)
                        {
                            stateText = "待审核";
                        }
                        else if (m.State == 16)
                        {
                            stateText = "已审核";
                        }
                        jobj.Add("text", "审核状态：" + stateText);
                        // The raw numeric code is kept beside the label.
                        jobj.Add("val", JToken.FromObject(m.State));
                        args.JObject.Add("State", jobj);
                    }
                    args.JObject.Add("token", AccountInfoUtil.GetPowerToken(m.Id, Permission.Purchase));
                });
            // GTE and LTE bound purchaseDate between purchaseDate1 and purchaseDate2, ends
            // included.
            var purchases = user.Current.FindPowerToken<GoodsPurchase>(q => q.Where(q.Equal("billNo", billNo), q.Like("name", name), q.Equal("state", state), q.GTE("purchaseDate", purchaseDate1), q.LTE("purchaseDate", purchaseDate2))).ToList();
            var ret = BindEvent(new { Result = true, Purchase = purchases }, (res) =>
            {
                res.OnParseEntity += (sender, args) =>
                {

                };
                // Result-level property hooks: act is marked handled with nothing added, and a
                // lowercase state property gets the same label mapping as the entity hook.
                res.OnParseProp += (sender, args) =>
                {
                    if (args.PropName == "act")
                    {
                        args.Handled = true;
                    }
                    if (args.PropName == "state")
                    {
                        args.Handled = true;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            JObject jobj = new JObject();
                            string data = null;
                            // Convert.ToInt32 accepts the boxed number or its numeric string form;
                            // a non-numeric string throws.
                            var val = Convert.ToInt32(args.Val);
                            if (val == 0)
                            {
                                data = "待审核";
                            }
                            else if (val == 1)
                            {
                                data = "审核失败";
                            }
                            else if (val == 2)
                            {
                                data = "待审核";
                            }
                            else if (val == 4)
                            {
                                data = "待审核";
                            }
                            else if (val == 16)
                            {
                                data = "已审核";
                            }
                            jobj.Add("text", "审核状态：" + data);
                            jobj.Add("val", JToken.FromObject(args.Val));
                            args.JObject.Add(args.PropName, jobj);
                        }
                    }
                };
            });
            var add = Json(ret);
            return add;
        }

        /// <summary>
        /// Returns goods filtered by number, name pattern, state and an AddTime range. Each item's
        /// Type is filled from the dictionary, and a GoodsManage token is added to every serialized
        /// Goods.
        /// </summary>
        [ValidateInput(false)]
        public ContentResult GoodsQuery(string billNo, string name, int? state, DateTime? enterDate1, DateTime? enterDate2)
        {
            var user = MELVABEXSessionManager.Identity();
            var goodsFactory = new MELVABEXQueryFactory<Goods.Query>();
            Func<Goods.Query, IHqlJuncQ<Goods.Query>> findSpec = null;
            // A missing state defaults to 0, so the query then asks for goods with State 0.
            if (state == null)
            {
                state = 0;
            }
            findSpec = q => q.Where(q.Equal("GoodsNo", billNo), q.Like("Name", name), q.Equal("State", state), q.GTE("AddTime", enterDate1), q.LTE("AddTime", enterDate2));
            var queryable = goodsFactory.Find<Goods>(findSpec);
            var gl = queryable.ToList();
            var dicts = DictionaryEntries.Enabled(goodsDids["计算机"]);
            gl.ForEach(m => {
                // As in SaveGoods, a TypeId with no enabled entry gives null here, and d.Data
                // throws.
                DictionaryData d = dicts.Where(c => c.Id.Equals(m.TypeId)).FirstOrDefault();
                m.Type = d.Data;
            });
            // The User hook matches the one in PurchaseQuery. The Goods hook passes its handler
            // straight to Bind and strips Goods-named properties before adding its token.
            EventMonitor.Instance()
                .Bind(typeof(User)).OnParseEntity((sender, args) =>
                {
                    var m = (User)args.Entity;
                    foreach (var pur in args.JObject.Properties().ToList())
                    {
                        if (pur.Name.Contains("Goods"))
                        {
                            args.JObject.Remove(pur.Name);
                        }
                    }
                    args.JObject.Add("token", AccountInfoUtil.GetPowerToken(m.Id));
                })
                .Bind(typeof(Goods), (sender, args) =>
                {
                    var m = (Goods)args.Entity;
                    foreach (var ret in args.JObject.Properties().ToList())
                    {
                        if (ret.Name.Contains("Goods"))
                        {
                            args.JObject.Remove(ret.Name);
                        }
                    }
                    args.JObject.Add("token", AccountInfoUtil.GetPowerToken(m.Id, Permission.GoodsManage));
                });
            // The hooks are bound before BindEvent is called; the result holds Result = true and
            // the goods list with Type filled in.
            var res = Json(BindEvent(new { Result = true }, (data) => { data.Goods = gl; }));
            return res;
        }
    }
}
