using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The office jobs (OfficeController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class OfficeTests : SignedInTest
    {
        public OfficeTests(SiteFixture site)
            : base(site)
        {
        }

        private static long AdminId()
        {
            return Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
        }

        [Fact]
        public void TheOfficeDeskListsTheUsersOwnCalendarEntriesAndDailyReports()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Calendars (Subject, AddBy, InRecycleBin) VALUES (@p0, @p1, 0), (@p0, @p1, 1)", tag, AdminId());
            Sql("INSERT INTO DailyReport (ReportTitle, AddBy, InRecycleBin) VALUES (@p0, @p1, 0), (@p0, @p1, 0)", tag, AdminId());
            var desk = Get("/Office/Index");
            Assert.True((bool)desk.Json("Result"));
            var calendars = (JArray)desk.Json("Data")["calendarsData"];
            var reports = (JArray)desk.Json("Data")["DailyReportData"];
            Assert.Single(calendars, c => (string)c["Subject"] == tag);
            Assert.Equal(2, reports.Count(r => (string)r["ReportTitle"] == tag));
            Assert.True(calendars.Count <= 6 && reports.Count <= 6);
        }

        [Fact]
        public void TheDailyReportSummaryRefusesReportTypesOtherThanMonthAndYear()
        {
            var answer = Get("/Office/DailyReportGetRelatedSumData", "startTime=2026-01-01&endTime=2026-01-31&reportTypeId=1");
            Assert.False((bool)answer.Json("Result"));
            Assert.Equal("不支持的报表类型", (string)answer.Json("Message"));
            var missing = Get("/Office/DailyReportGetRelatedSumData", "startTime=2026-01-01&endTime=2026-01-31&reportTypeId=3&id=987654321");
            Assert.False((bool)missing.Json("Result"));
        }

        // The month summary counts the member's customers of the month and of the month before
        [Fact]
        public void TheMonthSummaryCountsTheMembersCustomersOfTheMonthAndOfTheMonthBefore()
        {
            var year = new Random().Next(2100, 2900);
            Sql("INSERT INTO Customer (Name, Owner, OwnerType, AddTime, InRecycleBin) VALUES ('s', @p0, 0, @p1, 0), ('s', @p0, 0, @p1, 0), ('s', @p0, 0, @p1, 1), ('s', @p0, 0, @p2, 0)",
                AdminId(), new DateTime(year, 5, 10), new DateTime(year, 4, 10));
            var records = Get("/Office/DailyReportGetRelatedSumData", "startTime=" + year + "-05-01&endTime=" + year + "-05-31&reportTypeId=3").Json("Data")["records"];
            Assert.Equal(2, (int)records["totalCustomers"]);
            Assert.Equal(1, (int)records["LastTotalCustomers"]);
        }

        // The news columns list their newest live articles
        [Fact]
        public void TheNewsColumnsListTheirLiveArticlesNewestFirst()
        {
            var tag = Guid.NewGuid().ToString("N");
            var type = Convert.ToInt64(Sql("INSERT INTO ArticlesType (Name, IsInner, ParentId, IsSystem, Sort, InRecycleBin) VALUES (@p0, 0, 0, 0, 1, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO Articles (Title, TypeId, CanPublish, AddTime, InRecycleBin) VALUES ('old', @p0, 1, '2020-01-01', 0), ('new', @p0, 1, '2021-01-01', 0), ('bin', @p0, 1, '2022-01-01', 1)", type);
            var column = Get("/Office/Articles").Json("Data").Single(t => (string)t["Name"] == tag);
            Assert.Equal(new[] { "new", "old" }, column["Articles"].Select(a => (string)a["Title"]));
        }

        [Fact]
        public void CarsAreRegisteredAppliedForAndDispatchedOnlyOnceApproved()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var added = Post("/Office/CarAdd", "CarNo=" + tag + "&Brand=b&Driver=d");
            Assert.True((bool)added.Json("Result"));
            var car = (long)added.Json("Data")["Id"];
            Assert.Equal("已存在重复的车牌号", (string)Post("/Office/CarAdd", "CarNo=" + tag).Json("Message"));
            Assert.Equal("请输入车牌号", (string)Post("/Office/CarAdd", "Brand=b").Json("Message"));
            Assert.Contains(Get("/Office/CarList", "carState=0").Json("Data"), c => (string)c["CarNo"] == tag);

            var applied = Post("/Office/CarApplyAdd", "Car.Id=" + car + "&Destination=" + tag + "&BeginTime=2030-01-01&EndTime=2030-01-02");
            Assert.True((bool)applied.Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT State FROM Car WHERE Id = @p0", car)));
            Assert.Equal(tag, (string)Sql("SELECT Destination FROM Car WHERE Id = @p0", car));
            var apply = Convert.ToInt64(Sql("SELECT Id FROM CarApply WHERE Car = @p0", car));
            var list = Get("/Office/CarApply", "carid=" + car).Json("Data");
            Assert.Equal(1, (int)list["RecordTotal"]);

            // An application not yet approved (state 0) is not dispatched.
            var refused = Post("/Office/CarAppointAdd", "Id=" + apply + "&id=" + apply + "&Car.Id=" + car + "&State=0");
            Assert.Equal("申请尚未审批", (string)refused.Json("Message"));
            // The stored application keeps its car when only the approval is posted: the car is dispatched.
            Assert.Equal("派车成功", (string)Post("/Office/CarAppointAdd", "Id=" + apply + "&id=" + apply + "&State=2").Json("Message"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT State FROM Car WHERE Id = @p0", car)));
        }

        [Fact]
        public void CarUseShowsWhetherAFreeCarIsBookedAtTheGivenTime()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Sql("INSERT INTO Car (CarNo, CarState, State, BeginTime, EndTime, InRecycleBin) VALUES (@p0, 0, 1, '2030-05-01', '2030-05-03', 0), (@p1, 0, 0, NULL, NULL, 0)", tag + "a", tag + "b");
            var during = Get("/Office/CarUsesInfo", "carNo=" + tag + "&useTime=2030-05-02").Json("Data");
            Assert.Equal("已占用", (string)during.Single(c => (string)c["CarNo"] == tag + "a")["useNow"]);
            Assert.Equal(2, (int)during.Single(c => (string)c["CarNo"] == tag + "a")["CarState"]);
            Assert.Equal("", (string)during.Single(c => (string)c["CarNo"] == tag + "b")["useNow"]);
            var after = Get("/Office/CarUsesInfo", "carNo=" + tag + "&useTime=2030-06-01").Json("Data");
            Assert.Equal(0, (int)after.Single(c => (string)c["CarNo"] == tag + "a")["Now"]);
        }

        [Fact]
        public void BookTypesAndBooksAreSavedWithTheirAdderAndValidated()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.True((bool)Post("/Office/BooksTypeAdd", "BookName=" + tag + "&Sort=1").Json("Result"));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT AddBy FROM BookType WHERE BookName = @p0", tag)));
            Assert.Equal("分类名称不能为空", (string)Post("/Office/BooksTypeAdd", "BookName=&Sort=1").Json("Message"));
            Assert.Equal("序号必须大于0", (string)Post("/Office/BooksTypeAdd", "BookName=" + tag).Json("Message"));
            var type = Convert.ToInt64(Sql("SELECT Id FROM BookType WHERE BookName = @p0", tag));
            Assert.Equal(tag, (string)Get("/Office/BooksType", "id=" + type).Json("Data").Single()["BookName"]);

            var book = Post("/Office/BooksAdd", "Name=" + tag + "&BuyCount=5&BorrowCount=3&InventoryQuantity=1");
            Assert.True((bool)book.Json("Result"));
            Assert.Equal(5, Convert.ToInt32(Sql("SELECT InventoryQuantity FROM Books WHERE Name = @p0", tag)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT BorrowCount FROM Books WHERE Name = @p0", tag)));
        }

        [Fact]
        public void TheLoanListFiltersByStateAndLeavesRecycledLoansOut()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO BooksBorrow (BillNo, BorrowBy, State, InRecycleBin) VALUES (@p0, @p1, 1, 0), (@p0, @p1, 2, 0), (@p0, @p1, 1, 1)", tag, AdminId());
            var all = Get("/Office/BooksBorrow", "name=" + tag).Json("Data");
            Assert.Equal(2, (int)all["RecordTotal"]);
            var one = Get("/Office/BooksBorrow", "name=" + tag + "&state=2").Json("Data");
            Assert.Equal(1, (int)one["RecordTotal"]);
        }

        [Fact]
        public void GoodsAreValidatedAndTheirNumberIsUnique()
        {
            var tag = Guid.NewGuid().ToString("N");
            var missing = Post("/Office/GoodsAdd", "GoodsNo=" + tag);
            Assert.Equal("仓库不能为空；物品名称不能为空；计量单位不能为空", (string)missing.Json("Message"));
            var added = Post("/Office/GoodsAdd", "GoodsNo=" + tag + "&TypeId=1&Name=n&Unit=u&InventoryQuantity=9");
            Assert.True((bool)added.Json("Result"));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT InventoryQuantity FROM Goods WHERE GoodsNo = @p0", tag)));
            Assert.Equal("物品编码已存在", (string)Post("/Office/GoodsAdd", "GoodsNo=" + tag + "&TypeId=1&Name=n&Unit=u").Json("Message"));
        }

        [Fact]
        public void TheFixedAssetsListFiltersByNumberPreciselyOrByPart()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO FixedAssets (AssetsNo, Name, State, InRecycleBin) VALUES (@p0, 'a', 0, 0), (@p1, 'b', 1, 0), (@p0, 'c', 0, 1)", tag, tag + "x");
            Assert.Equal(2, (int)Get("/Office/FixedAssets", "assetsNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal(1, (int)Get("/Office/FixedAssets", "assetsNo=" + tag + "&precise=true").Json("Data")["RecordTotal"]);
            Assert.Equal(1, (int)Get("/Office/FixedAssets", "assetsNo=" + tag + "&state=1").Json("Data")["RecordTotal"]);
        }

        // Edits and deletes post a few fields of the stored record, the rest stay; a detail gives the stored article
        [Fact]
        public void OfficeEditsKeepTheFieldsNotPostedAndTheArticleDetailGivesTheStoredArticle()
        {
            var tag = Guid.NewGuid().ToString("N");
            var article = Convert.ToInt64(Sql("INSERT INTO Articles (Title, Content, Hits, InRecycleBin) VALUES (@p0, 'c', 3, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("c", (string)Get("/Office/ArticlesDetail", "id=" + article).Json("Data")["Content"]);
            Get("/Office/ArticlesDel", "id=" + article);
            Assert.Equal(tag + "c41", Sql("SELECT CONCAT(Title, Content, Hits, InRecycleBin) FROM Articles WHERE Id = @p0", article));

            var calendar = Convert.ToInt64(Sql("INSERT INTO Calendars (Subject, StartTime, EndTime, InRecycleBin) VALUES (@p0, '2026-01-01 10:00', '2026-01-01 11:00', 0); SELECT LAST_INSERT_ID();", tag));
            Post("/Office/CalendarChange", "id=" + calendar + "&dayDelta=1&minuteDelta=0");
            Assert.Equal(tag + "2026-01-02 11:00:00", Sql("SELECT CONCAT(Subject, EndTime) FROM Calendars WHERE Id = @p0", calendar));

            var goods = Convert.ToInt64(Sql("INSERT INTO Goods (GoodsNo, Name, Unit, TypeId, InRecycleBin) VALUES (@p0, 'g', 'box', 1, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("修改成功", (string)Post("/Office/GoodsUpdate", "Id=" + goods + "&id=" + goods + "&GoodsNo=" + tag + "&Name=h").Json("Message"));
            Assert.Equal("hbox", Sql("SELECT CONCAT(Name, Unit) FROM Goods WHERE Id = @p0", goods));

            var car = Convert.ToInt64(Sql("INSERT INTO Car (CarNo, Brand, State, InRecycleBin) VALUES (@p0, 'a', 1, 0), (@p0, 'b', 1, 0); SELECT LAST_INSERT_ID();", tag));
            var service = (long)Post("/Office/CarServiceAdd", "Car.Id=" + car + "&Type=t&ServerTime=2026-01-01").Json("Data")["Id"];
            Post("/Office/CarServiceUpdate", "Id=" + service + "&id=" + service + "&Car.Id=" + (car + 1) + "&Type=t");
            Assert.Equal(new[] { "a5", "b5" }, ((string)Sql("SELECT GROUP_CONCAT(CONCAT(Brand, State) ORDER BY Id) FROM Car WHERE CarNo = @p0", tag)).Split(','));
            Assert.Equal(car + 1, Convert.ToInt64(Sql("SELECT Car FROM CarService WHERE Id = @p0", service)));
        }

        private static long Dict(long dictionaryId, string data, int sort)
        {
            return Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, AddTime, InRecycleBin) VALUES (@p0, 0, @p1, @p2, 1, NOW(), 0); SELECT LAST_INSERT_ID();", dictionaryId, data, sort));
        }

        // The goods list and the goods dictionary hand over the goods dictionaries' entries
        [Fact]
        public void TheGoodsListCarriesTheGoodsDictionaries()
        {
            var tag = Guid.NewGuid().ToString("N");
            Dict(1290, tag + "b", -1000);
            Dict(1290, tag + "a", -1001);
            Sql("INSERT INTO Goods (GoodsNo, Name, InventoryQuantity, InRecycleBin) VALUES (@p0, 'g', 3, 0), (@p0, 'h', 0, 0)", tag);
            var list = Get("/Office/GoodsList", "goodsNo=" + tag + "&inventory=有库存").Json("Data");
            Assert.Equal(1, (int)list["pagers"]["RecordTotal"]);
            var entries = list["dicts"].Single(d => (string)d["Key"] == "计算机")["Value"].Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)).ToList();
            Assert.Equal(new[] { tag + "a", tag + "b" }, entries);
            var dict = Get("/Office/GoodsGetDict").Json("Data")["dicts"].Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag));
            Assert.Equal(2, dict.Count());
        }

        // Purchase requests are checked, numbered and answered; storage bills are listed by number and type
        [Fact]
        public void PurchaseRequestsAndStorageBillsFollowTheirRules()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("没有添加采购申请明细", (string)Post("/Office/GoodsPurchaseAdd", "AddTime=2030-01-02").Json("Message"));
            Assert.Equal("采购申请成功！", (string)Post("/Office/GoodsPurchaseAdd", "AddTime=2030-01-02&list[0].Name=" + tag + "&list[1].Name=" + tag).Json("Message"));
            Post("/Office/GoodsPurchaseAdd", "AddTime=2030-01-02&list[0].Name=n" + tag);
            var first = (string)Sql("SELECT GROUP_CONCAT(DISTINCT BillNo) FROM GoodsPurchase WHERE Name = @p0 AND Status = '0'", tag);
            Assert.StartsWith("20300102", first);
            Assert.Equal((long.Parse(first) + 1).ToString(), (string)Sql("SELECT BillNo FROM GoodsPurchase WHERE Name = @p0", "n" + tag));
            Sql("INSERT INTO GoodsStorage (BillNo, Name, Type, InRecycleBin) VALUES (@p0, 'a', 1, 0), (@p0, 'b', 2, 0), (@p1, 'c', 1, 0)", tag, tag + "x");
            Assert.Equal(2, (int)Get("/Office/GoodsStorage", "billNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal("b", (string)Get("/Office/GoodsStorage", "billNo=" + tag + "&type=2").Json("Data")["Source"].Single()["Name"]);
            Assert.Equal("操作成功", (string)Post("/Office/GoodsPurchaseConfigSave", "id=0&IsLocked=true").Json("Message"));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT AddBy FROM GoodsPurchaseConfig ORDER BY Id DESC LIMIT 1")));
        }

        // A storage bill needs lines and a number; its lines are saved with the bill's fields and adder in one submit
        [Fact]
        public void AStorageBillNeedsLinesAndANumberAndSavesItsLinesWithTheBillsFields()
        {
            var tag = Guid.NewGuid().ToString("N");
            Func<string, string> bill = json => "Json=" + Uri.EscapeDataString(json);
            Assert.Equal("请至少选择一件物品!", (string)Post("/Office/SaveBill", bill("{\"BillNo\":\"" + tag + "\",\"StorageList\":[]}")).Json("Message"));
            Assert.Equal("请保留单据号！", (string)Post("/Office/SaveBill", bill("{\"StorageList\":[{\"Name\":\"a\"}]}")).Json("Message"));
            var saved = Post("/Office/SaveBill", bill("{\"BillNo\":\"" + tag + "\",\"BusinessType\":\"in\",\"ReMark\":\"r\",\"StorageList\":[{\"Name\":\"a\",\"Type\":2}]}"));
            Assert.True((bool)saved.Json("Result"));
            Assert.Equal("a/2/in/r/admin", Sql("SELECT CONCAT(s.Name, '/', s.Type, '/', s.BusinessType, '/', s.ReMark, '/', u.UserName) FROM GoodsStorage s JOIN `User` u ON u.Id = s.AddBy WHERE s.BillNo = @p0", tag));
            // Two lines run the given SQL over GoodsStorageEntity, which this schema has not: nothing of the bill is saved.
            var two = Post("/Office/SaveBill", bill("{\"BillNo\":\"" + tag + "x\",\"StorageList\":[{\"Name\":\"a\",\"GoodsNo\":\"" + tag + "\"},{\"Name\":\"b\"}]}"));
            Assert.False((bool)two.Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM GoodsStorage WHERE BillNo = @p0", tag + "x")));
        }

        // An insurance is shown with the car's other insurances and the insurers' dictionary
        [Fact]
        public void ACarInsuranceIsShownWithTheCarsOtherInsurances()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Dict(1291, tag, 1);
            var car = Convert.ToInt64(Sql("INSERT INTO Car (CarNo, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var insure = Convert.ToInt64(Sql("INSERT INTO CarInsure (Car, InsuranceCompany, InRecycleBin) VALUES (@p0, 'a', 0), (@p0, 'b', 0); SELECT LAST_INSERT_ID();", car));
            var view = Get("/Office/CarInsureView", "id=" + insure).Json("Data");
            Assert.Equal(car, (long)view["carid"]);
            Assert.Equal(2, ((JArray)view["list"]).Count);
            Assert.Contains(view["dicts"], d => (string)d["Data"] == tag);
            Assert.Equal("车辆保险不存在", (string)Get("/Office/CarInsureView", "id=987654321").Json("Message"));
        }

        // A published article is stored, noted in the message flow and pushed to the push service
        [Fact]
        public void APublishedArticleIsPushedWithItsColumnAndShortenedSummary()
        {
            var tag = Guid.NewGuid().ToString("N");
            var type = Convert.ToInt64(Sql("INSERT INTO ArticlesType (Name, IsInner, ParentId, IsSystem, Sort, InRecycleBin) VALUES (@p0, 0, 0, 0, 1, 0); SELECT LAST_INSERT_ID();", tag));
            var summary = new string('x', 60);
            var added = Post("/Office/ArticlesAdd", "Title=" + tag + "&TypeId=" + type + "&CanPublish=true&Summary=" + Uri.EscapeDataString(summary));
            Assert.True((bool)added.Json("Result"));
            Assert.Equal("新闻推送成功", (string)added.Json("Message"));
            var id = (long)added.Json("Data")["Id"];
            Assert.Equal(tag, (string)Sql("SELECT Title FROM Articles WHERE Id = @p0", id));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageFlow WHERE ModelName = 'Articles' AND ModelId = @p0", id)));
            using (var web = new System.Net.WebClient { Proxy = null, Encoding = System.Text.Encoding.UTF8 })
            {
                var pushed = JArray.Parse(web.DownloadString("http://127.0.0.1:8092/_pushed")).Single(p => (string)p["content"]["i"] == id.ToString());
                Assert.Equal(tag + "：" + tag + "\r\n" + new string('x', 50) + "...", (string)pushed["content"]["c"]);
            }

            var draft = Post("/Office/ArticlesAdd", "Title=" + tag + "&CanPublish=false");
            Assert.Equal("", (string)draft.Json("Message"));
            Assert.False((bool)draft.Json("Data")["pushed"]);
        }

        [Fact]
        public void NewsAndCalendarEntriesAreRefusedToAMemberWithoutTheRight()
        {
            var session = SignInPlainUser();
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("没有权限操作", (string)PostAs(session, "/Office/ArticlesAdd", "Title=" + tag).Json("Message"));
            Assert.Equal("没有权限", (string)PostAs(session, "/Office/CalendarAdd", "Subject=" + tag).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Articles WHERE Title = @p0", tag)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Calendars WHERE Subject = @p0", tag)));
        }

        // Comments count on their article
        [Fact]
        public void CommentsAreCountedOnTheirArticle()
        {
            var tag = Guid.NewGuid().ToString("N");
            var article = Convert.ToInt64(Sql("INSERT INTO Articles (Title, CanPublish, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("评论发表成功!", (string)Post("/Office/ArticlesCommentAdd", "ArticlesId=" + article).Json("Message"));
            Post("/Office/ArticlesCommentAdd", "ArticlesId=" + article);
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT CommentCount FROM Articles WHERE Id = @p0", article)));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT EmpId FROM ArticlesComment WHERE ArticlesId = @p0 LIMIT 1", article)));
            var comment = Convert.ToInt64(Sql("SELECT MAX(Id) FROM ArticlesComment WHERE ArticlesId = @p0", article));
            Post("/Office/ArticlesCommentDel", "Id=" + comment + "&id=" + comment + "&ArticlesId=" + article);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT CommentCount FROM Articles WHERE Id = @p0", article)));
        }

        // Calendar entries are added with a message-flow note and moved by days and minutes
        [Fact]
        public void CalendarEntriesAreAddedAndMovedByDragging()
        {
            var tag = Guid.NewGuid().ToString("N");
            var added = Post("/Office/CalendarAdd", "Subject=" + tag + "&StartTime=2030-03-01 09:00&EndTime=2030-03-01 10:00");
            Assert.True((bool)added.Json("Result"));
            var id = (long)added.Json("Data")["id"];
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageFlow WHERE ModelName = 'Calendars' AND ModelId = @p0", id)));
            Post("/Office/CalendarChange", "Id=" + id + "&id=" + id + "&Subject=" + tag + "&StartTime=2030-03-01 09:00&EndTime=2030-03-01 10:00&dayDelta=2&minuteDelta=30");
            Assert.Equal(new DateTime(2030, 3, 3, 9, 30, 0), Convert.ToDateTime(Sql("SELECT StartTime FROM Calendars WHERE Id = @p0", id)));
            Assert.Equal(new DateTime(2030, 3, 3, 10, 30, 0), Convert.ToDateTime(Sql("SELECT EndTime FROM Calendars WHERE Id = @p0", id)));
            var categories = Post("/Office/CategoryAdd", "CategoryColor=" + tag).Json("Data");
            Assert.Contains(categories, c => (string)c["CategoryColor"] == tag);
            Assert.False((bool)PostAs(SignInPlainUser(4030000), "/Office/Calendar", "").Json("Data")["isSelf"]);
        }

        // A report is commented on only once read, comments count, and a commented report stays
        [Fact]
        public void AReportIsCommentedOnOnceReadAndThenCannotBeDeleted()
        {
            var tag = Guid.NewGuid().ToString("N");
            var unread = Convert.ToInt64(Sql("INSERT INTO DailyReport (ReportTitle, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("该工作报告还未被阅读,不能点评", (string)Post("/Office/DailyReportDetailAdd", "DailyReportId=" + unread + "&Content=c").Json("Message"));
            var read = Convert.ToInt64(Sql("INSERT INTO DailyReport (ReportTitle, ReadedBy, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", tag, "0," + AdminId()));
            Assert.Equal("新增成功", (string)Post("/Office/DailyReportDetailAdd", "DailyReportId=" + read + "&Content=c").Json("Message"));
            Assert.Equal("新增成功", (string)Post("/Office/DailyReportDetailAdd", "DailyReportId=" + read + "&Content=d").Json("Message"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT CommentTotal FROM DailyReport WHERE Id = @p0", read)));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT LatelyCommentBy FROM DailyReport WHERE Id = @p0", read)));
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT AddEmpId FROM DailReportDetail WHERE DailyReportId = @p0 AND Content = 'd'", read)));
            Assert.Equal("该工作报告已经不存在", (string)Post("/Office/DailyReportDetailAdd", "DailyReportId=987654321").Json("Message"));

            Assert.Equal("该报告已经有点评意见,不能删除", (string)Post("/Office/DailyReportDelete", "Id=" + read + "&id=" + read + "&CommentTotal=2").Json("Message"));
            Assert.Equal("删除成功", (string)Post("/Office/DailyReportDelete", "Id=" + unread + "&id=" + unread + "&ReportTitle=" + tag).Json("Message"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM DailyReport WHERE Id = @p0", unread)));
        }

        // A report's time is checked against the daily-report timing settings
        [Fact]
        public void AReportTimeLaterThanTheDailySettingAllowsIsRefused()
        {
            foreach (var setting in new[] { new[] { "DailyUnit", "0" }, new[] { "DailyDownValue", "18" }, new[] { "DailyDownTimeSet", "30" } })
            {
                Sql("INSERT INTO SettingConfigs (Cname, Name, Value, InRecycleBin) SELECT 'Daily_Comment_PushMessage', @p0, @p1, 0 FROM DUAL " +
                    "WHERE NOT EXISTS (SELECT 1 FROM SettingConfigs WHERE Cname = 'Daily_Comment_PushMessage' AND Name = @p0)", setting[0], setting[1]);
            }
            var late = Get("/Office/DailyReportGetValidTime", "ReportTypeId=1&ReportStartDate=2000-01-01").Json("Data");
            Assert.Equal("生成日志时间不能晚于当日 18:30", (string)late["data"]);
            Assert.Equal("生成日志的时间不能为空!", (string)Get("/Office/DailyReportGetValidTime", "ReportTypeId=1").Json("Data")["data"]);
            var today = Get("/Office/DailyReportGetValidTime", "ReportTypeId=1&ReportStartDate=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")).Json("Data");
            Assert.Equal("", (string)today["data"]);
        }

        [Fact]
        public void TheNewsColumnsAreListedBySort()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO ArticlesType (Name, IsInner, ParentId, IsSystem, Sort, InRecycleBin) VALUES (@p0, 0, 0, 0, -100, 0), (@p1, 0, 0, 0, -99, 0)", tag + "1", tag + "2");
            var types = Get("/Office/ArticlesTypes").Json("Data").Select(t => (string)t["Name"]).Where(n => n.StartsWith(tag)).ToList();
            Assert.Equal(new[] { tag + "1", tag + "2" }, types);
        }

        // The goods-use slips are listed by bill number and type, with their adder named
        [Fact]
        public void GoodsUseSlipsAreListedByBillAndTypeAndRefusedWithoutTheRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO GoodsUses (BillNo, Name, Type, AddBy, InRecycleBin) VALUES (@p0, 'a', 1, @p1, 0), (@p0, 'b', 2, @p1, 0), (@p0, 'c', 2, @p1, 0)", tag, AdminId());
            var slip = Get("/Office/GoodsUsesView", "billNo=" + tag).Json("Data");
            Assert.Equal(3, (int)slip["RecordTotal"]);
            Assert.Equal(2, (int)Get("/Office/GoodsUses", "billNo=" + tag + "&type=2").Json("Data")["RecordTotal"]);
            var denied = PostAs(SignInPlainUser(), "/Office/GoodsUses", "billNo=" + tag);
            Assert.False((bool)denied.Json("Result"));
            Assert.Equal("您没有权限执行此操作", (string)denied.Json("Message"));
        }

        // A fixed asset is checked, valued from its bill money and saved with its configuration
        [Fact]
        public void AFixedAssetIsValidatedValuedAndSavedWithItsConfiguration()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("资产类型不能为空,名称不能为空", (string)Post("/Office/FixedAssetsAdd", "AssetsNo=" + tag + "&DepreciationStart=2026-01-01&ResidualValueRate=5&DepreciationPeriod=5").Json("Message"));
            var type = Convert.ToInt64(Sql("INSERT INTO FixedAssetsType (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var form = "AssetsNo=" + tag + "&Name=n&Type.Id=" + type + "&DepreciationStart=2026-01-01&ResidualValueRate=5&DepreciationPeriod=5&BillMoney=20000&clist[0].AssetsId=0&clist[1].AssetsId=0";
            var added = Post("/Office/FixedAssetsAdd", form);
            Assert.True((bool)added.Json("Result"));
            var id = (long)added.Json("Data")["id"];
            Assert.Equal(1000m, Convert.ToDecimal(Sql("SELECT ResidualValue FROM FixedAssets WHERE Id = @p0", id)));
            Assert.Equal(20000m, Convert.ToDecimal(Sql("SELECT NetWorth FROM FixedAssets WHERE Id = @p0", id)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsConfig WHERE AssetsId = @p0", id)));
            Assert.Equal("资产编号已存在，不可重新添加", (string)Post("/Office/FixedAssetsAdd", form).Json("Message"));
        }

        // Use, return, repair and scrap slips are looked up by bill; the repair confirmation lists state 0 only
        [Fact]
        public void FixedAssetSlipsAreLookedUpByBillAndRepairsAwaitConfirmation()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO FixedAssetsUses (BillNo, State, InRecycleBin) VALUES (@p0, 0, 0), (@p0, 1, 0), (@p0, 0, 1)", tag);
            Sql("INSERT INTO FixedAssetsReturn (BillNo, State, InRecycleBin) VALUES (@p0, 0, 0), (@p1, 0, 0)", tag, tag + "x");
            Sql("INSERT INTO FixedAssetsRepairs (BillNo, State, InRecycleBin) VALUES (@p0, 0, 0), (@p0, 1, 0), (@p0, 1, 0)", tag);
            Sql("INSERT INTO FixedAssetsScrap (BillNo, State, InRecycleBin) VALUES (@p0, 0, 0), (@p0, 1, 0)", tag);
            Assert.Equal(2, (int)Post("/Office/FixedAssetsUsesView", "billNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal(1, (int)Post("/Office/FixedAssetsReturnView", "billNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal(3, (int)Post("/Office/FixedAssetsRepairsView", "billNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal(1, (int)Get("/Office/FixedAssetsRepairsConfirm", "billNo=" + tag).Json("Data")["RecordTotal"]);
            Assert.Equal(2, (int)Post("/Office/FixedAssetsScrapView", "billNo=" + tag).Json("Data")["RecordTotal"]);
        }

        // A month's depreciation is charged once per asset, and not before the asset's start month
        [Fact]
        public void DepreciationChargesEachAssetOncePerMonthFromItsStart()
        {
            var tag = Guid.NewGuid().ToString("N");
            var ids = Enumerable.Range(0, 2).Select(i => Convert.ToInt64(Sql("INSERT INTO FixedAssets (AssetsNo, BillMoney, NetWorth, ResidualValueRate, DepreciationPeriod, DepreciationStart, InRecycleBin) VALUES (@p0, 12000, 12000, 5, 5, @p1, 0); SELECT LAST_INSERT_ID();", tag, i == 0 ? "2026-01-01" : "2027-01-01"))).ToArray();
            var form = "ids=" + ids[0] + "&ids=" + ids[1] + "&year=2026&month=3";
            Assert.True((bool)Post("/Office/FixedAssetsDepreciationAdd", form).Json("Result"));
            Post("/Office/FixedAssetsDepreciationAdd", form);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsDepreciation WHERE Assets = @p0", ids[0])));
            Assert.Equal(570m, Convert.ToDecimal(Sql("SELECT TotalValue FROM FixedAssetsDepreciation WHERE Assets = @p0", ids[0])));
            Assert.Equal(11810m, Convert.ToDecimal(Sql("SELECT NetWorth FROM FixedAssets WHERE Id = @p0", ids[0])));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsDepreciation WHERE Assets = @p0", ids[1])));
        }

        // Asset types need a name and are listed with only their own fields and parent
        [Fact]
        public void AssetTypesNeedANameAndAreListedWithTheirParent()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal("请填写完整的参数", (string)Post("/Office/FixedAssetsTypeAdd", "Code=" + tag).Json("Message"));
            var parent = Convert.ToInt64(Sql("INSERT INTO FixedAssetsType (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag + "p"));
            Assert.True((bool)Post("/Office/FixedAssetsTypeAdd", "Name=" + tag + "&Code=c&Parent.Id=" + parent).Json("Result"));
            var type = Get("/Office/FixedAssetsType").Json("Data").Single(t => (string)t["Name"] == tag);
            Assert.Equal(parent, (long)type["Parent"]["Id"]);
            Assert.Null(type["AddTime"]);
        }

        // The car archive filters by number and car state, and is refused without the right
        [Fact]
        public void TheCarArchiveFiltersByNumberAndStateAndIsRefusedWithoutTheRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Car (CarNo, CarState, Driver, InRecycleBin) VALUES (@p0, 0, 'd', 0), (@p1, 1, 'd', 0)", tag + "a", tag + "b");
            var cars = Get("/Office/Car", "carNo=" + tag).Json("Data");
            Assert.Equal(2, (int)cars["RecordTotal"]);
            Assert.All(cars["Source"], c => Assert.True(c["CarNo"] != null && c["Driver"] == null));
            Assert.Equal(1, (int)Get("/Office/Car", "carNo=" + tag + "&carState=1").Json("Data")["RecordTotal"]);
            var denied = PostAs(SignInPlainUser(), "/Office/Car", "carNo=" + tag);
            Assert.False((bool)denied.Json("Result"));
            Assert.Equal("您没有权限执行此操作", (string)denied.Json("Message"));
        }
            private static long NewId(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        // Deleting a loan puts its books back in stock and removes its lines
        [Fact]
        public void DeletingALoanPutsItsBooksBackInStockAndRemovesItsLines()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = NewId("INSERT INTO Books (Name, BorrowCount, InventoryQuantity, InRecycleBin) VALUES (@p0, 3, 2, 0)", tag);
            var second = NewId("INSERT INTO Books (Name, BorrowCount, InventoryQuantity, InRecycleBin) VALUES (@p0, 1, 4, 0)", tag);
            var loan = NewId("INSERT INTO BooksBorrow (BillNo, State, InRecycleBin) VALUES (@p0, 2, 0)", tag);
            Sql("INSERT INTO BooksList (BelongId, BooksId, Number, ParentId, InRecycleBin) VALUES (@p0, @p1, 2, 0, 0), (@p0, @p2, 1, 0, 0)", loan, first, second);
            Assert.True((bool)Post("/Office/DeleteBooksBorrow", "id=" + loan).Json("Result"));
            Assert.Equal("1/4", Sql("SELECT CONCAT(BorrowCount, '/', InventoryQuantity) FROM Books WHERE Id = @p0", first));
            Assert.Equal("0/5", Sql("SELECT CONCAT(BorrowCount, '/', InventoryQuantity) FROM Books WHERE Id = @p0", second));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM BooksList WHERE BelongId = @p0", loan)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM BooksBorrow WHERE Id = @p0", loan)));
            Assert.Contains("系统错误", Post("/Office/DeleteBooksBorrow", "id=" + loan).Body);
        }

        // A loan's edit (a PUT) gives its old lines' books back and lends its new ones; a book's edit is saved
        [Fact]
        public void EditingALoanMovesTheStockFromItsOldLinesToItsNewOnesOnlyOnAPut()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = NewId("INSERT INTO Books (Name, BorrowCount, InventoryQuantity, InRecycleBin) VALUES (@p0, 2, 3, 0)", tag);
            var second = NewId("INSERT INTO Books (Name, BorrowCount, InventoryQuantity, InRecycleBin) VALUES (@p0, 0, 4, 0)", tag);
            var loan = NewId("INSERT INTO BooksBorrow (BillNo, State, InRecycleBin) VALUES (@p0, 2, 0)", tag);
            Sql("INSERT INTO BooksList (BelongId, BooksId, Number, ReturnNumber, NotReturnNumber, ParentId, InRecycleBin) VALUES (@p0, @p1, 2, 0, 2, 0, 0)", loan, first);
            var form = "Id=" + loan + "&BillNo=" + tag + "&Details[0].BooksId=" + first + "&Details[0].Number=1&Details[1].BooksId=" + second + "&Details[1].Number=3";
            Post("/Office/UpdateBooksBorrow", form);
            Assert.Equal("2/3", Sql("SELECT CONCAT(BorrowCount, '/', InventoryQuantity) FROM Books WHERE Id = @p0", first));
            var put = new Answer(_site.Installed.Request("PUT", "/Office/UpdateBooksBorrow", "", form, new[] { _session }, true));
            Assert.True((bool)put.Json("Result"));
            Assert.Equal("1/4", Sql("SELECT CONCAT(BorrowCount, '/', InventoryQuantity) FROM Books WHERE Id = @p0", first));
            Assert.Equal("3/1", Sql("SELECT CONCAT(BorrowCount, '/', InventoryQuantity) FROM Books WHERE Id = @p0", second));
            Assert.Equal("1/1,3/3", Sql("SELECT GROUP_CONCAT(CONCAT(Number, '/', NotReturnNumber) ORDER BY Number) FROM BooksList WHERE BelongId = @p0", loan));

            new Answer(_site.Installed.Request("PUT", "/Office/UpdateBooks", "", "Id=" + second + "&Name=" + tag + "x", new[] { _session }, true));
            Assert.Equal(tag + "x", Sql("SELECT Name FROM Books WHERE Id = @p0", second));
        }

        // A posted return is booked against its loan, its lines and its books
        [Fact]
        public void AReturnIsBookedAgainstItsLoanItsLinesAndItsBooks()
        {
            var tag = Guid.NewGuid().ToString("N");
            var book = NewId("INSERT INTO Books (Name, InventoryQuantity, InRecycleBin) VALUES (@p0, 5, 0)", tag);
            var loan = NewId("INSERT INTO BooksBorrow (BillNo, BorrowTotalCount, NotReturnCount, NotReturnMoney, State, InRecycleBin) VALUES (@p0, 3, 3, 4, 1, 0)", tag);
            var line = NewId("INSERT INTO BooksList (BelongId, BooksId, Number, ReturnNumber, NotReturnNumber, ParentId, InRecycleBin) VALUES (@p0, @p1, 3, 0, 3, 0, 0)", loan, book);
            var returns = Uri.EscapeDataString("[{\"BorrowBillNo\":\"" + tag + "\",\"ReturnCount\":2,\"ReturnMoney\":1.5}]");
            var lines = Uri.EscapeDataString("[{\"BooksId\":" + book + ",\"ParentId\":" + line + ",\"Number\":2}]");
            var answer = Post("/Office/AddEquipReturn", "BookReturnCase=" + returns + "&BooksList=" + lines);
            Assert.True((bool)answer.Json("isSucc"));
            Assert.Equal(7, Convert.ToInt32(Sql("SELECT InventoryQuantity FROM Books WHERE Id = @p0", book)));
            Assert.Equal("1/2", Sql("SELECT CONCAT(NotReturnNumber, '/', ReturnNumber) FROM BooksList WHERE Id = @p0", line));
            Assert.Equal("1/2.50/2", Sql("SELECT CONCAT(NotReturnCount, '/', CAST(NotReturnMoney AS DECIMAL(10,2)), '/', State) FROM BooksBorrow WHERE Id = @p0", loan));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM BooksReturn WHERE BorrowBillNo = @p0 AND InRecycleBin = 0", tag)));

            var twice = Uri.EscapeDataString("[{\"BorrowBillNo\":\"" + tag + "\"},{\"BorrowBillNo\":\"" + tag + "\"}]");
            Assert.Equal("操作失败！添加记录数据中有相同的借阅单号！", (string)Post("/Office/AddEquipReturn", "BookReturnCase=" + twice).Json("retMessage"));
            Assert.False((bool)Post("/Office/AddEquipReturn", "").Json("isSucc"));
        }

        // A repair slip sets its assets under repair, writes their flow, and its removal frees them
        [Fact]
        public void ARepairSlipPutsItsAssetsUnderRepairAndItsRemovalFreesThem()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = NewId("INSERT INTO FixedAssets (AssetsNo, Name, State, InRecycleBin) VALUES (@p0, 'a', 2, 0)", tag);
            var second = NewId("INSERT INTO FixedAssets (AssetsNo, Name, State, InRecycleBin) VALUES (@p0, 'b', 2, 0)", tag);
            var saved = Post("/Office/SaveRepairs", "Tel=" + tag + "&Description=d&aids[0]=" + first + "&aids[1]=" + second);
            var billNo = (string)saved.Json("billno");
            Assert.StartsWith("FARC", billNo);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsRepairs WHERE Tel = @p0 AND BillNo = @p1 AND State = 0", tag, billNo)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssets WHERE AssetsNo = @p0 AND State = 4", tag)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsFlow WHERE Assets IN (@p0, @p1) AND BusinessType = '维修'", first, second)));

            var repair = Convert.ToInt64(Sql("SELECT Id FROM FixedAssetsRepairs WHERE Tel = @p0 AND Assets = @p1", tag, first));
            var shown = Get("/Office/GetRepairs", "id=" + repair);
            Assert.Equal(tag, (string)shown.Json("assets").Single()["AssetsNo"]);
            Post("/Office/DeleteRepairs", "ids[0]=" + repair);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsRepairs WHERE Tel = @p0", tag)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT State FROM FixedAssets WHERE Id = @p0", first)));
            Assert.Equal(4, Convert.ToInt32(Sql("SELECT State FROM FixedAssets WHERE Id = @p0", second)));
        }

        // A requisition is saved with its lines, shown with its requester's name, confirmed and rejected step by step
        [Fact]
        public void AGoodsRequisitionIsSavedWithItsLinesAndConfirmedAndRejectedStepByStep()
        {
            var tag = Guid.NewGuid().ToString("N");
            var data = Uri.EscapeDataString("{\"Process\":\"11110111111\",\"CaptainType\":\"" + tag + "\"}");
            Assert.True((bool)JObject.Parse(Post("/Office/SaveGoodsSign", "data=" + data + "&goods=" + Uri.EscapeDataString("[{},{}]")).Body)["success"]);
            var id = Convert.ToInt64(Sql("SELECT Id FROM GoodsRequisition WHERE CaptainType = @p0", tag));
            var no = (string)Sql("SELECT No FROM GoodsRequisition WHERE Id = @p0", id);
            Assert.StartsWith(AdminId() + "-", no);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM GoodsRequisitionDetail WHERE GoodsRequisition = @p0", id)));
            var shown = Get("/Office/GetGoodsSign", "no=" + no).Json("Data").Single(r => (long)r["Id"] == id);
            Assert.Equal(Sql("SELECT FullName FROM `User` WHERE UserName = 'admin'"), (string)shown["RequisitionPeople"]);
            Assert.Equal(2, shown["GoodsRequisitions"].Count());
            Assert.Equal("11110111111", (string)shown["Process"]);

            Post("/Office/ConfirmRequisition", "nos=" + no + "&captains=&captain=3&planbacktime=2030-01-02&operate=0");
            Assert.Equal("11115111111", (string)Sql("SELECT Process FROM GoodsRequisition WHERE Id = @p0", id));
            Assert.Equal("领用物品", (string)Sql("SELECT CaptainType FROM GoodsRequisition WHERE Id = @p0", id));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT `Select` FROM GoodsRequisition WHERE Id = @p0", id)));
            Assert.Equal(new DateTime(2030, 1, 2), Convert.ToDateTime(Sql("SELECT PlanBackTime FROM GoodsRequisition WHERE Id = @p0", id)));

            // A captain's requisition is rejected back to step 3, with the named captains kept.
            Sql("UPDATE GoodsRequisition SET Captain = 1 WHERE Id = @p0", id);
            Post("/Office/RejectRequisition", "nos=" + no + "&captains=" + tag);
            Assert.Equal("11113111111", (string)Sql("SELECT Process FROM GoodsRequisition WHERE Id = @p0", id));
            Assert.Equal(tag, (string)Sql("SELECT MessageSelect FROM GoodsRequisition WHERE Id = @p0", id));
        }

        // Goods returns move on by who returns them (own unit or not) and whether they were let to a third party
        [Fact]
        public void GoodsReturnsAreConfirmedByWorkUnitAndThirdPartyTenancy()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 16);
            Sql("INSERT INTO GoodsReturn (No, Process, Captain, `Select`, WorkUnit, IsThird, IsThirdTenancy, IsDelete, InRecycleBin) VALUES " +
                "(@p0, '11110111111', 0, 0, 1, 0, 0, 0, 0), (@p1, '11110111111', 0, 0, 0, 0, 1, 0, 0)", tag + "a", tag + "b");
            Assert.True((bool)JObject.Parse(Post("/Office/ConfirmReturn", "nos=" + tag + "a," + tag + "b&captains=&captain=2&WorkUnit=true").Body)["success"]);
            Assert.Equal("11114111111", (string)Sql("SELECT Process FROM GoodsReturn WHERE No = @p0", tag + "a"));
            Assert.Equal("11111111111", (string)Sql("SELECT Process FROM GoodsReturn WHERE No = @p0", tag + "b"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT `Select` FROM GoodsReturn WHERE No = @p0", tag + "b")));
            Assert.Single(Get("/Office/GetReturn", "no=" + tag + "a").Json("Data"));

            Post("/Office/RejectReturn", "nos=" + tag + "a&captains=c");
            Assert.Equal("11110111111", (string)Sql("SELECT Process FROM GoodsReturn WHERE No = @p0", tag + "a"));
        }

        // A stock count records each counted goods' first and last numbers and type, and sets its stock to the count
        [Fact]
        public void AStockCountRecordsEachGoodsAndSetsItsStockToTheCount()
        {
            var tag = Guid.NewGuid().ToString("N");
            var type = NewId("INSERT INTO DictionaryData (DictionaryId, Data, Enable, Sort, InRecycleBin) VALUES (1290, @p0, 1, 1, 0)", tag);
            var first = NewId("INSERT INTO Goods (GoodsNo, Name, TypeId, InventoryQuantity, InRecycleBin) VALUES (@p0, 'a', @p1, 5, 0)", tag + "a", type);
            var second = NewId("INSERT INTO Goods (GoodsNo, Name, TypeId, InventoryQuantity, InRecycleBin) VALUES (@p0, 'b', @p1, 7, 0)", tag + "b", type);
            var form = "index=0&model[0].Id=" + first + "&model[0].GoodsNo=" + tag + "a&model[0].Name=a&model[0].TypeId=" + type + "&model[0].InventoryQuantity=5&model[0].LastNumber=3"
                + "&model[1].Id=" + second + "&model[1].GoodsNo=" + tag + "b&model[1].Name=b&model[1].TypeId=" + type + "&model[1].InventoryQuantity=7&model[1].LastNumber=9";
            var counted = Post("/Office/SaveGoodsInventory", form);
            Assert.Equal(2, counted.Json("Data")["Goods"].Count());
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT InventoryQuantity FROM Goods WHERE Id = @p0", first)));
            Assert.Equal(9, Convert.ToInt32(Sql("SELECT InventoryQuantity FROM Goods WHERE Id = @p0", second)));
            Assert.Equal(tag, (string)Sql("SELECT Type FROM GoodsInventory WHERE GoodsNo = @p0 AND FirstNumber = 5 AND LastNumber = 3", tag + "a"));
            var inventory = Convert.ToInt64(Sql("SELECT Id FROM GoodsInventory WHERE GoodsNo = @p0", tag + "b"));

            Post("/Office/DeleteGoodsInventory", "invIds[0]=" + inventory + "&invIds[1]=");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM GoodsInventory WHERE GoodsNo LIKE @p0", tag + "%")));
        }

        // Purchase lines are searched by goods number and, once bought, marked bought on the day
        [Fact]
        public void PurchaseLinesAreSearchedByGoodsNumberAndMarkedBought()
        {
            var tag = Guid.NewGuid().ToString("N");
            var goods = NewId("INSERT INTO Goods (GoodsNo, Name, InRecycleBin) VALUES (@p0, 'g', 0)", tag);
            Sql("INSERT INTO GoodsPurchase (GoodsNo, Name, Goods, State, InRecycleBin) VALUES (@p0, 'a', @p3, 0, 0), (@p1, 'b', @p3, 0, 0), (@p2, 'c', @p3, 1, 0)", tag + "a", tag + "b", tag + "c", goods);
            var open = Get("/Office/ListGoodsPurchase", "IsToday=false&SearchKey=" + tag).Json("Data");
            Assert.Equal(new[] { tag + "a", tag + "b" }, open.Select(p => (string)p["GoodsNo"]).OrderBy(n => n));

            Post("/Office/ModifyGoodsPurchaseStat", "nos=" + tag + "a," + tag + "b&stat=1");
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM GoodsPurchase WHERE GoodsNo LIKE @p0 AND State = 1 AND PurchaseDate = CURDATE()", tag + "%")));
        }

        // A scrap request goes to the asset department, is approved, and scrapping it scraps its asset
        [Fact]
        public void AScrapRequestIsReviewedApprovedAndScrapsItsAsset()
        {
            var tag = Guid.NewGuid().ToString("N");
            SignInPlainUser();
            var reviewer = PlainUserId;
            Sql("UPDATE Role SET RoleType = 3 WHERE Id = (SELECT Role FROM `User` WHERE Id = @p0)", reviewer);
            var asset = NewId("INSERT INTO FixedAssets (AssetsNo, Name, State, InRecycleBin) VALUES (@p0, 'a', 2, 0)", tag);
            var scrap = NewId("INSERT INTO FixedAssetsScrap (Assets, BillNo, State, InRecycleBin) VALUES (@p0, @p1, 1, 0)", asset, tag);

            Post("/Office/EditState", "Id=" + scrap + "&State=" + Uri.EscapeDataString("资产管理部审核中") + "&IsStopDepreciation=true");
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM FixedAssetsScrap WHERE Id = @p0", scrap)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ToBeDone WHERE RelationId = @p0 AND `To` = @p1 AND RelationType = 2", scrap, reviewer)));
            Assert.True(Convert.ToBoolean(Sql("SELECT IsStopDepreciation FROM FixedAssets WHERE Id = @p0", asset)));

            Post("/Office/EditState", "Id=" + scrap + "&State=" + Uri.EscapeDataString("审批通过") + "&Result=true&BillNo=" + tag + "b");
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT State FROM FixedAssetsScrap WHERE Id = @p0", scrap)));
            Assert.Equal(tag + "b", (string)Sql("SELECT BillNo FROM FixedAssetsScrap WHERE Id = @p0", scrap));

            Post("/Office/EditState", "Id=" + scrap + "&State=" + Uri.EscapeDataString("报废"));
            Assert.Equal(5, Convert.ToInt32(Sql("SELECT State FROM FixedAssetsScrap WHERE Id = @p0", scrap)));
            Assert.Equal(6, Convert.ToInt32(Sql("SELECT State FROM FixedAssets WHERE Id = @p0", asset)));

            Post("/Office/DelScrap", "ids[0]=" + scrap + "&ids[1]=987654321");
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM FixedAssetsScrap WHERE Id = @p0", scrap)));
        }

        // A month's depreciation is booked once per asset from its start month, lowering its net worth
        [Fact]
        public void AMonthsDepreciationIsBookedOncePerAssetFromItsStartMonth()
        {
            var year = new Random().Next(2100, 2900);
            var asset = NewId("INSERT INTO FixedAssets (Name, BillMoney, ResidualValueRate, DepreciationPeriod, DepreciationStart, NetWorth, IsStopDepreciation, StopDepreciation, InRecycleBin) VALUES ('d', 1200, 0, 1, @p0, 1200, 0, @p0, 0)", new DateTime(year, 1, 15));
            Post("/Office/SaveDepreciation", "year=" + year + "&month=3&type=1");
            Post("/Office/SaveDepreciation", "year=" + year + "&month=3&type=1");
            Post("/Office/SaveDepreciation", "year=" + (year - 1) + "&month=12&type=1");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FixedAssetsDepreciation WHERE Assets = @p0", asset)));
            Assert.Equal(300m, Convert.ToDecimal(Sql("SELECT TotalValue FROM FixedAssetsDepreciation WHERE Assets = @p0", asset)));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT TotalMonth FROM FixedAssetsDepreciation WHERE Assets = @p0", asset)));
            Assert.Equal(1100m, Convert.ToDecimal(Sql("SELECT NetWorth FROM FixedAssets WHERE Id = @p0", asset)));
        }

        // The work-report lists give a member's live reports, the subordinate's within the period asked
        [Fact]
        public void TheWorkReportListsGiveAMembersLiveReportsWithinThePeriod()
        {
            var session = SignInPlainUser();
            var me = PlainUserId;
            Sql("INSERT INTO DailReportDetail (AddEmpId, AddEmpName, AddTime, TomorrowWorkPlan, TodayWorkPlan, State, ReadMark, InRecycleBin) VALUES " +
                "(@p0, 'n', '2031-03-02', 'a', 'p', 0, 'r1', 0), (@p0, 'n', '2031-03-05', 'b', NULL, 1, 'r2', 0), (@p0, 'n', '2031-04-01', 'c', NULL, 0, 'r3', 0), (@p0, 'n', '2031-03-03', 'd', NULL, 0, 'r4', 1)", me);
            var mine = JArray.Parse(PostAs(session, "/Office/GetMySubordinate", "flag=true").Body);
            Assert.Equal(new[] { "a", "b", "c" }, mine.Select(r => (string)r["TomorrowWorkPlan"]));
            Assert.Equal(new[] { "已提交", "已批阅", "已提交" }, mine.Select(r => (string)r["State"]));
            Assert.Equal("2031年03月02日", (string)mine[0]["Time"]);
            var march = JArray.Parse(Get("/Office/GetSubordinateDailReport", "flag=false&userId=" + me + "&startTime=2031-03-01&endTime=2031-03-31").Body);
            Assert.Equal(new[] { "r1", "r2" }, march.Select(r => (string)r["ReadMark"]));
        }

        // Approvers added to a report are kept as approval records, one per approver; sending is not written
        [Fact]
        public void ApproversAddedToAReportAreKeptAsApprovalRecords()
        {
            var tag = Guid.NewGuid().ToString("N");
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", tag));
            var session = SignInPlainUser();
            var me = PlainUserId;
            Sql("UPDATE `User` SET `Group` = @p0 WHERE Id = @p1", group, me);
            var report = new Random().Next(100000000, 999999999);
            var data = Uri.EscapeDataString("[{\"DailReportId\":" + report + ",\"UserId\":" + me + ",\"Auditind\":true},{\"DailReportId\":" + (report + 1) + ",\"UserId\":" + AdminId() + ",\"Auditind\":false}]");
            var saved = PostAs(session, "/Office/DailyReportAddAllot", "daily.TodayWorkPlan=plan&daily.TodayWorkDone=done&data=" + data);
            Assert.True((bool)saved.Json("Result"));
            Assert.Equal(2, saved.Json("Data").Count());
            var expected = string.Join("|", Sql("SELECT FullName FROM `User` WHERE Id = @p0", me), Sql("SELECT FullName FROM `User` WHERE Id = @p0", AdminId()));
            Assert.Equal(expected, (string)Sql("SELECT GROUP_CONCAT(CP ORDER BY SystemPk SEPARATOR '|') FROM WorkAndFinance WHERE SystemPk IN (@p0, @p1) AND SystemName = 2 AND Code = 'UserDaily' AND Adept = @p2 AND CreateBy = @p3", report, report + 1, tag, me));
            Assert.Equal("今日完成工作：done;记工作日报：plan", (string)Sql("SELECT PurchaseContent FROM WorkAndFinance WHERE SystemPk = @p0", report));
            var sent = new Answer(_site.Installed.Request("POST", "/Office/DailyReportAddAllot", "", "btnflag=1&data=" + Uri.EscapeDataString("[{\"DailReportId\":" + (report + 2) + ",\"UserId\":" + me + ",\"Auditind\":true}]"), new[] { session, "X-Requested-With: XMLHttpRequest" }, true));
            Assert.Equal("098", (string)sent.Json("Code"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM WorkAndFinance WHERE SystemPk = @p0", report + 2)));
        }

        private static string[] Rows(Answer answer, Func<JToken, string> value)
        {
            return ((JObject)answer.Json("Data")).Properties().Select(p => value(p.Value)).ToArray();
        }

        // The document query lists the live users the member added (his own range), paged by start and limit
        [Fact]
        public void TheDocumentQueryListsTheMembersOwnRecordsPagedByStartAndLimit()
        {
            var session = SignInPlainUser();
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            Sql("INSERT INTO `User` (UserName, FullName, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, AddBy, InRecycleBin) VALUES " +
                "(CONCAT(@p0, 'a'), 'a', '', 1, 0, 0, 0, 0, 0, @p1, 0), (CONCAT(@p0, 'b'), 'b', '', 1, 0, 0, 0, 0, 0, @p1, 0), (CONCAT(@p0, 'c'), 'c', '', 1, 0, 0, 0, 0, 0, @p1, 1), (CONCAT(@p0, 'd'), 'd', '', 1, 0, 0, 0, 0, 0, @p2, 0)",
                tag, PlainUserId, AdminId());
            var all = _site.Installed.Get("/Office/DocumentManagement", "", true, session);
            Assert.Equal(2, (int)all.Json("Total"));
            Assert.Equal(new[] { tag + "a", tag + "b" }, Rows(all, r => (string)r["UserName"]));
            var page = _site.Installed.Get("/Office/DocumentManagement", "start=1&limit=1", true, session);
            Assert.Equal(new[] { tag + "b" }, Rows(page, r => (string)r["UserName"]));
            Assert.Equal(2, (int)page.Json("Total"));
            Assert.Equal(4L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE UserId = @p0 AND ActionDescription = 'queryDocument'", PlainUserId)));
        }

        // The recently-viewed query lists the records of today or of the week; another period is no answer
        [Fact]
        public void TheRecentlyViewedQueryListsTodaysOrTheWeeksRecordsAndAnswersNothingForAnotherPeriod()
        {
            var session = SignInPlainUser();
            var me = PlainUserId.ToString();
            Sql("INSERT INTO LogBrowse (UpdateDate, UpdateBy, InRecycleBin) VALUES (NOW(), @p0, 0), (NOW(), @p0, 0), (@p1, @p0, 0), (@p2, @p0, 0)", PlainUserId, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-30));
            Func<string, Answer> viewed = period => new Answer(_site.Installed.Request("POST", "/Office/GetMRecentlyViewResult", "filterperson=" + period, "", new[] { session }, true));
            var today = viewed("today");
            Assert.Equal(2, Rows(today, r => (string)r["UpdateBy"]["text"]).Count(id => id == me));
            // Each row shows its own browse time
            var browsed = ((DateTime)Sql("SELECT MAX(UpdateDate) FROM LogBrowse WHERE UpdateBy = @p0", PlainUserId)).ToString("YMDHM");
            Assert.Equal(new[] { browsed, browsed }, Rows(today, r => (string)r["UpdateBy"]["text"] == me ? (string)r["UpdateDate"] : null).Where(d => d != null));
            var week = viewed("week");
            Assert.Equal(3, Rows(week, r => (string)r["UpdateBy"]["text"]).Count(id => id == me));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE UserId = @p0 AND ActionDescription = 'pv'", PlainUserId)));
            Assert.Equal("", viewed("year").Body);
        }

        // The personal archive gives the member's own fields, and only his
        [Fact]
        public void ThePersonalArchiveGivesTheMembersOwnFields()
        {
            var session = SignInPlainUser();
            Sql("UPDATE `User` SET Motto = 'carpe diem', Address = 'road 1', Mobile = '13800000000' WHERE Id = @p0", PlainUserId);
            var archive = PostAs(session, "/Office/GetBasicInformationOfPersonalDocuments", "");
            Assert.Equal(1, (int)archive.Json("Total"));
            var row = archive.Json("Data")["0"];
            Assert.Equal(new[] { "carpe diem", "road 1", "13800000000" }, new[] { (string)row["Motto"], (string)row["Address"], (string)row["MobilePhoneNumber"] });
        }

        // A report with no work item yet gets a new one (the work look-up answers null, not an error)
        [Fact]
        public void AReportWithoutAWorkItemGetsANewOne()
        {
            var session = SignInPlainUser();
            var report = DateTime.Now.Ticks;
            Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES ('g', 0); UPDATE `User` SET `Group` = LAST_INSERT_ID() WHERE Id = @p0", PlainUserId);
            var data = Uri.EscapeDataString("[{\"DailReportId\":" + report + ",\"Auditind\":true,\"UserId\":" + PlainUserId + "}]");
            Assert.True((bool)PostAs(session, "/Office/DailyReport", "data=" + data).Json("Result"));
            Assert.Equal("UserDaily", (string)Sql("SELECT Code FROM WorkAndFinance WHERE SystemName = 2 AND SystemPk = @p0", report));
        }

        // Categories, comments and notices store the name and text posted with them
        [Fact]
        public void CategoriesCommentsAndNoticesStoreTheirNameAndText()
        {
            var tag = Guid.NewGuid().ToString("N");
            Post("/Office/CategoryAdd", "Name=" + tag + "&CategoryColor=red");
            Assert.Equal("red", (string)Sql("SELECT CategoryColor FROM CalCategory WHERE Name = @p0", tag));
            Post("/Office/ArticlesCommentAdd", "ArticlesId=1&Content=" + tag);
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT EmpId FROM ArticlesComment WHERE Content = @p0", tag)));
            Post("/Tools/AnnouncementAdd", "Title=" + tag + "&Content=" + tag);
            Assert.Equal(tag, (string)Sql("SELECT Content FROM Announcement WHERE Title = @p0", tag));
            Post("/Tools/OrgNotifyAdd", "User=" + AdminId() + "&Content=" + tag);
            Assert.Equal(AdminId(), Convert.ToInt64(Sql("SELECT User FROM OrgNotify WHERE Content = @p0", tag)));
        }

        // A car is bound from the unprefixed form, so its Model field no longer takes the parameter's place
        [Fact]
        public void ACarWithAModelIsAddedAndEdited()
        {
            var tag = Guid.NewGuid().ToString("N");
            var car = (long)Post("/Office/CarAdd", "CarNo=" + tag + "&Model=m1").Json("Data")["Id"];
            Assert.Equal("m1", (string)Sql("SELECT Model FROM Car WHERE Id = @p0", car));
            Assert.Equal("已更新车辆信息", (string)Post("/Office/CarUpdate", "Id=" + car + "&id=" + car + "&CarNo=" + tag + "&Model=m2").Json("Message"));
            Assert.Equal("m2", (string)Sql("SELECT Model FROM Car WHERE Id = @p0", car));
        }

        // A purchase request's bill is the purchase module's current bill, the one the purchase save puts its rows under
        [Fact]
        public void APurchaseSaveJoinsTheBillTheLastRequestNumbered()
        {
            var tag = Guid.NewGuid().ToString("N");
            Post("/Office/GoodsPurchaseAdd", "AddTime=2030-01-03&list[0].Name=" + tag);
            var bill = (string)Sql("SELECT BillNo FROM GoodsPurchase WHERE Name = @p0", tag);
            var saved = Post("/Office/SaveGoodsPurchase", "AddTime=2030-01-03&ReMark=r&data=" + Uri.EscapeDataString("[{\"Name\":\"s" + tag + "\"}]"));
            Assert.Equal(bill, (string)Sql("SELECT BillNo FROM GoodsPurchase WHERE Name = @p0", "s" + tag));
            // The answer writes the request with its adder, loaded in the request's session
            Assert.Equal("s" + tag, (string)saved.Json("Data")[0]["Name"]);
        }

        // A result whose data is JSON the code built is written as it is (it was walked token by token until the stack overflowed)
        [Fact]
        public void TheDailyReportDetailAndTheContactOwnersAnswerTheJsonTheyBuild()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = Convert.ToInt64(Sql("INSERT INTO DailReportDetail (AddEmpName, TomorrowWorkPlan, State, AddTime, InRecycleBin) VALUES (@p0, 'c', 0, NOW(), 0); SELECT LAST_INSERT_ID()", tag));
            var detail = Post("/Office/GetSubDailReport", "data=" + id).Json("Data");
            Assert.Equal(new[] { tag, "c" }, new[] { (string)detail["UserName"], (string)detail["TomorrowWorkPlan"] });
            var owners = (JObject)Post("/Office/GetOwnerOfContacts", "").Json("Data");
            Assert.Contains(owners.Properties(), p => (string)p.Value["User"]["text"] == "admin");
        }
    }
}
