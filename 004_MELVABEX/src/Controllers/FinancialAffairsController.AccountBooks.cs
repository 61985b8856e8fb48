using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using File = MELVABEX.Models.Entity.Attachmet;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        /// <summary>
        /// Groups bills by calendar month and returns, per month, the bill count, summed BillDebit
        /// and BillCredit, and a diff value. The diff is filled from one extra SumQuery per month
        /// only when customerId is given; otherwise every diff stays 0.
        /// </summary>
        public ActionResult billInfo(long? customerId, DateTime startTime, DateTime endTime, string order)
        {
            List<Query> query = new List<Query>();
            // The customer filter is nested: it matches the Id of the bill's Customer rather than
            // a column on the bill itself.
            if (customerId.HasValue)
            {
                query.Add(new Query("Customer", new Query("Id", QueryCondition.EQ, customerId)));
            }
            // A startTime or endTime equal to DateTime.MinValue is treated as no bound, so either
            // end of the date range can be left open independently.
            if (startTime != DateTime.MinValue)
            {
                query.Add(new Query("BillDate", QueryCondition.GE, startTime));
            }
            if (endTime != DateTime.MinValue)
            {
                query.Add(new Query("BillDate", QueryCondition.LE, endTime));
            }
            // Only bills whose IsDeleted equals 2 are read; the same IsDeleted filter recurs in
            // many queries below.
            query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
            int total = 0;
            // Reads at most 10000 bills from offset 0, ordered by id, so within each month the
            // first list entry is the bill with the lowest id, not necessarily the earliest date.
            List<Bill> bills = base.QueryPaged<Bill>(query, ref total, 0, 10000, "id");
            Dictionary<string, List<Bill>> billsByMonth = new Dictionary<string, List<Bill>>();
            Dictionary<string, int> countByMonth = new Dictionary<string, int>();
            Dictionary<string, decimal?> debitByMonth = new Dictionary<string, decimal?>();
            Dictionary<string, decimal?> creditByMonth = new Dictionary<string, decimal?>();
            Dictionary<string, decimal?> diffByMonth = new Dictionary<string, decimal?>();
            foreach (Bill item in bills)
            {
                // BillDate must be set on every returned bill; calling Value on a null BillDate
                // throws InvalidOperationException.
                DateTime yearMonth = item.BillDate.Value;
                // The key is the year and the unpadded month joined by a dash, e.g. a bill dated
                // 2023-03-15 goes under 2023-3 and one dated 2023-11-02 under 2023-11.
                string key = yearMonth.Year + "-" + yearMonth.Month;
                // The first bill of a month seeds the debit and credit sums with its own values,
                // and later bills add to them. The sums are decimal?, so if any bill in a month
                // has a null debit or credit, that month's sum becomes null from then on.
                if (!billsByMonth.ContainsKey(key))
                {
                    billsByMonth.Add(key, new List<Bill>());
                    // The count starts at 0 and not 1 because the increment below runs for every
                    // bill, the first one included.
                    countByMonth.Add(key, 0);
                    debitByMonth.Add(key, item.BillDebit);
                    creditByMonth.Add(key, item.BillCredit);
                    // diff starts at 0 so that months keep a numeric value when the customer
                    // branch below does not run.
                    diffByMonth.Add(key, 0);
                }
                else
                {
                    debitByMonth[key] = debitByMonth[key] + item.BillDebit;
                    creditByMonth[key] = creditByMonth[key] + item.BillCredit;
                }
                billsByMonth[key].Add(item);
                countByMonth[key] = countByMonth[key] + 1;
            }
            Dictionary<string, decimal> rates = new Dictionary<string, decimal>();
            // A single-entry table; the loop below takes the value of its first entry, 1.1, as the
            // multiplier for each month's sum.
            rates.Add("ems/echarts", 1.1m);
            if (customerId.HasValue)
            {
                // For each month, sums this customer's non-deleted bills dated from the day after
                // that month's first-listed bill onward, scaled by the rate.
                foreach (KeyValuePair<string, List<Bill>> monthBills in billsByMonth)
                {
                    decimal rate = rates.FirstOrDefault().Value;
                    List<Query> query2 = new List<Query>();
                    // Uses the first bill in the month's list, which is the lowest-id bill of that
                    // month because of the id ordering above.
                    DateTime firstDate = monthBills.Value.FirstOrDefault().BillDate.Value;
                    // Rebuilding the date from year, month and day drops the time of day, and
                    // AddDays(1) moves to midnight of the next day. For a bill at 2023-03-15 14:00
                    // the bound becomes BillDate >= 2023-03-16 00:00.
                    query2.Add(new Query("BillDate", QueryCondition.GE, DateTime.Parse(firstDate.Year + "-" + firstDate.Month + "-" + firstDate.Day).AddDays(1.0)));
                    query2.Add(new Query("Customer", new Query("Id", QueryCondition.EQ, customerId)));
                    query2.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                    // diff was 0, so it ends up as the SumQuery result times the rate; a SumQuery
                    // result of 100 gives a diff of 110.
                    diffByMonth[monthBills.Key] = diffByMonth[monthBills.Key] + base.SumQuery<Bill>(query2) * rate;
                }
            }
            // The xAxis labels are rebuilt from each month's first bill in the same Year-Month
            // form as the keys. The series rows are sorted by the key string and each carries the
            // month's Count, sums (debit), sumc (credit) and diff.
            return Success(new
            {
                xAxis = new
                {
                    data = billsByMonth.Select(delegate(KeyValuePair<string, List<Bill>> ret)
                    {
                        DateTime date = ret.Value.FirstOrDefault().BillDate.Value;
                        return date.Year + "-" + date.Month;
                    })
                },
                series = countByMonth.OrderBy((KeyValuePair<string, int> ret) => ret.Key).Select((KeyValuePair<string, int> ret) => new
                {
                    Count = ret.Value,
                    sums = debitByMonth[ret.Key],
                    sumc = creditByMonth[ret.Key],
                    diff = diffByMonth[ret.Key]
                })
            });
        }

        /// <summary>
        /// Returns one page of non-deleted account books filtered by id, customer, contract and
        /// keyword. Serializer hooks add the type text and formatted date of each book's contract
        /// bill.
        /// </summary>
        public ActionResult accountBookSearch(int page, int pageSize, string keyword, long? id, long? customerid, long? contractid)
        {
            List<Query> query = new List<Query>();
            // The Id, Customer and Contract filters are added even when their values are null; the
            // values are passed to Query exactly as received.
            query.Add(new Query("Id", QueryCondition.EQ, id));
            query.Add(new Query("Customer", new Query("Id", QueryCondition.EQ, customerid)));
            query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, contractid)));
            if (!string.IsNullOrEmpty(keyword))
            {
                query.Add(new Query("Keyword", QueryCondition.EQ, keyword));
            }
            query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
            int total = 0;
            // The offset is (page - 1) * pageSize, so page 3 with a pageSize of 20 skips 40 rows.
            // Newest rows come first.
            List<AccountBook> accountBooks = base.QueryPaged<AccountBook>(query, ref total, (page - 1) * pageSize, pageSize, "id desc");
            // Collects the distinct contract ids of the books on this page; a book without a
            // contract contributes 0.
            List<long> ids = accountBooks.Select((AccountBook ret) => ret.Contract.GetValueOrDefault()).Distinct().ToList();
            query = new List<Query>();
            query.Add(new Query("Id", QueryCondition.IN, ids));
            // Loads those contracts only to reach their bills. Contract.Bill is an entity here,
            // and its Id is read directly.
            List<Contract> contract = base.QueryPaged<Contract>(query, ref total, 0, 10000, "id desc");
            List<long> billIds = contract.Select((Contract ret) => ret.Bill.Id).ToList();
            query = new List<Query>();
            query.Add(new Query("Id", QueryCondition.IN, billIds));
            query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
            // These bills are the lookup table the OnParseEntity hook searches by id.
            List<Bill> bills = base.QueryPaged<Bill>(query, ref total, 0, 10000, "id desc");
            MemberShip memberShip = MELVABEXSessionManager.Identity();
            int num = page;
            int num2 = pageSize;
            int num3 = total / pageSize;
            // pageCount is the ceiling of total over pageSize: 45 with a pageSize of 20 gives 2
            // plus 1 for the remainder, 3 pages. pageSize must be non-zero or the division throws.
            int iPageCount = num3 + ((total % pageSize != 0) ? 1 : 0);
            List<DictionaryData> dicts = null;
            SysActionResult ret2 = Success(new
            {
                page = num,
                pageSize = num2,
                total = total,
                pageCount = iPageCount,
                rows = from AccountBook row in accountBooks
                       select row.TieInAloneField()
            });
            // Flags the properties billtype and billdate as handled. The bill's type text and date
            // are written instead by the entity hook below, under the keys type and date.
            ret2.OnParseProp += delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == "billtype")
                {
                    args.Handled = true;
                }
                if (args.PropName == "billdate")
                {
                    args.Handled = true;
                }
            };
            // When the serializer reaches a property named Bill: if the value is not a Bill, it
            // writes an id of 0 and null billtype and billdate. Otherwise it looks the bill up in
            // the list loaded above and adds its dictionary text and date.
            ret2.OnParseEntity += delegate(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "Bill")
                {
                    if (!(args.Entity is Bill))
                    {
                        args.JObject.Add("id", default(long));
                        args.JObject.Add("billtype", JValue.CreateNull());
                        args.JObject.Add("billdate", JValue.CreateNull());
                    }
                    else
                    {
                        // The lookup goes through the bills loaded above rather than the entity
                        // being serialized, so the Bill must be among them; a null result throws
                        // on the next line.
                        Bill con = bills.FirstOrDefault((Bill con2) => con2.Id == (args.Entity as Bill).Id);
                        args.JObject.Add("type", DictionaryCache.GetTextByCode(con.Type));
                        JObject o = args.JObject;
                        DateTime? dateTime = con.BillDate;
                        // The date is formatted as yyyy-MM-dd, e.g. 2023-03-15; a bill without a
                        // date gets the fixed placeholder text instead.
                        o.Add("date", (dateTime.HasValue ? dateTime.GetValueOrDefault().ToString("yyyy-MM-dd") : null) ?? "无");
                    }
                }
            };
            return ret2;
        }

        /// <summary>
        /// Loads one account book, then its contract, then that contract's bill, each by id with no
        /// IsDeleted filter, and returns the bill and the book side by side. Each lookup must find
        /// a row, because the next step dereferences the result.
        /// </summary>
        public ActionResult accountBookJD(long? id)
        {
            List<Query> query = new List<Query>();
            query.Add(new Query("Id", QueryCondition.EQ, id));
            int total = 0;
            AccountBook model = base.QueryList<AccountBook>(query, ref total).FirstOrDefault();
            query = new List<Query>();
            // A book without a contract looks up contract id 0.
            query.Add(new Query("Id", QueryCondition.EQ, model.Contract.GetValueOrDefault()));
            Contract contract = base.QueryList<Contract>(query, ref total).FirstOrDefault();
            query = new List<Query>();
            query.Add(new Query("Id", QueryCondition.EQ, contract.Bill.Id));
            Bill model2 = base.QueryList<Bill>(query, ref total).FirstOrDefault();
            SysActionResult sysActionResult = Success(new
            {
                Bill = model2.TieInAloneField(),
                AccountBook = model.TieInAloneField()
            });
            // Same property hook as accountBookSearch: billtype and billdate are flagged and
            // replaced by the type and date keys written in the entity hook.
            sysActionResult.OnParseProp += delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == "billtype")
                {
                    args.Handled = true;
                }
                if (args.PropName == "billdate")
                {
                    args.Handled = true;
                }
            };
            // For a non-Bill value this writes id 0 with null type and date. For a Bill it first
            // sets RowState to Complete, then writes the dictionary text and formatted date taken
            // from the entity itself rather than from a preloaded list.
            sysActionResult.OnParseEntity += delegate(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "Bill")
                {
                    if (!(args.Entity is Bill))
                    {
                        args.JObject.Add("id", default(long));
                        args.JObject.Add("type", JValue.CreateNull());
                        args.JObject.Add("date", JValue.CreateNull());
                    }
                    else
                    {
                        Bill bill = args.Entity as Bill;
                        if (bill.RowState != RowState.Complete)
                        {
                            bill.RowState = RowState.Complete;
                        }
                        args.JObject.Add("type", DictionaryCache.GetTextByCode(bill.Type));
                        JObject o = args.JObject;
                        DateTime? dateTime = bill.BillDate;
                        o.Add("date", (dateTime.HasValue ? dateTime.GetValueOrDefault().ToString("yyyy-MM-dd") : null) ?? "无");
                    }
                }
            };
            return sysActionResult;
        }

        /// <summary>
        /// Updates the stored book's info, type and time from the posted model and saves it. It
        /// then turns the easytag JSON rows into AccountBook entities and passes them to
        /// ApplyRowState with Compare.
        /// </summary>
        public ActionResult accountBookAdd(AccountBook model, string easytag)
        {
            // The book must already exist: GetById is dereferenced straight away, so an unknown
            // model.Id throws.
            AccountBook model2 = base.GetById<AccountBook>(model.Id);
            model2.AccountBookInfo = model.AccountBookInfo;
            model2.AccountBookType = model.AccountBookType;
            model2.AccountBookTime = model.AccountBookTime;
            base.SaveAll<AccountBook>(new List<AccountBook>
            {
                model2
            });
            // A null easytag yields an empty list, so only the first save takes place.
            List<AccountBook> list = (from row in (easytag?.DeserializeObject<List<dynamic>>() ?? new List<dynamic>())
                                      select new AccountBook
                                      {
                                          // Each row must have type, content and itime. A missing
                                          // id becomes 0, a missing type looks up dictionary entry
                                          // 0, and an itime that DateTime.Parse rejects throws
                                          // FormatException. Every row is given the posted model's
                                          // Contract.
                                          Id = (long?)row.id ?? 0L,
                                          AccountBookType = GetById<DictionaryData>(((long?)row.type).GetValueOrDefault()),
                                          AccountBookInfo = (string)row.content,
                                          AccountBookTime = DateTime.Parse((string)row.itime),
                                          Contract = model.Contract
                                      }).ToList();
            // The callback replaces each row's Contract with the Id of the contract GetById
            // returns for it, or null when none is found, and returns true for every row.
            base.ApplyRowState<AccountBook>(RowState.Compare, list, delegate(Basic<long> con)
            {
                AccountBook accountBook = (AccountBook)con;
                accountBook.Contract = GetById<Contract>(accountBook.Contract)?.Id;
                return true;
            }, null);
            return Success(new
            {
                id = model2.Id
            });
        }

        /// <summary>
        /// Deletes the given account books and, through a callback, the contracts they reference.
        /// It then returns the contract ids of the deleted books whose Type is
        /// EnumAccountBookType.Input.
        /// </summary>
        public ActionResult delAccountBook(List<long> ids)
        {
            int total = 0;
            List<long> deleteIds = new List<long>();
            // ids must not be null; AddRange throws ArgumentNullException on null.
            deleteIds.AddRange(ids);
            List<AccountBook> list = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.IN, deleteIds)
            }, ref total);
            // Books without a contract contribute 0 to relatedId.
            List<long> relatedId = list.Select((AccountBook ret) => ret.Contract.GetValueOrDefault()).ToList();
            // The contract deletion is passed as the fourth argument of ApplyRowState; when it
            // runs is decided by ApplyRowState. Inside it, each contract selected by id is marked
            // Delete and accepted by returning true.
            base.ApplyRowState<AccountBook>(RowState.Delete, list, null, delegate
            {
                base.ApplyRowState<Contract>(RowState.Delete, new List<Query>
                {
                    new Query("Id", QueryCondition.IN, relatedId)
                }, delegate(Basic<long> con)
                {
                    ((Contract)con).RowState = RowState.Delete;
                    return true;
                }, null);
            });
            // The response is built from the loaded list, not re-read, so it still reflects the
            // books as they were before the delete was applied.
            return Success(new
            {
                data = from row in (from ret in list
                                    where ret.Type == (long?)EnumAccountBookType.Input
                                    select ret).ToList()
                       select new
                       {
                           contract = row.Contract.GetValueOrDefault()
                       }
            });
        }

        /// <summary>
        /// Both accountBook1 and accountBook2 render through View1 with no model.
        /// </summary>
        public ActionResult accountBook1()
        {
            return View1();
        }

        public ActionResult accountBook2()
        {
            return View1();
        }

        /// <summary>
        /// Looks up the contract of the posted bill. If it exists, it marks the contract and bill
        /// Modify, sets the bill's PitchType when the contract already has a different type-8 bill,
        /// and fills a new AccountBook with the posted info, time, dictionary entry 20012 and the
        /// attachments as Input entries. The response is a bare Success whether or not a contract
        /// was found.
        /// </summary>
        public ActionResult accountBookInputAdd(MELVABEX.Models.Entity.Bill bill, Contract contract, AccountBook modelOut, string textPath, string deleteFileIds)
        {
            int total = 0;
            // textPath must be a JSON array of Attachmet ids; those rows supply the file entries.
            List<long> newFileIds = textPath.DeserializeObject<List<long>>();
            List<File> dbFiles = base.QueryList<File>(new List<Query>
            {
                new Query("Id", QueryCondition.IN, newFileIds)
            }, ref total);
            AccountBook modelIn = new AccountBook();
            Contract contract2 = base.GetById<Contract>(bill.Contract);
            if (contract2 != null)
            {
                contract2.RowState = RowState.Modify;
                List<Query> query = new List<Query>();
                query.Add(new Query("Id", QueryCondition.EQ, 20012L));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                DictionaryData item = base.QueryList<DictionaryData>(query, ref total).FirstOrDefault();
                query.Clear();
                query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, (long?)contract2.Id)));
                // bill.Type must be set, since Value on a null Type throws.
                query.Add(new Query("Type", QueryCondition.EQ, (long?)bill.Type.Value));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                // First narrows to this contract's non-deleted bills of the posted bill's type,
                // then checks which of them have Type 8.
                List<long> billIds = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc").Select((Bill ret) => ret.Id).ToList();
                if (billIds.Any())
                {
                    query.Clear();
                    query.Add(new Query("Id", QueryCondition.IN, billIds));
                    query.Add(new Query("Type", QueryCondition.EQ, (long?)8));
                    query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                    List<Bill> list = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc");
                    // For example, if the contract has type-8 bills 5 and 7, a posted bill 9 gets
                    // PitchType 20013, while a posted bill 7 keeps its PitchType.
                    if (list.Any() && !list.Exists((Bill con) => con.Id == bill.Id))
                    {
                        bill.PitchType = 20013L;
                    }
                }
                bill.Contract = contract2.Id;
                bill.RowState = RowState.Modify;
                modelIn.Contract = contract2.Id;
                modelIn.AccountBookInfo = modelOut.AccountBookInfo;
                modelIn.AccountBookTime = modelOut.AccountBookTime;
                modelIn.AccountBookType = item;
                // Each attachment becomes one JSON entry. itime and confferTime are set to now in
                // the "u" pattern yyyy-MM-dd HH:mm:ssZ.
                JArray files = new JArray();
                foreach (File file in dbFiles)
                {
                    JObject jObject = new JObject();
                    jObject.Add("path", file.FilePath);
                    jObject.Add("name", file.Name);
                    jObject.Add("postfix", file.Extension);
                    jObject.Add("size", file.Size);
                    jObject.Add("humanSize", file.HumanSize);
                    jObject.Add("itime", DateTime.Now.ToString("u"));
                    // conffirmer starts empty because confferinput and confferoutput stamp only
                    // entries whose conffirmer is the empty string.
                    jObject.Add("conffirmer", "");
                    jObject.Add("confferTime", DateTime.Now.ToString("u"));
                    jObject.Add("code", file.Code);
                    // This exact upload text is what accountBookOutView1 compares against before
                    // deleting a file. uploadInput and uploadOutput later replace it with the
                    // member's resident name followed by the same text.
                    jObject.Add("upload", "已上传");
                    files.Add(jObject);
                }
                // The whole array is stored as a JSON string in the Input field, with Output left
                // null.
                modelIn.AccountBookInput = files.ToString();
                modelIn.AccountBookOutput = null;
            }
            return Success();
        }

        /// <summary>
        /// Same steps as accountBookInputAdd, except that the PitchType check looks for Type 9
        /// bills and the file entries go into AccountBookOutput while AccountBookInput is null.
        /// </summary>
        public ActionResult accountBookOutputAdd(MELVABEX.Models.Entity.Bill bill, Contract contract, AccountBook modelOut, string textPath, string deleteFileIds)
        {
            int total = 0;
            List<long> newFileIds = textPath.DeserializeObject<List<long>>();
            List<File> dbFiles = base.QueryList<File>(new List<Query>
            {
                new Query("Id", QueryCondition.IN, newFileIds)
            }, ref total);
            AccountBook modelIn = new AccountBook();
            Contract contract2 = base.GetById<Contract>(bill.Contract);
            if (contract2 != null)
            {
                contract2.RowState = RowState.Modify;
                List<Query> query = new List<Query>();
                query.Add(new Query("Id", QueryCondition.EQ, 20012L));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                DictionaryData item = base.QueryList<DictionaryData>(query, ref total).FirstOrDefault();
                query.Clear();
                query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, (long?)contract2.Id)));
                query.Add(new Query("Type", QueryCondition.EQ, (long?)bill.Type.Value));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                List<long> billIds = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc").Select((Bill ret) => ret.Id).ToList();
                if (billIds.Any())
                {
                    query.Clear();
                    query.Add(new Query("Id", QueryCondition.IN, billIds));
                    // Type 9 here is the counterpart of the Type 8 check in the Input version.
                    query.Add(new Query("Type", QueryCondition.EQ, (long?)9));
                    query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                    List<Bill> list = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc");
                    if (list.Any() && !list.Exists((Bill con) => con.Id == bill.Id))
                    {
                        bill.PitchType = 20013L;
                    }
                }
                bill.Contract = contract2.Id;
                bill.RowState = RowState.Modify;
                modelIn.Contract = contract2.Id;
                modelIn.AccountBookInfo = modelOut.AccountBookInfo;
                modelIn.AccountBookTime = modelOut.AccountBookTime;
                modelIn.AccountBookType = item;
                JArray files = new JArray();
                foreach (File file in dbFiles)
                {
                    JObject jObject = new JObject();
                    jObject.Add("path", file.FilePath);
                    jObject.Add("name", file.Name);
                    jObject.Add("postfix", file.Extension);
                    jObject.Add("size", file.Size);
                    jObject.Add("humanSize", file.HumanSize);
                    jObject.Add("itime", DateTime.Now.ToString("u"));
                    jObject.Add("conffirmer", "");
                    jObject.Add("confferTime", DateTime.Now.ToString("u"));
                    jObject.Add("code", file.Code);
                    jObject.Add("upload", "已上传");
                    files.Add(jObject);
                }
                // The Input field is null and the Output field holds the entries, the reverse of
                // the Input action.
                modelIn.AccountBookInput = null;
                modelIn.AccountBookOutput = files.ToString();
            }
            return Success();
        }

        /// <summary>
        /// Saves the input side of an account book pair. The stored book, if any, is updated with
        /// the posted fields, new attachment entries are merged with the existing Input entries,
        /// and one of three save paths runs depending on the ids of both books and the contract. It
        /// returns whether the plain modify path was taken, together with the contract customer's
        /// name.
        /// </summary>
        public ActionResult accountBookInAdd(AccountBook modelIn, MELVABEX.Models.Entity.Bill bill, Contract contract, AccountBook modelOut, string textPath, string easytag)
        {
            int total = 0;
            List<long> newFileIds = textPath.DeserializeObject<List<long>>();
            bool flag = true;
            List<File> dbFiles = base.QueryList<File>(new List<Query>
            {
                new Query("Id", QueryCondition.IN, newFileIds)
            }, ref total);
            // When a stored book with this id exists, it replaces the posted modelIn after taking
            // the posted info, time and type. From then on the stored Contract and existing
            // AccountBookInput are used.
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, modelIn.Id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                accountBook.AccountBookInfo = modelIn.AccountBookInfo;
                accountBook.AccountBookTime = modelIn.AccountBookTime;
                accountBook.AccountBookType = modelIn.AccountBookType;
                modelIn = accountBook;
            }
            Customer customer = new Customer();
            List<Query> query = new List<Query>();
            // A book without a contract queries bills of contract id 0.
            query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, (long?)modelIn.Contract.GetValueOrDefault())));
            query.Add(new Query("Type", QueryCondition.EQ, (long?)bill.Type.Value));
            query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
            List<long> billIds = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc").Select((Bill ret) => ret.Id).ToList();
            if (billIds.Any())
            {
                query.Clear();
                query.Add(new Query("Id", QueryCondition.IN, billIds));
                // Same PitchType rule as accountBookInputAdd: if the contract has type-8 bills and
                // the posted bill is not one of them, PitchType becomes 20013.
                query.Add(new Query("Type", QueryCondition.EQ, (long?)8));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                List<Bill> list = base.QueryList<Bill>(query, ref total, 0, 10000, "id desc");
                if (list.Any() && !list.Exists((Bill con) => con.Id == bill.Id))
                {
                    bill.PitchType = 20013L;
                }
            }
            AccountBook[] source = new AccountBook[2] { modelIn, modelOut };
            // val is true only when both modelIn and modelOut have an Id greater than 0. The two
            // checks reduce to Id > 0, so a pair with ids 12 and 0 gives false.
            bool? val = (from ret in source
                         select ret.Id != default(long) && ret.Id > 0).Aggregate((bool ret1, bool ret2) => ret1 && ret2);
            JArray files = new JArray();
            foreach (File file in dbFiles)
            {
                JObject jObject = new JObject();
                jObject.Add("path", file.FilePath);
                jObject.Add("name", file.Name);
                jObject.Add("postfix", file.Extension);
                jObject.Add("size", file.Size);
                jObject.Add("humanSize", file.HumanSize);
                jObject.Add("itime", DateTime.Now.ToString("u"));
                jObject.Add("conffirmer", "");
                jObject.Add("confferTime", DateTime.Now.ToString("u"));
                jObject.Add("code", file.Code);
                jObject.Add("upload", "已上传");
                files.Add(jObject);
            }
            // New attachments come first and the previously stored entries are appended after
            // them, so no existing entry is lost. With 2 new files and 3 stored entries the result
            // holds 5 entries.
            if (modelIn.AccountBookInput != null)
            {
                JArray jArray = JArray.Parse(modelIn.AccountBookInput);
                for (int i = 0; i < jArray.Count; i++)
                {
                    files.Add(jArray[i]);
                }
            }
            modelIn.AccountBookInput = files.ToString();
            // With both books already saved and a positive contract, only modelIn is re-applied as
            // Modify and save stays true.
            if (val == true)
            {
                if (modelIn.Contract.GetValueOrDefault() != default(long) && modelIn.Contract.GetValueOrDefault() > 0)
                {
                    base.ApplyRowState<AccountBook>(RowState.Modify, new List<AccountBook>
                    {
                        modelIn
                    }, null, null);
                    customer = base.GetById<Customer>(base.GetById<Contract>(modelIn.Contract.GetValueOrDefault()).Customer);
                }
                else
                {
                    // Both ids are set but there is no contract: save is reported false, the book
                    // is saved, and the contract found by modelIn.Contract is marked Compare and
                    // given the posted bill. GetById is called again for each of these steps.
                    flag = false;
                    base.SaveAll<AccountBook>(new List<AccountBook>
                    {
                        modelIn
                    });
                    bill.RowState = RowState.Modify;
                    base.GetById<Contract>(modelIn.Contract).RowState = RowState.Compare;
                    base.GetById<Contract>(modelIn.Contract).Bill = bill;
                    customer = base.GetById<Customer>(base.GetById<Contract>(modelIn.Contract).Customer);
                }
            }
            else
            {
                // The contract is read through modelIn.Contract before that field is cleared on
                // the following lines. Reversing the order would look up a null contract id.
                base.GetById<Contract>(modelIn.Contract).RowState = RowState.Compare;
                base.GetById<Contract>(modelIn.Contract).Bill = bill;
                customer = base.GetById<Customer>(base.GetById<Contract>(modelIn.Contract).Customer);
                modelIn.Contract = null;
                // modelIn and modelOut are saved together, with modelIn's Contract now null.
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    modelIn,
                    modelOut
                });
            }
            // customer.Name must be available: each branch replaces the initial empty Customer
            // with the result of GetById.
            return Success(new
            {
                save = flag,
                customerName = customer.Name
            });
        }

        /// <summary>
        /// Mirror of accountBookInAdd for the output side. It updates modelOut from the stored row,
        /// checks Type 9 bills for PitchType, merges new attachment entries into AccountBookOutput,
        /// and takes the same three save paths with modelOut and modelIn swapped.
        /// </summary>
        public ActionResult accountBookOutAdd(AccountBook modelOut, MELVABEX.Models.Entity.Bill bill, Contract contract, AccountBook modelIn, string textPath, string easytag)
        {
            int total = 0;
            List<long> newFileIds = textPath.DeserializeObject<List<long>>();
            bool flag = true;
            List<File> dbFiles = base.QueryList<File>(new List<Query>
            {
                new Query("Id", QueryCondition.IN, newFileIds)
            }, ref total);
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, modelOut.Id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                accountBook.AccountBookInfo = modelOut.AccountBookInfo;
                accountBook.AccountBookTime = modelOut.AccountBookTime;
                accountBook.AccountBookType = modelOut.AccountBookType;
                modelOut = accountBook;
            }
            Customer customer = new Customer();
            List<Query> query = new List<Query>();
            query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, (long?)modelOut.Contract.GetValueOrDefault())));
            query.Add(new Query("Type", QueryCondition.EQ, (long?)bill.Type.Value));
            query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
            List<long> billIds = base.QueryList<MELVABEX.Models.Entity.Bill>(query, ref total, 0, 10000, "id desc").Select((MELVABEX.Models.Entity.Bill ret) => ret.Id).ToList();
            if (billIds.Any())
            {
                query.Clear();
                query.Add(new Query("Id", QueryCondition.IN, billIds));
                query.Add(new Query("Type", QueryCondition.EQ, (long?)9));
                query.Add(new Query("IsDeleted", QueryCondition.EQ, (long)2));
                List<MELVABEX.Models.Entity.Bill> list = base.QueryList<MELVABEX.Models.Entity.Bill>(query, ref total, 0, 10000, "id desc");
                if (list.Any() && !list.Exists((MELVABEX.Models.Entity.Bill con) => con.Id == bill.Id))
                {
                    bill.PitchType = 20013L;
                }
            }
            // The order of the array has no effect: the Aggregate AND is true only if both ids are
            // greater than 0.
            AccountBook[] source = new AccountBook[2] { modelOut, modelIn };
            bool? val = (from ret in source
                         select ret.Id != default(long) && ret.Id > 0).Aggregate((bool ret1, bool ret2) => ret1 && ret2);
            JArray files = new JArray();
            foreach (File file in dbFiles)
            {
                JObject jObject = new JObject();
                jObject.Add("path", file.FilePath);
                jObject.Add("name", file.Name);
                jObject.Add("postfix", file.Extension);
                jObject.Add("size", file.Size);
                jObject.Add("humanSize", file.HumanSize);
                jObject.Add("itime", DateTime.Now.ToString("u"));
                jObject.Add("conffirmer", "");
                jObject.Add("confferTime", DateTime.Now.ToString("u"));
                jObject.Add("code", file.Code);
                jObject.Add("upload", "已上传");
                files.Add(jObject);
            }
            // New entries first, then the stored Output entries, the same merge order as the input
            // side.
            if (modelOut.AccountBookOutput != null)
            {
                JArray jArray = JArray.Parse(modelOut.AccountBookOutput);
                for (int i = 0; i < jArray.Count; i++)
                {
                    files.Add(jArray[i]);
                }
            }
            modelOut.AccountBookOutput = files.ToString();
            if (val == true)
            {
                if (modelOut.Contract.GetValueOrDefault() != default(long) && modelOut.Contract.GetValueOrDefault() > 0)
                {
                    base.ApplyRowState<AccountBook>(RowState.Modify, new List<AccountBook>
                    {
                        modelOut
                    }, null, null);
                    customer = base.GetById<Customer>(base.GetById<Contract>(modelOut.Contract.GetValueOrDefault()).Customer);
                }
                else
                {
                    flag = false;
                    base.SaveAll<AccountBook>(new List<AccountBook>
                    {
                        modelOut
                    });
                    bill.RowState = RowState.Modify;
                    base.GetById<Contract>(modelOut.Contract).RowState = RowState.Compare;
                    base.GetById<Contract>(modelOut.Contract).Bill = bill;
                    customer = base.GetById<Customer>(base.GetById<Contract>(modelOut.Contract).Customer);
                }
            }
            else
            {
                // The contract is fetched through modelOut.Contract before that field is set to
                // null for the combined save.
                base.GetById<Contract>(modelOut.Contract).RowState = RowState.Compare;
                base.GetById<Contract>(modelOut.Contract).Bill = bill;
                customer = base.GetById<Customer>(base.GetById<Contract>(modelOut.Contract).Customer);
                modelOut.Contract = null;
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    modelIn,
                    modelOut
                });
            }
            return Success(new
            {
                save = flag,
                customerName = customer.Name
            });
        }

        /// <summary>
        /// Returns the account book with this id, or a new empty AccountBook when none exists, so
        /// the caller always gets a model object.
        /// </summary>
        public ActionResult accountBookInView1(long id)
        {
            int total = 0;
            List<AccountBook> list = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total);
            return Success(new
            {
                model = (list.Any() ? list[0] : new AccountBook())
            });
        }

        /// <summary>
        /// Despite the View name, this action deletes. With ET 0 it removes the stored Output files
        /// from disk; with ET 1 it removes the Input files. In every case where the book exists it
        /// then deletes the contract's bills, saves the contract and decrements the customer's
        /// ContractCount. Any other ET value skips file deletion but still runs the bill, contract
        /// and customer steps.
        /// </summary>
        public ActionResult accountBookOutView1(long id, long ET)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                // The book's contract must exist, because contract.Id and contract.Customer are
                // read below without a null check.
                Contract contract = base.GetById<Contract>(accountBook.Contract.GetValueOrDefault());
                if (ET == 0)
                {
                    if (accountBook.AccountBookOutput != null)
                    {
                        JArray jArray = JArray.Parse(accountBook.AccountBookOutput);
                        for (int i = 0; i < jArray.Count; i++)
                        {
                            string path = jArray[i]["path"].ToString();
                            // Only entries whose upload text still equals the value written by the
                            // Add actions are deleted. An entry rewritten by uploadOutput to carry
                            // a resident name no longer matches exactly and its file stays.
                            if (jArray[i]["upload"].ToString() == "已上传")
                            {
                                // With storageObject set to NAS, the file path is the configured
                                // NASpath, a backslash and the stored path; otherwise the stored
                                // path is resolved under the site root through MapPath.
                                if (ConfigHelper.GetValueByKey("storageObject") == "NAS")
                                {
                                    string text = ConfigHelper.GetValueByKey("NASpath") + "\\" + path;
                                    if (System.IO.File.Exists(text))
                                    {
                                        System.IO.File.Delete(text);
                                    }
                                }
                                else
                                {
                                    string text2 = HttpContext.Server.MapPath("~/" + path);
                                    if (System.IO.File.Exists(text2))
                                    {
                                        System.IO.File.Delete(text2);
                                    }
                                }
                            }
                        }
                    }
                    List<Query> query = new List<Query>();
                    query.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, contract.Id)));
                    // Loads every bill of the contract with no IsDeleted filter.
                    List<MELVABEX.Models.Entity.Bill> bills = base.QueryList<MELVABEX.Models.Entity.Bill>(query, ref total);
                    // result is true only when the contract has at most one bill, e.g. two bills
                    // give false. The callback returns that same value for every bill after
                    // marking both the list entry and the entity Delete.
                    bool result = bills.Count <= 1;
                    base.ApplyRowState<MELVABEX.Models.Entity.Bill>(RowState.Delete, bills, delegate(Basic<long> con)
                    {
                        bills.First((MELVABEX.Models.Entity.Bill con2) => con2.Id == con.Id).RowState = RowState.Delete;
                        ((MELVABEX.Models.Entity.Bill)con).RowState = RowState.Delete;
                        return result;
                    }, null);
                    base.SaveAll<Contract>(new List<Contract>
                    {
                        contract
                    });
                    Customer customer = base.GetById<Customer>(contract.Customer);
                    // ContractCount drops by exactly one per call, however many bills were found.
                    customer.ContractCount--;
                    base.SaveAll<Customer>(new List<Customer>
                    {
                        customer
                    });
                    // The ET 0 path returns here, so the shared bill and contract steps below are
                    // not repeated for it.
                    return Success();
                }
                // File deletion for ET 1 uses the same match and path rules as the ET 0 branch,
                // applied to AccountBookInput.
                if (ET == 1 && accountBook.AccountBookInput != null)
                {
                    JArray jArray2 = JArray.Parse(accountBook.AccountBookInput);
                    for (int j = 0; j < jArray2.Count; j++)
                    {
                        string path2 = jArray2[j]["path"].ToString();
                        if (jArray2[j]["upload"].ToString() == "已上传")
                        {
                            if (ConfigHelper.GetValueByKey("storageObject") == "NAS")
                            {
                                string text3 = ConfigHelper.GetValueByKey("NASpath") + "\\" + path2;
                                if (System.IO.File.Exists(text3))
                                {
                                    System.IO.File.Delete(text3);
                                }
                            }
                            else
                            {
                                string text4 = HttpContext.Server.MapPath("~/" + path2);
                                if (System.IO.File.Exists(text4))
                                {
                                    System.IO.File.Delete(text4);
                                }
                            }
                        }
                    }
                }
                // Runs for any ET other than 0, including values other than 1, after the optional
                // Input file deletion.
                List<Query> query2 = new List<Query>();
                query2.Add(new Query("Contract", new Query("Id", QueryCondition.EQ, contract.Id)));
                List<MELVABEX.Models.Entity.Bill> bills2 = base.QueryList<MELVABEX.Models.Entity.Bill>(query2, ref total);
                bool result2 = bills2.Count <= 1;
                base.ApplyRowState<MELVABEX.Models.Entity.Bill>(RowState.Delete, bills2, delegate(Basic<long> con)
                {
                    bills2.First((MELVABEX.Models.Entity.Bill con2) => con2.Id == con.Id).RowState = RowState.Delete;
                    ((MELVABEX.Models.Entity.Bill)con).RowState = RowState.Delete;
                    return result2;
                }, null);
                base.SaveAll<Contract>(new List<Contract>
                {
                    contract
                });
                Customer customer2 = base.GetById<Customer>(contract.Customer);
                customer2.ContractCount--;
                base.SaveAll<Customer>(new List<Customer>
                {
                    customer2
                });
            }
            return Success();
        }

        /// <summary>
        /// Turns the book's Input entries into display rows and returns them with the book, its
        /// contract header from Biaotou, its AccountBookType Id as ET, and the last conffirmer
        /// read. A missing book returns an object with success false.
        /// </summary>
        public ActionResult accountBookInView(long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            ArrayList arrayList = new ArrayList();
            if (accountBook != null)
            {
                string conffirmer = "";
                if (accountBook.AccountBookInput != null)
                {
                    JArray obj = JArray.Parse(accountBook.AccountBookInput);
                    for (int i = 0; i < obj.Count; i++)
                    {
                        string text = obj[i]["path"].ToString();
                        // The name is the part after the last backslash: files\2023\a.pdf gives
                        // a.pdf. A path with no backslash has LastIndexOf -1, so Substring(0)
                        // keeps the whole path, e.g. /files/2023/a.pdf unchanged.
                        string fileName = text.Substring(text.LastIndexOf("\\") + 1);
                        string value = obj[i]["humanSize"].ToString();
                        string value2 = obj[i]["itime"].ToString();
                        // conffirmer is overwritten on each pass, so the value returned in
                        // conffirms is the one from the last entry.
                        conffirmer = obj[i]["conffirmer"].ToString();
                        string value3 = obj[i]["confferTime"].ToString();
                        string code = obj[i]["code"].ToString();
                        string value4 = obj[i]["upload"].ToString();
                        // id and code both carry the stored code, uploadName carries the stored
                        // itime, and uploadTime is the current time rather than a stored value.
                        object value5 = new
                        {
                            id = code,
                            code = code,
                            name = fileName,
                            filePath = text,
                            uploadTime = DateTime.Now.ToString("u"),
                            size = value,
                            uploadName = value2,
                            confferTime = value3,
                            conffer = conffirmer,
                            upload = value4
                        };
                        arrayList.Add(value5);
                    }
                    // An empty array yields one placeholder row of empty strings, so the client
                    // always receives at least one row; a null Input field does the same in the
                    // else branch.
                    if (obj.Count < 1)
                    {
                        arrayList.Add(new
                        {
                            id = "",
                            code = "",
                            name = "",
                            filePath = "",
                            uploadTime = DateTime.Now.ToString("u"),
                            size = "",
                            uploadName = "",
                            confferTime = "",
                            conffer = "",
                            upload = ""
                        });
                    }
                }
                else
                {
                    arrayList.Add(new
                    {
                        id = "",
                        code = "",
                        name = "",
                        filePath = "",
                        uploadTime = DateTime.Now.ToString("u"),
                        size = "",
                        uploadName = "",
                        confferTime = "",
                        conffer = "",
                        upload = ""
                    });
                }
                // The contract must exist, because Biaotou is called on the result without a null
                // check; a book without a contract looks up id 0.
                Contract con = base.QueryList<Contract>(new List<Query>
                {
                    new Query("Id", QueryCondition.EQ, accountBook.Contract.GetValueOrDefault())
                }, ref total).FirstOrDefault();
                // AccountBookType must be loaded on the book, since its Id is read directly.
                return Success(new
                {
                    ET = accountBook.AccountBookType.Id,
                    model = accountBook.TieInAloneField(),
                    contract = con.Biaotou(),
                    lists = arrayList,
                    conffirms = conffirmer
                });
            }
            return Success(new
            {
                success = false
            });
        }

        /// <summary>
        /// Builds display rows like accountBookInView, but from both lists. When Input is null only
        /// the Output entries appear, and nothing at all if Output is null too. Otherwise the Input
        /// rows come first, then the Output rows, with a placeholder row standing in for each empty
        /// or missing list.
        /// </summary>
        public ActionResult accountBookOutView(long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            ArrayList arrayList = new ArrayList();
            if (accountBook != null)
            {
                string conffirmer = "";
                // With Input null and Output null, arrayList stays empty and no placeholder is
                // added, unlike the other branch.
                if (accountBook.AccountBookInput == null)
                {
                    if (accountBook.AccountBookOutput != null)
                    {
                        JArray obj = JArray.Parse(accountBook.AccountBookOutput);
                        for (int i = 0; i < obj.Count; i++)
                        {
                            string text = obj[i]["path"].ToString();
                            string fileName = text.Substring(text.LastIndexOf("\\") + 1);
                            string value = obj[i]["humanSize"].ToString();
                            string value2 = obj[i]["itime"].ToString();
                            conffirmer = obj[i]["conffirmer"].ToString();
                            string value3 = obj[i]["confferTime"].ToString();
                            string code = obj[i]["code"].ToString();
                            string value4 = obj[i]["upload"].ToString();
                            object value5 = new
                            {
                                id = code,
                                code = code,
                                name = fileName,
                                filePath = text,
                                uploadTime = DateTime.Now.ToString("u"),
                                size = value,
                                uploadName = value2,
                                confferTime = value3,
                                conffer = conffirmer,
                                upload = value4
                            };
                            arrayList.Add(value5);
                        }
                        if (obj.Count < 1)
                        {
                            arrayList.Add(new
                            {
                                id = "",
                                code = "",
                                name = "",
                                filePath = "",
                                uploadTime = DateTime.Now.ToString("u"),
                                size = "",
                                uploadName = "",
                                confferTime = "",
                                conffer = "",
                                upload = ""
                            });
                        }
                    }
                }
                else
                {
                    // For example, two Input entries with a null Output produce three rows: the
                    // two entries followed by one placeholder.
                    JArray obj2 = JArray.Parse(accountBook.AccountBookInput);
                    for (int j = 0; j < obj2.Count; j++)
                    {
                        string text2 = obj2[j]["path"].ToString();
                        string fileName2 = text2.Substring(text2.LastIndexOf("\\") + 1);
                        string value6 = obj2[j]["humanSize"].ToString();
                        string value7 = obj2[j]["itime"].ToString();
                        conffirmer = obj2[j]["conffirmer"].ToString();
                        string value8 = obj2[j]["confferTime"].ToString();
                        string code2 = obj2[j]["code"].ToString();
                        string value9 = obj2[j]["upload"].ToString();
                        object value10 = new
                        {
                            id = code2,
                            code = code2,
                            name = fileName2,
                            filePath = text2,
                            uploadTime = DateTime.Now.ToString("u"),
                            size = value6,
                            uploadName = value7,
                            confferTime = value8,
                            conffer = conffirmer,
                            upload = value9
                        };
                        arrayList.Add(value10);
                    }
                    if (obj2.Count < 1)
                    {
                        arrayList.Add(new
                        {
                            id = "",
                            code = "",
                            name = "",
                            filePath = "",
                            uploadTime = DateTime.Now.ToString("u"),
                            size = "",
                            uploadName = "",
                            confferTime = "",
                            conffer = "",
                            upload = ""
                        });
                    }
                    if (accountBook.AccountBookOutput != null)
                    {
                        JArray obj3 = JArray.Parse(accountBook.AccountBookOutput);
                        for (int k = 0; k < obj3.Count; k++)
                        {
                            string text3 = obj3[k]["path"].ToString();
                            string fileName3 = text3.Substring(text3.LastIndexOf("\\") + 1);
                            string value11 = obj3[k]["humanSize"].ToString();
                            string value12 = obj3[k]["itime"].ToString();
                            // conffirmer keeps being overwritten across both lists, so conffirms
                            // reports the last Output entry's value whenever Output has entries.
                            conffirmer = obj3[k]["conffirmer"].ToString();
                            string value13 = obj3[k]["confferTime"].ToString();
                            string code3 = obj3[k]["code"].ToString();
                            string value14 = obj3[k]["upload"].ToString();
                            object value15 = new
                            {
                                id = code3,
                                code = code3,
                                name = fileName3,
                                filePath = text3,
                                uploadTime = DateTime.Now.ToString("u"),
                                size = value11,
                                uploadName = value12,
                                confferTime = value13,
                                conffer = conffirmer,
                                upload = value14
                            };
                            arrayList.Add(value15);
                        }
                        if (obj3.Count < 1)
                        {
                            arrayList.Add(new
                            {
                                id = "",
                                code = "",
                                name = "",
                                filePath = "",
                                uploadTime = DateTime.Now.ToString("u"),
                                size = "",
                                uploadName = "",
                                confferTime = "",
                                conffer = "",
                                upload = ""
                            });
                        }
                    }
                    else
                    {
                        arrayList.Add(new
                        {
                            id = "",
                            code = "",
                            name = "",
                            filePath = "",
                            uploadTime = DateTime.Now.ToString("u"),
                            size = "",
                            uploadName = "",
                            confferTime = "",
                            conffer = "",
                            upload = ""
                        });
                    }
                }
                Contract con = base.QueryList<Contract>(new List<Query>
                {
                    new Query("Id", QueryCondition.EQ, accountBook.Contract.GetValueOrDefault())
                }, ref total).FirstOrDefault();
                return Success(new
                {
                    ET = accountBook.AccountBookType.Id,
                    model = accountBook.TieInAloneField(),
                    contract = con.Biaotou(),
                    lists = arrayList,
                    conffirms = conffirmer
                });
            }
            return Success(new
            {
                success = false
            });
        }

        /// <summary>
        /// Stamps every Input entry that has no confirmer with the current member's resident name
        /// and the current time, then saves the book. Entries already confirmed keep their original
        /// name and time, so repeated calls change nothing further.
        /// </summary>
        public ActionResult confferinput(long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                if (accountBook.AccountBookInput != null)
                {
                    JArray jArray = JArray.Parse(accountBook.AccountBookInput);
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        // Only an exact empty string counts as unconfirmed, which is the value the
                        // Add actions write.
                        if (jArray[i]["conffirmer"].ToString().Equals(""))
                        {
                            jArray[i]["conffirmer"] = base.context.MemberInfo.ResidentName;
                            jArray[i]["confferTime"] = DateTime.Now.ToString("u");
                        }
                    }
                    accountBook.AccountBookInput = jArray.ToString();
                }
                // The book is saved even when AccountBookInput is null and nothing was changed.
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    accountBook
                });
            }
            return Success();
        }

        /// <summary>
        /// Output-side counterpart of confferinput: the same stamping rule applied to
        /// AccountBookOutput.
        /// </summary>
        public ActionResult confferoutput(long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                if (accountBook.AccountBookOutput != null)
                {
                    JArray jArray = JArray.Parse(accountBook.AccountBookOutput);
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        if (jArray[i]["conffirmer"].ToString().Equals(""))
                        {
                            jArray[i]["conffirmer"] = base.context.MemberInfo.ResidentName;
                            jArray[i]["confferTime"] = DateTime.Now.ToString("u");
                        }
                    }
                    accountBook.AccountBookOutput = jArray.ToString();
                }
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    accountBook
                });
            }
            return Success();
        }

        /// <summary>
        /// Marks the Input entry whose stored path matches the uploaded filepath by setting its
        /// upload text to the member's resident name followed by the upload text. The incoming path
        /// is first normalized to the form the entries store.
        /// </summary>
        public ActionResult uploadInput(string filepath, long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                if (accountBook.AccountBookInput != null)
                {
                    JArray jArray = JArray.Parse(accountBook.AccountBookInput);
                    string text = "";
                    string source = filepath;
                    // Two non-NAS forms are recognized. A backslash path is converted to forward
                    // slashes with doubled slashes collapsed, and for the forward-slash form only
                    // the /files replacement runs; in both, every occurrence of /files loses its
                    // leading slash. A path in neither form leaves text empty, and then only an
                    // entry with an empty path would match.
                    if (source.Contains("\\public_file\\files"))
                    {
                        text = filepath.Replace("\\", "/").Replace("//", "/").Replace("/files", "files");
                    }
                    else if (source.Contains("/public_file/files"))
                    {
                        text = filepath.Replace("/files", "files");
                    }
                    // With NAS storage, the result of the branch above is discarded. The path is
                    // cut from its last /files onward and given a leading slash:
                    // \\nas\share\files\2023\a.pdf becomes //nas/share/files/2023/a.pdf, then
                    // /nas/share/files/2023/a.pdf, then /files/2023/a.pdf.
                    if (ConfigHelper.GetValueByKey("storageObject") == "NAS")
                    {
                        string normalized = filepath.Replace("\\", "/").Replace("//", "/");
                        int index = normalized.LastIndexOf("/files");
                        // Without any /files segment the whole normalized path is used, with a
                        // leading slash added if it lacks one.
                        text = index >= 0 ? normalized.Substring(index) : normalized;
                        if (!text.StartsWith("/"))
                        {
                            text = "/" + text;
                        }
                    }
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        // Every entry with an equal path is updated, so duplicate paths are all
                        // marked.
                        if (text == jArray[i]["path"].ToString())
                        {
                            // After this rewrite the upload text no longer equals the plain value,
                            // so accountBookOutView1 no longer deletes this entry's file.
                            jArray[i]["upload"] = base.context.MemberInfo.ResidentName + "已上传";
                        }
                    }
                    accountBook.AccountBookInput = jArray.ToString();
                }
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    accountBook
                });
            }
            return Success();
        }

        /// <summary>
        /// Output-side counterpart of uploadInput, with the same path normalization and matching
        /// applied to AccountBookOutput.
        /// </summary>
        public ActionResult uploadOutput(string filepath, long id)
        {
            int total = 0;
            AccountBook accountBook = base.QueryList<AccountBook>(new List<Query>
            {
                new Query("Id", QueryCondition.EQ, id)
            }, ref total).FirstOrDefault();
            if (accountBook != null)
            {
                if (accountBook.AccountBookOutput != null)
                {
                    JArray jArray = JArray.Parse(accountBook.AccountBookOutput);
                    string text = "";
                    string source = filepath;
                    if (source.Contains("\\public_file\\files"))
                    {
                        text = filepath.Replace("\\", "/").Replace("//", "/").Replace("/files", "files");
                    }
                    else if (source.Contains("/public_file/files"))
                    {
                        text = filepath.Replace("/files", "files");
                    }
                    // As in uploadInput, NAS storage replaces whatever the public_file branches
                    // produced with the path from its last /files onward.
                    if (ConfigHelper.GetValueByKey("storageObject") == "NAS")
                    {
                        string normalized = filepath.Replace("\\", "/").Replace("//", "/");
                        int index = normalized.LastIndexOf("/files");
                        text = index >= 0 ? normalized.Substring(index) : normalized;
                        if (!text.StartsWith("/"))
                        {
                            text = "/" + text;
                        }
                    }
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        if (text == jArray[i]["path"].ToString())
                        {
                            jArray[i]["upload"] = base.context.MemberInfo.ResidentName + "已上传";
                        }
                    }
                    accountBook.AccountBookOutput = jArray.ToString();
                }
                base.SaveAll<AccountBook>(new List<AccountBook>
                {
                    accountBook
                });
            }
            return Success();
        }
    }
}
