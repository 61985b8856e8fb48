using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The product and stock jobs (ProductController, StorageController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ProductTests : SignedInTest
    {
        public ProductTests(SiteFixture site)
            : base(site)
        {
        }

        [Fact]
        public void AStorageIsAddedWithItsSpacesListedAndANumberTakenTwiceIsRefused()
        {
            var no = Guid.NewGuid().ToString("N").Substring(0, 12);
            var add = Post("/Product/ProductStorageAdd", "No=" + no + "&Name=" + no + "&Size=big&spacelist[0].No=A1&spacelist[0].Name=left&spacelist[1].No=A2&spacelist[1].Name=right");
            Assert.True((bool)add.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", no));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM StorageSpace WHERE StorageId = @p0", id)));

            var again = Post("/Product/ProductStorageAdd", "No=" + no + "&Name=other");
            Assert.False((bool)again.Json("Result"));
            Assert.Equal("存在重复编号，请重新设置", (string)again.Json("Message"));

            Assert.Contains(Get("/Product/GetStorageList", "").Json("Data")["rows"], r => (string)r["No"] == no && (string)r["Size"] == "big");
            Assert.Equal(new[] { "A1", "A2" }, Get("/Product/GetStorageSpaceList", "storageId=" + id).Json("Data")["rows"].Select(r => (string)r["No"]).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void TheStorageLibrarySavesAStorageForTheMemberAndDeletesIntoTheRecycleBin()
        {
            var no = Guid.NewGuid().ToString("N").Substring(0, 12);
            var save = Post("/Storage/Save", "No=" + no + "&Name=" + no);
            Assert.True((bool)save.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", no));
            Assert.Equal(id, (long)save.Json("Data")["Id"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT AddBy FROM Storage WHERE Id = @p0", id)));

            Assert.True((bool)Post("/Storage/Del", "id=" + id).Json("Result"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Storage WHERE Id = @p0", id)));
            Assert.Equal("404", (string)Post("/Storage/Del", "id=-1").Json("Code"));

            var spaced = (long)Post("/Storage/Save", "No=" + no + "-s&Name=" + no + "&Spaces[0].No=E1&Spaces[1].No=E2").Json("Data")["Id"];
            Assert.Equal("E1,E2", Sql("SELECT GROUP_CONCAT(No ORDER BY Id) FROM StorageSpace WHERE StorageId = @p0", spaced));
        }

        [Fact]
        public void UpdatingAStorageDropsTheSpacesLeftOutAndANumberOfAnotherStorageIsRefused()
        {
            var no = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/ProductStorageAdd", "No=" + no + "&Name=" + no + "&spacelist[0].No=B1&spacelist[1].No=B2");
            Post("/Storage/Save", "No=" + no + "-2&Name=other");
            var other = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", no + "-2"));

            var taken = Post("/Product/ProductStorageUpdate", "id=" + other + "&Id=" + other + "&No=" + no + "&Name=other");
            Assert.Equal("存在重复编号，请重新设置", (string)taken.Json("Message"));

            var update = Post("/Product/ProductStorageUpdate", "id=" + other + "&Id=" + other + "&No=" + no + "-2&Name=renamed&spacelist[0].Id=0&spacelist[0].No=C1");
            Assert.True((bool)update.Json("Result"));
            Assert.Equal("renamed", Sql("SELECT Name FROM Storage WHERE Id = @p0", other));
            Assert.Equal("C1", Sql("SELECT No FROM StorageSpace WHERE StorageId = @p0", other));
        }

        [Fact]
        public void TheStorageLibraryKeepsThePostedSpacesOfAStoredStorage()
        {
            var no = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/ProductStorageAdd", "No=" + no + "&Name=" + no + "&spacelist[0].No=D1&spacelist[1].No=D2");
            var id = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", no));
            var kept = Convert.ToInt64(Sql("SELECT MIN(Id) FROM StorageSpace WHERE StorageId = @p0", id));
            Assert.True((bool)Post("/Storage/Save", "Id=" + id + "&No=" + no + "&Name=" + no + "&Spaces[0].Id=" + kept + "&Spaces[0].No=D9").Json("Result"));
            Assert.Equal("D9", Sql("SELECT GROUP_CONCAT(No) FROM StorageSpace WHERE StorageId = @p0", id));
        }

        [Fact]
        public void ABillDeletedByIdAndACategoryMovedUnderAnotherAreStored()
        {
            var bill = Convert.ToInt64(Sql("INSERT INTO ReceiptsBill (IsDelete, BillState, InRecycleBin) VALUES (0, 0, 0); SELECT LAST_INSERT_ID();"));
            Assert.Equal("删除成功", (string)Post("/Product/ReceiptsDelById", "id=" + bill).Json("Message"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM ReceiptsBill WHERE Id = @p0", bill)));

            var moved = Convert.ToInt64(Sql("INSERT INTO Category (Name, InRecycleBin) VALUES ('m', 0); SELECT LAST_INSERT_ID();"));
            var target = Convert.ToInt64(Sql("INSERT INTO Category (Name, InRecycleBin) VALUES ('t', 0); SELECT LAST_INSERT_ID();"));
            Post("/Product/Dbable", "Id=" + moved + "&Name=m&targetId=" + target);
            Assert.Equal(target, Convert.ToInt64(Sql("SELECT ParentId FROM Category WHERE Id = @p0", moved)));
        }

        [Fact]
        public void DeletingAStorageFlagsItAndTakesItOffTheList()
        {
            var no = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + no + "&Name=" + no);
            var id = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", no));

            Assert.True((bool)Post("/Product/ProductStorageDel", "id=" + id + "&Id=" + id + "&No=" + no).Json("Result"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Storage WHERE Id = @p0", id)));
            Assert.DoesNotContain(Get("/Product/GetStorageList", "").Json("Data")["rows"], r => (string)r["No"] == no);
        }

        [Fact]
        public void BrandsAreAddedAndListedByKeyAndCategoryNewestFirst()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.True((bool)Post("/Product/BrandAdd", "Name=" + tag + "-a&CategoryIds=7").Json("Result"));
            Assert.True((bool)Post("/Product/BrandAdd", "Name=" + tag + "-b&CategoryIds=8").Json("Result"));

            var all = Get("/Product/Brand", "key=" + tag).Json("Data")["Source"];
            Assert.Equal(new[] { tag + "-b", tag + "-a" }, all.Select(b => (string)b["Name"]).ToArray());
            var inCategory = Get("/Product/Brand", "key=" + tag + "&categoryid=8").Json("Data")["Source"];
            Assert.Equal(tag + "-b", (string)inCategory.Single()["Name"]);
        }

        [Fact]
        public void GradePricesOfAProductAreAddedListedAndDeleted()
        {
            var product = Convert.ToInt64(Sql("INSERT INTO Product (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", Guid.NewGuid().ToString("N")));
            Assert.True((bool)Post("/Product/SpecialpriceAdd", "ProductId=" + product + "&Type=1&PriceName=gold&Value=80").Json("Result"));
            Assert.True((bool)Post("/Product/SpecialpriceAdd", "ProductId=" + product + "&Type=1&PriceName=silver&Value=90").Json("Result"));
            Post("/Product/SpecialpriceAdd", "ProductId=" + product + "&Type=0&PriceName=special&Value=70");

            var grades = Get("/Product/getGradePricelist", "productId=" + product).Json("Data");
            Assert.Equal(new[] { "gold:80", "silver:90" }, grades.Select(g => (string)g["priceName"] + ":" + (decimal)g["value"]).OrderBy(g => g).ToArray());

            var gold = Convert.ToInt64(Sql("SELECT Id FROM SpecialPrice WHERE ProductId = @p0 AND PriceName = 'gold'", product));
            Assert.True((bool)Post("/Product/SpecialpriceDel", "id=" + gold + "&Id=" + gold + "&ProductId=" + product + "&Type=1").Json("Result"));
            Assert.Equal(new[] { "silver" }, Get("/Product/getGradePricelist", "productId=" + product).Json("Data").Select(g => (string)g["priceName"]).ToArray());

            Post("/Product/SpecialpriceAdd", "ProductId=" + product + "&Type=0&CustomerId=5&PriceName=own&Value=60");
            Assert.Equal(new[] { "own" }, Get("/Product/getSpecialGradePricelist", "productId=" + product + "&customerId=5").Json("Data").Select(g => (string)g["priceName"]).ToArray());
        }
        // A storage edit, state change or delete posts a few fields of the stored storage, the rest stay
        [Fact]
        public void AStorageEditStateChangeOrDeleteKeepsTheFieldsNotPosted()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 16);
            var id = Convert.ToInt64(Sql("INSERT INTO Storage (No, Name, Remark, IsOpen, AddBy, AddTime, InRecycleBin) VALUES (@p0, @p0, 'r', 1, (SELECT Id FROM `User` WHERE UserName = 'admin'), NOW(), 0); SELECT LAST_INSERT_ID()", tag));
            Assert.True((bool)Post("/Product/ProductStorageUpdate", "Id=" + id + "&id=" + id + "&No=" + tag + "&Name=n").Json("Result"));
            Assert.True((bool)Post("/Product/ProductStorageUpdateState", "Id=" + id + "&id=" + id + "&state=0").Json("Result"));
            Assert.True((bool)Post("/Product/ProductStorageUpdate", "Id=" + id + "&id=" + id + "&No=" + tag + "&Remark=s").Json("Result"));
            Assert.True((bool)Post("/Product/ProductStorageDel", "Id=" + id + "&id=" + id).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Storage WHERE Id = @p0 AND Name = 'n' AND Remark = 's' AND IsOpen = 0 AND InRecycleBin = 1 AND AddBy = (SELECT Id FROM `User` WHERE UserName = 'admin') AND AddTime IS NOT NULL", id)));
        }

        private static decimal Stock(long storage, long product)
        {
            return Convert.ToDecimal(Sql("SELECT COALESCE(SUM(Inventory), 0) FROM StorageTotal WHERE StorageId = @p0 AND ProductId = @p1", storage, product));
        }

        [Fact]
        public void StockTotalsMoveWithOpeningStockAndPurchasePutInBills()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + tag + "&Name=" + tag);
            var storage = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag));
            long p1 = 900000 + storage * 2, p2 = p1 + 1;

            var opening = Post("/Product/ProductStorageInitAdd", "StorageId=" + storage + "&ActionTime=2026-01-05&list[0].ProductId=" + p1 + "&list[0].Number=10&list[1].ProductId=" + p2 + "&list[1].Number=4");
            Assert.True((bool)opening.Json("Result"));
            Assert.Equal(new[] { 10m, 4m }, new[] { Stock(storage, p1), Stock(storage, p2) });
            var openingBill = Convert.ToInt64(Sql("SELECT Id FROM StorageOutAndInBill WHERE StorageId = @p0 AND Type = '期初库存'", storage));
            Assert.StartsWith("KCKJ", (string)Sql("SELECT BillNo FROM StorageOutAndInBill WHERE Id = @p0", openingBill));

            Assert.True((bool)Post("/Product/PurchasePutStorageAdd", "StorageId=" + storage + "&ActionTime=2026-01-06&list[0].ProductId=" + p1 + "&list[0].Number=5").Json("Result"));
            Assert.Equal(15m, Stock(storage, p1));
            var putIn = Convert.ToInt64(Sql("SELECT Id FROM StorageOutAndInBill WHERE StorageId = @p0 AND Type = '采购入库'", storage));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT ActionBy FROM StorageOutAndInBill WHERE Id = @p0", putIn)));

            Assert.True((bool)Post("/Product/PurchasePutStorageUpdate", "Id=" + putIn + "&StorageId=" + storage + "&ActionTime=2026-01-06&list[0].ProductId=" + p2 + "&list[0].Number=3").Json("Result"));
            Assert.Equal("请选择产品", (string)Post("/Product/PurchasePutStorageUpdate", "Id=" + putIn + "&StorageId=" + storage + "&ActionTime=2026-01-06").Json("Message"));
            Assert.Equal(new[] { 10m, 7m }, new[] { Stock(storage, p1), Stock(storage, p2) });

            Assert.Equal("删除成功", (string)Post("/Product/ProductStorageInitDel", "id=" + openingBill).Json("Message"));
            Assert.Equal(new[] { 0m, 3m }, new[] { Stock(storage, p1), Stock(storage, p2) });
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM StorageOutAndInBill WHERE Id = @p0", openingBill)));
        }

        [Fact]
        public void StockBillsRefuseAMissingStorageDateOrLinesAndAnUnknownBill()
        {
            Assert.Equal("请选择入库仓库", (string)Post("/Product/ProductStorageInitAdd", "StorageId=0&ActionTime=2026-01-05").Json("Message"));
            Assert.Equal("请填入库日期", (string)Post("/Product/ProductStorageInitAdd", "StorageId=1").Json("Message"));
            Assert.Equal("请填入库日期", (string)Post("/Product/PurchasePutStorageAdd", "StorageId=1").Json("Message"));
            Assert.Equal("你没有相关操作权限", (string)Post("/Product/ProductStorageInitDel", "id=-1").Json("Message"));
            Assert.Equal("你没有相关操作权限", (string)Post("/Product/PurchasePutStorageUpdate", "Id=-1&StorageId=1&ActionTime=2026-01-06").Json("Message"));
        }
        [Fact]
        public void AProductWithTwoSpecialPricesOfOneSpecIsRefusedAndADeletedProductGoesToTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            var twice = Post("/Product/ProductAdd", "Name=" + tag + "&specialList[0].Spec=3&specialList[0].Value=1&specialList[1].Spec=3&specialList[1].Value=2");
            Assert.False((bool)twice.Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Product WHERE Name = @p0", tag)));

            Assert.True((bool)Post("/Product/ProductAdd", "Name=" + tag + "&specialList[0].Spec=3&specialList[0].Value=1").Json("Result"));
            var product = Convert.ToInt64(Sql("SELECT Id FROM Product WHERE Name = @p0", tag));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT Type FROM SpecialPrice WHERE ProductId = @p0", product)));
            var special = Convert.ToInt64(Sql("SELECT Id FROM SpecialPrice WHERE ProductId = @p0", product));
            Assert.True((bool)Post("/Product/ProductUpdate", "id=" + product + "&Id=" + product + "&Name=" + tag + "&specialList[0].Id=" + special + "&specialList[0].Spec=3&specialList[0].Value=1").Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SpecialPrice WHERE Id = @p0", special)));

            Assert.True((bool)Post("/Product/ProductDel", "id=" + product + "&Id=" + product + "&Name=" + tag).Json("Result"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Product WHERE Id = @p0", product)));
        }
        [Fact]
        public void AProductsStockIsShownPerStorageAndSpace()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/ProductStorageAdd", "No=" + tag + "&Name=" + tag + "&MultipleSpace=true&spacelist[0].No=S1&spacelist[0].Name=" + tag);
            var storage = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag));
            var space = Convert.ToInt64(Sql("SELECT Id FROM StorageSpace WHERE StorageId = @p0", storage));
            var product = 700000 + storage;
            Post("/Product/ProductStorageInitAdd", "StorageId=" + storage + "&ActionTime=2026-01-05&list[0].ProductId=" + product + "&list[0].SpaceId=" + space + "&list[0].Number=6");

            var view = Get("/Product/GetProductStorageView", "productId=" + product).Json("Data").Single(s => (long)s["Id"] == storage);
            Assert.Equal(6, (int)view["Numder"]);
            Assert.Equal(6, (int)view["SpaceLists"].Single()["Numder"]);
        }

        // A purchase enquiry with its lines becomes a purchase order whose payment is booked
        [Fact]
        public void APurchaseEnquiryWithTwoLinesBecomesAnOrderWhosePaymentIsBooked()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var add = Post("/Product/PurchaseEnquiryAdd", "SupplyName=" + tag + "&EnquiryBatch=B1&EnquiryTime=2026-01-05&poductList[0].productName=bolt&poductList[0].number=4&poductList[1].productName=nut&poductList[1].number=6");
            var enquiry = Convert.ToInt64((string)add.Json("Message"));
            Assert.Equal(new[] { "bolt:4", "nut:6" }, Get("/Product/GetPurchaseDetail", "id=" + enquiry).Json("Data").Select(d => (string)d["productName"] + ":" + (int)(decimal)d["number"]).OrderBy(d => d).ToArray());
            Assert.Equal(enquiry, (long)Get("/Product/PurchaseEnquiryList", "keyword=" + tag).Json("Data")["Source"].Single()["Id"]);

            Post("/Product/saveToPurchaseProduct", "md=" + enquiry);
            var order = Convert.ToInt64(Sql("SELECT Id FROM PurchaseOrder WHERE SupplyName = @p0", tag));
            Assert.StartsWith("po" + DateTime.Now.ToString("yyyyMMdd"), (string)Get("/Product/GetPurchaseOrderById", "id=" + order).Json("Data")["BillNo"]);
            Assert.Equal(new[] { "bolt", "nut" }, new[] { Sql("SELECT MIN(ProductName) FROM PurchaseOrderProducts WHERE OrderId = @p0", order), Sql("SELECT MAX(ProductName) FROM PurchaseOrderProducts WHERE OrderId = @p0", order) });

            Sql("UPDATE PurchaseOrder SET Purchase_Money = 100 WHERE Id = @p0", order);
            Assert.Equal("操作成功", (string)Post("/Product/PurchaseOrderUpdateByMoney", "id=" + order + "&money=30&type=3").Json("Message"));
            Assert.Equal("30.00000 2", Sql("SELECT CONCAT(Purchase_PayMoney, ' ', Purchase_Status) FROM PurchaseOrder WHERE Id = @p0", order));
            Post("/Product/PurchaseOrderUpdateByMoney", "id=" + order + "&money=30&type=2");
            Assert.Equal("0.00000 0", Sql("SELECT CONCAT(Purchase_PayMoney, ' ', Purchase_Status) FROM PurchaseOrder WHERE Id = @p0", order));
        }

        [Fact]
        public void TheEnquiryListFiltersByThisMonthOrByADateRange()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/PurchaseEnquiryAdd", "SupplyName=" + tag + "-old&EnquiryTime=2025-01-05");
            Post("/Product/PurchaseEnquiryAdd", "SupplyName=" + tag + "-now&EnquiryTime=" + DateTime.Now.ToString("yyyy-MM-dd"));
            Func<string, string[]> names = filter => Get("/Product/PurchaseEnquiryList", "keyword=" + tag + filter).Json("Data")["Source"].Select(e => (string)e["SupplyName"]).OrderBy(n => n).ToArray();

            Assert.Equal(new[] { tag + "-now", tag + "-old" }, names(""));
            Assert.Equal(new[] { tag + "-now" }, names("&dateTimes=0"));
            Assert.Equal(new[] { tag + "-old" }, names("&dateTimes=2&begindate=2025-01-01&enddate=2025-01-05"));
        }

        [Fact]
        public void AnOrdersPutInLinesCarryTheirPricesPerWarehouse()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var line = Convert.ToInt64(Sql("INSERT INTO StorageOutAndIn (FromNo, Type, ProductName, InRecycleBin) VALUES (@p0, '入库单', 'bolt', 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO StorageOutAndIn (FromNo, Type, ProductName, InRecycleBin) VALUES (@p0, '出库单', 'nut', 0)", tag);
            var north = Convert.ToInt64(Sql("INSERT INTO WarehouseManagement (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag + "-north"));
            var south = Convert.ToInt64(Sql("INSERT INTO WarehouseManagement (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag + "-south"));
            Sql("INSERT INTO StorageEntryPriceMap (StorageEntryId, WarehouseManagementId, Price, InRecycleBin) VALUES (@p0, @p1, 12, 0), (@p0, @p2, 15, 0)", line, north, south);

            var data = Get("/Product/GetPurchaseOrderByPutStorage", "id=" + tag).Json("Data").Single();
            Assert.Equal("bolt", (string)data["ProductName"]);
            var prices = JArray.Parse((string)data["Nu2452"]);
            Assert.Equal(new[] { tag + "-north:12", tag + "-south:15" }, prices.Select(p => (string)p["WarehouseManagement"] + ":" + (int)(decimal)p["Price"]).OrderBy(p => p).ToArray());
        }

        [Fact]
        public void BillNumbersOfOneKindCountUpWithinTheDay()
        {
            var kind = Guid.NewGuid().ToString("N");
            var day = "RK" + DateTime.Now.ToString("yyyyMMdd");
            Assert.Equal(day + "0001", (string)Get("/Product/GetModelTypeID", "name=RK&typeName=" + kind).Json("Message"));
            Assert.Equal(day + "0002", (string)Get("/Product/GetModelTypeID", "name=RK&typeName=" + kind).Json("Message"));
        }

        [Fact]
        public void APurchaseOrderPutInOrTiedToABudgetIsNotDeleted()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var order = Convert.ToInt64(Sql("INSERT INTO PurchaseOrder (SupplyName, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("采购订单已关联预算使用", (string)Post("/Product/PurchaseOrderDel", "id=" + order + "&Id=" + order + "&Purchase_State=1").Json("Message"));
            Assert.Equal("采购订单不能删除", (string)Post("/Product/PurchaseOrderDel", "id=" + order + "&Id=" + order + "&Purchase_State=3").Json("Message"));
            Assert.False(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM PurchaseOrder WHERE Id = @p0", order)));
            Assert.Equal("删除成功", (string)Post("/Product/PurchaseOrderDel", "id=" + order + "&Id=" + order + "&SupplyName=" + tag + "&Purchase_State=0").Json("Message"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM PurchaseOrder WHERE Id = @p0", order)));
        }

        [Fact]
        public void PurchasingIsRefusedToAMemberWithoutItsRightAndABatchWithoutOrders()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.Equal("你没有权限", (string)PostAs(SignInPlainUser(), "/Product/PurchaseEnquiryAdd", "SupplyName=" + tag).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM PurchaseEnquirys WHERE SupplyName = @p0", tag)));
            Assert.True((bool)PostAs(SignInPlainUser(5051002), "/Product/PurchaseEnquiryAdd", "SupplyName=" + tag).Json("Result"));
            Assert.Equal("您没有操作权限!", (string)PostAs(SignInPlainUser(5051002), "/Product/PurchaseOrderUpdateByMoney", "id=1&money=1&type=3").Json("Message"));
            Assert.Equal("参数错误", (string)Post("/Product/PurchaseOrderAllAdd", "").Json("Message"));
        }

        // Categories are added under a parent and listed with their children and the member's rights
        [Fact]
        public void CategoriesAreAddedUnderAParentAndListedWithTheirChildren()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Func<string, long> add = form => { Post("/Product/CategoryAdd", form); return Convert.ToInt64(Sql("SELECT MAX(Id) FROM Category WHERE Name = @p0", form.Split('&')[0].Substring(5))); };
            var top = add("Name=" + tag + "&ParentId=1&Sort=1");
            // A parent set by its id is read by the reference, and one set by the reference is stored as its id.
            var a = add("Name=" + tag + "-a&ParentId=" + top + "&Sort=2");
            var b = add("Name=" + tag + "-b&Parent.Id=" + top + "&Sort=1");
            var leaf = add("Name=" + tag + "-c&ParentId=" + a);
            Assert.Equal(top, Convert.ToInt64(Sql("SELECT ParentId FROM Category WHERE Id = @p0", b)));
            var list = Get("/Product/CategorySublist", "id=" + top).Json("Data");
            Assert.Equal(new[] { tag, tag + "-b", tag + "-a" }, list["DataList"].Select(c => (string)c["Name"]).ToArray());
            Assert.True((bool)list["DataAuth"]);
            Assert.Equal(new[] { a, b, leaf }, Get("/Product/GetSubIds", "categoryId=" + top).Json("Data").Select(id => (long)id).OrderBy(id => id).ToArray());
            Assert.True(Sql("SELECT ParentId FROM Category WHERE Id = @p0", top) is DBNull);
        }

        [Fact]
        public void ACategoryIsRefusedToAMemberWithoutTheRightToAddOne()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("权限不允许，请确退后再试", (string)PostAs(SignInPlainUser(), "/Product/CategoryAdd", "Name=" + tag).Json("Message"));
            Assert.True((bool)PostAs(SignInPlainUser(5030002), "/Product/CategoryAdd", "Name=" + tag).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Category WHERE Name = @p0", tag)));
        }
        // A stock-taking with three counted lines of two products keeps the totals the code computes
        [Fact]
        public void AStockTakingIsSavedWithItsTotalsAndLinesAndAnEmptyOneIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var add = Post("/Product/ProductStorageAddInventory", "InventoryName=" + tag + "&ActionBy=1"
                + "&inlist[0].ProductId=71&inlist[0].AccountNumber=10&inlist[0].RealNumber=8&inlist[0].Differences=-2"
                + "&inlist[1].ProductId=72&inlist[1].AccountNumber=5&inlist[1].RealNumber=7&inlist[1].Differences=2"
                + "&inlist[2].ProductId=71&inlist[2].AccountNumber=0&inlist[2].RealNumber=1&inlist[2].Differences=1");
            Assert.True((bool)add.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM StorageCheck WHERE InventoryName = @p0", tag));
            Func<string, decimal> value = column => Convert.ToDecimal(Sql("SELECT " + column + " FROM StorageCheck WHERE Id = @p0", id));
            Assert.Equal(new[] { 2m, 15m, 16m, 1m, 3m, 2m, 11m }, new[] { "ProductNumber", "AccountNumber", "RealNumber", "Differences", "Profit", "Loss", "Flat" }.Select(value).ToArray());
            var no = (string)Sql("SELECT InventoryNo FROM StorageCheck WHERE Id = @p0", id);
            Assert.StartsWith("PD", no);
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM StorageInventory WHERE InventoryNo = @p0", no)));

            Assert.Equal("物品不能为空", (string)Post("/Product/ProductStorageAddInventory", "InventoryName=" + tag).Json("Message"));
            Assert.Equal("没有添加盘点的权限", (string)PostAs(SignInPlainUser(), "/Product/ProductStorageAddInventory", "inlist[0].ProductId=71").Json("Message"));
        }

        // A transfer's arrival books its received inbound lines into the target storage once
        [Fact]
        public void ATransfersArrivalBooksItsReceivedLinesIntoStockOnce()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + tag + "&Name=" + tag);
            var storage = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag));
            var bill = Convert.ToInt64(Sql("INSERT INTO StorageOutAndInBill (BillNo, StorageId, Direction, InRecycleBin) VALUES (@p0, @p1, 0, 0); SELECT LAST_INSERT_ID()", tag, storage));
            Func<long, int, int, object> line = (product, number, state) => Sql("INSERT INTO StorageOutAndIn (BillId, StorageId, ProductId, Number, State, Direction, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, @p4, 0, 0)", bill, storage, product, number, state);
            line(81, 4, 3); line(82, 6, 3); line(81, 9, 1);
            Func<object> transfer = () => Sql("INSERT INTO StorageTrans (TransNo, State, TransType, BillInId, InStorageId, InRecycleBin) VALUES (@p0, 1, 1, @p1, @p2, 0); SELECT LAST_INSERT_ID()", tag, bill, storage);
            var trans = Convert.ToInt64(transfer());

            Assert.True((bool)Post("/Product/ProductTransferArriva", "id=" + trans + "&arrivaltime=2026-02-03").Json("Result"));
            Assert.Equal(new[] { 4m, 6m }, new[] { Stock(storage, 81), Stock(storage, 82) });
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM StorageTrans WHERE StorageTransId = @p0", trans)));
            Assert.Equal(new DateTime(2026, 2, 3), Convert.ToDateTime(Sql("SELECT ArrivaTime FROM StorageTrans WHERE StorageTransId = @p0", trans)));

            Assert.Equal("该收货订单还未确认收货", (string)Post("/Product/ProductTransferArriva", "id=" + trans).Json("Message"));
            Assert.Equal(4m, Stock(storage, 81));
            var other = Convert.ToInt64(transfer());
            Assert.Equal("请输入正确的到达时间", (string)Post("/Product/ProductTransferArriva", "id=" + other + "&arrivaltime=soon").Json("Message"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT State FROM StorageTrans WHERE StorageTransId = @p0", other)));
            Assert.Equal("缺少必要参数", (string)Post("/Product/ProductTransferArriva", "id=0").Json("Message"));
            Assert.Equal("该收货订单不存在", (string)Post("/Product/ProductTransferArriva", "id=-1").Json("Message"));
            Assert.Equal("没有添加仓库调拨到达的权限", (string)PostAs(SignInPlainUser(), "/Product/ProductTransferArriva", "id=" + other).Json("Message"));
        }
        // A transfer registered as done moves the stock out of one storage into the other; an open one waits for its arrival
        [Fact]
        public void ATransferMovesStockBetweenStoragesAtOnceOrOnItsArrival()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + tag + "a&Name=" + tag);
            Post("/Storage/Save", "No=" + tag + "b&Name=" + tag);
            long a = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag + "a")), b = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag + "b"));
            long p1 = 700000 + a * 2, p2 = p1 + 1;
            Post("/Product/ProductStorageInitAdd", "StorageId=" + a + "&ActionTime=2026-01-05&list[0].ProductId=" + p1 + "&list[0].Number=10&list[1].ProductId=" + p2 + "&list[1].Number=5");
            // The transfer records its maker's department: a member of the plain member's role, in a department of its own.
            SignInPlainUser(5065000);
            var group = Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag);
            var user = Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, `Group`, AddTime, InRecycleBin) "
                + "SELECT @p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, Role, MasterRole, @p2, NOW(), 0 FROM `User` WHERE Id = @p1; SELECT LAST_INSERT_ID()", "grp" + tag, PlainUserId, group);
            Sql("INSERT INTO RoleUser (UserId, RoleId) SELECT Id, Role FROM `User` WHERE Id = @p0", user);
            var member = "Cookie: _MELVABEX_TK=" + _site.Installed.SignIn("grp" + tag, "pw")[1];
            var form = "OutStorageId=" + a + "&InStorageId=" + b + "&outlist[0].ProductId=" + p1 + "&outlist[0].Number=4&outlist[1].ProductId=" + p2 + "&outlist[1].Number=1"
                + "&inlist[0].ProductId=" + p1 + "&inlist[0].Number=4&inlist[1].ProductId=" + p2 + "&inlist[1].Number=1&Remark=";

            Assert.True((bool)PostAs(member, "/Product/ProductStorageTransAdd", form + tag + "&TransType=0").Json("Result"));
            Assert.Equal(new[] { 6m, 4m, 4m, 1m }, new[] { Stock(a, p1), Stock(a, p2), Stock(b, p1), Stock(b, p2) });
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM StorageTrans WHERE Remark = @p0", tag)));
            Assert.StartsWith("SK", (string)Sql("SELECT TransNo FROM StorageTrans WHERE Remark = @p0", tag));

            Assert.True((bool)PostAs(member, "/Product/ProductStorageTransAdd", form + tag + "-open&TransType=1").Json("Result"));
            Assert.Equal(new[] { 2m, 4m }, new[] { Stock(a, p1), Stock(b, p1) });
            var open = Convert.ToInt64(Sql("SELECT StorageTransId FROM StorageTrans WHERE Remark = @p0", tag + "-open"));
            Assert.True((bool)Post("/Product/ProductTransferArriva", "id=" + open).Json("Result"));
            Assert.Equal(new[] { 8m, 2m }, new[] { Stock(b, p1), Stock(b, p2) });

            Assert.Equal("出发仓库为必填项", (string)Post("/Product/ProductStorageTransAdd", "OutStorageId=0&InStorageId=" + b).Json("Message"));
            Assert.Equal("你没有相关操作权限", (string)PostAs(SignInPlainUser(), "/Product/ProductStorageTransAdd", form + tag + "-no").Json("Message"));
            Assert.Null(Sql("SELECT StorageTransId FROM StorageTrans WHERE Remark = @p0", tag + "-no"));
        }

        // A category is shown with the brands filed under it; an unknown id shows nothing
        [Fact]
        public void TheSeededAdministratorsTransferRecordsHisDepartment()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + tag + "a&Name=" + tag);
            Post("/Storage/Save", "No=" + tag + "b&Name=" + tag);
            long a = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag + "a")), b = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag + "b"));
            Post("/Product/ProductStorageInitAdd", "StorageId=" + a + "&ActionTime=2026-01-05&list[0].ProductId=" + (700000 + a * 2) + "&list[0].Number=10");
            var form = "OutStorageId=" + a + "&InStorageId=" + b + "&outlist[0].ProductId=" + (700000 + a * 2) + "&outlist[0].Number=4&inlist[0].ProductId=" + (700000 + a * 2) + "&inlist[0].Number=4&TransType=0&Remark=" + tag;
            Assert.True((bool)Post("/Product/ProductStorageTransAdd", form).Json("Result"));
            Assert.Equal(Sql("SELECT `Group` FROM `User` WHERE UserName = 'admin'"), Sql("SELECT ActionGroupId FROM StorageTrans WHERE Remark = @p0", tag));
        }

        [Fact]
        public void ACategoryIsShownWithItsBrandsAndAnUnknownIdShowsNothing()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/CategoryAdd", "Name=" + tag + "&ParentId=1&Sort=1");
            var id = Convert.ToInt64(Sql("SELECT MAX(Id) FROM Category WHERE Name = @p0", tag));
            Post("/Product/BrandAdd", "Name=" + tag + "-a&CategoryIds=" + id);
            Post("/Product/BrandAdd", "Name=" + tag + "-b&CategoryIds=0," + id);
            var brands = ((string)Sql("SELECT GROUP_CONCAT(Id ORDER BY Id) FROM Brand WHERE Name LIKE @p0", tag + "-%")).Split(',');

            var shown = Get("/Product/Category", "id=" + id).Json("Data").Single();
            Assert.Equal(tag, (string)shown["Name"]);
            Assert.Equal(brands, ((string)shown["BrandIds"]).Split(',').OrderBy(b => long.Parse(b)).ToArray());
            Assert.Equal(new[] { tag + "-a", tag + "-b" }, ((string)shown["BrandNames"]).Split(',').OrderBy(n => n).ToArray());
            Assert.Empty(Get("/Product/Category", "id=999999999999").Json("Data"));

            Assert.Equal(tag, (string)Get("/Product/GetCategory", "id=" + id).Json("Data")["Name"]);
            Assert.Equal("", (string)Get("/Product/GetCategory", "id=999999999999").Json("Data"));
        }

        // The customer special-price list to Excel: the first rows show the nth sale price of their product,
        // the later ones the customer's own price or else the grade's price in the grade's column
        [Fact]
        public void TheCustomerSpecialPriceListGoesToExcelWithTheCustomersOrTheGradesPrice()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var grade = Convert.ToInt64(Sql("INSERT INTO MemberGrade (Name, Sort, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "g"));
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId) VALUES (@p0, 0, 0, 10107); SELECT LAST_INSERT_ID()", tag));
            Func<string, decimal, decimal, decimal?, long> product = (n, general, gradePrice, own) =>
            {
                var id = Convert.ToInt64(Sql("INSERT INTO Product (Name, No, GeneralCustomerPrice, CurrentStockNum, CostPrice, CostMoney, Weight, HighestStockNum, LowestStockNum, InRecycleBin) VALUES (@p0, @p0, @p1, 0, 0, 0, 0, 0, 0, 0); SELECT LAST_INSERT_ID()", tag + n, general));
                Sql("INSERT INTO SpecialPrice (ProductId, Type, MemberGrade, Prints, Value, `to`, InRecycleBin) VALUES (@p0, 1, @p1, @p2, 1, 0, 0)", id, grade, gradePrice);
                if (own != null)
                    Sql("INSERT INTO SpecialPrice (ProductId, Type, CustomerId, Prints, Value, `to`, InRecycleBin) VALUES (@p0, 0, @p1, @p2, 1, 0, 0)", id, customer, own);
                return id;
            };
            product("a", 100, 90, 80);
            product("b", 50, 45, null);
            product("c", 40, 30, null);
            product("d", 20, 18, 15);
            product("e", 10, 9, null);

            var answer = _site.Installed.Request("GET", "/Product/GetCustomerPrintListExcel", "name=" + tag + "&gradeId=" + grade + "&customerId=" + customer, "", new[] { _session }, true);
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(Convert.FromBase64String(answer[3]))).GetSheetAt(0);
            Assert.Equal(tag + "g", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal("100.00000", sheet.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal(NPOI.SS.UserModel.CellType.Blank, sheet.GetRow(3).GetCell(0).CellType);
            Assert.Equal(15d, sheet.GetRow(5).GetCell(0).NumericCellValue);
            Assert.Equal(9d, sheet.GetRow(6).GetCell(0).NumericCellValue);
            Assert.Equal(6, sheet.LastRowNum);

            Assert.Contains("gradeId with value-1 not found", Get("/Product/GetCustomerPrintListExcel", "name=" + tag + "&gradeId=-1&customerId=" + customer).Body);

            // Without a grade, the columns are the product's and a price row shows the customer's own price where he has one
            var plain = _site.Installed.Request("GET", "/Product/GetCustomerPrintListExcel", "name=" + tag + "&customerId=" + customer, "", new[] { _session }, true);
            var all = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(Convert.FromBase64String(plain[3]))).GetSheetAt(0);
            Assert.Equal(new object[] { 15d, tag + "e" }, new object[] { all.GetRow(5).GetCell(0).NumericCellValue, all.GetRow(6).GetCell(0).StringCellValue });
        }

        // Saving a stock bill applies the posted fields to the stored bill; what was not posted stays
        [Fact]
        public void SavingAStockBillKeepsTheFieldsNotPosted()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var id = Convert.ToInt64(Sql("INSERT INTO StorageOutAndInBill (BillNo, Type, Remark, StorageId, Direction, ActionTime, AddBy, AddTime, InRecycleBin) " +
                "VALUES (@p0, 'S', @p0, 0, 0, NOW(), (SELECT Id FROM `User` WHERE UserName = 'admin'), NOW(), 0); SELECT LAST_INSERT_ID()", tag));
            var json = "{\"Id\":" + id + ",\"Ex\":\"stock\",\"BillNo\":\"" + tag + "b\"}";
            Assert.True((bool)Post("/Product/SaveInWork", "id=" + id + "&jsondata=" + Uri.EscapeDataString(json)).Json("Success"));
            Assert.Equal(tag + "b|S|" + tag + "|admin", Sql("SELECT CONCAT(b.BillNo, '|', b.Type, '|', b.Remark, '|', u.UserName) FROM StorageOutAndInBill b JOIN `User` u ON u.Id = b.AddBy WHERE b.Id = @p0 AND b.AddTime IS NOT NULL", id));
        }

        // A stock bill saved as final books its waiting lines into the stock (put-in) or out of it (take-out), once
        [Fact]
        public void StockBillsSavedAsFinalBookTheirWaitingLinesInOrOutOnce()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Storage/Save", "No=" + tag + "&Name=" + tag);
            var storage = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag));
            long p1 = 900000 + storage * 2, p2 = p1 + 1;
            Func<int, long> bill = direction => Convert.ToInt64(Sql("INSERT INTO StorageOutAndInBill (BillNo, StorageId, Direction, ActionTime, InRecycleBin) VALUES (@p0, @p1, @p2, NOW(), 0); SELECT LAST_INSERT_ID()", tag, storage, direction));
            Action<long, long, int> line = (b, product, number) => Sql("INSERT INTO StorageOutAndIn (BillId, StorageId, ProductId, Number, State, Direction, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, 3, 0, 0)", b, storage, product, number);
            Func<string, string> json = extra => "jsondata=" + Uri.EscapeDataString("{\"BillNo\":\"" + tag + "\",\"StorageId\":" + storage + ",\"ActionTime\":\"2026-03-01\"" + extra + "}");

            var put = bill(0); line(put, p1, 10); line(put, p2, 4);
            Assert.True((bool)Post("/Product/SaveInWork", "id=" + put + "&" + json(",\"Ex\":\"stock\",\"Del\":\"T\"")).Json("Success"));
            Assert.Equal(0m, Stock(storage, p1));
            Assert.True((bool)Post("/Product/SaveInWork", "id=" + put + "&" + json(",\"Ex\":\"stock\"")).Json("Success"));
            Post("/Product/SaveInWork", "id=" + put + "&" + json(",\"Ex\":\"stock\""));
            Assert.Equal(new[] { 10m, 4m }, new[] { Stock(storage, p1), Stock(storage, p2) });

            var take = bill(1); line(take, p1, 3);
            Assert.True((bool)Post("/Product/SaveOutWork", "id=" + take + "&" + json(",\"Ex\":\"stock\"")).Json("Success"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT Direction FROM StorageOutAndInBill WHERE Id = @p0", take)));
            var later = bill(1); line(later, p2, 1);
            Assert.Contains("\"Success\":true", Post("/Product/OutStorage", "outbill_id=" + later).Body);
            Assert.Equal(new[] { 7m, 3m }, new[] { Stock(storage, p1), Stock(storage, p2) });
        }

        // A space's put-in bill (type R) is booked by a member with the storage update right, who records its lead
        // bill; without that right it is refused and nothing is saved
        [Fact]
        public void ASpacesPutInBillIsRefusedToAMemberWithoutTheStorageRight()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/ProductStorageAdd", "No=" + tag + "&Name=" + tag + "&spacelist[0].No=S1&spacelist[0].Name=" + tag);
            var storage = Convert.ToInt64(Sql("SELECT Id FROM Storage WHERE No = @p0", tag));
            var space = Convert.ToInt64(Sql("SELECT Id FROM StorageSpace WHERE StorageId = @p0", storage));
            var form = "jsondata=" + Uri.EscapeDataString("{\"BillNo\":\"" + tag + "\",\"StorageId\":" + storage + ",\"ActionTime\":\"2026-03-01\",\"Type\":\"R\",\"StorageSpace\":{\"Id\":" + space + "}}");

            var refused = PostAs(SignInPlainUser(), "/Product/SaveInWork", form);
            Assert.False((bool)refused.Json("Success"));
            Assert.StartsWith("入库单单号：" + tag + " DETAIL：", (string)refused.Json("Message"));
            Assert.Null(Sql("SELECT Id FROM StorageOutAndInBill WHERE BillNo = @p0", tag));

            Assert.True((bool)PostAs(SignInPlainUser(5061003), "/Product/SaveInWork", form).Json("Success"));
            Assert.Equal(tag, (string)Sql("SELECT LeadBillNo FROM StorageOutAndInBill WHERE BillNo = @p0", tag));
            Assert.Equal(space, Convert.ToInt64(Sql("SELECT StorageSpace FROM StorageOutAndInBill WHERE BillNo = @p0", tag)));
            // A space not asked for is answered with the record's spaces (a new record's: none).
            Assert.Equal("{\"s\":\"" + storage + "\",\"spaces\":[]}", PostAs(SignInPlainUser(5061003), "/Product/GetChangeStorageInfo", "s=" + storage).Body);
            Assert.Equal("{\"spaces\":[]}", PostAs(SignInPlainUser(), "/Product/GetChangeStorageInfo", "s=" + storage).Body);
        }

        // The product statistics are refused without their right; with it they reach the given SQL of another schema
        [Fact]
        public void ProductStatisticsAreRefusedToAMemberWithoutTheirRight()
        {
            var form = "state=0&show=true&bTime=2026-01-01&eTime=2026-01-31&starTime=2025-01-01&endTime=2025-01-31";
            var refused = PostAs(SignInPlainUser(), "/Product/ProductStat", form);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("Messages.NO_PERMISSION_TO_VIEW", (string)refused.Json("Message"));
            // The statistics read D_Clue, T_CLUE, T_CUSTOMER of another schema (README); MariaDB refuses them.
            Assert.Contains("系统错误", PostAs(SignInPlainUser(5080001), "/Product/ProductStat", form).Body);
        }
        // Enquiries made from their JSON are listed by keyword and state, as a page when asked, and by state alone
        [Fact]
        public void PurchaseEnquiriesAreListedByKeywordAndStateAndAsAPage()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var member = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Func<string, long> add = json => (long)Post("/Product/CreatePurchaseEnquirys", "askPrice=" + Uri.EscapeDataString("{\"SupplyName\":\"" + tag + "\"," + json + "}")).Json("Data")["Id"];
            var first = add("\"State\":1,\"Member\":{\"Id\":" + member + "}");
            var second = add("\"State\":2");
            Func<string, long[]> ids = query => Post("/Product/ListPurchaseEnquirys", "keyword=" + tag + query).Json("Data").Select(e => (long)e["Id"]).ToArray();

            Assert.Equal(new[] { second, first }, ids(""));
            Assert.Equal(new[] { first }, ids("&state=1"));
            Assert.Equal(tag, (string)Post("/Product/ListPurchaseEnquirys", "keyword=" + tag + "&state=1").Json("Data")[0]["Member"]["FullName"]);
            var page = Post("/Product/ListPurchaseEnquirys", "keyword=" + tag + "&auto_page=1&search_meta.PageSize=1").Json("Data");
            Assert.Equal(new[] { second }, page["Source"].Select(e => (long)e["Id"]).ToArray());
            Assert.Equal(new[] { first }, Post("/Product/ListPurchaseEnquirysByMaxPStatus", "keyword=" + tag + "&State=1").Json("Data").Select(e => (long)e["Id"]).ToArray());
        }

        // A state change goes to the whole batch of an entire order, else to the one enquiry; deleted ones go to the recycle bin
        [Fact]
        public void AnEnquirysStateGoesToItsBatchForAnEntireOrderAndDeletedOnesLeaveTheList()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Func<long> add = () => (long)Post("/Product/CreatePurchaseEnquirys", "askPrice=" + Uri.EscapeDataString("{\"SupplyName\":\"" + tag + "\",\"EnquiryBatch\":\"" + tag + "\",\"State\":0}")).Json("Data")["Id"];
            var a = add(); var b = add();
            Func<string> states = () => (string)Sql("SELECT GROUP_CONCAT(State ORDER BY Id) FROM PurchaseEnquirys WHERE SupplyName = @p0", tag);

            Assert.True((bool)Post("/Product/UpdatePurchaseEnquirys", "Id=" + a + "&EntireOrder=false&state=3").Json("Result"));
            Assert.Equal("3,0", states());
            Post("/Product/UpdatePurchaseEnquirys", "Id=" + b + "&EntireOrder=true&state=5");
            Assert.Equal("5,5", states());
            Assert.Equal("404", (string)Post("/Product/UpdatePurchaseEnquirys", "Id=-1&EntireOrder=false&state=1").Json("Code"));

            Assert.True((bool)Post("/Product/DeletePurchaseEnquirys", "deleteIds[0]=" + a + "&deleteIds[1]=" + b).Json("Result"));
            Assert.Empty(Post("/Product/ListPurchaseEnquirys", "keyword=" + tag).Json("Data"));
        }

        // An order made with its lines carries their total; the lines of orders are compared by product and price;
        // an enquiry combined ("I") becomes an order with its lines; an order's state is updated
        [Fact]
        public void PurchaseOrdersAreMadeWithTheirLinesComparedAndUpdated()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Func<string, long> order = lines => (long)Post("/Product/CreatePurchaseOrder", "resultJson=" + Uri.EscapeDataString("{\"SupplyName\":\"" + tag + "\"}") + "&product=" + Uri.EscapeDataString(lines)).Json("Data")["Id"];
            var o1 = order("[{\"ProductName\":\"bolt\",\"Money\":12},{\"ProductName\":\"nut\",\"Money\":3}]");
            var o2 = order("[{\"ProductName\":\"bolt\",\"Money\":10}]");
            Assert.Equal("15.00000", Sql("SELECT Purchase_Money FROM PurchaseOrder WHERE Id = @p0", o1).ToString());

            var lines = Post("/Product/GetPurchaseOrderProducts", "oids[0]=" + o1 + "&oids[1]=" + o2).Json("Data");
            Assert.Equal(new[] { "bolt:10", "bolt:12", "nut:3" }, lines.Select(l => (string)l["ProductName"] + ":" + (int)(decimal)l["Money"]).ToArray());
            Assert.Equal("参数错误", (string)Post("/Product/GetPurchaseOrderProducts", "").Json("Message"));

            Assert.True((bool)Post("/Product/UpdatePurchaseOrders", "Id=" + o2 + "&state=2").Json("Result"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT Purchase_State FROM PurchaseOrder WHERE Id = @p0", o2)));

            var enquiry = Convert.ToInt64(Post("/Product/PurchaseEnquiryAdd", "SupplyName=" + tag + "e&poductList[0].productName=washer&poductList[0].number=7&poductList[1].productName=pin&poductList[1].number=2").Json("Message"));
            var combined = Post("/Product/UpdatePuchaseEnquirysContainDetails", "Id=" + enquiry + "&SupplyName=" + tag + "e&EnquiryTag=" + tag + "&isCombine=I").Json("Data");
            Assert.Equal(tag, (string)combined["PurchaseOrderTag"]);
            Assert.Equal("pin,washer", (string)Sql("SELECT GROUP_CONCAT(ProductName ORDER BY ProductName) FROM PurchaseOrderProducts WHERE OrderId = @p0", (long)combined["Id"]));
        }

        // The enquiry list needs the enquiry module's right (the program's error otherwise), making one its add right
        [Fact]
        public void TheEnquiryListAndItsAddAreRefusedToAMemberWithoutTheirRights()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var refused = new Answer(_site.Installed.Request("POST", "/Product/ListPurchaseEnquirys", "", "keyword=" + tag, new[] { SignInPlainUser(5051002), "X-Requested-With: XMLHttpRequest" }, true));
            Assert.Equal("您没有权限执行此操作", (string)refused.Json("Message"));
            Assert.Equal("你没有权限", (string)PostAs(SignInPlainUser(5051000), "/Product/CreatePurchaseEnquirys", "askPrice=" + Uri.EscapeDataString("{\"SupplyName\":\"" + tag + "\"}")).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM PurchaseEnquirys WHERE SupplyName = @p0", tag)));
            Assert.False((bool)PostAs(SignInPlainUser(5051000), "/Product/AuthorityUserOper", "Oper=4").Json("Result"));
            Assert.True((bool)PostAs(SignInPlainUser(5051004), "/Product/AuthorityUserOper", "Oper=4").Json("Result"));
        }

        // The products of one kind (production parts or fittings) are listed whole with their kind's name
        [Fact]
        public void TheProductsOfOneKindAreListedWhole()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Sql("INSERT INTO Product (Name, Spec, ProdType, CurrentStockNum, CostPrice, CostMoney, Weight, GeneralCustomerPrice, HighestStockNum, LowestStockNum, InRecycleBin) VALUES (@p0, 'M6', 1, 0, 0, 0, 0, 0, 0, 0, 0), (@p1, 'M8', 1, 0, 0, 0, 0, 0, 0, 0, 0), (@p2, 'x', 0, 0, 0, 0, 0, 0, 0, 0, 0)", tag + "a", tag + "b", tag + "c");
            Assert.Equal(new[] { tag + "a:M6", tag + "b:M8" }, Post("/Product/ListProduct", "keyword=" + tag + "&type=Yes").Json("Data").Select(p => (string)p["Name"] + ":" + (string)p["Spec"]).ToArray());
            Assert.Equal(new[] { tag + "c" }, Post("/Product/ListProduct", "keyword=" + tag + "&type=No").Json("Data").Select(p => (string)p["Name"]).ToArray());
        }

        // An order saved with two lines carries their amounts; it is loaded with its lines and client, listed in the
        // grid with the member's add right, and its lines' numbers are shown; a saved order's lines are updated in place
        [Fact]
        public void AnOrderIsSavedWithItsLinesLoadedAndListedInTheGrid()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var client = Convert.ToInt64(Sql("INSERT INTO Customer (Name, IndustryBusiness, InRecycleBin) VALUES (@p0, 'steel', 0); SELECT LAST_INSERT_ID()", tag));
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0)", tag + "-c", client);
            var buyer = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0); SELECT LAST_INSERT_ID();", tag + "-b"));
            var items = Uri.EscapeDataString("[{\"ProductName\":\"bolt\",\"Number\":4,\"Price\":2.5},{\"ProductName\":\"nut\",\"Number\":10,\"Price\":0.3}]");
            var saved = Post("/Product/SavePO", "items=" + items + "&Client.Id=" + client + "&BuyerAccount.Id=" + buyer + "&ContractName=" + tag + "&TotalOrderAmount=100&DerateMonry=10&TaxMonry=5&State=3");
            var order = (long)saved.Json("Data")["Id"];
            Assert.Equal("bolt:10.00000,nut:3.00000", (string)Sql("SELECT GROUP_CONCAT(CONCAT(ProductName, ':', Money) ORDER BY ProductName) FROM PurchaseOrderProducts WHERE OrderId = @p0", order));
            Assert.Equal("审核通过", (string)Sql("SELECT Status FROM PurchaseOrder WHERE Id = @p0", order));

            var loaded = JObject.Parse(Get("/Product/GetPOById", "id=" + order).Body);
            Assert.Equal(tag, (string)loaded["client"]["KeyValue"]);
            Assert.Equal(0.1m, (decimal)loaded["DiscountRate"]);
            Assert.Equal(new[] { "bolt", "nut" }, loaded["PurchaseOrderItems"].Select(i => (string)i["ProductName"]).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { tag + "-c" }, Get("/Product/GetClientLinkManById", "clientId=" + client).Json("Data").Select(c => (string)c["Name"]).ToArray());
            Assert.Equal("steel", (string)Get("/Product/GetIndustryByClientId", "clientId=" + client).Json("Data")[0]["IndustryBusiness"]);
            Assert.Equal(new[] { "bolt:4", "nut:10" }, JArray.Parse(Get("/Product/POGetProductNumber", "orderId=" + order).Body).Select(l => (string)l["ProductName"] + ":" + (int)(decimal)l["Number"]).OrderBy(l => l).ToArray());

            var dispatch = Convert.ToInt64(Sql("INSERT INTO DispatchInfo (ProductCount, StorageRecordCount, InRecycleBin) VALUES (14, 4, 0); SELECT LAST_INSERT_ID()"));
            Sql("UPDATE PurchaseOrder SET DispatchInfo = @p0 WHERE Id = @p1", dispatch, order);
            var filter = Uri.EscapeDataString("{\"keyword\":\"" + tag + "\",\"condition\":{\"clientId\":0}}");
            var grid = Get("/Product/GridPOList", "filter=" + filter).Json("Data")["Grid"];
            Assert.Equal(order, (long)grid["Row"].Single()["Id"]);
            Assert.True((bool)grid["CanAdd"]);
            Assert.False((bool)_site.Installed.Get("/Product/GridPOList", "filter=" + filter, true, SignInPlainUser()).Json("Data")["Grid"]["CanAdd"]);

            var line = Convert.ToInt64(Sql("SELECT Id FROM PurchaseOrderProducts WHERE OrderId = @p0 AND ProductName = 'bolt'", order));
            Post("/Product/SavePO", "Id=" + order + "&items=" + Uri.EscapeDataString("[{\"Id\":" + line + ",\"ProductName\":\"bolt\",\"Number\":6,\"Price\":2.5}]") + "&Client.Id=" + client + "&BuyerAccount.Id=" + buyer + "&ContractName=" + tag + "&State=0");
            Assert.Equal("15.00000", Sql("SELECT Money FROM PurchaseOrderProducts WHERE Id = @p0", line).ToString());
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM PurchaseOrderProducts WHERE OrderId = @p0", order)));
        }

        // Only orders still in their first state (0) go to the recycle bin; the order page shows a new order's number
        [Fact]
        public void OnlyOrdersInTheirFirstStateAreDeletedAndANewOrderGetsItsNumber()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var first = Convert.ToInt64(Sql("INSERT INTO PurchaseOrder (SupplyName, State, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var audited = Convert.ToInt64(Sql("INSERT INTO PurchaseOrder (SupplyName, State, InRecycleBin) VALUES (@p0, 3, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("true", Post("/Product/DelPOList", "deleteIds[0]=" + first + "&deleteIds[1]=" + audited).Body);
            Assert.Equal("1,0", (string)Sql("SELECT GROUP_CONCAT(InRecycleBin ORDER BY Id) FROM PurchaseOrder WHERE SupplyName = @p0", tag));
            Assert.Contains("value=\"po" + DateTime.Now.ToString("yyyyMMdd"), Get("/Product/POAdd").Body);
            Assert.Contains("<p class=\"status\">" + tag + "</p>", Get("/Product/OrderDetail", "Status=" + tag).Body);
        }

        // A member's competitor prices are imported against the earlier ones of each product, listed newest first and updated by product and day
        [Fact]
        public void CompetitorPricesAreImportedAgainstTheEarlierOnesListedAndUpdated()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var product = Convert.ToInt64(Sql("INSERT INTO Product (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var member = SignInPlainUser();
            Func<decimal, string, Answer> import = (actual, day) => PostAs(member, "/Product/CompetitorPriceIn", "date=" + day + "&strJson=" + Uri.EscapeDataString("[{\"ProductName\":\"" + tag + "\",\"Name\":\"rival\",\"Money\":40,\"ActualMoney\":" + actual + "}]"));
            Assert.Equal(1, (int)import(30, "2026-01-04").Json("Data"));
            Assert.Equal("2," + tag, (string)import(-40, "2026-01-05").Json("Data"));
            Assert.Equal(1, (int)import(-20, "2026-01-05").Json("Data"));
            Assert.Equal("2," + tag, (string)import(-15, "2026-01-06").Json("Data"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CompetitorPrice WHERE ProductId = @p0 AND UserId = @p1", product, PlainUserId)));

            Assert.Equal(1, (int)PostAs(member, "/Product/CompetitorPriceUpdata", "prodname=" + tag + "&bay=45&act=-10&date=2026-01-05").Json("Data"));
            var list = PostAs(member, "/Product/CompetitorPrice", "pageIndex=1&len=30").Json("Data");
            Assert.Equal(2, (int)list["total"]);
            Assert.Equal(new[] { "45:-10", "40:30" }, list["Data"].Select(p => (decimal)p["Money"] + ":" + (decimal)p["ActualMoney"]).ToArray());
            Assert.Equal(2, (int)Get("/Product/Competitor", "pid=" + product).Json("Data"));
        }

        // A brand's products of a department, counted before those without suppliers are left out; an unknown department is refused
        [Fact]
        public void ABrandsProductsAreListedForADepartmentAndAnUnknownDepartmentIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var brand = Convert.ToInt64(Sql("INSERT INTO Brand (Name, CategoryIds, InRecycleBin) VALUES (@p0, '', 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO Product (Name, Brand, ProviderIds, InRecycleBin) VALUES ('a', @p0, '3', 0), ('b', @p0, '4,5', 0), ('c', @p0, NULL, 0), ('d', 'other', '6', 0)", tag);
            var dept = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Level, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var answer = Get("/Product/ProductListByBrand", "id=" + brand + "&pageIndex=1&len=10&cateids=&deptid=" + dept).Json("Data");
            Assert.Equal("3", (string)answer["back_args"][0]);
            Assert.Equal(new[] { "a:3", "b:4,5" }, answer["result"].Select(p => (string)p["name"] + ":" + (string)p["ProviderIds"]).ToArray());

            var refused = Get("/Product/ProductListByBrand", "id=" + brand + "&pageIndex=1&len=10&cateids=&deptid=-5");
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("主部门信息不存在.", (string)refused.Json("Message"));
        }

        // The brands filed under a category
        [Fact]
        public void TheBrandsOfACategoryAreListed()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var category = Convert.ToInt64(Sql("INSERT INTO Category (Name, Sort, Enabled, InRecycleBin) VALUES (@p0, 0, 1, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO Brand (Name, CategoryIds, InRecycleBin) VALUES (@p0, @p1, 0), (@p2, @p1, 1), (@p3, '', 0)", tag + "in", category + ",", tag + "gone", tag + "out");
            var brands = Get("/Product/Brands", "categoryIds=" + category).Json("Data")["result"].Select(b => (string)b["Name"]).Where(n => n.StartsWith(tag)).ToArray();
            Assert.Equal(new[] { tag + "in" }, brands);
        }

        // An issue on a contract line takes its number out of the inventory line's stock into its issued count and records the outbound movement
        [Fact]
        public void AnIssueTakesItsNumberOutOfTheInventoryLineAndRecordsTheMovement()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var line = Convert.ToInt64(Sql("INSERT INTO StorageInventory (ProductName, Stock, RealityOut, InRecycleBin) VALUES (@p0, 10, 2, 0); SELECT LAST_INSERT_ID();", tag));
            Post("/Product/UpdateStorageInventory", "storageInventory.StorageId=" + line + "&storageInventory.StorageName=" + tag + "&contractdetails.OutNum=3&contractdetails.BillId.BillId=77&contractdetails.Product.Id=5");
            Assert.Equal("7.00000/5.00000", (string)Sql("SELECT CONCAT(Stock, '/', RealityOut) FROM StorageInventory WHERE Id = @p0", line));
            Assert.Equal(line + "/77/5/3.00000/0.00000/0", (string)Sql("SELECT CONCAT(StorageId, '/', BillId, '/', ProductId, '/', OutNum, '/', InNum, '/', InOrOut) FROM StorageOutAndIn WHERE StorageName = @p0", tag));
            Assert.Contains("<h1>系统错误：</h1>", Post("/Product/UpdateStorageInventory", "storageInventory.StorageId=-1&contractdetails.OutNum=3&contractdetails.Product.Id=5").Body);
        }

        // A sales order's deposit is its pay percentage of what its paid or closed receipts' deposit and cooperation-fee payments leave unpaid
        [Fact]
        public void ASalesOrdersDepositIsItsPercentageOfWhatItsCountedPaymentsLeaveUnpaid()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var order = Convert.ToInt64(Sql("INSERT INTO SalesOrder (Name, TotalPrice, PayMoney, InRecycleBin) VALUES (@p0, 1000, 30, 0); SELECT LAST_INSERT_ID();", tag));
            Func<int, int, long> bill = (state, deleted) => Convert.ToInt64(Sql("INSERT INTO ReceiptsBill (No, SourceBillId, BillState, IsDelete, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, 0); SELECT LAST_INSERT_ID();", tag, order, state, deleted));
            long paid = bill(2, 0), closed = bill(3, 0), draft = bill(1, 0), deleted = bill(2, 1);
            Sql("INSERT INTO ReceiptsBillPay (ReceiptsBill, IsDelete, PaymentType, PaymentMoney, InRecycleBin) VALUES (@p0, 0, '订金', 200, 0), (@p0, 0, '运费', 50, 0), (@p0, 1, '订金', 70, 0), (@p1, 0, '合作费', 100, 0), (@p2, 0, '订金', 400, 0), (@p3, 0, '订金', 500, 0)", paid, closed, draft, deleted);
            Assert.Equal(210m, decimal.Parse(Post("/Product/CalculateSalesOrderDeposit", "Id=" + order + "&TotalPrice=1000&PayMoney=30").Body.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(300m, decimal.Parse(Post("/Product/CalculateSalesOrderDeposit", "Id=-1&TotalPrice=1000&PayMoney=30").Body.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
        }

        // A new model type takes the number after the highest one, written XH and the number in letters
        [Fact]
        public void ANewModelTypeTakesTheNextNumberWrittenInLetters()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Post("/Product/ExhibitionSave", "ModelName=" + tag);
            Post("/Product/ExhibitionSave", "ModelName=" + tag);
            var types = ((string)Sql("SELECT GROUP_CONCAT(CONCAT(TypeId, ':', TypeNo) ORDER BY Id) FROM ModelTypeID WHERE ModelName = @p0", tag)).Split(',');
            int first = int.Parse(types[0].Split(':')[0]);
            Assert.Equal(new[] { first + ":XH" + Letters(first), (first + 1) + ":XH" + Letters(first + 1) }, types);
        }

        private static string Letters(int n)
        {
            var text = "";
            for (; n > 0; n = (n - 1) / 26) text = (char)('A' + (n - 1) % 26) + text;
            return text;
        }
    }
}
