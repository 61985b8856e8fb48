/*
 * Handles the office goods screens: buying goods, signing them out (requisitions) and returning
 * them. View actions return pages. JSON actions query, create or update GoodsPurchase,
 * GoodsRequisition and GoodsReturn entities through the query factory, then serialize them with
 * ToJsonResult. Callbacks registered on that result add or rewrite properties such as prices,
 * process text and user full names. Purchases move through a numeric State: listings filter on 0,
 * and confirmation sets 1. Requisitions and returns move through a Process string that confirm and
 * reject actions rewrite, so each of those actions needs Process to be at least 11 characters
 * long. Bulk actions take comma-separated numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using System.Web;
using System.Data;
using System.Data.OleDb;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using MELVABEX.Models;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {

        #region 物品购入

        [HttpGet]
        public ActionResult GoodsPurchase()
        {
            var user = MELVABEXSessionManager.Identity();

            // The permission check runs against the session identity, and its result goes to the
            // view as PurchaseSetting; the view decides what to show with it.
            ViewBag.PurchaseSetting = user.HasAuthorize(230, 0, 0);

            return View();
        }

        public ActionResult GoodsPurchaseDetail()
        {
            return View();
        }

        public ActionResult GoodsPurchaseAdd()
        {
            return View();
        }

        public ActionResult GoodsPurchaseVerify()
        {
            return View();
        }

        /// <summary>
        /// Turns the JSON array in data into GoodsPurchase entities and saves each one. All of them
        /// get the same bill number, remark, date and author. The response lists the created rows,
        /// each with a PurchasePrice added.
        /// </summary>
        public JsonResult SaveGoodsPurchase(string data, DateTime AddTime, string ReMark)
        {
            var user = MELVABEXSessionManager.Identity();
            var factory = MELVABEXAppContext.GetQueryFactory();

            // The bill number is read from the single BillNum row with ModuleID 1. If that row is
            // missing, UniqueResult yields nothing and reading Value fails before any purchase is
            // created. The value is read once, so every entity in this batch shares it.
            var billNo = MELVABEXAppContext.GetQueryFactory().CreateQuery<BillNum>().Where(c => c.ModuleID == 1).UniqueResult();
            string bill = billNo.Value;

            var results = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                .CreateEntities(data, m =>
                {
                    m.Repository = factory.NRepository;
                    m.BillNo = bill;
                    m.ReMark = ReMark;
                    // Date drops the time of day, so an AddTime of 14:30 gives a PurchaseDate at
                    // midnight of the same day. AddTime itself keeps the full timestamp.
                    m.PurchaseDate = AddTime.Date;
                    m.AddTime = AddTime;
                    // The author is loaded as a User entity by the session user's id, so the
                    // purchase refers to the stored user record.
                    m.AddBy = (User)factory.NRepository.FindById(typeof(User), user.Current.Id);
                    m.Save();
                });

            var json = results.ToJsonResult();
            json.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "GoodsNo")
                {
                    // The price comes from HasPrices when that dictionary holds the goods number.
                    // Otherwise it is read from TwiceData under the key "resi:article:" plus the
                    // goods number and converted with ToDecimal.
                    args.JObject.Add(new JProperty("PurchasePrice", HasPrices.ContainsKey((string)args.Val) ? HasPrices[(string)args.Val] : TwiceData.Get(String.Concat("resi:article:", (string)args.Val)).ToDecimal()));
                }
            };
            json.OnParseProp += (sender, args) =>
            {
                // These four properties are marked as handled, and this handler writes no value
                // for them.
                if (args.PropName == "LifeYear" || args.PropName == "NetResidual" || args.PropName == "ReferencePrice" || args.PropName == "Price")
                    args.Handled = true;
            };

            return Json(json);
        }

        /// <summary>
        /// Lists purchases for the grid. With IsToday, it returns everything added since midnight
        /// of the server's current date, whatever the state. Otherwise it returns every row with
        /// State 0. SearchKey is matched against the goods intro code, the purchase's goods number
        /// and the goods encoder.
        /// </summary>
        public JsonResult ListGoodsPurchase(bool IsToday, string SearchKey)
        {
            var query = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>();
            if (IsToday)
            {
                var day = DateTime.Now.Date;
                query.Where(c => c.AddTime >= day);
            }
            else
            {
                query.Where(c => c.State == 0);
            }

            query.SearchColumn(c =>
            {
                c.Set(i => i.Goods.IntroCode)
                 .Set(i => ((GoodsPurchase)i).GoodsNo)
                 .Set(i => i.Goods.Encoder);
            })
            .Search(SearchKey);

            return Json(query.ListResult().ToJsonResult());
        }

        /// <summary>
        /// Uses the same filter and search as ListGoodsPurchase, then widens the result with every
        /// State 0 purchase that shares a goods number with a first-pass row. Each row is enriched
        /// with goods details and a historical price.
        /// </summary>
        public JsonResult ListGoodsPurchase2(bool IsToday, string SearchKey)
        {
            var query = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>();
            if (IsToday)
            {
                var day = DateTime.Now.Date;
                query.Where(c => c.AddTime >= day);
            }
            else
            {
                query.Where(c => c.State == 0);
            }

            query.SearchColumn(c =>
            {
                c.Set(i => i.Goods.IntroCode)
                 .Set(i => ((GoodsPurchase)i).GoodsNo)
                 .Set(i => i.Goods.Encoder);
            })
            .Search(SearchKey);


            List<GoodsPurchase> goodspur = new List<GoodsPurchase>();
            var filter = new List<string>();
            // First pass: each matched purchase is kept, and its goods number is collected for the
            // second query.
            foreach (GoodsPurchase m in query.List())
            {
                goodspur.Add(m);
                filter.Add(m.GoodsNo);
            }

            // Second pass: every State 0 purchase whose goods number was seen in the first pass is
            // appended. A row that matched the first pass and also has State 0 appears twice. With
            // IsToday false, every first-pass row qualifies, so each appears twice.
            foreach (GoodsPurchase m in MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>().Where(i => i.State == 0 && i.GoodsNo.In(filter)).List())
            {
                goodspur.Add(m);
            }

            var json = goodspur.ToJsonResult().OnParseEntityList((sender, args) =>
            {
                var ret = new SysActionResult();
                ret.OnParseEntity += (senders, argss) =>
                {
                    if (argss.PropName == "GoodsNo")
                    {
                        argss.Handled = true;
                        // The GoodsNo property is written from MemcachedHelper.GetGoodsNo, applied
                        // to the entity. Handled is set before this.
                        argss.JObject.Add(argss.PropName, MemcachedHelper.GetGoodsNo((string)argss.Entity));
                    }
                };
                ret.OnParseProp += (senders, argss) =>
                {
                    if (((JProperty)argss.Val) == null)
                    {
                        argss.JObject.Add("Goods", (JObject)null);
                    }
                    if (((JProperty)argss.Val) == null)
                    {
                        argss.JObject.Add("Supplier", (JObject)null);
                    }
                    if (((JProperty)argss.Val) == null)
                    {
                        argss.JObject.Add("ConstructionDept", (JObject)null);
                    }

                };

            }).OnParsePropVal((sender, args) =>
            {
                if (args.PropName == "GoodsNo")
                {
                    // HistoricalPrice is read from TwiceData under "resi:article:" plus the goods
                    // number. The lambda passed alongside queries one State 1 purchase of that
                    // goods number, ordered by Id and limited to one row, and selects its Price.
                    // The result is converted with ToDecimal.
                    args.JObject.Add(new JProperty("HistoricalPrice", TwiceData.Get(String.Concat("resi:article:", (string)((JValue)args.Val).Value), () =>
                            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                                .Where(c => c.State == 1 && c.GoodsNo == (string)((JValue)args.Val).Value)
                                .OrderBy(c => c.Id, false)
                                .Top(1)
                                .SelectList(c => c.Select(m => m.Price))
                                .UniqueResult()).ToDecimal()));
                }

                if (args.PropName == "Goods")
                {
                    // Three display fields are derived from the nested Goods object: the liable
                    // person's full name, 是 or 否 from the ConsumableType flag, and the guaranty
                    // date as yyyy-MM-dd. The casts expect LiablePerson, ConsumableType and
                    // GuarantyPeriod to be present with values of those types.
                    args.JObject.Add(new JProperty("Liablers", UserFullName((string)((JObject)args.Val)["LiablePerson"])));
                    args.JObject.Add(new JProperty("IsProductionGood", ((bool)((JObject)args.Val)["ConsumableType"]) == true ? "是" : "否"));
                    args.JObject.Add(new JProperty("Guaranty", ((DateTime)((JObject)args.Val)["GuarantyPeriod"]).ToString("yyyy-MM-dd")));
                }
            });

            return Json(json);
        }

        /// <summary>
        /// Finds purchases whose bill number matches searchKey. For each row it copies the raw
        /// Supplier value into an extra SupplierLoginName property.
        /// </summary>
        public JsonResult GetGoodsPurchaseSingle(string searchKey)
        {
            var json = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                    .SearchColumn(c =>
                    {
                        c.Set(i => ((GoodsPurchase)i).BillNo);
                    })
                    .Search(searchKey)
                    .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
                    {
                        if (args.PropName == "Supplier")
                        {
                            args.JObject.Add(new JProperty("SupplierLoginName", ((JValue)args.Val).Value));
                        }
                    });

            return Json(json);
        }

        /// <summary>
        /// Applies edits from the JSON in data to existing purchases. AddTime and ReMark overwrite
        /// stored values only when supplied, so passing null keeps what is stored. Unlike
        /// SaveGoodsPurchase, PurchaseDate gets the full AddTime, including its time of day.
        /// </summary>
        public JsonResult UpdateGoodsPurchase(string data, DateTime? AddTime, string ReMark)
        {
            {
                var results = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                    .CreateEntities(data, m =>
                    {
                        if (AddTime != null)
                        {
                            m.AddTime = AddTime;
                            m.PurchaseDate = AddTime;
                        }
                        if (ReMark != null)
                        {
                            m.ReMark = ReMark;
                        }
                        m.Update();
                    });

                return Json(results.ToJsonResult());
            }
        }

        /// <summary>
        /// nos is a comma-separated list of goods numbers. Split does not trim, so "A, B" looks for
        /// " B" with a leading space, and a null nos throws before any query runs.
        /// </summary>
        public JsonResult ModifyGoodsPurchaseStat(string nos, int stat)
        {
            var results = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                       .Where(c => c.GoodsNo.In(nos.Split(',')))
                       .CreateEntities(m =>
                       {
                           // State is assigned to every matched purchase. Only when stat is 1 does
                           // the entity also get today's date as PurchaseDate, a repository and an
                           // Update call.
                           m.State = stat;
                           if (stat == 1)
                           {
                               m.PurchaseDate = DateTime.Now.Date;
                               m.Repository = MELVABEXAppContext.GetQueryFactory().NRepository;
                               m.Update();
                           }
                       });

            var json = results.ToJsonResult();
            json.OnParseEntity += (sender, args) =>
            {
                // In the response, AddDate and AddTime show the server's current time as
                // yyyy-MM-dd HH:mm:ss, not the stored values.
                if (args.PropName == "AddDate")
                    args.JObject[args.PropName] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (args.PropName == "AddTime")
                    args.JObject[args.PropName] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            };

            return Json(json);
        }

        /// <summary>
        /// Sets stat only on the purchases in data whose goods number has no Goods record yet. The
        /// serialization callbacks may then add storage rows, depending on the purchase
        /// configuration.
        /// </summary>
        public JsonResult ModifyGoodsPurchaseToExisting(string data, int stat)
        {
            var nos = new List<string>();
            // The single GoodsPurchaseConfig row decides automatic storage. If no row exists,
            // config is null and every AutoStorage branch below takes its off path.
            var config = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchaseConfig>().UniqueResult();

            var results = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsPurchase>()
                    .CreateEntities(data, m =>
                    {
                        // This pass only collects goods numbers from the parsed entities; nothing
                        // is saved here.
                        nos.Add(m.GoodsNo);
                    });

            var glist = new List<Goods>();
            foreach (Goods gm in MELVABEXAppContext.GetQueryFactory().CreateQuery<Goods>().Where(c => c.GoodsNo.In(nos)).List())
            {
                glist.Add(gm);
            }

            // Keeps only purchases with no Goods record of the same number. For example, if data
            // holds A and B and Goods already has A, only B gets the new state.
            var nresults = results.Where(gp => !glist.Exists(
                            delegate(Goods gm)
                            {
                                return gm.GoodsNo == gp.GoodsNo;
                            })
            ).CreateEntities(m =>
            {
                m.State = stat;
                m.Repository = MELVABEXAppContext.GetQueryFactory().NRepository;
                m.Update();
            });

            var json = nresults.ToJsonResult();
            json.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "AddDate")
                    args.JObject[args.PropName] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (args.PropName == "AddTime")
                    args.JObject[args.PropName] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // AddTimeAuto is today's date when automatic storage is on, and an empty string
                // otherwise.
                if (args.PropName == "AddTimeAuto")
                {
                    if (config != null && config.AutoStorage == true)
                    {
                        args.JObject.Add("AddTimeAuto", System.DateTime.Now.Date.ToString("yyyy-MM-dd"));
                    }
                    else
                    {
                        args.JObject.Add("AddTimeAuto", "");
                    }
                }
                if (args.PropName == "Goods")
                {
                    // This write runs inside the serialization callback, so a storage row with
                    // State 2 and the goods' quantity is saved each time a Goods property that
                    // holds a Goods entity is parsed.
                    if (args.Val is Goods)
                    {
                        if (config != null && config.AutoStorage == true)
                        {
                            GoodsStorageMiddleTable gsm = new GoodsStorageMiddleTable();
                            gsm.Repository = MELVABEXAppContext.GetQueryFactory().NRepository;
                            gsm.AddTime = System.DateTime.Now;
                            gsm.Count = ((Goods)args.Val).Quantity;
                            gsm.GoodsNo = ((Goods)args.Val).GoodsNo;
                            gsm.State = 2;
                            gsm.Update();
                        }
                    }
                }
            };

            return Json(json);
        }

        public JsonResult QueryOrderLogisticsList()
        {
            return Json("");
        }
        #endregion

        #region 物品领用

        public ActionResult GoodsSign(bool isAll = false)
        {
            //判断是不是商务办
            if (!(MELVABEXSessionManager.Identity()).HasAuthorize(262, 36, 0))
            {
                {
                    ViewBag.data2 = "";
                }
            }
            else
            {
                ViewBag.data2 = "";
            }

            return View();
        }



        //GoodsSignAdd Handler

        public ActionResult GoodsSignAdd()
        {
            ViewBag.OperateType = 1;
            return View();
        }


        //GoodsSignDetail Handler
        public ActionResult GoodsSignDetail()
        {
            ViewBag.OperateType = 0;
            return View();
        }

        public ActionResult GoodsSignView()
        {
            return View();
        }

        public JsonResult ListGoodsSign(string keyword)
        {
            {
                var re = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
                .SearchColumn(c =>
                {
                    // Requisitions are searched by their Process column only.
                    c.Set(i => ((GoodsRequisition)i).Process);
                })
                .Search(keyword)
                .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
                {
                    switch (args.PropName)
                    {
                        case "Process":
                            // The stored Process code is replaced in the output by the text
                            // MemberShip.TranslateProcess returns for it.
                            args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                            break;
                    }
                })
                .OnParseEntityList((sender, eargs) =>
                {
                    // The per-entity handler turns the requisitioner's user name into a full name,
                    // skipping null values.
                    sender.OnParsePropVal((asender, args) =>
                    {
                        if (args.Val != null)
                        {
                            switch (args.PropName)
                            {
                                case "RequisitionPeople":
                                    args.JObject.Add("RequisitionPeople", UserFullName((string)((JValue)args.Val).Value));
                                    break;
                            }
                        }
                    });
                });

                return Json(re);
            }
        }

        /// <summary>
        /// Looks up requisitions by exact number, translating Process and the requisitioner's name.
        /// Unlike ListGoodsSign, there is no null check before the name lookup.
        /// </summary>
        public JsonResult GetGoodsSign(string no)
        {
            var json = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
            .Where(c => c.No == no)
            .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
            {
                switch (args.PropName)
                {
                    case "Process":
                        args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                        break;
                    case "RequisitionPeople":
                        args.JObject.Add("RequisitionPeople", UserFullName((string)((JValue)args.Val).Value));
                        break;
                }
            });

            return Json(json);
        }

        public JsonResult GetGoodsSignSingle(string searchKey)
        {
            var re = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
            .SearchColumn(c =>
            {
                c.Set(i => ((GoodsRequisition)i).Process);
            })
            .Search(searchKey)
            .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
            {
                switch (args.PropName)
                {
                    case "Process":
                        args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                        break;
                }
            });

            return Json(re);
        }

        /// <summary>
        /// Creates one requisition per entity in data, then attaches every detail parsed from goods
        /// to each one. So a data array of two requisitions yields two copies of the goods list.
        /// </summary>
        public JsonResult SaveGoodsSign(string data, string goods)
        {
            var session = MELVABEXSessionManager.Identity();
            var result = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
                    .CreateEntities(data, m =>
                    {
                        m.AddTime = DateTime.Now;
                        m.RequisitionPeople = session.Current.UserName;
                        // The number is the user id, a hyphen and the current time to the second.
                        // Two saves by the same user within one second produce the same number.
                        m.No = session.Current.Id.ToString() + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        m.GoodsRequisitions.Clear();
                        // The header is saved before its details are created, so each detail's
                        // GoodsRequisition points at a saved requisition.
                        m.Save();
                        MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisitionDetail>()
                        .CreateEntities(goods, mm =>
                        {
                            mm.AddTime = DateTime.Now;
                            mm.GoodsRequisition = m;
                            m.GoodsRequisitions.Add(mm);
                            mm.Save();
                        });
                    });

            // The response reports success after the loops finish; it carries no created rows.
            return Json(new
            {
                success = true
            });
        }

        /// <summary>
        /// Moves requisitions through their workflow. operate selects the outcome for first-stage
        /// records (Captain false). Records with Captain true receive the affirmation instead. A
        /// second pass then updates third-party records.
        /// </summary>
        public JsonResult ConfirmRequisition(string nos, string captains, int captain, DateTime planbacktime, int operate = 0)
        {
            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
            .Where(c => c.No.In(nos.Split(',')))
            .Take(m =>
            {
                if (m.Captain == false)
                {
                    if (operate == 0)
                    {
                        m.Select = captain;
                        m.Captain = false;
                        m.ConfirmTime = DateTime.Now;
                        m.PlanBackTime = planbacktime;
                        // Process is cut to its first 11 characters, and every occurrence of the
                        // character at index 4 within them is replaced with the new code. The same
                        // rewrite appears in each branch below; a Process shorter than 11
                        // characters makes Substring throw.
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "5");
                        m.CaptainType = "领用物品";
                    }
                    // operate 1 and 4 both set the code to 4 and leave PlanBackTime and
                    // CaptainType unchanged. operate 0 and 3 both set 5 with a planned return time
                    // and differ only in CaptainType. operate 2 sets 3.
                    if (operate == 1)
                    {
                        m.Select = captain;
                        m.Captain = false;
                        m.ConfirmTime = DateTime.Now;
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "4");
                    }
                    if (operate == 2)
                    {
                        m.Select = captain;
                        m.Captain = false;
                        m.ConfirmTime = DateTime.Now;
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "3");
                        m.CaptainType = "转租物品";
                    }
                    if (operate == 3)
                    {
                        m.Select = captain;
                        m.Captain = false;
                        m.ConfirmTime = DateTime.Now;
                        m.PlanBackTime = planbacktime;
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "5");
                        m.CaptainType = "借用物品";
                    }
                    if (operate == 4)
                    {
                        m.Select = captain;
                        m.Captain = false;
                        m.ConfirmTime = DateTime.Now;
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "4");
                    }
                    // Only the listed columns are written. For an operate value other than 0 to 4,
                    // Select, Captain and Process are left as loaded before they are written.
                    m.Update(c => new
                    {
                        c.Select,
                        c.Captain,
                        c.ConfirmTime,
                        c.PlanBackTime,
                        c.Process,
                        c.CaptainType
                    });
                }
                else if (m.Captain == true)
                {
                    m.Select = captain;
                    m.AffirmTime = DateTime.Now;
                    // The confirmer's full name comes from the current session.
                    m.AffirmPeople = (MELVABEXSessionManager.Identity()).Current.FullName;
                    m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "2");
                    m.Update(c => new { c.Select, c.AffirmTime, c.AffirmPeople, c.Process });
                }
            });

            //配备物品
            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
            .Where(c => c.No.In(nos.Split(',')))
            .Take(m =>
            {
                // Second pass, re-queried by the same numbers: for third-party records whose
                // character at index 2 is 0, every 0 in the first 11 characters becomes 1. Process
                // is written for every record, changed or not.
                if (m.IsThird && m.Process.Substring(2, 1) == "0")
                {
                    m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(2, 1), "1");
                }
                m.Update(c => c.Process);
            });

            return Json(new
                {
                    success = true
                });
        }

        /// <summary>
        /// Rejects requisitions and stores the captains text as MessageSelect. First-stage records
        /// get code 0 and second-stage records get code 3, using the same Process rewrite as
        /// ConfirmRequisition.
        /// </summary>
        public JsonResult RejectRequisition(string nos, string captains, bool back = false)
        {
            {
                MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsRequisition>()
                .Where(c => c.No.In(nos.Split(',')))
                .Take(m =>
                {
                    m.MessageSelect = captains;
                    if (m.Captain == false)
                    {
                        m.Captain = false;
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "0");
                    }
                    else if (m.Captain == true)
                    {
                        m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "3");
                    }
                    m.Update(c => new { c.Process, c.MessageSelect });
                });
            }

            return Json(new 
            {
                success = true
            });
        }
        #endregion

        #region 物品退还

        public ActionResult ReturnList()
        {
            return View();
        }

        public ActionResult ReturnAdd()
        {
            return View();
        }

        public ActionResult ReturnDetail()
        {
            return View();
        }

        public JsonResult ListReturn(string keyword)
        {
            {
                var re = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .SearchColumn(c =>
                {
                    // Returns are searched by their Process column only, as with requisitions.
                    c.Set(i => ((GoodsReturn)i).Process);
                })
                .Search(keyword)
                .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
                {
                    switch (args.PropName)
                    {
                        case "Process":
                            args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                            break;
                    }
                })
                .OnParseEntityList((sender, eargs) =>
                {
                    // As in ListGoodsSign, the requisitioner's user name is turned into a full
                    // name when it is not null.
                    sender.OnParsePropVal((asender, args) =>
                    {
                        if (args.Val != null)
                        {
                            switch (args.PropName)
                            {
                                case "RequisitionPeople":
                                    args.JObject.Add("RequisitionPeople", UserFullName((string)((JValue)args.Val).Value));
                                    break;
                            }
                        }
                    });
                });

                return Json( re);
            }
        }

        public JsonResult GetReturn(string no)
        {
            {
                var re = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .Where(c => c.No == no)
                .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
                {
                    switch (args.PropName)
                    {
                        case "Process":
                            args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                            break;
                        case "WT_Id":
                            // WT_Id is re-added as a fresh JValue holding the same raw value.
                            args.JObject.Add("WT_Id", new JValue(((JValue)args.Val).Value));
                            break;
                        case "RequisitionPeople":
                            args.JObject.Add("RequisitionPeople", UserFullName((string)((JValue)args.Val).Value));
                            break;
                        case "Department":
                            // WorkUnit is the work unit name of a ConstructionDept. The department
                            // id is used directly when MemberShip.QueryFirstProject returns an
                            // empty string for it; otherwise the value that call returns is used.
                            // QueryFirstProject is called twice.
                            args.JObject.Add("WorkUnit", MemberShip.QueryFirstProject((long)((JValue)args.Val).Value) == "" ? MELVABEXAppContext.GetQueryFactory().CreateQuery<ConstructionDept>().UniqueResult((long)((JValue)args.Val).Value).WorkUnit.Name : MELVABEXAppContext.GetQueryFactory().CreateQuery<ConstructionDept>().UniqueResult(MemberShip.QueryFirstProject((long)((JValue)args.Val).Value)).WorkUnit.Name);
                            break;
                    }
                });

                return Json( re);
            }
        }

        public JsonResult GetReturnSingle(string searchKey)
        {
            {
                var re = MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .SearchColumn(c =>
                {
                    c.Set(i => ((GoodsReturn)i).Process);
                })
                .Search(searchKey)
                .ListResult().ToJsonResult().OnParsePropVal((sender, args) =>
                {
                    switch (args.PropName)
                    {
                        case "Process":
                            args.JObject.Add("Process", MemberShip.TranslateProcess((string)((JValue)args.Val).Value));
                            break;
                    }
                });

                return Json( re);
            }
        }

        /// <summary>
        /// Confirms returns in three passes over the same numbers, each re-queried. Later passes
        /// can overwrite the Process code set by an earlier one.
        /// </summary>
        public JsonResult ConfirmReturn(string nos, string captains, int captain, bool WorkUnit)
        {
            //物品归还
            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .Where(c => c.No.In(nos.Split(',')))
                .Where(c => c.IsThird == true || c.IsThirdTenancy == false)
                .Take(m =>
                {
                    if (m.Captain == false)
                    {
                        if (m.WorkUnit == true)
                        {
                            m.Select = captain;
                            m.Captain = false;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "4");
                            m.Update(c => new { c.Select, c.Captain, c.Process });
                        }
                        else if (m.WorkUnit == false)
                        {
                            m.Select = captain;
                            m.Captain = false;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "2");
                            m.Update(c => new { c.Select, c.Captain, c.Process });
                        }
                    }
                    else if (m.Captain == true)
                    {
                        if (m.WorkUnit == true)
                        {
                            m.Select = captain;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "7");
                            m.Update(c => new { c.Select, c.Process });
                        }
                        else if (m.WorkUnit == false)
                        {
                            m.Select = captain;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "5");
                            m.Update(c => new { c.Select, c.Process });
                        }
                    }
                });

            //物品第三方出租归还
            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .Where(c => c.No.In(nos.Split(',')))
                .Where(c => c.IsThird == true || c.IsThirdTenancy == true)
                .Take(m =>
                {
                    if (m.Captain == false)
                    {
                        if (m.WorkUnit == true)
                        {
                            m.Select = captain;
                            m.Captain = false;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "3");
                            m.Update(c => new { c.Select, c.Captain, c.Process });
                        }
                        else if (m.WorkUnit == false)
                        {
                            m.Select = captain;
                            m.Captain = false;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "1");
                            m.Update(c => new { c.Select, c.Captain, c.Process });
                        }
                    }
                });


            //预约去取
            MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                .Where(c => c.No.In(nos.Split(',')))
                .Where(c => c.Captain == true)
                .Where(c => c.IsDelete == false)
                .Take(m =>
                {
                    m.Select = captain;
                    m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "7");
                    m.Update(c => new
                    {
                        c.Select,
                        c.Process,

                    });
                });

            return Json( new { success = true });
        }

        /// <summary>
        /// Rejects returns and stores captains as MessageSelect. First-stage records get code 0 and
        /// second-stage records get code 4, using the same Process rewrite as the other workflow
        /// actions.
        /// </summary>
        public JsonResult RejectReturn(string nos, string captains, bool back = false)
        {
            {
                MELVABEXAppContext.GetQueryFactory().CreateQuery<GoodsReturn>()
                    .Where(c => c.No.In(nos.Split(',')))
                    .Take(m =>
                    {
                        m.MessageSelect = captains;
                        if (m.Captain == false)
                        {
                            m.Captain = false;
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "0");
                        }
                        else if (m.Captain == true)
                        {
                            m.Process = m.Process.Substring(0, 11).Replace(m.Process.Substring(4, 1), "4");
                        }
                        m.Update(c => new { c.Process, c.MessageSelect });
                    });
            }

            return Json( new { success = true });
        }
        #endregion
    }
}
