using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The finance jobs (FinancialAffairsController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class FinanceTests : SignedInTest
    {
        public FinanceTests(SiteFixture site)
            : base(site)
        {
        }

        private Answer Get(string path, string query)
        {
            return new Answer(_site.Installed.Request("GET", path, query, "", new[] { _session }, true));
        }

        /// <summary>An asset account with the given balance; returns its id.</summary>
        private static long Account(string name, decimal balance)
        {
            return Convert.ToInt64(Sql("INSERT INTO Assets (AccountName, Balance, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", name, balance));
        }

        private static decimal Balance(long account)
        {
            return Convert.ToDecimal(Sql("SELECT Balance FROM Assets WHERE Id = @p0", account));
        }

        [Fact]
        public void TheAccountBookRunsTheAccountsBalanceThroughEntriesEditsAndDeletes()
        {
            var tag = Guid.NewGuid().ToString("N");
            var account = Account(tag, 100m);

            Assert.Equal(true, (bool)Post("/FinancialAffairs/AccountEdit", "id=0&AccountId=" + account + "&ProjectId=1&Amount=50&Summary=" + tag).Json("Result"));
            Assert.Equal(150m, Balance(account));
            Post("/FinancialAffairs/AccountEdit", "id=0&AccountId=" + account + "&ProjectId=0&Amount=30&Summary=" + tag);
            Assert.Equal(120m, Balance(account));

            var income = Convert.ToInt64(Sql("SELECT Id FROM AccountBook WHERE Summary = @p0 AND Amount = 50", tag));
            Post("/FinancialAffairs/AccountEdit", "id=" + income + "&AccountId=" + account + "&ProjectId=1&Amount=80&Summary=" + tag);
            Assert.Equal(150m, Balance(account));

            Assert.Equal("删除成功!", (string)Post("/FinancialAffairs/AccountDel", "id=" + income + "&AccountId=" + account + "&ProjectId=1&Amount=80").Json("Message"));
            Assert.Equal(70m, Balance(account));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM AccountBook WHERE Id = @p0", income)));
        }

        // A new entry of the account book is numbered and booked against its account
        [Fact]
        public void ANewAccountEntryIsNumberedAndBooked()
        {
            var tag = Guid.NewGuid().ToString("N");
            var account = Account(tag, 100m);
            Assert.Equal("收支记账新增成功", (string)Post("/FinancialAffairs/AccountAdd", "AccountId=" + account + "&ProjectId=1&Amount=50&Summary=" + tag).Json("Message"));
            Assert.Equal(150m, Balance(account));
            Assert.NotNull(Sql("SELECT No FROM AccountBook WHERE Summary = @p0", tag) as int?);

            // Without the bookkeeping right no entry is added, by either form
            var session = SignInPlainUser(7040101);
            Assert.Equal(false, (bool)PostAs(session, "/FinancialAffairs/AccountAdd", "AccountId=" + account + "&ProjectId=1&Amount=5&Summary=" + tag + "x").Json("Result"));
            Assert.Equal(false, (bool)PostAs(session, "/FinancialAffairs/AccountEdit", "id=0&AccountId=" + account + "&ProjectId=1&Amount=5&Summary=" + tag + "x").Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AccountBook WHERE Summary = @p0", tag + "x")));
            Assert.Equal(150m, Balance(account));
        }

        [Fact]
        public void AnEntryOnAProjectCountsAsTheProjectsTypeSays()
        {
            var tag = Guid.NewGuid().ToString("N");
            var account = Account(tag, 0m);
            var income = Convert.ToInt64(Sql("INSERT INTO Project (Name, Type, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID();", tag + "-in"));
            var expense = Convert.ToInt64(Sql("INSERT INTO Project (Name, Type, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag + "-out"));

            Post("/FinancialAffairs/AccountEdit", "id=0&AccountId=" + account + "&ProjectId=" + income + "&Amount=20");
            Post("/FinancialAffairs/AccountEdit", "id=0&AccountId=" + account + "&ProjectId=" + expense + "&Amount=5");
            Assert.Equal(15m, Balance(account));

            // A project with entries can't be deleted; one without can.
            Assert.Equal(false, (bool)Get("/FinancialAffairs/ProjectDelete", "id=" + income).Json("Result"));
            var unused = Convert.ToInt64(Sql("INSERT INTO Project (Name, Type, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag + "-unused"));
            Assert.Equal(true, (bool)Get("/FinancialAffairs/ProjectDelete", "id=" + unused + "&Name=" + tag + "-unused&Type=0").Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Project WHERE Id = @p0", unused)));
        }

        [Fact]
        public void ATransferTakesTheAmountFromOneAccountToTheOtherAndLinksBothEntries()
        {
            var tag = Guid.NewGuid().ToString("N");
            var from = Account(tag + "-from", 100m);
            var to = Account(tag + "-to", 10m);

            var answer = Post("/FinancialAffairs/TransferAdd", "AccountId=" + from + "&AccountName=" + tag + "-from&TargetAccountId=" + to + "&TargetAccountName=" + tag + "-to&Amount=40");
            Assert.Equal("转账成功", (string)answer.Json("Message"));
            Assert.Equal(60m, Balance(from));
            Assert.Equal(50m, Balance(to));
            var outId = Convert.ToInt64(Sql("SELECT Id FROM AccountBook WHERE AccountId = @p0 AND Summary = '转账转出'", from));
            var inId = Convert.ToInt64(Sql("SELECT Id FROM AccountBook WHERE AccountId = @p0 AND Summary = '转账存入'", to));
            Assert.Equal(outId + "," + inId, (string)Sql("SELECT Remark FROM AccountBook WHERE Id = @p0", outId));
            Assert.Equal(inId + "," + outId, (string)Sql("SELECT Remark FROM AccountBook WHERE Id = @p0", inId));

            // The detail of the outgoing side names the other side of the transfer.
            var detail = Get("/FinancialAffairs/AccountDetail", "id=" + outId + "&IsTransfer=1&Remark=" + outId + "," + inId + "&AccountId=" + from + "&Amount=40");
            Assert.Equal(to, (long)detail.Json("Data")["TransferAccountId"]);
            Assert.Equal(40m, (decimal)detail.Json("Data")["TransferAmount"]);
            Assert.Equal(tag + "-from", (string)detail.Json("Data")["assets"][0]["AccountName"]);

            // An edit from 40 to 30 moves the difference back, not the two amounts' sum.
            Post("/FinancialAffairs/TransferEdit", "Id=" + outId + "&AccountId=" + from + "&TargetAccountId=" + to + "&Amount=30&BefoceAmount=40&Remark=" + outId + "," + inId);
            Assert.Equal(70m, Balance(from));
            Assert.Equal(40m, Balance(to));
        }

        [Fact]
        public void AReceiptsWriteOffLowersItsReceivablesUnsettledMoneyAndTakingItBackRaisesIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            var arap = Convert.ToInt64(Sql("INSERT INTO ARAP (Type, NotSettleMoney, InRecycleBin) VALUES (1, 500, 0); SELECT LAST_INSERT_ID();"));
            Post("/FinancialAffairs/ReceiptsAdd", "No=" + tag + "&writeOffList[0].ARAPId=" + arap + "&writeOffList[0].Amount=200");
            Assert.Equal(300m, Convert.ToDecimal(Sql("SELECT NotSettleMoney FROM ARAP WHERE Id = @p0", arap)));
            var bill = Convert.ToInt64(Sql("SELECT Id FROM ReceiptsBill WHERE No = @p0", tag));
            var writeOff = Convert.ToInt64(Sql("SELECT Id FROM ARAPWriteOff WHERE ReceiptBill = @p0", bill));
            Post("/FinancialAffairs/ReceiptsUpdate", "Id=" + bill + "&No=" + tag + "&delWOIdList[0]=" + writeOff);
            Assert.Equal(500m, Convert.ToDecimal(Sql("SELECT NotSettleMoney FROM ARAP WHERE Id = @p0", arap)));
        }

        // Deleting a receipt takes its write-offs back as the receipt's edit does
        [Fact]
        public void DeletingAReceiptTakesBackItsWriteOffs()
        {
            var tag = Guid.NewGuid().ToString("N");
            var arap = Convert.ToInt64(Sql("INSERT INTO ARAP (Type, NotSettleMoney, InRecycleBin) VALUES (1, 500, 0); SELECT LAST_INSERT_ID();"));
            Post("/FinancialAffairs/ReceiptsAdd", "No=" + tag + "&writeOffList[0].ARAPId=" + arap + "&writeOffList[0].Amount=200");
            var bill = Convert.ToInt64(Sql("SELECT Id FROM ReceiptsBill WHERE No = @p0", tag));
            Assert.Equal("删除成功", (string)Post("/FinancialAffairs/ReceiptsDelById", "id=" + bill).Json("Message"));
            Assert.Equal(500m, Convert.ToDecimal(Sql("SELECT NotSettleMoney FROM ARAP WHERE Id = @p0", arap)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ARAPWriteOff WHERE ReceiptBill = @p0", bill)));
        }

        [Fact]
        public void AReceiptBillBooksItsLinesAndDeletingItTakesThemBack()
        {
            var tag = Guid.NewGuid().ToString("N");
            var account = Account(tag, 100m);
            var order = DateTime.Now.Ticks;

            var add = Post("/FinancialAffairs/ReceiptsAdd", "No=" + tag + "&OrderId=" + order
                + "&ReceiptsDetailList[0].AccountId=" + account + "&ReceiptsDetailList[0].ProjectId=1&ReceiptsDetailList[0].Amount=25"
                + "&ReceiptsDetailList[1].AccountId=" + account + "&ReceiptsDetailList[1].ProjectId=1&ReceiptsDetailList[1].Amount=15");
            Assert.Equal("新增成功", (string)add.Json("Message"));
            Assert.Equal(140m, Balance(account));
            var bill = Convert.ToInt64(Sql("SELECT Id FROM ReceiptsBill WHERE No = @p0", tag));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AccountBook WHERE ReceiptBill = @p0 AND InRecycleBin = 0", bill)));

            var shown = Get("/FinancialAffairs/GetReceiptsBill", "id=" + order);
            Assert.Equal(tag, (string)shown.Json("Data")["No"]);

            Assert.Equal("删除成功", (string)Post("/FinancialAffairs/ReceiptsDelById", "id=" + bill).Json("Message"));
            Assert.Equal(100m, Balance(account));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AccountBook WHERE ReceiptBill = @p0 AND InRecycleBin = 0", bill)));
        }

        [Fact]
        public void TheReceiptNumberCountsTheMonthsBills()
        {
            var prefix = "T" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var month = DateTime.Now.ToString("yyMM");
            var before = Convert.ToInt64(Sql("SELECT COUNT(*) FROM ReceiptsBill WHERE No LIKE @p0", "%" + month + "%"));
            var code = Get("/FinancialAffairs/GetReceiptsAutoCode", "prdfix=" + prefix);
            Assert.Equal(prefix + month + (before + 1).ToString().PadLeft(4, '0'), (string)code.Json("Data")["id"]);
        }

        [Fact]
        public void ReceivablesListByTypeAndContractAndDeletingOneRefreshesTheContractsReceivableMoney()
        {
            var tag = Guid.NewGuid().ToString("N");
            var contract = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, InRecycleBin, State, CurrentStage) VALUES (@p0, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var first = Convert.ToInt64(Sql("INSERT INTO ARAP (Type, Contract, CustomerName, NotSettleMoney, InRecycleBin) VALUES (1, @p0, @p1, 30, 0); SELECT LAST_INSERT_ID();", contract, tag));
            Sql("INSERT INTO ARAP (Type, Contract, CustomerName, NotSettleMoney, InRecycleBin) VALUES (1, @p0, @p1, 20, 0), (2, @p0, @p1, 7, 0)", contract, tag);

            var list = Get("/FinancialAffairs/GetARAPList", "type=1&contractId=" + contract);
            Assert.Equal(true, (bool)list.Json("Result"));
            Assert.Contains("\"RecordTotal\": 2", list.Body);
            var byName = Get("/FinancialAffairs/GetARAPList", "type=2&category=客户名称&key=" + tag);
            Assert.Contains("\"RecordTotal\": 1", byName.Body);
            Sql("UPDATE ARAP SET NotSettleMoney = 0 WHERE Id = @p0", first);
            Assert.Contains("\"Id\": " + first + ",", Get("/FinancialAffairs/GetARAPList", "type=1&isSettled=true&contractId=" + contract).Body);
            Assert.DoesNotContain("\"Id\": " + first + ",", Get("/FinancialAffairs/GetARAPList", "type=1&isSettled=false&contractId=" + contract).Body);
            Sql("UPDATE ARAP SET NotSettleMoney = 30 WHERE Id = @p0", first);

            Assert.Equal("删除成功", (string)Post("/FinancialAffairs/ARAPDelete", "id=" + first + "&Type=1&NotSettleMoney=30&Contract.Id=" + contract).Json("Message"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM ARAP WHERE Id = @p0", first)));
            Assert.Equal(27m, Convert.ToDecimal(Sql("SELECT ARMoney FROM Contract WHERE Id = @p0", contract)));
        }

        [Fact]
        public void ASubProjectsPathRunsFromItsRootToItself()
        {
            var tag = Guid.NewGuid().ToString("N");
            // Parent ids 0 and 1 stand for the expense and income roots: on a new database the
            // first project takes id 1, so one is added before the projects under test.
            Post("/FinancialAffairs/ProjectAdd", "Name=" + tag + "-0&Type=1&Parent=1");
            Assert.Equal(true, (bool)Post("/FinancialAffairs/ProjectAdd", "Name=" + tag + "&Type=1&Parent=1").Json("Result"));
            var root = Convert.ToInt64(Sql("SELECT Id FROM Project WHERE Name = @p0", tag));
            Assert.Null(Sql("SELECT Parent FROM Project WHERE Id = @p0", root) as long?);
            Assert.Equal(root.ToString(), (string)Sql("SELECT Parents FROM Project WHERE Id = @p0", root));

            Post("/FinancialAffairs/ProjectAdd", "Name=" + tag + "-c&Type=1&Parent=" + root);
            var child = Convert.ToInt64(Sql("SELECT Id FROM Project WHERE Name = @p0", tag + "-c"));
            Assert.Equal(root + "," + child, (string)Sql("SELECT Parents FROM Project WHERE Id = @p0", child));

            var list = Get("/FinancialAffairs/ProjectList", "type=1&keyword=" + tag);
            Assert.Contains(tag + "-c", list.Body);
            Assert.Contains("收入", list.Body);
            Assert.DoesNotContain("支出", list.Body);
            Assert.Equal(true, (bool)list.Json("Data")["ADD"]);
        }

        [Fact]
        public void AHiddenAccountLeavesTheDropDownAndTheHidingIsLogged()
        {
            var tag = Guid.NewGuid().ToString("N");
            var account = Account(tag, 1m);
            Assert.Contains(tag, Get("/FinancialAffairs/AssetsDrodown", "").Body);

            Assert.Equal("隐藏账户成功", (string)Post("/FinancialAffairs/AssetsHide", "id=" + account + "&hide=true").Json("Message"));
            Assert.DoesNotContain(tag, Get("/FinancialAffairs/AssetsDrodown", "").Body);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE ActionDescription = @p0", "隐藏了资产账户:" + tag)));

            Assert.Equal("没有找到相应资产账户", (string)Post("/FinancialAffairs/AssetsHide", "id=-1&hide=true").Json("Message"));
        }

        [Fact]
        public void InvoiceNumbersRunPerPrefixAndDay()
        {
            var prefix = "F" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var day = DateTime.Now.ToString("yyyyMMdd");
            Assert.Equal(day + "001", Get("/FinancialAffairs/GetARAPAutoCode", "prdfix=" + prefix).Body);
            Assert.Equal(day + "002", Get("/FinancialAffairs/GetARAPAutoCode", "prdfix=" + prefix).Body);
        }

        [Fact]
        public void ACustomersContractsComeWithTheirPaymentPlans()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, InRecycleBin, OwnerType) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var contract = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, Customer, InRecycleBin, State, CurrentStage) VALUES (@p0, @p1, 0, 0, 0); SELECT LAST_INSERT_ID();", tag, customer));
            Sql("INSERT INTO Contract (ContractName, Customer, InRecycleBin, State, CurrentStage) VALUES (@p0, @p1, 0, 0, 0)", tag + "-2", customer);
            Sql("INSERT INTO PlanOfPay (Contract, InRecycleBin) VALUES (@p0, 0), (@p0, 0)", contract);

            var answer = Get("/FinancialAffairs/AccountOpenContacts", "customerId=" + customer);
            Assert.Equal(true, (bool)answer.Json("Result"));
            Assert.Contains(tag + "-2", answer.Body);
            Assert.Contains("\"PlanOfPayList\"", answer.Body);
            Assert.Equal(2, (int)answer.Json("Data")["RecordTotal"]);
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)answer.Json("Data")["Source"][0]["PlanOfPayList"]).Count + ((Newtonsoft.Json.Linq.JArray)answer.Json("Data")["Source"][1]["PlanOfPayList"]).Count);
        }

        [Fact]
        public void CurrenciesAreAddedListedBySortEditedAndDeleted()
        {
            var sort = new Random().Next(1000000000, 2000000000);
            Assert.Equal("保存成功", (string)Post("/FinancialAffairs/CurrencyAdd", "Sort=" + sort).Json("Message"));
            Post("/FinancialAffairs/CurrencyAdd", "Sort=" + (sort + 1));
            var low = Convert.ToInt64(Sql("SELECT Id FROM Currency WHERE Sort = @p0", sort));
            var high = Convert.ToInt64(Sql("SELECT Id FROM Currency WHERE Sort = @p0", sort + 1));

            var rows = Get("/FinancialAffairs/CurrencyList", "pageSize=100000").Json("Data")["Source"].Select(r => (long)r["Id"]).ToList();
            Assert.True(rows.IndexOf(high) >= 0 && rows.IndexOf(high) < rows.IndexOf(low));

            Assert.Equal(true, (bool)Post("/FinancialAffairs/CurrencyEdit", "id=" + low + "&Id=" + low + "&Sort=" + (sort + 2)).Json("Result"));
            Assert.Equal(sort + 2, Convert.ToInt32(Sql("SELECT Sort FROM Currency WHERE Id = @p0", low)));
            // Editing a currency that isn't stored fails in the save and answers with its message.
            Assert.Equal(false, (bool)Post("/FinancialAffairs/CurrencyEdit", "id=-5&Id=-5&Sort=1").Json("Result"));
            Assert.Equal("删除成功", (string)Post("/FinancialAffairs/CurrencyDel", "id=" + low + "&Id=" + low).Json("Message"));
            Post("/FinancialAffairs/CurrencyDel", "id=" + high + "&Id=" + high);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Currency WHERE Id IN (@p0, @p1)", low, high)));
        }

        [Fact]
        public void ABillIsKeptWithItsProjectLinesAndTheBillDictionaries()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("保存成功", (string)Post("/FinancialAffairs/BillAdd", "BillCode=" + tag).Json("Message"));
            var bill = Convert.ToInt64(Sql("SELECT Id FROM Bill WHERE BillCode = @p0", tag));
            Sql("INSERT INTO BillProject (BillId, InRecycleBin) VALUES (@p0, 0), (@p0, 0)", bill);
            Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, InRecycleBin) VALUES (100132, 0, @p0, 1, 1, 0), (100130, 0, @p1, 2, 1, 0), (100130, 0, @p2, 1, 0, 0)", tag + "-product", tag + "-type", tag + "-off");

            var detail = Get("/FinancialAffairs/BillDetail", "id=" + bill);
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)detail.Json("Data")["BillProjectList"]).Count);
            var products = Get("/FinancialAffairs/BillProduct", "id=" + bill);
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)products.Json("Data")["projects"]).Count);
            Assert.Contains(tag + "-product", products.Body);
            var dicts = Get("/FinancialAffairs/GetBillDict", "").Body;
            Assert.Contains(tag + "-type", dicts);
            Assert.DoesNotContain(tag + "-off", dicts);

            Assert.Equal("修改成功", (string)Post("/FinancialAffairs/BillUpdate", "id=" + bill + "&Id=" + bill + "&BillCode=" + tag + "-2").Json("Message"));
            Assert.Equal(tag + "-2", (string)Sql("SELECT BillCode FROM Bill WHERE Id = @p0", bill));
            Assert.Equal("删除成功", (string)Post("/FinancialAffairs/BillDel", "id=" + bill + "&Id=" + bill).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Bill WHERE Id = @p0", bill)));
        }

        [Fact]
        public void BillsAreRefusedToAMemberWithoutTheBillRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            var session = SignInPlainUser(7040101);
            Assert.Equal("非常抱歉，您没有操作权限", (string)PostAs(session, "/FinancialAffairs/BillAdd", "BillCode=" + tag).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Bill WHERE BillCode = @p0", tag)));
        }

        [Fact]
        public void TheReceivablesReviewListsByContractSettlementAndCustomer()
        {
            var tag = Guid.NewGuid().ToString("N");
            var contract = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, InRecycleBin, State, CurrentStage) VALUES (@p0, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO ARAP (Type, Contract, CustomerName, NotSettleMoney, InRecycleBin, AddTime) VALUES (1, @p0, @p1, 30, 0, NOW()), (1, @p0, @p1, 20, 0, NOW()), (1, @p0, @p1, 0, 0, NOW()), (1, @p0, @p1, 5, 1, NOW())", contract, tag);

            Assert.Contains("\"RecordTotal\": 3", Get("/FinancialAffairs/ARAPCollect", "contractId=" + contract).Body);
            Assert.Contains("\"RecordTotal\": 2", Get("/FinancialAffairs/ARAPCollect", "contractId=" + contract + "&settleStatus=0").Body);
            Assert.Contains("\"RecordTotal\": 1", Get("/FinancialAffairs/ARAPPay", "key=" + tag + "&settleStatus=1&type=1").Body);
            Assert.Contains("\"RecordTotal\": 0", Get("/FinancialAffairs/ARAPPay", "key=" + tag + "&type=2").Body);

            // Narrowed to the records of the users named (none of these has one: a record with its
            // user would hand the serializer the whole user graph), and to the dates given.
            Assert.Contains("\"RecordTotal\": 0", Get("/FinancialAffairs/ARAPCollect", "key=" + tag + "&employees=-1").Body);
            Assert.Contains("\"RecordTotal\": 0", Get("/FinancialAffairs/ARAPCollect", "key=" + tag + "&enddate=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")).Body);
        }

        [Fact]
        public void AStudentsConfirmationIsSubmittedAndTheStudentTakesTheCheckedValues()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var student = Convert.ToInt64(Sql("SELECT IFNULL(MAX(CAST(Id AS UNSIGNED)), 0) + 1000 FROM Student"));
            Sql("INSERT INTO Student (Id, Name, Sex) VALUES (@p0, @p1, 0)", student.ToString(), tag);
            var confirm = Convert.ToInt64(Sql("INSERT INTO StudentInfoConfirm (StudentId, InputWho, SheetState, CheckSex, Title, CheckIDNumber, InRecycleBin) VALUES (@p0, 0, 0, 0, @p1, 'old', 0); SELECT LAST_INSERT_ID();", student, tag));
            var entity = "{\"_type\":\"MELVABEX.Models.Entity.StudentInfoConfirm\",\"id\":" + confirm + ",\"CheckIDNumber\":\"" + tag + "\",\"CheckSex\":1,\"CheckCountry\":\"CN\",\"CheckBirthday\":\"2001-02-03\"}";

            var answer = Post("/FinancialAffairs/SaveStudentInfoConfirms", "entity=" + Uri.EscapeDataString(entity));
            Assert.Equal(true, (bool)answer.Json("Success"));
            Assert.Equal(tag, (string)answer.Json("Entity")["CheckIDNumber"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT SheetState FROM StudentInfoConfirm WHERE Id = @p0", confirm)));
            Assert.Equal(tag, (string)Sql("SELECT Title FROM StudentInfoConfirm WHERE Id = @p0", confirm));
            Assert.Equal(tag + "|1|CN|2001-02-03", (string)Sql("SELECT CONCAT(IDNumber, '|', Sex, '|', Country, '|', DATE(BirthDate)) FROM Student WHERE Id = @p0", student.ToString()));

            // Submitted already: the confirmation keeps its values (the student is written from them again).
            Post("/FinancialAffairs/SaveStudentInfoConfirms", "entity=" + Uri.EscapeDataString(entity.Replace(tag, "changed")));
            Assert.Equal(tag, (string)Sql("SELECT CheckIDNumber FROM StudentInfoConfirm WHERE Id = @p0", confirm));
            Assert.Equal(tag, (string)Sql("SELECT IDNumber FROM Student WHERE Id = @p0", student.ToString()));

            // A new confirmation posted as another kind of record is refused.
            Assert.Equal(false, (bool)Post("/FinancialAffairs/SaveStudentInfoConfirms", "entity=" + Uri.EscapeDataString("{\"_type\":\"MELVABEX.Models.Entity.Receipt\",\"id\":0}")).Json("Success"));
        }

        [Fact]
        public void APlanOfPayListsItsChildrenNotDeletedAndTheChargeItemTemplatesAreListed()
        {
            var parent = Convert.ToInt64(Sql("INSERT INTO PlanOfPay (DelFlag, InRecycleBin) VALUES (0, 0); SELECT LAST_INSERT_ID();"));
            var children = new[] { false, false, true }.Select(del => Convert.ToInt64(Sql("INSERT INTO PlanOfPay (DelFlag, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", del))).ToList();
            foreach (var child in children)
            {
                Sql("INSERT INTO PlanOfPayPlanOfPay (PlanOfPayId, ChildrenId) VALUES (@p0, @p1)", parent, child);
            }
            var listed = Post("/FinancialAffairs/PlanOfPayChildrenite", "itemid=" + parent).Json("List").Select(p => (long)p["Id"]).ToList();
            Assert.Equal(children.Take(2), listed.OrderBy(i => i));

            var templates = new[] { 47, 47, 12 }.Select(c => Convert.ToInt64(Sql("INSERT INTO PayNoticeTemplate (Category, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", c))).ToList();
            var shown = Post("/FinancialAffairs/getPayNoticeTemplate", "").Json("List").Select(t => (long)t["Id"]).ToList();
            Assert.Contains(templates[0], shown);
            Assert.Contains(templates[1], shown);
            Assert.DoesNotContain(templates[2], shown);
        }

        [Fact]
        public void AContractIsCreatedAndFoundByNumberOrCodeWithTheMembersRightsAsFlags()
        {
            var tag = "k" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.Equal(true, (bool)Post("/FinancialAffairs/CreateContract", "ContractName=" + tag + "&ContractNum=" + tag + "-1").Json("Result"));
            Sql("INSERT INTO Contract (ContractName, Code, InRecycleBin, State, CurrentStage) VALUES (@p0, @p1, 0, 0, 0), (@p0, 'other', 0, 0, 0)", tag, tag + "-2");

            var found = Post("/FinancialAffairs/QueryContract", "keyword=" + tag + "&Index=0&Size=10");
            Assert.Equal(2, (int)found.Json("Total"));
            var rows = found.Json("Rows");
            Assert.Equal(new[] { tag + "-1", null }, rows.Select(r => (string)r["ContractNum"]).OrderBy(n => n == null));
            Assert.True(rows.All(r => (bool)r["Interest"] && (bool)r["Cost"]));

            var session = SignInPlainUser(7040302);
            var rights = PostAs(session, "/FinancialAffairs/QueryContract", "keyword=" + tag + "&Index=0&Size=10").Json("Rows")[0];
            Assert.Equal(new[] { true, false, false }, new[] { (bool)rights["Interest"], (bool)rights["Cost"], (bool)rights["PaymentCriteria"] });
        }

        [Fact]
        public void QuotationsAreListedByNumberAndOneHungOnALoyalCustomerIsNotDeleted()
        {
            var tag = "q" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var project = Convert.ToInt64(Sql("INSERT INTO Project (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var quotations = new[] { "-1", "-2" }.Select(n => Convert.ToInt64(Sql("INSERT INTO Quotation (QuotationNo, Project, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", tag + n, project))).ToList();
            Sql("INSERT INTO Faithful (QuotationLonger, InRecycleBin) VALUES (@p0, 0)", quotations[0]);

            var listed = Post("/FinancialAffairs/QueryAllQuotations", "keyword=" + tag + "&Index=0&Size=10");
            Assert.Equal(2, (int)listed.Json("Total"));
            Assert.Equal(quotations.OrderByDescending(q => q), listed.Json("Rows").Select(r => (long)r["Id"]));

            Assert.Equal("报价单已挂载忠诚客户！", (string)Post("/FinancialAffairs/DelectQuotation", "ids=" + quotations[0]).Json("Message"));
            Assert.Equal(true, (bool)Post("/FinancialAffairs/DelectQuotation", "ids=" + quotations[1]).Json("Result"));
            Assert.Equal(new[] { quotations[0] }, new[] { Convert.ToInt64(Sql("SELECT GROUP_CONCAT(Id) FROM Quotation WHERE QuotationNo LIKE @p0", tag + "%")) });
        }

        [Fact]
        public void AFinishedContractsReceivablesAtTheAuditStepAreLoadedWithIt()
        {
            var tag = "r" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var contract = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, Finished, InRecycleBin, State, CurrentStage) VALUES (@p0, 1, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO ARAP (Type, Contract, CustomerName, NotSettleMoney, InRecycleBin, AuditStep) VALUES (1, @p0, @p1, 30, 0, 2), (1, @p0, @p1, 20, 0, 2), (2, @p0, @p1, 10, 0, 2), (1, @p0, @p1, 5, 0, 3)", contract, tag);

            var loaded = Newtonsoft.Json.Linq.JObject.Parse(Post("/FinancialAffairs/LoadIntentionforReceivableList", "id=" + contract + "&type=1002&auditstep=2").Body);
            Assert.Equal(tag, (string)loaded["ContractName"]);
            var receivables = Newtonsoft.Json.Linq.JArray.Parse((string)loaded["ArapList"]);
            Assert.Equal(new[] { 20m, 30m }, receivables.Select(a => (decimal)a["NotSettleMoney"]).OrderBy(m => m));
            var byProject = Newtonsoft.Json.Linq.JArray.Parse(Get("/FinancialAffairs/LoadArapByProjectId", "id=" + contract + "&type=1&auditstep=2").Body);
            Assert.Equal(new[] { 20m, 30m }, byProject.Select(a => (decimal)a["NotSettleMoney"]).OrderBy(m => m));

            // Not finished: nothing is loaded.
            Sql("UPDATE Contract SET Finished = 0 WHERE Id = @p0", contract);
            Assert.Equal("", Post("/FinancialAffairs/LoadIntentionforReceivableList", "id=" + contract + "&type=1002&auditstep=2").Body);
        }

        [Fact]
        public void TheBillsChartSumsEachMonthAndCarriesTheBalanceOfTheLaterBills()
        {
            var customer = DateTime.Now.Ticks;
            Sql("INSERT INTO Bill (CustomId, BillDate, BillDebit, BillCredit, InRecycleBin) VALUES (@p0, '2025-01-10', 100, 30, 0), (@p0, '2025-01-20', 50, 0, 0), (@p0, '2025-02-05', 10, 40, 0), (@p0, '2025-02-07', 99, 0, 1)", customer);

            var chart = Get("/FinancialAffairs/billInfo", "customerId=" + customer + "&startTime=2025-01-01&endTime=2025-12-31").Json("Data");
            Assert.Equal(new[] { "2025-1", "2025-2" }, chart["xAxis"]["data"].Select(d => (string)d));
            var series = chart["series"].ToList();
            Assert.Equal(new[] { 2, 1 }, series.Select(m => (int)m["Count"]));
            Assert.Equal(new[] { 150m, 10m }, series.Select(m => (decimal)m["sums"]));
            Assert.Equal(new[] { 30m, 40m }, series.Select(m => (decimal)m["sumc"]));
            // The bills after the month's first day: (50 - 0) + (10 - 40), at the chart's rate 1.1; none after February's.
            Assert.Equal(new[] { 22m, 0m }, series.Select(m => (decimal)m["diff"]));
        }

        [Fact]
        public void AnAccountBooksNotesAreSavedWithItAndItsTaggedEntriesJoinItsContract()
        {
            var tag = Guid.NewGuid().ToString("N");
            var contract = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var book = Convert.ToInt64(Sql("INSERT INTO AccountBook (IsTransfer, InRecycleBin) VALUES (0, 0); SELECT LAST_INSERT_ID();"));
            var easytag = "[{\"id\":0,\"content\":\"" + tag + "-1\",\"itime\":\"2025-03-01\"},{\"id\":0,\"content\":\"" + tag + "-2\",\"itime\":\"2025-03-02\"}]";

            var saved = Post("/FinancialAffairs/accountBookAdd", "Id=" + book + "&AccountBookInfo=" + tag + "&AccountBookTime=2025-03-03&Contract=" + contract + "&easytag=" + Uri.EscapeDataString(easytag));
            Assert.Equal(book, (long)saved.Json("Data")["id"]);
            Assert.Equal(true, (bool)saved.Json("Result"));
            Assert.Equal(tag, (string)Sql("SELECT AccountBookInfo FROM AccountBook WHERE Id = @p0", book));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AccountBook WHERE AccountBookInfo LIKE @p0 AND Contract = @p1", tag + "-%", contract)));
        }

        [Fact]
        public void AStudentShownInHRIsTheOneWhosePaymentPlanIsSaved()
        {
            var student = DateTime.Now.Ticks % 1000000000;
            var shown = Get("/HR/GetStudentData", "id=" + student + "&start=0&limit=10");
            var session = _session + "; ASP.NET_SessionId=" + shown.Cookie("ASP.NET_SessionId");
            var entity = "{\"_type\":\"MELVABEX.Models.Entity.PlanOfPay\",\"Num\":3}";
            Assert.True((bool)PostAs(session, "/FinancialAffairs/SavePlanOfPay", "entity=" + Uri.EscapeDataString(entity)).Json("Success"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT Num FROM PlanOfPay WHERE StudentId = @p0", student)));
        }

        // A write-off's cancel, for the student shown and his admission, is stored with its cancelled application and the flow's state
        [Fact]
        public void AWriteOffsCancelIsStoredWithItsCancelledApplication()
        {
            var student = (DateTime.Now.Ticks % 1000000000).ToString();
            Sql("INSERT INTO Student (Id, Name, Sex) VALUES (@p0, @p0, 0)", student);
            var admission = Convert.ToInt64(Sql("INSERT INTO Admission (IsDelete, InRecycleBin) VALUES (0, 0); SELECT LAST_INSERT_ID();"));
            Sql("INSERT INTO AdmissionStudent (AdmissionId, StudentId) VALUES (@p0, @p1)", admission, student);
            Sql("INSERT INTO WorkFlow (BusinessType, FlowState, InRecycleBin) SELECT 'CreditDischangeReturn', 'flow', 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM WorkFlow WHERE BusinessType = 'CreditDischangeReturn')");
            var shown = Get("/HR/GetStudentData", "id=" + student + "&start=0&limit=10");
            var session = _session + "; ASP.NET_SessionId=" + shown.Cookie("ASP.NET_SessionId");
            var entity = "{\"_type\":\"MELVABEX.Models.Entity.ARAPWriteOff\",\"ARAPId\":" + admission + "}";

            var answer = new Answer(_site.Installed.Request("POST", "/FinancialAffairs/CancelRemove", "entity=" + Uri.EscapeDataString(entity), "", new[] { session }, true));
            Assert.True((bool)answer.Json("Success"));
            Assert.Equal("Cancled|" + Sql("SELECT FlowState FROM WorkFlow WHERE BusinessType = 'CreditDischangeReturn'"),
                (string)Sql("SELECT CONCAT(p.Value, '|', w.FlowState) FROM ARAPWriteOff w JOIN ARAPWriteOffApply a ON a.ARAPWriteOffId = w.Id JOIN Apply p ON p.Id = a.ApplyId WHERE w.ARAPId = @p0", admission));

            // The removal's write-off is stored with its application beside the admission's others, then the work flow's
            // business data (unknown) answers the program's error.
            _site.Installed.Request("POST", "/FinancialAffairs/CreateArapWriteOffRemove", "entity=" + Uri.EscapeDataString(entity), "", new[] { session }, true);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ARAPWriteOff w JOIN ARAPWriteOffApply a ON a.ARAPWriteOffId = w.Id WHERE w.ARAPId = @p0", admission)));
        }

        [Fact]
        public void AnAccountBookThatDoesNotExistIsAnsweredAsNotFound()
        {
            Assert.Equal(false, (bool)Get("/FinancialAffairs/accountBookInView", "id=" + long.MaxValue).Json("Data")["success"]);
        }
    }
}
