using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The sales and marketing jobs (MarketController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class MarketTests : SignedInTest
    {
        public MarketTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        private static string Tag()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void TheMarketDeskListsTheNewestCampaignsAndOnlyTheChosenCampaignsActivitiesAndFeedback()
        {
            var tag = Tag();
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            Insert("INSERT INTO MarketActivity (ActivityTheme, MarketingCampaignId, InRecycleBin) VALUES (@p0, @p1, 0), (@p2, @p1, 0), (@p3, @p1, 1)", tag + "-a", campaign, tag + "-b", tag + "-gone");
            Insert("INSERT INTO MarketActivity (ActivityTheme, MarketingCampaignId, InRecycleBin) VALUES (@p0, @p1, 0)", tag + "-other", campaign + 1000000);
            Insert("INSERT INTO MarketProbeFeedback (Title, MarketingCampaignId, InRecycleBin) VALUES (@p0, @p1, 0)", tag + "-f", campaign);

            var desk = Get("/Market/BelongToData", "top=5&campaignId=" + campaign);
            Assert.Equal(true, (bool)desk.Json("Result"));
            var data = desk.Json("Data");
            Assert.Equal(new[] { tag + "-b", tag + "-a" }, data["activity"].Select(a => (string)a["ActivityTheme"]).ToArray());
            Assert.Equal(new[] { tag + "-f" }, data["feedback"].Select(a => (string)a["Title"]).ToArray());
            Assert.Equal(tag, (string)data["campaign"][0]["CampaignTheme"]);

            var one = Get("/Market/GetCampaignById", "campaignId=" + campaign);
            Assert.Equal(tag, (string)one.Json("Data")["CampaignTheme"]);
            Assert.Equal("", (string)Get("/Market/GetCampaignById", "campaignId=-1").Json("Data"));
        }

        [Fact]
        public void ActivitiesAndProbeFeedbackAreAddedAndDeleted()
        {
            var tag = Tag();
            var added = Post("/Market/ActivityAdd", "ActivityTheme=" + tag);
            Assert.Equal(true, (bool)added.Json("Result"));
            Assert.Equal("操作成功", (string)added.Json("Message"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM MarketActivity WHERE ActivityTheme = @p0", tag));
            Assert.Equal(true, (bool)Post("/Market/ActivityDel", "Id=" + id + "&id=" + id).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketActivity WHERE Id = @p0", id)));

            Assert.Equal(true, (bool)Post("/Market/ProbeFeedbackAdd", "Title=" + tag).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketProbeFeedback WHERE Title = @p0", tag)));
        }

        [Fact]
        public void AnActivityIsRefusedToAMemberWithoutItsRight()
        {
            var tag = Tag();
            var without = PostAs(SignInPlainUser(), "/Market/ActivityAdd", "ActivityTheme=" + tag);
            Assert.False((bool)without.Json("Result"));
            Assert.Equal("非常抱歉，您没有操作权限", (string)without.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketActivity WHERE ActivityTheme = @p0", tag)));
            Assert.True((bool)PostAs(SignInPlainUser(2020302), "/Market/ActivityAdd", "ActivityTheme=" + tag).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketActivity WHERE ActivityTheme = @p0", tag)));
        }

        [Fact]
        public void AnOpportunityFromACallIsAddedCountedOnItsActivityAndMarksTheCallAndItsCustomersStage()
        {
            var tag = Tag();
            var activity = Insert("INSERT INTO MarketActivity (ActivityTheme, InRecycleBin, ContractCount, ContractAmount) VALUES (@p0, 0, 0, 0)", tag);
            var customer = Insert("INSERT INTO Customer (Name, InRecycleBin, OwnerType) VALUES (@p0, 0, 0)", tag);
            var call = Insert("INSERT INTO Calls (CallsMobile, InRecycleBin) VALUES (@p0, 0)", tag);
            var added = Post("/Market/SalesOpportunitiesAdd", "Title=" + tag + "&Customer=" + customer + "&State=10301&MarketActivity=" + activity + "&CustomerSource=10056&FromId=" + call);
            Assert.Equal(true, (bool)added.Json("Result"));
            var opportunity = Convert.ToInt64(Sql("SELECT Id FROM SalesOpportunities WHERE Title = @p0", tag));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT SalesOpportunitiesCount FROM MarketActivity WHERE Id = @p0", activity)));
            Assert.Equal(opportunity, Convert.ToInt64(Sql("SELECT TransformId FROM Calls WHERE Id = @p0", call)));
            Assert.Equal(10053L, Convert.ToInt64(Sql("SELECT StageId FROM Customer WHERE Id = @p0", customer)));
            // Saved through the repository, it is stored with the member as adder and a time, which its page reads.
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SalesOpportunities WHERE Id = @p0 AND AddBy = 1 AND AddTime > NOW() - INTERVAL 1 HOUR", opportunity)));
            Assert.Contains("class=\"SaleOppName\">" + tag + "<", Get("/Market/SalesOpportunityManage", "id=" + opportunity).Body);
        }

        [Fact]
        public void EditingAnOpportunityRecountsItsActivitysLiveOpportunities()
        {
            var tag = Tag();
            var activity = Insert("INSERT INTO MarketActivity (ActivityTheme, InRecycleBin, ContractCount, ContractAmount) VALUES (@p0, 0, 0, 0)", tag);
            var opportunity = Insert("INSERT INTO SalesOpportunities (Title, Customer, State, MarketActivity, InRecycleBin) VALUES (@p0, 0, 0, @p1, 0)", tag, activity);
            Insert("INSERT INTO SalesOpportunities (Title, Customer, State, MarketActivity, InRecycleBin) VALUES (@p0, 0, 0, @p1, 0), (@p0, 0, 0, @p1, 1)", tag + "-x", activity);

            var updated = Post("/Market/SalesOpportunitiesUpdate", "Id=" + opportunity + "&id=" + opportunity + "&Title=" + tag + "-new&State=1&MarketActivity=" + activity);
            Assert.Equal(true, (bool)updated.Json("Result"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT SalesOpportunitiesCount FROM MarketActivity WHERE Id = @p0", activity)));
            Assert.Equal(tag + "-new", (string)Sql("SELECT Title FROM SalesOpportunities WHERE Id = @p0", opportunity));

            Assert.Equal(true, (bool)Post("/Market/SalesOpportunitiesDel", "Id=" + opportunity + "&id=" + opportunity + "&MarketActivity=" + activity).Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT SalesOpportunitiesCount FROM MarketActivity WHERE Id = @p0", activity)));
        }

        [Fact]
        public void ACommentOnAQuotationRaisesItsCountAndAnUnknownQuotationIsRefused()
        {
            var tag = Tag();
            var offer = Insert("INSERT INTO DocumentaryOffer (Title, CommentCount, InRecycleBin) VALUES (@p0, 0, 0)", tag);
            Assert.Equal(true, (bool)Post("/Market/CommentAdd", "ObjectId=" + offer).Json("Result"));
            Assert.Equal(true, (bool)Post("/Market/CommentAdd", "ObjectId=" + offer).Json("Result"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT CommentCount FROM DocumentaryOffer WHERE Id = @p0", offer)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Comment WHERE ObjectId = @p0 AND CommentCreatorName IS NOT NULL", offer)));

            var refused = Post("/Market/CommentAdd", "ObjectId=0");
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal("评论对象错误", (string)refused.Json("Message"));
        }

        [Fact]
        public void AQuotationKeepsItsCompleteProductLinesAndDatesItsCustomer()
        {
            var tag = Tag();
            var customer = Insert("INSERT INTO Customer (Name, InRecycleBin, OwnerType) VALUES (@p0, 0, 0)", tag);
            var line = "&DPList[{0}].Category=1&DPList[{0}].Product={1}&DPList[{0}].Provider=2&DPList[{0}].Supplies=box&DPList[{0}].SuppliesCount=3&DPList[{0}].UnitPrice=9.5";
            var added = Post("/Market/DocumentaryOfferAdd", "Title=" + tag + "&Customer.Id=" + customer + "&OfferDate=2026-01-05"
                + string.Format(line, 0, 11) + string.Format(line, 1, 12) + "&DPList[2].Product=13");
            Assert.Equal("添加成功", (string)added.Json("Message"));
            var offer = Convert.ToInt64(Sql("SELECT Id FROM DocumentaryOffer WHERE Title = @p0", tag));
            var lines = Post("/Market/GetDocumentaryOfferProductsById", "id=" + offer).Json("Data");
            Assert.Equal(new[] { 11L, 12L }, lines.Select(l => (long)l["Product"]).OrderBy(p => p).ToArray());
            Assert.Equal(new DateTime(2026, 1, 5), Convert.ToDateTime(Sql("SELECT DocumentaryDate FROM Customer WHERE Id = @p0", customer)));

            var edited = Post("/Market/DocumentaryOfferUpdate", "Id=" + offer + "&id=" + offer + "&Title=" + tag + "&Customer.Id=" + customer + "&OfferDate=2026-02-01" + string.Format(line, 0, 14));
            Assert.Equal("修改成功", (string)edited.Json("Message"));
            Assert.Equal(new[] { 14L }, Post("/Market/GetDocumentaryOfferProductsById", "id=" + offer).Json("Data").Select(l => (long)l["Product"]).ToArray());
            Assert.Equal(new DateTime(2026, 2, 1), Convert.ToDateTime(Sql("SELECT DocumentaryDate FROM Customer WHERE Id = @p0", customer)));

            var refused = PostAs(SignInPlainUser(), "/Market/DocumentaryOfferDel", "Id=" + offer + "&id=" + offer);
            Assert.Equal("非常抱歉，您没有操作权限", (string)refused.Json("Message"));
            Assert.Equal("删除成功", (string)Post("/Market/DocumentaryOfferDel", "Id=" + offer + "&id=" + offer + "&Customer.Id=" + customer).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DocumentaryOffer WHERE Id = @p0", offer)));
            Assert.Equal(DBNull.Value, Sql("SELECT DocumentaryDate FROM Customer WHERE Id = @p0", customer));
        }

        [Fact]
        public void TheQuotationLookupsGroupTheEnabledEntriesByDictionary()
        {
            var tag = Tag();
            Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, InRecycleBin) VALUES (100056, NULL, @p0, 1, 1, 0), (100057, NULL, @p1, 1, 1, 0), (100057, NULL, @p2, 2, 0, 0)", tag + "-source", tag + "-category", tag + "-off");
            var data = Post("/Market/GetDocumentaryOfferDictionary", "").Json("Data");
            Assert.Contains(tag + "-source", data["ProductSource"].Select(d => (string)d["Data"]));
            Assert.DoesNotContain(tag + "-source", data["Productcategory"].Select(d => (string)d["Data"]));
            Assert.Contains(tag + "-category", data["Productcategory"].Select(d => (string)d["Data"]));
            Assert.DoesNotContain(tag + "-off", data["Productcategory"].Select(d => (string)d["Data"]));
        }

        [Fact]
        public void AContractDetailLineIsAddedOnceAndTheSameProductAgainIsRefused()
        {
            var tag = Tag();
            var contract = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            var product = Insert("INSERT INTO Product (Name, CurrentStockNum, CostPrice, CostMoney, InRecycleBin) VALUES (@p0, 0, 0, 0, 0)", tag);
            var form = "Contract.Id=" + contract + "&Product.Id=" + product + "&Money=12.5";

            var added = Post("/Market/ContractDetailsAdd", form);
            Assert.Equal(true, (bool)added.Json("Result"));
            Assert.Equal("添加成功", (string)added.Json("Message"));
            var again = Post("/Market/ContractDetailsAdd", form);
            Assert.Equal(false, (bool)again.Json("Result"));
            Assert.Equal("数据已存在", (string)again.Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ContractDetails WHERE Contract = @p0", contract)));
        }

        [Fact]
        public void AContractWithStockMovementsIsKeptAndOneWithoutGoesToTheRecycleBinWithItsLines()
        {
            var tag = Tag();
            var kept = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            var gone = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            Insert("INSERT INTO StorageOutAndInBill (FromId, Type, InRecycleBin) VALUES (@p0, 'Contract', 0)", kept);
            Insert("INSERT INTO ContractDetails (Contract, InRecycleBin) VALUES (@p0, 0)", gone);

            var refused = Post("/Market/ContractDel", "id=" + kept);
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal("已出入库，不可删除", (string)refused.Json("Message"));
            Assert.Equal("删除成功", (string)Post("/Market/ContractDel", "id=" + gone).Json("Message"));
            Assert.Equal("0/1", (string)Sql("SELECT GROUP_CONCAT(InRecycleBin ORDER BY Id SEPARATOR '/') FROM Contract WHERE Id IN (@p0, @p1)", kept, gone));

            // A batch delete takes the listed ids
            var first = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            var second = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            Post("/Market/DeleteBatch", "ids=" + first + "," + second);
            Assert.Equal("0/1/1/1", (string)Sql("SELECT GROUP_CONCAT(InRecycleBin ORDER BY Id SEPARATOR '/') FROM Contract WHERE ContractName = @p0", tag));
        }

        [Fact]
        public void TheClueGridRingsTheBellOfACustomerWhoseWorkerRecordHasIt()
        {
            var tag = Tag();
            var rung = Insert("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0)", tag);
            var quiet = Insert("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0)", tag);
            Insert("INSERT INTO CustomerWorker (Customer, HasRedBell, InRecycleBin) VALUES (@p0, 1, 0)", rung);
            var rows = Get("/Market/ClueDataPager", "page=1&rows=2").Json("rows");
            Assert.Equal(true, (bool)rows.Single(r => (long)r["id"] == rung)["redBell"]);
            Assert.Equal(false, (bool)rows.Single(r => (long)r["id"] == quiet)["redBell"]);
        }

        [Fact]
        public void GiftUseIsSavedAndTheMaterialsDictionarySplitsItsTwoLists()
        {
            var customer = new Random().Next(1000000, 9000000);
            var saved = Post("/Market/MaterialsGiftUseAdd", "GiftId=1&Num=3&CustomerId=" + customer);
            Assert.Equal(true, (bool)saved.Json("Result"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT Num FROM MaterialsGiftUse WHERE CustomerId = @p0", customer)));

            var dicts = Get("/Market/GetMaterialsDictionary", "").Json("Data");
            var attributes = Convert.ToInt32(Sql("SELECT COUNT(*) FROM DictionaryData WHERE DictionaryId = 100034 AND Enable = 1"));
            Assert.Equal(attributes, dicts["I"].Count());
            Assert.All(dicts["S"], d => Assert.Equal(100042L, (long)d["DictionaryId"]));

            var use = Insert("INSERT INTO MaterialsUse (MaterialsId, Num, CustomerId, PostBy, InRecycleBin) VALUES (0, 2, @p0, 1, 0)", customer);
            var row = Post("/Market/MaterialsUseJson", "").Json("Data").Single(r => (long)r["Id"] == use);
            Assert.Equal((string)Sql("SELECT FullName FROM `User` WHERE Id = 1"), (string)row["PostByText"]);
        }

        [Fact]
        public void ChannelAreasAreAddedValidatedAndListedUnderTheirParentInSortOrder()
        {
            var tag = Tag();
            var parent = Insert("INSERT INTO ChannelArea (Name, Sort, InRecycleBin) VALUES (@p0, 1, 0)", tag);
            Assert.Equal("添加成功", (string)Post("/Market/ChannelAreaAdd", "Name=" + tag + "-2&Sort=2&Parent.Id=" + parent).Json("Message"));
            Assert.Equal("添加成功", (string)Post("/Market/ChannelAreaAdd", "Name=" + tag + "-1&Sort=1&Parent.Id=" + parent).Json("Message"));

            var noName = Post("/Market/ChannelAreaAdd", "Name=&Sort=3");
            Assert.Equal(false, (bool)noName.Json("Result"));
            Assert.Equal("请输入名称。", (string)noName.Json("Message"));

            var children = Get("/Market/ChannelArea", "parentId=" + parent).Json("Data");
            Assert.Equal(new[] { tag + "-1", tag + "-2" }, children.Select(c => (string)c["Name"]).ToArray());
            Assert.Equal(parent, (long)children[0]["Parent"]["Id"]);
        }

        [Fact]
        public void SalesTargetsAreSavedOncePerEmployeeAndMonthAndListedByEmployee()
        {
            var employee = new Random().Next(1000000, 9000000);
            var form = "targets[0].Employee=" + employee + "&targets[0].CompleteDate=2030-03-01&targets[0].CustomerNum=5&targets[0].SignAContractMoney=100";
            Assert.Equal(true, (bool)Post("/Market/SaleTargetSave", form).Json("Result"));
            Assert.Equal(true, (bool)Post("/Market/SaleTargetSave", form.Replace("CustomerNum=5", "CustomerNum=7")).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SaleTarget WHERE Employee = @p0", employee)));

            var targets = Get("/Market/GetSaleTarget", "employees=" + employee + "&StartDate=2030-01-01&EndDate=2030-12-31").Json("Data")["target"];
            Assert.Equal(7, (int)targets.Single()["CustomerNum"]);
            Assert.Empty(Get("/Market/GetSaleTarget", "employees=" + employee + "&StartDate=2031-01-01").Json("Data")["target"]);
        }

        // A target update whose answer fails (at the trigger no file describes) leaves the targets as they were
        [Fact]
        public void ATargetUpdateThatFailsLeavesTheTargets()
        {
            var employee = new Random().Next(1000000, 9000000);
            Sql("INSERT INTO SaleTarget (Employee, CompleteDate, InRecycleBin) VALUES (@p0, '2030-01-01', 0), (@p0, '2030-02-01', 0)", employee);
            var ids = Convert.ToString(Sql("SELECT GROUP_CONCAT(Id ORDER BY Id) FROM SaleTarget WHERE Employee = @p0", employee)).Split(',');
            Assert.Contains("系统错误", Post("/Market/UpdateTarget", "srcId=" + ids[0] + "&tarId=" + ids[1]).Body);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SaleTarget WHERE Employee = @p0 AND InRecycleBin = 1", employee)));
        }

        [Fact]
        public void GiftsAreAddedAndEditedAndRefusedToAMemberWithoutTheRight()
        {
            var tag = Tag();
            var refused = PostAs(SignInPlainUser(), "/Market/MaterialsGiftAdd", "Name=" + tag);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("没有权限进行此操作", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MaterialsGift WHERE Name = @p0", tag)));

            Assert.Equal("新增成功", (string)PostAs(SignInPlainUser(2050102), "/Market/MaterialsGiftAdd", "Name=" + tag).Json("Message"));
            var gift = Convert.ToInt64(Sql("SELECT Id FROM MaterialsGift WHERE Name = @p0", tag));
            Assert.Equal("编辑成功", (string)Post("/Market/MaterialsGiftUpdate", "Id=" + gift + "&id=" + gift + "&Name=" + tag + "-2&SupliersId=7").Json("Message"));
            Assert.Equal(tag + "-2", (string)Sql("SELECT Name FROM MaterialsGift WHERE Id = @p0", gift));
            Assert.Equal(7L, Convert.ToInt64(Sql("SELECT SupliersId FROM MaterialsGift WHERE Id = @p0", gift)));
        }

        [Fact]
        public void AdvertisingMaterialsAreSearchedByNameAndFormatLeavingTheRecycleBinOut()
        {
            var tag = Tag();
            Insert("INSERT INTO AdvertisingMaterials (Name, ContentFormat, MediaType, InRecycleBin) VALUES (@p0, 5, '12', 0), (@p1, 5, '3', 0), (@p2, 6, '3', 0), (@p3, 5, '3', 1)", tag + "-a", tag + "-b", tag + "-c", tag + "-d");
            var found = Get("/Market/AdvertisingMaterials", "name=" + tag + "&contentFormat=5");
            Assert.Equal(new[] { tag + "-b", tag + "-a" }, found.Json("Data")["Source"].Select(m => (string)m["Name"]).ToArray());
            Assert.Equal(2, (int)found.Json("Data")["RecordTotal"]);
            var byMedia = Get("/Market/AdvertisingMaterials", "name=" + tag + "&mediaType=2").Json("Data")["Source"];
            Assert.Equal(new[] { tag + "-a" }, byMedia.Select(m => (string)m["Name"]).ToArray());

            Assert.Equal("新增成功", (string)Post("/Market/AdvertisingMaterialsAdd", "Name=" + tag + "-e&ContentFormat=5").Json("Message"));
            var added = Convert.ToInt64(Sql("SELECT Id FROM AdvertisingMaterials WHERE Name = @p0", tag + "-e"));
            Assert.Equal("删除成功", (string)Post("/Market/AdvertisingMaterialsDel", "Id=" + added + "&id=" + added).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AdvertisingMaterials WHERE Id = @p0", added)));
        }

        [Fact]
        public void AContractIsAddedWithItsLinesPlanAndReceivablesCountedOnTheSalesTargetAndEdited()
        {
            var tag = Tag();
            var session = SignInPlainUser(2020602, 2020603);
            var user = PlainUserId;
            var month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var target = Insert("INSERT INTO SaleTarget (CompleteDate, Employee, CompleteSignAContract, CompleteSignAContractMoney, CompleteReturnedMoney, CompleteCustomerNum, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0, 0, 0)", month, user);
            var customer = Insert("INSERT INTO Customer (Name, InRecycleBin, OwnerType) VALUES (@p0, 0, 0)", tag);
            var offer = Insert("INSERT INTO DocumentaryOffer (Title, Customer, CommentCount, IsSign, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0)", tag, customer);
            var form = "ContractNum=" + tag + "&ContractName=" + tag + "&Customer.Id=" + customer + "&SignAContractDate=2026-03-04&Amount=250"
                + "&CList[0].Money=100&CList[1].Money=150&PList[0].Num=1&PList[1].Num=2&aList[0].Type=1&aList[0].NotSettleMoney=100&aList[1].Type=2&aList[1].NotSettleMoney=30";
            Assert.Equal("保存成功.", (string)PostAs(session, "/Market/ContractAdd", form).Json("Message"));
            var contract = Convert.ToInt64(Sql("SELECT Id FROM Contract WHERE ContractNum = @p0", tag));
            Assert.Equal(250m, Convert.ToDecimal(Sql("SELECT SUM(Money) FROM ContractDetails WHERE Contract = @p0", contract)));
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT SUM(Num) FROM PlanOfPay WHERE Contract = @p0", contract)));
            Assert.Equal(130m, Convert.ToDecimal(Sql("SELECT SUM(NotSettleMoney) FROM ARAP WHERE Contract = @p0", contract)));
            Assert.Equal("1/250", Convert.ToString(Sql("SELECT CONCAT(CompleteSignAContract, '/', ROUND(CompleteSignAContractMoney)) FROM SaleTarget WHERE Id = @p0", target)));
            Assert.True(Convert.ToBoolean(Sql("SELECT IsSign FROM DocumentaryOffer WHERE Id = @p0", offer)));
            Assert.Equal(new DateTime(2026, 3, 4), Convert.ToDateTime(Sql("SELECT FirstSign FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal("合同订单编号重复！", (string)PostAs(session, "/Market/ContractAdd", form).Json("Message"));

            var line = Convert.ToInt64(Sql("SELECT MIN(Id) FROM ContractDetails WHERE Contract = @p0", contract));
            var arap = Convert.ToInt64(Sql("SELECT MIN(Id) FROM ARAP WHERE Contract = @p0", contract));
            Insert("INSERT INTO InternationalWaters (Customer, State, InRecycleBin) VALUES (@p0, 1, 0)", customer);
            var edited = PostAs(session, "/Market/ContractUpdate", "Id=" + contract + "&id=" + contract + "&ContractNum=" + tag + "&Customer.Id=" + customer
                + "&SignAContractDate=2026-02-01&CList[0].Id=" + line + "&CList[0].Money=120&CDelList[0].Id=" + (line + 1) + "&PList[0].Num=5&aDelList[0]=" + arap);
            Assert.Equal("编辑成功.", (string)edited.Json("Message"));
            Assert.Equal(120m, Convert.ToDecimal(Sql("SELECT SUM(Money) FROM ContractDetails WHERE Contract = @p0", contract)));
            Assert.Equal(5L, Convert.ToInt64(Sql("SELECT SUM(Num) FROM PlanOfPay WHERE Contract = @p0", contract)));
            Assert.Equal(30m, Convert.ToDecimal(Sql("SELECT SUM(NotSettleMoney) FROM ARAP WHERE Contract = @p0", contract)));
            Assert.Equal(new DateTime(2026, 2, 1), Convert.ToDateTime(Sql("SELECT FirstSign FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM InternationalWaters WHERE Customer = @p0", customer)));
        }

        [Fact]
        public void AContractIsRefusedToAMemberWithoutTheRightToAddOne()
        {
            var tag = Tag();
            var refused = PostAs(SignInPlainUser(2020603), "/Market/ContractAdd", "ContractNum=" + tag + "&ContractName=" + tag);
            Assert.Equal("你无权限保存", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Contract WHERE ContractNum = @p0", tag)));
        }

        [Fact]
        public void ACampaignIsAddedWithItsPlanLinesEditedListedWithItsCostAndMovedToTheRecycleBin()
        {
            var tag = Tag();
            var form = "CampaignTheme=" + tag + "&REList[0].Id=0&REList[1].Id=0&MGList[0].Id=0&CMList[0].CostMin=10&CMList[1].CostMin=20";
            Assert.Equal("添加成功", (string)Post("/Market/CampaignAdd", form).Json("Message"));
            var campaign = Convert.ToInt64(Sql("SELECT Id FROM MarketingCampaign WHERE CampaignTheme = @p0", tag));
            Assert.Equal("2/1/0/30", Convert.ToString(Sql("SELECT CONCAT((SELECT COUNT(*) FROM ResourcesAndEquipment WHERE MarketingCampaign = @p0), '/', (SELECT COUNT(*) FROM MaterialGear WHERE MarketingCampaign = @p0), '/', "
                + "(SELECT COUNT(*) FROM MatingTrain WHERE MarketingCampaign = @p0), '/', (SELECT ROUND(SUM(CostMin)) FROM CombatMmissions WHERE MarketingCampaign = @p0))", campaign)));

            var edited = Post("/Market/CampaignUpdate", "Id=" + campaign + "&id=" + campaign + "&CampaignTheme=" + tag + "&MTList[0].Id=0&CMList[0].CostMin=5&CMList[1].CostMin=7&CMList[2].CostMin=9");
            Assert.Equal("修改成功", (string)edited.Json("Message"));
            Assert.Equal(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"), Sql("SELECT ModifyBy FROM MarketingCampaign WHERE Id = @p0", campaign));
            var relevance = Get("/Market/GetRelevance", "Id=" + campaign).Json("Data");
            Assert.Equal(21m, (decimal)relevance["Sum"]);
            Assert.Empty(relevance["resEquList"]);
            Assert.Empty(relevance["matGearList"]);
            Assert.Single(relevance["matTraList"]);
            Assert.Equal(3, relevance["comMmisList"].Count());

            Assert.Equal("删除成功", (string)Post("/Market/CampaignDel", "Id=" + campaign + "&id=" + campaign).Json("Message"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MarketingCampaign WHERE Id = @p0", campaign)));
        }

        [Fact]
        public void ACampaignIsRefusedToAMemberWithoutTheRightToAddOne()
        {
            var tag = Tag();
            Assert.Equal("添加失败", (string)PostAs(SignInPlainUser(), "/Market/CampaignAdd", "CampaignTheme=" + tag).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketingCampaign WHERE CampaignTheme = @p0", tag)));
            Assert.Equal("添加成功", (string)PostAs(SignInPlainUser(2020102), "/Market/CampaignAdd", "CampaignTheme=" + tag).Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketingCampaign WHERE CampaignTheme = @p0", tag)));
        }

        [Fact]
        public void ACampaignClosesWhenThirtyPercentOfItsCluesShowIntent()
        {
            var tag = Tag();
            var closing = Insert("INSERT INTO MarketingCampaign (CampaignTheme, State, ClueQuantity, InRecycleBin) VALUES (@p0, 1, 10, 0)", tag);
            var open = Insert("INSERT INTO MarketingCampaign (CampaignTheme, State, ClueQuantity, InRecycleBin) VALUES (@p0, 1, 7, 0)", tag + "-open");
            Sql("INSERT INTO Clues (RelationSource, RelationSourceObject, Progress, CustomerId, Channel, InRecycleBin) VALUES (2, @p0, 3, 0, 0, 0), (2, @p0, 4, 0, 0, 0), (2, @p0, 5, 0, 0, 0), (2, @p0, 1, 0, 0, 0), "
                + "(2, @p1, 3, 0, 0, 0), (2, @p1, 5, 0, 0, 0), (1, @p1, 3, 0, 0, 0)", closing, open);

            var closed = Get("/Market/UpdateFinishedByCluesIf", "marketingCampaignId=" + closing);
            Assert.Equal("具有业务意向客户数：3", (string)closed.Json("Message"));
            Assert.Equal("2/1", Convert.ToString(Sql("SELECT CONCAT(State, '/', LastStatus) FROM MarketingCampaign WHERE Id = @p0", closing)));

            var kept = Get("/Market/UpdateFinishedByCluesIf", "marketingCampaignId=" + open);
            Assert.True((bool)kept.Json("Result"));
            Assert.Null((string)kept.Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT State FROM MarketingCampaign WHERE Id = @p0", open)));
        }

        [Fact]
        public void AnActivityCountsItsPostedContractsAndTheirAuditPassedAmounts()
        {
            var tag = Tag();
            var activity = Insert("INSERT INTO MarketActivity (ActivityTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var a = Insert("INSERT INTO Contract (ContractName, MarketActivity, IsMyContractPosted, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 1, 0, 0, 0)", tag, activity);
            var b = Insert("INSERT INTO Contract (ContractName, MarketActivity, IsMyContractPosted, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 1, 0, 0, 0)", tag, activity);
            var gone = Insert("INSERT INTO Contract (ContractName, MarketActivity, IsMyContractPosted, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 1, 0, 0, 1)", tag, activity);
            var draft = Insert("INSERT INTO Contract (ContractName, MarketActivity, IsMyContractPosted, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0, 0)", tag, activity);
            Sql("INSERT INTO ContractDetails (Contract, Money, MoneyStatisticsType, InRecycleBin) VALUES (@p0, 100, 1, 0), (@p0, 50, NULL, 0), (@p1, 30, 1, 0), (@p1, 999, 1, 1), (@p2, 7, 1, 0), (@p3, 9, 1, 0)", a, b, gone, draft);

            Assert.True((bool)Get("/Market/PostContract", "marketActivityId=" + activity).Json("Result"));
            Assert.Equal("2/130.00000", Convert.ToString(Sql("SELECT CONCAT(ContractCount, '/', ContractAmount) FROM MarketActivity WHERE Id = @p0", activity)));
        }

        [Fact]
        public void AClueWithContractsAddsItsChannelAmountAndRateToItsCampaignOnce()
        {
            var tag = Tag();
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, ClueQuantity, RelevanceCustomers, RelevanceCustomer, RelevanceMoney, InRecycleBin) VALUES (@p0, 40, '7;8', 2, 0, 0)", tag);
            var clue = Insert("INSERT INTO Clues (RelationSource, RelationSourceObject, Progress, CustomerId, Channel, InRecycleBin) VALUES (2, @p0, 1, 5, 9, 0)", campaign);
            var noCustomer = Insert("INSERT INTO Clues (RelationSource, RelationSourceObject, Progress, CustomerId, Channel, InRecycleBin) VALUES (2, @p0, 1, 0, 10, 0)", campaign);
            Sql("INSERT INTO Contract (ContractName, Clue, Amount, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 100, 0, 0, 0), (@p0, @p1, 50, 0, 0, 0), (@p0, @p1, 1000, 0, 0, 1), (@p0, @p2, 70, 0, 0, 0)", tag, clue, noCustomer);

            var first = Get("/Market/PostMarketingCampaign", "clueId=" + clue);
            Assert.Equal("营销活动关联销售机会数量，增加渠道资源数以及转化率", (string)first.Json("Message"));
            Assert.Equal("7;8;9/3/150.00000/0.075", Convert.ToString(Sql("SELECT CONCAT(RelevanceCustomers, '/', RelevanceCustomer, '/', RelevanceMoney, '/', ConversionRate) FROM MarketingCampaign WHERE Id = @p0", campaign)));

            Get("/Market/PostMarketingCampaign", "clueId=" + clue);
            Assert.Equal("7;8;9/3/150.00000", Convert.ToString(Sql("SELECT CONCAT(RelevanceCustomers, '/', RelevanceCustomer, '/', RelevanceMoney) FROM MarketingCampaign WHERE Id = @p0", campaign)));
            Assert.Null((string)Get("/Market/PostMarketingCampaign", "clueId=" + noCustomer).Json("Message"));
        }

        [Fact]
        public void ACooperatingCustomerCountsOnTheCampaignsItsCluesLeadTo()
        {
            var tag = Tag();
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, RelevancePerson, InRecycleBin) VALUES (@p0, 4, 0)", tag);
            var other = Insert("INSERT INTO MarketingCampaign (CampaignTheme, RelevancePerson, InRecycleBin) VALUES (@p0, 4, 0)", tag);
            var customer = campaign * 1000 + 17;
            Sql("INSERT INTO Clues (RelationSource, RelationSourceObject, Progress, CustomerId, Channel, InRecycleBin) VALUES (2, @p0, 1, @p1, 0, 0), (1, @p2, 1, @p1, 0, 0)", campaign, customer, other);

            Assert.True((bool)Get("/Market/HasCooperated", "CustomerId=" + customer + "&Role=").Json("Result"));
            Assert.Equal("5/4", Convert.ToString(Sql("SELECT CONCAT((SELECT RelevancePerson FROM MarketingCampaign WHERE Id = @p0), '/', (SELECT RelevancePerson FROM MarketingCampaign WHERE Id = @p1))", campaign, other)));
        }

        /// <summary>The rows a look-up's reply holds under its one entry "Data" (the reply writes its ExpandoObject as key/value pairs) whose names start with tag.</summary>
        private System.Collections.Generic.IEnumerable<JToken> LookUp(string path, string tag)
        {
            return Get(path).Json("Data").Single(e => (string)e["Key"] == "Data")["Value"].Where(c => ((string)c["Name"] ?? "").StartsWith(tag));
        }

        [Fact]
        public void TheLookUpsListTheCampaignsAndActivitiesByIdAndName()
        {
            var tag = Tag();
            var a = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-a");
            var b = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-b");
            var act = Insert("INSERT INTO MarketActivity (ActivityTheme, MarketingCampaignId, InRecycleBin) VALUES (@p0, @p1, 0)", tag + "-x", a);

            var campaigns = LookUp("/Market/GetAllMarketingCampaigns", tag);
            Assert.Equal(new[] { a + "=" + tag + "-a", b + "=" + tag + "-b" }, campaigns.OrderBy(c => (long)c["Id"]).Select(c => (long)c["Id"] + "=" + (string)c["Name"]).ToArray());
            var activities = LookUp("/Market/GetAllMarkeActivities", tag);
            Assert.Equal(new[] { act + "=" + tag + "-x" }, activities.Select(c => (long)c["Id"] + "=" + (string)c["Name"]).ToArray());
        }
        // A campaign's planned activities, newest first, with their customers and last signed feedback
        [Fact]
        public void ACampaignsPlannedActivitiesComeWithTheirCustomersAndLastFeedback()
        {
            var tag = Tag();
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var c1 = Insert("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0)", tag + "-c1");
            var c2 = Insert("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0)", tag + "-c2");
            var a1 = Insert("INSERT INTO MarketActivity (ActivityTheme, MarketingCampaignId, Customer, InRecycleBin) VALUES (@p0, @p1, @p2, 0)", tag + "-a", campaign, c1);
            Insert("INSERT INTO MarketActivity (ActivityTheme, MarketingCampaignId, Customer, InRecycleBin) VALUES (@p0, @p1, @p2, 0)", tag + "-b", campaign, c2);
            Insert("INSERT INTO MarketProbeFeedback (Title, MarketActivity, ModifyDateTime, Signing, InRecycleBin) VALUES (@p0, @p1, '2026-03-04', 1, 0)", tag + "-f", a1);

            var grid = Get("/Market/PlanMarketActivityListDataPager", "isAct=0&page=1&rows=10&campaignId=" + campaign);
            Assert.Equal(2, (int)grid.Json("total"));
            var rows = (JArray)grid.Json("rows");
            Assert.Equal(new[] { tag + "-c2", tag + "-c1" }, rows.Select(r => (string)r["name"]).ToArray());
            Assert.Equal(c1, (long)rows[1]["customerId"]);
            Assert.Equal("2026-03-04", (string)rows[1]["lastSaveDate"]);
            Assert.True((bool)rows[1]["isSigned"]);
            Assert.Null(rows[0]["isSigned"]);
        }

        // The campaigns of the same type as the chosen one, without it, with the type's name
        [Fact]
        public void TheRelatedCampaignsAreThoseOfTheSameTypeWithItsName()
        {
            var tag = Tag();
            var type = Insert("INSERT INTO MarketCampaignType (Name, InRecycleBin) VALUES (@p0, 0)", tag + "-t");
            var chosen = Insert("INSERT INTO MarketingCampaign (CampaignTheme, Category, Start, InRecycleBin) VALUES (@p0, @p1, '2026-05-06', 0)", tag + "-a", type);
            var b = Insert("INSERT INTO MarketingCampaign (CampaignTheme, Category, Start, InRecycleBin) VALUES (@p0, @p1, '2026-05-07', 0)", tag + "-b", type);
            var c = Insert("INSERT INTO MarketingCampaign (CampaignTheme, Category, Start, InRecycleBin) VALUES (@p0, @p1, '2026-05-08', 0)", tag + "-c", type);
            Insert("INSERT INTO MarketingCampaign (CampaignTheme, Category, InRecycleBin) VALUES (@p0, @p1, 0)", tag + "-other", type + 1000000);

            var rows = (JArray)Get("/Market/RelativeToMarketActivityPager", "page=1&rows=10&campaignId=" + chosen).Json("rows");
            Assert.Equal(new[] { c, b }, rows.Select(r => (long)r["Id"]).ToArray());
            Assert.Equal(tag + "-t", (string)rows[0]["categoryName"]);
            Assert.Equal("2026-05-07", (string)rows[1]["startDateTime"]);
        }

        // All the channels with their names; the channel page tells a member without the rights he may not save
        [Fact]
        public void TheChannelsAreListedAndTheChannelPageTellsTheRights()
        {
            var tag = Tag();
            var a = Insert("INSERT INTO Channel (FullName, InRecycleBin) VALUES (@p0, 0)", tag + "-a");
            var b = Insert("INSERT INTO Channel (FullName, InRecycleBin) VALUES (@p0, 0)", tag + "-b");
            var all = JArray.Parse(Get("/Market/QueryAllChannels").Body);
            Assert.Equal(new[] { a + "=" + tag + "-a", b + "=" + tag + "-b" },
                all.Where(c => ((string)c["itemname"] ?? "").StartsWith(tag)).Select(c => (long)c["id"] + "=" + (string)c["itemname"]).ToArray());

            var page = Get("/Market/ChannelAddOrEdit", "id=" + a).Body;
            Assert.Contains("<dd class=\"IsCanSave\">True</dd>", page);
            Assert.Contains(tag + "-a", page);
            var plain = _site.Installed.Get("/Market/ChannelAddOrEdit", "id=" + a, true, SignInPlainUser()).Body;
            Assert.Contains("<dd class=\"IsCanSave\">False</dd>", plain);
            Assert.Contains("<dd class=\"IsMaintain\">False</dd>", plain);
        }

        // A dynamic args action reads the posted fields; the customer is written with its contacts, each contact's customer cut
        [Fact]
        public void AddContactStoresThePostedContactAndFindCustomerShowsIt()
        {
            var tag = Tag();
            var customer = Insert("INSERT INTO Customer (Name, ContractCount, OwnerType, Type, InRecycleBin) VALUES (@p0, 0, 0, 0, 0)", tag);
            var chance = Insert("INSERT INTO SalesOpportunities (Title, InRecycleBin) VALUES (@p0, 0)", tag);
            var seller = Insert("INSERT INTO `User` (UserName, Account, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0)", tag);
            var form = "CustomerId=" + customer + "&SellerOpportunitiesId=" + chance + "&Seller=" + tag + "&ContactsTime=2026-12-10&ContactMode=" + tag + "&ContactsResults=r"
                + "&NextContactPurpose=n&NextContactTime=2026-12-20&ContactsPurpose=p&CallStatus=c&FollowStatus=f";
            Assert.Equal(200, Post("/Market/AddContact", form).Status);
            Assert.Equal(customer + " " + chance + " " + seller + " 2026-12-20", Sql("SELECT CONCAT(Customer, ' ', SalesOpportunities, ' ', Seller, ' ', DATE(NextContactTime)) FROM Contacts WHERE ContactMode = @p0", tag));
            var contact = Post("/Market/FindCustomer", "Val=" + customer).Json("Data")["Customer"]["Contacts"].Single();
            Assert.Equal(new[] { tag, "{}" }, new[] { (string)contact["ContactMode"], contact["Customer"].ToString() });
        }
    }
}
