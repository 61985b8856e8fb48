using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The service jobs (ServicesController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ServicesTests : SignedInTest
    {
        public ServicesTests(SiteFixture site)
            : base(site)
        {
        }

        private Answer Post(string path, string form, string session = null)
        {
            return new Answer(_site.Installed.Request("POST", path, "", form, new[] { session ?? _session }, true));
        }

        /// <summary>A customer with two contacts; returns its id.</summary>
        private static long CustomerWithTwoContacts(string name)
        {
            var id = Convert.ToInt64(Sql("INSERT INTO Customer (Name, InRecycleBin, OwnerType) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", name));
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0), (@p2, @p1, 0)", name + "-a", id, name + "-b");
            return id;
        }

        [Fact]
        public void TheServiceDeskCountsTodaysCallsComplaintsFollowUpsAndServices()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Calls (CallsMobile, AddTime, InRecycleBin) VALUES (@p0, NOW() - INTERVAL 1 MINUTE, 0), (@p0, NOW() - INTERVAL 2 MINUTE, 0), (@p0, NOW() - INTERVAL 3 MINUTE, 1), (@p0, NOW() - INTERVAL 1 DAY, 0)", tag);
            var counts = _site.Installed.Get("/Services/TopCount", "", true, _session);
            Assert.Equal(true, (bool)counts.Json("Result"));
            var calls = counts.Json("Data")["calls"];
            var today = Convert.ToInt32(Sql("SELECT COUNT(*) FROM Calls WHERE InRecycleBin = 0 AND AddTime > CURDATE() AND AddTime < NOW()"));
            Assert.True(today >= 2);
            Assert.Equal(today, (int)calls["todayCallCount"]);
            // The day-over-day rate is measured against yesterday's count
            var yesterday = (int)calls["yesterdayCallCount"];
            Assert.Equal((int)((decimal)(today - yesterday) / yesterday * 100) + "RATE_SUFFIX", (string)calls["todayNowAdd"]);
        }

        [Fact]
        public void AnIncomingCallFilesItsCallerAsACustomerAndTheNumberCannotBeFiledTwice()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 16);
            var added = Post("/Services/CallsAdd", "CallNum=" + tag + "&Name=" + tag);
            Assert.Equal("新增成功", (string)added.Json("Message"));
            var customer = Convert.ToInt64(Sql("SELECT Id FROM Customer WHERE Name = @p0", tag));
            var call = Convert.ToInt64(Sql("SELECT Id FROM Calls WHERE CallNum = @p0 AND Cid = @p1", tag, customer));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageFlow WHERE MessageFlowType = '来电' AND ((ModelName = 'Calls' AND ModelId = @p0) OR (ModelName = 'Customer' AND ModelId = @p1))", call, customer)));

            var detail = _site.Installed.Get("/Services/CallsDetail", "id=" + call, true, _session).Json("Data");
            Assert.Equal(tag, (string)detail["CallNum"]);
            Assert.Equal(customer, (long)detail["Cid"]);

            Assert.Equal("新增失败,联系电话已经存在", (string)Post("/Services/CallsAdd", "CallNum=" + tag + "&Name=other").Json("Message"));
            Assert.Equal("此手机号已存在", (string)Post("/Services/CallCenterAdd", "CallNum=" + tag + "&Name=other").Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Calls WHERE CallNum = @p0", tag)));

            Assert.Equal("删除成功", (string)Post("/Services/CallsDel", "Id=" + call + "&id=" + call).Json("Message"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Calls WHERE Id = @p0", call)));
            Assert.Equal("没有操作权限", (string)Post("/Services/CallCenterAdd", "CallNum=x", SignInPlainUser()).Json("Message"));
        }

        [Fact]
        public void AFollowUpWithANextReturnSavesThePlanAndTheDetailShowsTheCustomersContacts()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = CustomerWithTwoContacts(tag);
            var added = Post("/Services/FollowUpAdd", "CustomerId=" + customer + "&Theme=" + tag + "&ServiceTime=2026-01-05&IsNextReturn=true&NextReturnTime=2030-01-02&NextReturnContent=plan-" + tag);
            Assert.Equal(true, (bool)added.Json("Result"));
            Assert.Equal("添加成功", (string)added.Json("Message"));

            var plan = Convert.ToInt64(Sql("SELECT Id FROM FollowUp WHERE ContactBak = @p0", "plan-" + tag));
            var record = Convert.ToInt64(Sql("SELECT Id FROM FollowUp WHERE Theme = @p0 AND ParentId = @p1 AND NextReturnContent IS NULL", tag, plan));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT Status FROM FollowUp WHERE Id = @p0", plan)));

            var detail = _site.Installed.Get("/Services/FollowUpDetail", "id=" + record, true, _session);
            var data = detail.Json("Data");
            Assert.Equal(tag, (string)data["Theme"]);
            Assert.Equal(new[] { tag + "-a", tag + "-b" }, data["children"].Select(c => (string)c["Name"]).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void ThePlannedNextVisitOfAFollowUpIsCountedAsAPlan()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            Post("/Services/FollowUpAdd", "CustomerId=" + customer + "&Theme=" + tag + "&ServiceTime=2026-01-05&IsNextReturn=true&NextReturnTime=2030-01-02&NextReturnContent=plan");
            Assert.Equal(1, (int)Post("/Services/GetFollowupList", "sKey=" + tag).Json("planCallNums"));
        }

        [Fact]
        public void AnEditedComplaintGivesItsCustomerTheLatestComplaintTime()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            var id = Convert.ToInt64(Sql("INSERT INTO Complaints (Ttirle, CustomerId, IsDelete, AddTime, InRecycleBin) VALUES (@p0, @p1, 0, '2026-01-01', 0); SELECT LAST_INSERT_ID();", tag, customer));
            var edited = Post("/Services/ComplaintsEdit", "Id=" + id + "&id=" + id + "&CustomerId=" + customer + "&Ttirle=" + tag + "&AddTime=2026-02-03");
            Assert.Equal("保存成功！", (string)edited.Json("Message"));
            Assert.Equal(new DateTime(2026, 2, 3), Convert.ToDateTime(Sql("SELECT LastVisit FROM Customer WHERE Id = @p0", customer)));
        }

        [Fact]
        public void FollowUpWritesNeedTheirPermissionAndABatchDeleteNeedsASelection()
        {
            var tag = Guid.NewGuid().ToString("N");
            var refused = Post("/Services/FollowUpAdd", "CustomerId=1&Theme=" + tag + "&ServiceTime=2026-01-05", SignInPlainUser());
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal("添加失败", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FollowUp WHERE Theme = @p0", tag)));

            var none = Post("/Services/FollowUpDelAll", "");
            Assert.Equal("请选择要删除的记录", (string)none.Json("Message"));

            Post("/Services/FollowUpAdd", "CustomerId=1&Theme=" + tag + "&ServiceTime=2026-01-05");
            var ids = Convert.ToInt64(Sql("SELECT Id FROM FollowUp WHERE Theme = @p0", tag));
            Assert.Equal(true, (bool)Post("/Services/FollowUpDelAll", "deleteIds[0]=" + ids).Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM FollowUp WHERE Id = @p0", ids)));
        }

        [Fact]
        public void AServiceRequestIsSavedWithItsDisposalAndItsDetailListsBoth()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = CustomerWithTwoContacts(tag);
            var added = Post("/Services/CServicesAdd", "CustomerId=" + customer + "&Title=" + tag + "&DisposeDetail.Process=called-" + tag);
            Assert.Equal("客户服务新增成功", (string)added.Json("Message"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM CusServices WHERE Title = @p0", tag));

            var data = _site.Installed.Get("/Services/CServicesDetail", "id=" + id, true, _session).Json("Data");
            Assert.Equal(tag, (string)data["Title"]);
            Assert.Contains("called-" + tag, data["DetailList"].Select(d => (string)d["Process"]));
            Assert.Equal(2, data["children"].Count());

            Assert.Equal("客户服务删除成功", (string)Post("/Services/CServicesDel", "Id=" + id + "&id=" + id).Json("Message"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM CusServices WHERE Id = @p0", id)));
        }

        [Fact]
        public void DisposalResultsAreAddedEditedAndDeletedAndEachAnswerListsTheRecordsOwnResults()
        {
            var serve = 900000000L + new Random().Next(1000000);
            var first = Post("/Services/CServicesDisposeAdd", "ServeId=" + serve + "&Process=first").Json("Data");
            Assert.Equal(new[] { "first" }, first.Select(d => (string)d["Process"]).ToArray());
            var second = Post("/Services/CServicesDisposeAdd", "ServeId=" + serve + "&Process=second").Json("Data");
            Assert.Equal(new[] { "first", "second" }, second.Select(d => (string)d["Process"]).OrderBy(p => p).ToArray());

            var id = (long)second.Single(d => (string)d["Process"] == "first")["Id"];
            var edited = Post("/Services/CServicesDisposeEdit", "Id=" + id + "&id=" + id + "&ServeId=" + serve + "&Process=changed").Json("Data");
            Assert.Equal(new[] { "changed", "second" }, edited.Select(d => (string)d["Process"]).OrderBy(p => p).ToArray());
            var left = Post("/Services/CServicesDisposeDel", "Id=" + id + "&id=" + id + "&ServeId=" + serve).Json("Data");
            Assert.Equal(new[] { "second" }, left.Select(d => (string)d["Process"]).ToArray());
        }

        [Fact]
        public void AServiceRequestNeedsThePermissionAndAMissingOneIsReported()
        {
            var tag = Guid.NewGuid().ToString("N");
            var refused = Post("/Services/CServicesAdd", "Title=" + tag, SignInPlainUser());
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal("客户服务新增失败", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CusServices WHERE Title = @p0", tag)));

            var missing = _site.Installed.Get("/Services/CServicesDetail", "id=999999999", true, _session);
            Assert.Equal(false, (bool)missing.Json("Result"));
            Assert.Equal("该客户服务不存在", (string)missing.Json("Code"));
        }

        [Fact]
        public void TheComplaintLookupsOfferOnlyTheEnabledEntriesOfTheirDictionary()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, InRecycleBin) VALUES (100086, 0, @p0, 1, 1, 0), (100086, 0, @p1, 2, 1, 0), (100086, 0, @p2, 3, 0, 0), (100091, 0, @p3, 1, 1, 0)",
                tag + "-a", tag + "-b", tag + "-off", tag + "-way");
            var data = _site.Installed.Get("/Services/GetComplaintsDictionary", "", true, _session).Json("Data");
            Assert.Equal(new[] { tag + "-a", tag + "-b" }, data["Source"].Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)).OrderBy(d => d).ToArray());
            Assert.Equal(new[] { tag + "-way" }, data["processWay"].Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)).ToArray());
        }

        [Fact]
        public void AComplaintIsSavedWithItsDisposalMarksTheCustomerAndOnceDeletedIsNoLongerShown()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = CustomerWithTwoContacts(tag);
            var added = Post("/Services/ComplaintsAdd", "CustomerId=" + customer + "&Ttirle=" + tag + "&AddTime=2026-03-04&DisposeDetail.Process=handled-" + tag);
            Assert.Equal(true, (bool)added.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM Complaints WHERE Ttirle = @p0", tag));
            Assert.Equal(new DateTime(2026, 3, 4), Convert.ToDateTime(Sql("SELECT LastVisit FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DisposeDetail WHERE ServeId = @p0 AND TypeId = 2 AND Process = @p1", id, "handled-" + tag)));

            var data = _site.Installed.Get("/Services/ComplaintsDetail", "id=" + id, true, _session).Json("Data");
            Assert.Contains("handled-" + tag, data["DetailList"].Select(d => (string)d["Process"]));
            Assert.Equal(2, data["children"].Count());

            // Without the rights a complaint is neither added nor shown
            var plain = SignInPlainUser();
            Assert.Equal(false, (bool)Post("/Services/ComplaintsAdd", "CustomerId=" + customer + "&Ttirle=" + tag + "x", plain).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Complaints WHERE Ttirle = @p0", tag + "x")));
            Assert.Equal("未授权访问！", (string)_site.Installed.Get("/Services/ComplaintsDetail", "id=" + id, true, plain).Json("Message"));

            Assert.Equal("删除成功！", (string)Post("/Services/ComplaintsDel", "Id=" + id + "&id=" + id).Json("Message"));
            Assert.Equal("未授权访问！", (string)_site.Installed.Get("/Services/ComplaintsDetail", "id=" + id, true, _session).Json("Message"));
        }

        // An edit or delete posts a few fields of a stored record, the rest stay; a detail gives the stored record
        [Fact]
        public void AServiceEditOrDeleteKeepsTheFieldsNotPostedAndADetailTheStoredOnes()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            Post("/Services/CServicesAdd", "CustomerId=" + customer + "&Title=" + tag + "&Comment=a");
            var id = Convert.ToInt64(Sql("SELECT Id FROM CusServices WHERE Title = @p0 AND AddBy = @p1 AND AddTime IS NOT NULL", tag, Admin()));
            Post("/Services/CServicesEdit", "Id=" + id + "&id=" + id + "&Comment=b");
            Post("/Services/CServicesDel", "Id=" + id + "&id=" + id);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CusServices WHERE Id = @p0 AND Title = @p1 AND CustomerId = @p2 AND Comment = 'b' AND InRecycleBin = 1 AND AddBy IS NOT NULL", id, tag, customer)));

            FollowUp(customer, 0, 0, false, null);
            FollowUp(customer, 0, 0, false, null);
            var follow = Convert.ToInt64(Sql("SELECT MAX(Id) FROM FollowUp WHERE CustomerId = @p0", customer));
            Assert.Equal("修改成功", (string)Post("/Services/FollowUpEdit", "Id=" + follow + "&Theme=" + tag).Json("Message"));
            Assert.Equal("删除成功", (string)Post("/Services/FollowUpDel", "Id=" + follow + "&id=" + follow).Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM FollowUp WHERE Id = @p0 AND Theme = @p1 AND CustomerId = @p2 AND Enable = 1 AND AddBy IS NOT NULL AND AddTime IS NOT NULL", follow, tag, customer)));

            var detail = Convert.ToInt64(Sql("INSERT INTO DisposeDetail (ServeId, Process, EmployeeId, InRecycleBin) VALUES (5, @p0, 1, 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal(tag, (string)Post("/Services/CServicesDisposeDetail", "id=" + detail).Json("Data")["Process"]);
        }

        private static long Admin()
        {
            return Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
        }

        /// <summary>A customer the admin added; returns its id.</summary>
        private static long AdminCustomer(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO Customer (Name, InRecycleBin, OwnerType, Type, IsOpen, AddBy, AddTime) VALUES (@p0, 0, 0, 0, 0, @p1, NOW()); SELECT LAST_INSERT_ID();", name, Admin()));
        }

        private static void FollowUp(long customer, int plan, int status, bool fromPlan, object linkCall)
        {
            Sql("INSERT INTO FollowUp (CustomerId, CustomerType, IsNextReturn, ServiceTime, Status, ChangeVal, Enable, InRecycleBin, AddBy, AddTime, `Plan`, DatefromPlan, LinkCall) " +
                "VALUES (@p0, 0, 0, NOW(), @p1, 0, 0, 0, @p2, NOW(), @p3, @p4, @p5)", customer, status, Admin(), plan, fromPlan, linkCall);
        }

        [Fact]
        public void TheFollowUpListCountsThisMonthsVisitsAndPlansAndListsTheVisitsNotTakenFromAPlan()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            var call = Convert.ToInt64(Sql("INSERT INTO Calls (CallNum, AddTime, InRecycleBin) VALUES (@p0, NOW(), 0); SELECT LAST_INSERT_ID();", tag));
            FollowUp(customer, 0, 0, false, null);
            FollowUp(customer, 0, 0, false, call);
            FollowUp(customer, 0, 0, true, null);
            FollowUp(customer, 1, 1, false, call);
            FollowUp(customer, 1, 0, false, null);
            FollowUp(customer, 0, 1, false, null);

            var list = Post("/Services/GetFollowupList", "sKey=" + tag);
            Assert.Equal(3, (int)list.Json("callsNums"));
            Assert.Equal(2, (int)list.Json("callsNumsValid"));
            Assert.Equal(2, (int)list.Json("planCallNums"));
            Assert.Equal(1, (int)list.Json("actualCallsNums"));
            var visits = list.Json("callsData");
            Assert.Equal(new[] { 0, 1 }, visits.Select(v => (int)v["linkcall"]).OrderBy(l => l).ToArray());
            Assert.All(visits, v => { Assert.Equal(tag, (string)v["cname"]); Assert.Equal("temp", (string)v["type"]); Assert.Equal("admin", (string)v["uname"]); });

            Assert.Equal(0, (int)Post("/Services/GetFollowupList", "sKey=" + tag + "&type=%E4%B8%8A%E6%9C%88").Json("callsNums"));
        }

        [Fact]
        public void TheServiceListGivesEachRequestsStateTypeWaySourceAndOwnerAndAnUnknownPeriodGivesNothing()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            Func<string, int?, long> entry = (data, type) => Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, IsDefault, Type, InRecycleBin) VALUES (0, 0, @p0, 0, 1, 0, @p1, 0); SELECT LAST_INSERT_ID();", data, type));
            long finish = entry(tag + "-done", null), kind = entry(tag + "-kind", null), source = entry(tag + "-phone", null), way = entry(tag + "-way", 3);
            Sql("INSERT INTO CusServices (CustomerId, Finish, Type, Source, Comment, OriginalWay, AddBy, AddTime, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, 'one', @p4, @p5, NOW(), 0), (@p0, @p1, @p2, NULL, 'two', @p4, @p5, NOW(), 0)",
                customer, finish, kind, source, way, Admin());

            var list = Post("/Services/GetCusServicesList", "time=%E5%85%A8%E9%83%A8&sKey=" + tag + "&finish=" + finish + "&type=" + kind);
            Assert.Equal(true, (bool)list.Json("success"));
            var data = list.Json("data").OrderBy(d => (string)d["comment"]).ToArray();
            Assert.Equal(new[] { "one", "two" }, data.Select(d => (string)d["comment"]).ToArray());
            Assert.Equal(new[] { tag + "-phone", "未知" }, data.Select(d => (string)d["scres"]).ToArray());
            Assert.All(data, d =>
            {
                Assert.Equal(tag, (string)d["cname"]);
                Assert.Equal(tag + "-done", (string)d["fname"]);
                Assert.Equal(tag + "-kind", (string)d["type"]);
                Assert.Equal(tag + "-way", (string)d["otypename"]);
                Assert.Equal("admin", (string)d["u_fullname"]);
            });
            Assert.Empty(Post("/Services/GetCusServicesList", "time=%E5%85%A8%E9%83%A8&sKey=" + tag + "&finish=" + finish + "&type=" + source).Json("data"));
            Assert.Equal("", Post("/Services/GetCusServicesList", "sKey=" + tag).Body);
        }

        private Answer UploadSheet(string path, string fileName, string content, string query = "")
        {
            const string boundary = "----servicestest";
            var body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"xlsfile\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n" + content + "\r\n"
                + "--" + boundary + "--\r\n";
            return new Answer(_site.Installed.Request("POST", path, query, body, new[] { _session, "Content-Type: multipart/form-data; boundary=" + boundary }, true));
        }

        [Fact]
        public void AnUploadedCustomerSheetIsReadIntoItsColumnsAndRowsAndABlankHeadingIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Contains("name=\"xlsfile\"", Get("/Services/ImportFile").Body);
            Assert.Contains("name=\"sfts\"", Get("/Services/Daoru").Body);
            var read = UploadSheet("/Services/HttpPostFile", "customers.txt", "Name\tCompanyTel1\tAddBy\n" + tag + "-a\t111\tadmin\n" + tag + "-b\t222\tadmin\n");
            Assert.Equal(true, (bool)read.Json("success"));
            Assert.Equal(new[] { "Name", "CompanyTel1", "AddBy" }, read.Json("info").Select(c => (string)c["Name"]).ToArray());
            Assert.Equal("user", (string)read.Json("info")[2]["Option"]["type"]);
            Assert.Equal(new[] { tag + "-a", tag + "-b" }, read.Json("data").Select(r => (string)r["Name"]).ToArray());
            Assert.Equal("222", (string)read.Json("data")[1]["CompanyTel1"]);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name LIKE @p0", tag + "%")));

            var blank = UploadSheet("/Services/HttpPostFile", "customers.txt", "Name\t\tAddBy\n" + tag + "\t1\tadmin\n");
            Assert.Equal(false, (bool)blank.Json("success"));
            Assert.Equal("无效的栏位数据:第2栏", (string)blank.Json("msg"));

            // Not a test run: the rows are saved.
            var saved = UploadSheet("/Services/HttpPostFile", "customers.txt", "Name\tCompanyTel1\tAddBy\n" + tag + "-c\t333\tadmin\n", "istest=false");
            Assert.Equal(Convert.ToInt64(Sql("SELECT Id FROM Customer WHERE Name = @p0 AND CompanyTel1 = '333'", tag + "-c")), (long)saved.Json("data").Single()["id"]);
        }

        [Fact]
        public void TheReturnVisitCentreListsTheClosedOrdersOfTheCustomerWithTheirEvaluationAndTheVisitMadeAfterApproval()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            var contact = Convert.ToInt64(Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", tag, customer));
            Func<string, int, int, long> order = (name, status, rating) => Convert.ToInt64(Sql("INSERT INTO SalesOrder (Name, Status, Customer, OriginalCustomer, Contact, ChargeBy, AddBy, AddTime, ApprovingTime, EvaluateR, InRecycleBin) " +
                "VALUES (@p0, @p1, @p2, @p2, @p3, @p4, @p4, NOW(), NOW() - INTERVAL 1 DAY, @p5, 0); SELECT LAST_INSERT_ID();", name, status, customer, contact, Admin(), rating));
            order(tag + "-a", -1, 5);
            order(tag + "-b", -2, 3);
            order(tag + "-open", 1, 5);
            FollowUp(customer, 0, 0, false, null);

            var all = Post("/Services/EvaluateDetail", "pageIndex=0&sKey=" + tag).Json("Data")["data"].OrderBy(d => (string)d["name"]).ToArray();
            Assert.Equal(new[] { tag + "-a", tag + "-b" }, all.Select(d => (string)d["name"]).ToArray());
            Assert.Equal(new[] { "-1", "-2" }, all.Select(d => (string)d["chargestatus"]).ToArray());
            Assert.All(all, d => { Assert.Equal(tag, (string)d["customer"]); Assert.Equal(tag, (string)d["concact"]); Assert.NotNull((DateTime?)d["visittime"]); });

            var rated = Post("/Services/EvaluateDetail", "pageIndex=0&sKey=" + tag + "&eler=5").Json("Data")["data"];
            Assert.Equal(tag + "-a", (string)rated.Single()["name"]);
        }

        [Fact]
        public void TheCustomersOfferedForThePublicPoolAreTheMembersOwnUnsharedOnesInOrderOfEntry()
        {
            var tag = Guid.NewGuid().ToString("N");
            var session = SignInPlainUser();
            Func<string, long> customer = name => Convert.ToInt64(Sql("INSERT INTO Customer (Name, InRecycleBin, OwnerType, Type, IsOpen, AddBy, AddTime) VALUES (@p0, 0, 0, 0, 0, @p1, NOW()); SELECT LAST_INSERT_ID();", name, PlainUserId));
            long first = customer(tag + "-1"), second = customer(tag + "-2"), shared = customer(tag + "-shared");
            Sql("INSERT INTO CustomerShareTo (customer_key, id) VALUES (@p0, @p1)", shared, Admin());

            var offered = PostAs(session, "/Services/GetCustomersInList", "param=%7B%7D").Json("Data");
            Assert.Equal(new[] { first, second }, offered.Select(c => (long)c["id"]).ToArray());
            Assert.Equal(new[] { tag + "-1", tag + "-2" }, offered.Select(c => (string)c["name"]).ToArray());
            Assert.All(offered, c => Assert.NotNull((DateTime?)c["addTime"]));
        }

        [Fact]
        public void TheVisitPlansCustomersAreExportedAsAWorkbookAndAnExportWithoutASelectionIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            FollowUp(customer, 1, 1, false, null);
            var plan = Convert.ToInt64(Sql("SELECT MAX(Id) FROM FollowUp WHERE CustomerId = @p0", customer));

            var export = Post("/Services/exportSchemaCustomers", "ids=" + plan);
            Assert.StartsWith("attachment;filename=", export.Header("Content-Disposition"));
            Assert.Contains(tag, export.Body);

            Assert.Equal("请选择数据", (string)Post("/Services/exportSchemaCustomers", "ids=").Json("Data")["Msg"]);
        }

        [Fact]
        public void TheMeetingListGivesEachVisitsCustomerPlaceAndChargeAndTheContactListOnlyContactsInUse()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = AdminCustomer(tag);
            Sql("INSERT INTO Meet (Customer, Location, Street, Address, Content, ChargeBy, IsMeet, AddBy, AddTime, InRecycleBin) VALUES (@p0, 'A', 'B', 'C', @p1, @p2, 1, @p2, NOW(), 0), (@p0, NULL, 'B', NULL, @p3, @p2, 0, @p2, NOW(), 0)",
                customer, tag + "-1", Admin(), tag + "-2");
            var meets = Post("/Services/GetMeetList", "sKey=" + tag).Json("data").OrderBy(m => (string)m["content"]).ToArray();
            Assert.Equal(new[] { "ABC", "B" }, meets.Select(m => (string)m["location"]).ToArray());
            Assert.Equal(new[] { true, false }, meets.Select(m => (bool)m["isMeet"]).ToArray());
            Assert.All(meets, m => { Assert.Equal(customer, (long)m["customerId"]); Assert.Equal("admin", (string)m["userFullName"]); });

            Sql("INSERT INTO Contacts (Name, Remark, IsUse, Belong, IsFirst, InRecycleBin) VALUES (@p0, 'x', 1, @p1, 0, 0), (@p2, @p3, 1, NULL, 0, 0), (@p4, 'x', 0, NULL, 0, 0)",
                tag + "-a", Admin(), "other", "note " + tag, tag + "-off");
            var contacts = Post("/Services/GetContactList", "pageIndex=0&sKey=" + tag).Json("Data")["data"];
            Assert.Equal(new[] { tag + "-a(admin)", "other" }, contacts.Select(c => (string)c["name"]).ToArray());
        }
    }
}
