using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The message flows of employee change requests (SysController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class SysTests : SignedInTest
    {
        public SysTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        /// <summary>An employee with a default archive, and a request of his of the given type.</summary>
        private static long[] Employee(string name)
        {
            var user = Insert("INSERT INTO `User`(UserName, Name, IsAvailable) VALUES(@p0, @p0, 1)", name);
            var archive = Insert("INSERT INTO EmployeeArchive(Name, IsDefault, CarUsageOption) VALUES(@p0, 1, 'none')", name);
            Sql("INSERT INTO EmployeeArchiveUser(UserId, EmployeeArchiveId) VALUES(@p0, @p1)", user, archive);
            return new[] { user, archive };
        }

        private static long Request(long user, string type, string carUsage, DateTime at)
        {
            return Insert("INSERT INTO MessageFlow(MessageFlowType, CarUsageOption, state, AddBy, AddTime) VALUES(@p0, @p1, 0, @p2, @p3)", type, carUsage, user, at);
        }

        [Fact]
        public void AnApprovedRequestChangesTheArchiveARejectedOneDoesNotAndBothRemindTheEmployee()
        {
            var name = "sys" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var employee = Employee(name);
            var approved = Request(employee[0], "员工车辆变更", "bus-" + name, DateTime.Now);
            var rejected = Request(employee[0], "员工车辆变更", "taxi-" + name, DateTime.Now);

            var approval = Get("/Sys/UpdateByMessage", "iDs=" + approved);
            Assert.Equal(true, (bool)approval.Json("success"));
            Assert.Equal("更新信息成功", (string)approval.Json("message"));
            Assert.Equal("bus-" + name, Sql("SELECT CarUsageOption FROM EmployeeArchive WHERE Id=@p0", employee[1]));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT state FROM MessageFlow WHERE Id=@p0", approved)));

            var rejection = Get("/Sys/FailByMessage", "iDs=" + rejected);
            Assert.Equal("拒绝请求成功", (string)rejection.Json("message"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT state FROM MessageFlow WHERE Id=@p0", rejected)));
            Assert.Equal("bus-" + name, Sql("SELECT CarUsageOption FROM EmployeeArchive WHERE Id=@p0", employee[1]));

            foreach (var request in new[] { approved, rejected })
            {
                Assert.Equal("员工车辆变更|Users/Users|Sys/" + (request == approved ? "UpdateByMessage|您的申请已通过" : "FailByMessage|您的申请未通过") + "，点击查看详细信息",
                    Sql("SELECT CONCAT(Title, '|', EntryUrl, '|', Entry, '|', Content) FROM Reminder WHERE ReferenceID=@p0 AND AcceptBy=@p1", request, employee[0]));
            }
        }

        [Fact]
        public void BrowsingPendingRequestsStopsAtTheFirstAndTheLast()
        {
            var name = "sys" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var employee = Employee(name);
            var first = Request(employee[0], "员工车辆变更", "a", new DateTime(1971, 1, 1));
            var last = Request(employee[0], "员工车辆变更", "b", new DateTime(2999, 1, 1));

            Assert.Equal("没有上一条消息", (string)Get("/Sys/GetPreMessageById", "iDs=" + first).Json("message"));
            Assert.Equal("没有下一条消息", (string)Get("/Sys/GetNextMessageById", "iDs=" + last).Json("message"));
            Assert.Equal(false, (bool)Get("/Sys/GetNextMessageById", "iDs=" + last).Json("success"));
            Sql("UPDATE MessageFlow SET state=2 WHERE Id IN (@p0, @p1)", first, last);
        }

        // The message list answers with a flow whose adder is in a department he added himself (which leads back to him)
        [Fact]
        public void TheMessageListAnswersAFlowWhoseAdderAddedHisDepartment()
        {
            var name = "sys" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var employee = Employee(name);
            var group = Insert("INSERT INTO `Group` (Name, AddBy, InRecycleBin) VALUES (@p0, @p1, 0)", name, employee[0]);
            Sql("UPDATE `User` SET `Group` = @p0 WHERE Id = @p1", group, employee[0]);
            Request(employee[0], "员工车辆变更", "c3-" + name, DateTime.Now);

            var answer = Get("/Sys/GetMessageFlows1");
            Assert.Equal(true, (bool)answer.Json("success"));
            Assert.Contains("\"CarUsageOption\":\"c3-" + name + "\"", answer.Body);

            // The pending flows of a member whose archive bears his id are listed once each
            var member = Convert.ToInt64(Sql("SELECT GREATEST((SELECT MAX(Id) FROM `User`), (SELECT COALESCE(MAX(Id), 0) FROM EmployeeArchive)) + 1"));
            Sql("INSERT INTO `User`(Id, UserName, Name, IsAvailable) VALUES(@p0, @p1, @p1, 1); INSERT INTO EmployeeArchive(Id, Name, IsDefault, HireDate) VALUES(@p0, @p1, 1, '2020-01-01')", member, name + "m");
            Request(member, "员工车辆变更", "p1-" + name, DateTime.Now);
            Request(member, "员工车辆变更", "p2-" + name, DateTime.Now);
            var pending = Get("/Sys/GetMessageFlows").Json("toBeDealtMessageFlows").Select(f => (string)f["CarUsageOption"]).Where(o => o.EndsWith(name));
            Assert.Equal(new[] { "p1-" + name, "p2-" + name }, pending.OrderBy(o => o));
        }

        // MVC writes the list whatever its length (its own limit is 2,097,152 characters)
        [Fact]
        public void TheMessageListAnswersAListLongerThanMvcsLengthLimit()
        {
            var name = "sys" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var employee = Employee(name);
            var flows = Enumerable.Range(0, 40).Select(i => Request(employee[0], "员工车辆变更", name, DateTime.Now)).ToArray();
            Sql("UPDATE MessageFlow SET CarUsageReason = REPEAT('x', 60000) WHERE CarUsageOption = @p0", name);
            try
            {
                var answer = Get("/Sys/GetMessageFlows1");
                Assert.True(answer.Body.Length > 2097152);
                Assert.Equal(true, (bool)answer.Json("success"));
            }
            finally
            {
                Sql("DELETE FROM MessageFlow WHERE CarUsageOption = @p0", name);
            }
        }

        [Fact]
        public void TheDeskSeriesHelperAnswersThroughItsRoute()
        {
            var answer = Get("/Home/SetValues", "datas=1");
            Assert.Equal(200, answer.Status);
            // MVC writes the returned list as text: the bound table has no rows, so the series comes back as given.
            Assert.Equal("System.Collections.Generic.List`1[System.Object]", answer.Body);
        }
    }
}
