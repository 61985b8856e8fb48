using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The service jobs (issue A3: ServicesController) through the hosted site, behind the licence.</summary>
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
            Sql("INSERT INTO Calls (CallsMobile, AddTime, InRecycleBin) VALUES (@p0, NOW() - INTERVAL 1 MINUTE, 0), (@p0, NOW() - INTERVAL 2 MINUTE, 0), (@p0, NOW() - INTERVAL 3 MINUTE, 1)", tag);
            var counts = _site.Installed.Get("/Services/TopCount", "", true, _session);
            Assert.Equal(true, (bool)counts.Json("Result"));
            var calls = counts.Json("Data")["calls"];
            var today = Convert.ToInt32(Sql("SELECT COUNT(*) FROM Calls WHERE InRecycleBin = 0 AND AddTime > CURDATE() AND AddTime < NOW()"));
            Assert.True(today >= 2);
            Assert.Equal(today, (int)calls["todayCallCount"]);
            Assert.EndsWith("RATE_SUFFIX", (string)calls["todayNowAdd"]);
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
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT TypeId FROM DisposeDetail WHERE ServeId = @p0", id)));

            var data = _site.Installed.Get("/Services/ComplaintsDetail", "id=" + id, true, _session).Json("Data");
            Assert.Equal("handled-" + tag, (string)data["DetailList"].Single()["Process"]);
            Assert.Equal(2, data["children"].Count());

            Assert.Equal("删除成功！", (string)Post("/Services/ComplaintsDel", "Id=" + id + "&id=" + id).Json("Message"));
            Assert.Equal("未授权访问！", (string)_site.Installed.Get("/Services/ComplaintsDetail", "id=" + id, true, _session).Json("Message"));
        }
    }
}
