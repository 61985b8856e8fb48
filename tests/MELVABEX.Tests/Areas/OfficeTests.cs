using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The office jobs (issue A8: OfficeController) through the hosted site, behind the licence.</summary>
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
            Assert.Equal("请选择车辆", (string)Post("/Office/CarAppointAdd", "Id=" + apply + "&id=" + apply + "&State=2").Json("Message"));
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

        [Fact]
        public void TheNewsColumnsAreListedBySort()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO ArticlesType (Name, IsInner, ParentId, IsSystem, Sort, InRecycleBin) VALUES (@p0, 0, 0, 0, -100, 0), (@p1, 0, 0, 0, -99, 0)", tag + "1", tag + "2");
            var types = Get("/Office/ArticlesTypes").Json("Data").Select(t => (string)t["Name"]).Where(n => n.StartsWith(tag)).ToList();
            Assert.Equal(new[] { tag + "1", tag + "2" }, types);
        }
    }
}
