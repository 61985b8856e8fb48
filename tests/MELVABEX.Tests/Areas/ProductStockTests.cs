using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>ProductController.StockManagement's stock jobs (bills and their lines, transfers, stock-taking) and its product list, through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ProductStockTests : SignedInTest
    {
        public ProductStockTests(SiteFixture site)
            : base(site)
        {
        }

        private static string Tag() { return DateTime.Now.Ticks.ToString().Substring(6); }

        private static string Form(string record, string jdata = null)
        {
            return "record=" + Uri.EscapeDataString(record) + (jdata == null ? "" : "&jdata=" + Uri.EscapeDataString(jdata));
        }

        /// <summary>A list's page posted, its filter in the query.</summary>
        private string List(string path, string query)
        {
            return _site.Installed.Request("POST", path, query, "page=1&rows=10", new[] { _session }, true)[2];
        }

        private long Storage(string name)
        {
            Post("/Storage/Save", "No=" + Tag() + "&Name=" + Uri.EscapeDataString(name));
            return Convert.ToInt64(Sql("SELECT MAX(Id) FROM Storage WHERE Name = @p0", name));
        }

        /// <summary>A new member of a new department, signed in; gives the session and the department's id.</summary>
        private string MemberOfGroup(out long group)
        {
            var name = "m" + Tag();
            group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, AddTime, InRecycleBin) VALUES (@p0, NOW(), 0); SELECT LAST_INSERT_ID();", name));
            var role = Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin) VALUES (@p0, '', 1, 0, NOW(), 0); SELECT LAST_INSERT_ID();", name));
            var user = Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, `Group`, AddTime, InRecycleBin) " +
                "VALUES (@p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p1, @p1, @p2, NOW(), 0); SELECT LAST_INSERT_ID();", name, role, group);
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", user, role);
            var signIn = _site.Installed.SignIn(name, "pw");
            Assert.True(signIn[0] == "True", signIn[1]);
            return "Cookie: _MELVABEX_TK=" + signIn[1];
        }

        [Fact]
        public void AStockBillIsSavedWithItsLinesAndTheDetailListSumsTheLinesOfTheMembersDepartment()
        {
            long group;
            var session = MemberOfGroup(out group);
            var tag = Tag();
            var storage = Storage("s" + tag);
            var record = new JObject { ["BillNo"] = tag, ["Type"] = "出库", ["StorageId"] = storage, ["Number"] = 10, ["InventoryNumber"] = 12, ["Direction"] = 1, ["State"] = 0 };
            var lines = new JArray(new JObject { ["StorageId"] = storage, ["ProductNo"] = tag + "a", ["ProductName"] = "p", ["Number"] = 2, ["TotalMony"] = 20 },
                new JObject { ["StorageId"] = storage, ["ProductNo"] = tag + "b", ["ProductName"] = "q", ["Number"] = 3, ["TotalMony"] = 15.5 });
            Assert.Equal("新建成功！", (string)PostAs(session, "/Product/SaveStorageOutAndIn", Form(record.ToString(), lines.ToString())).Json("msg"));

            var bill = Convert.ToInt64(Sql("SELECT Id FROM StorageOutAndInBill WHERE BillNo = @p0", tag));
            Assert.Equal(10m, Convert.ToDecimal(Sql("SELECT InventoryNumber FROM StorageOutAndInBill WHERE Id = @p0", bill)));
            Assert.Equal(group.ToString(), Sql("SELECT ActionByGroup FROM StorageOutAndInBill WHERE Id = @p0", bill));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM StorageOutAndIn WHERE BillId = @p0 AND StorageName = @p1", bill, "s" + tag)));

            var detail = Post("/Product/GetOutAndInDetalList", "byGroupNo=" + group + "&searchKey=" + tag).Body;
            Assert.Contains("\"total\":2,", detail);
            Assert.Contains("\"amount\":35.5", detail);
            Assert.Contains("\"total\":0,", Get("/Product/GetOutAndInDetalList", "").Body);
            Assert.Equal(0, (int)Get("/Product/GetOutAndInDetalList", "long=" + new string('q', 80)).Json("total"));
            Sql("UPDATE StorageOutAndIn SET ByGroup = @p0 WHERE BillId = @p1", "b" + tag, bill);
            // The bill's adder added his department himself, which leads back to him; the list still answers.
            Sql("UPDATE `Group` SET AddBy = (SELECT AddBy FROM StorageOutAndInBill WHERE Id = @p1) WHERE Id = @p0", group, bill);
            Assert.Contains("\"total\":1,", Post("/Product/GetOutAndInList", "page=1&rows=10&byGroupNo=b" + tag).Body);
        }

        // The transfer list of an out-storage answers a page whose row leads back to its adder as MVC writes it: an array, MVC's dates, the way back cut
        [Fact]
        public void TheTransferListOfAnOutStorageIsWrittenAsMvcWritesItWithTheWayBackToTheAdderCut()
        {
            var tag = Tag();
            var user = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, InRecycleBin) VALUES (@p0, @p0, 1, 0); SELECT LAST_INSERT_ID();", "t" + tag));
            Sql("INSERT INTO `Group` (Name, AddBy, InRecycleBin) VALUES (@p0, @p1, 0); UPDATE `User` SET `Group` = LAST_INSERT_ID() WHERE Id = @p1", "t" + tag, user);
            var outStorage = new Random().Next(100000000, 999999999);
            Sql("INSERT INTO StorageTrans (TransNo, OutStorageId, State, InNum, OutNum, TransMoney, TransType, ArrivalTime, AddBy, InRecycleBin) VALUES (@p0, @p1, 1, 0, 0, 0, 0, '2026-03-01', @p2, 0)", "t" + tag, outStorage, user);
            var body = Get("/Product/GetTransList", "page=1&rows=3&OutStorageId=" + outStorage).Body;
            Assert.Contains("\"ArrivalTime\":\"\\/Date(", body);
            var row = ((JArray)JObject.Parse(body)["rows"]).Single();
            Assert.Equal("t" + tag, (string)row["TransNo"]);
            Assert.Equal(JTokenType.Null, row["AddBy"]["Group"]["AddBy"].Type);
        }

        [Fact]
        public void ABillThatIsNoJsonRecordAnswersTheFailureWithItsReason()
        {
            Assert.StartsWith("新建失败！", (string)Post("/Product/SaveStorageOutAndIn", Form("{", "[]")).Json("msg"));
        }

        [Fact]
        public void ATransferOfAnOutBillSetsBothToPendingIsEditedWhilePendingAndASecondTransferOrAnUnknownBillIsRefused()
        {
            var tag = Tag();
            var storage = Storage("s" + tag);
            Assert.Equal("新建成功！", (string)Post("/Product/SaveStorageOutAndIn", Form(new JObject { ["BillNo"] = tag, ["Type"] = "出库", ["StorageId"] = storage, ["Direction"] = 1 }.ToString(), "[]")).Json("msg"));
            var bill = Convert.ToInt64(Sql("SELECT Id FROM StorageOutAndInBill WHERE BillNo = @p0", tag));
            var trans = new JObject { ["TransCompany"] = "c" + tag, ["TransNo"] = "t" + tag, ["OutNum"] = tag, ["TransMoney"] = 7, ["InNum"] = 0 };

            Assert.Equal("添加成功！", (string)Post("/Product/SaveStorageTrans", Form(trans.ToString(), "[]")).Json("msg"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM StorageOutAndInBill WHERE Id = @p0", bill)));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM StorageTrans WHERE TransNo = @p0 AND OutStorageId = @p1", "t" + tag, bill)));

            var id = Convert.ToInt64(Sql("SELECT StorageTransId FROM StorageTrans WHERE TransNo = @p0", "t" + tag));
            var edit = new JObject { ["ID"] = id, ["TransCompany"] = "d" + tag, ["TransNo"] = "t" + tag, ["TransMoney"] = 9, ["InNum"] = 0 };
            Assert.Equal("更新成功！", (string)Post("/Product/UpdateStorageTrans", Form(edit.ToString())).Json("msg"));
            Assert.Equal("d" + tag, Sql("SELECT TransCompany FROM StorageTrans WHERE StorageTransId = @p0", id));
            Sql("UPDATE StorageTrans SET State = 0 WHERE StorageTransId = @p0", id);
            Assert.Equal("当前单据状态不准确！", (string)Post("/Product/UpdateStorageTrans", Form(edit.ToString())).Json("msg"));

            Assert.Equal("调用于存储的运输单据需要确认！", (string)Post("/Product/SaveStorageTrans", Form(trans.ToString(), "[]")).Json("msg"));
            trans["OutNum"] = "-1";
            Assert.Equal("添加失败，请先填写运输单来源的出库单号！", (string)Post("/Product/SaveStorageTrans", Form(trans.ToString(), "[]")).Json("msg"));
        }

        [Fact]
        public void AStockCountReplacesTheBatchsLedgerQuantityAndACountOffTheLedgerIsRefused()
        {
            var tag = Tag();
            Sql("INSERT INTO StorageTotal (ProductId, StorageId, Inventory, CostMony, ProductNo, GroupCode, CheckState, OutId, IsDeleted, InRecycleBin) VALUES (0, 0, 5, 0, @p0, @p1, 0, 0, 1, 0)", tag, "g" + tag);
            var count = new JObject { ["InventoryNo"] = "i" + tag, ["ProductNo"] = tag, ["ByGroup"] = "g" + tag, ["AccountNumber"] = 5, ["RealNumber"] = 4, ["Differences"] = 1, ["Quantity"] = 5 };

            Assert.Equal("创建盘点计划单成功！", (string)Post("/Product/CreateStorageInventory", Form(count.ToString()) + "&checkType=1").Json("msg"));
            Assert.Equal(4m, Convert.ToDecimal(Sql("SELECT Inventory FROM StorageTotal WHERE ProductNo = @p0", tag)));
            Assert.False(Convert.ToBoolean(Sql("SELECT IsDeleted FROM StorageTotal WHERE ProductNo = @p0", tag)));
            Assert.Contains("\"total\":1,", List("/Product/GetStorageInventoryList", "InventoryNo=i" + tag));
            Assert.Contains("\"total\":1,", List("/Product/GetStorageTotalList", "GroupCode=g" + tag));

            Assert.Equal("必须保证盘点的记录与库存一致！", (string)Post("/Product/CreateStorageInventory", Form(count.ToString()) + "&checkType=1").Json("msg"));
        }

        [Fact]
        public void AStockCountPlanIsMadeAndCancelledAndAnUnknownPlanIsNotCancelled()
        {
            var tag = Tag();
            Sql("INSERT INTO StorageTotal (ProductId, StorageId, Inventory, CostMony, ProductNo, GroupCode, CheckState, OutId, IsDeleted, InRecycleBin) VALUES (0, 0, 5, 0, @p0, @p1, 0, 0, 1, 0)", tag, "g" + tag);
            var plan = new JObject { ["InventoryNo"] = "i" + tag, ["ProductNo"] = tag, ["ByGroup"] = "g" + tag, ["AccountNumber"] = 5, ["RealNumber"] = 5 };

            Assert.Equal("创建盘点计划成功！", (string)Post("/Product/CreateStorageInventory", Form(plan.ToString()) + "&checkType=2").Json("msg"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM StorageInventory WHERE InventoryNo = @p0 AND CheckState = 9", "i" + tag));
            Sql("UPDATE StorageTotal SET IsDeleted = 0 WHERE ProductNo = @p0", tag);

            Assert.Equal("删除盘点计划成功！", (string)Post("/Product/DeleteStoraeInventoryPlan", "record=" + id).Json("msg"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM StorageInventory WHERE Id = @p0", id)));
            Assert.True(Convert.ToBoolean(Sql("SELECT IsDeleted FROM StorageTotal WHERE ProductNo = @p0", tag)));
            Assert.StartsWith("删除盘点计划失败！", (string)Post("/Product/DeleteStoraeInventoryPlan", "record=-1").Json("msg"));
        }

        [Fact]
        public void ProductsAreAddedUnderTheirDictionaryNameListedByNameAndSpecAndAProductInAContractIsNotDeleted()
        {
            var tag = Tag();
            var name = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, IsSystem, InRecycleBin) VALUES (0, @p0, 0, 1, 0, 0, 0); SELECT LAST_INSERT_ID();", "n" + tag));
            foreach (var spec in new[] { tag + "1", tag + "2" })
            {
                var product = new JObject { ["Name"] = name, ["Code"] = spec, ["Units"] = 1, ["Price"] = 9.5, ["Standard"] = spec, ["LowerLimit"] = 1, ["TopLimit"] = 9, ["Category"] = 0 };
                Assert.Equal("添加成功！", (string)Post("/Product/CreateNewProduct", Form(product.ToString())).Json("msg"));
            }
            Assert.Equal("n" + tag, Sql("SELECT Name FROM Product WHERE No = @p0", tag + "1"));
            Assert.Contains("\"total\":2,", List("/Product/GetProductList", "Name=n" + tag));
            Assert.Contains("\"total\":1,", List("/Product/GetProductList", "Standard=" + tag + "2"));

            var used = Convert.ToInt64(Sql("SELECT Id FROM Product WHERE No = @p0", tag + "1"));
            Sql("INSERT INTO ContractDetails (Product, InRecycleBin) VALUES (@p0, 0)", used);
            Assert.Equal("n" + tag + "已经被使用，删除失败", (string)Post("/Product/DeleteProduct", "record=" + used).Json("msg"));
            Sql("DELETE FROM ContractDetails WHERE Product = @p0", used);
            Assert.Equal("n" + tag + "删除成功", (string)Post("/Product/DeleteProduct", "record=" + used).Json("msg"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Product WHERE Id = @p0", used)));
        }
    }
}
