using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The market's material use records (MarketController.MarketUseInfo), through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class MarketChannelTests : SignedInTest
    {
        public MarketChannelTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        private Answer Send(string path, JArray records)
        {
            return Post(path, "paramJson=" + Uri.EscapeDataString(records.ToString()));
        }

        private static long[] Seed(string tag)
        {
            return new[]
            {
                Insert("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0)", tag + "-c1"),
                Insert("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0)", tag + "-c2"),
                Insert("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0)", tag + "-u")
            };
        }

        private static JObject Record(long customer, long user, params long[] customers)
        {
            return new JObject { { "Customer", customer }, { "User", user }, { "Contacts", null }, { "Customers", new JArray(customers) } };
        }

        [Fact]
        public void UseRecordsAreAddedWithTheirNamesAndTheFirstIsLoggedOnItsCustomers()
        {
            var tag = Guid.NewGuid().ToString("N");
            var ids = Seed(tag);
            var added = Send("/Market/Add", new JArray(Record(ids[0], ids[2], ids[0], ids[1]), Record(ids[1], ids[2], ids[1])));
            Assert.Equal(true, (bool)added.Json("Result"));
            Assert.Equal("新建成功", (string)added.Json("Message"));
            var rows = added.Json("Data");
            Assert.Equal(new[] { tag + "-c1", tag + "-c2" }, rows.Select(r => (string)r["CustomerName"]).ToArray());
            Assert.All(rows, r => Assert.Equal(tag + "-u", (string)r["UsernameName"]));
            Assert.All(rows, r => Assert.Equal("", (string)r["ContactsName"]));
            var first = (long)rows[0]["Id"];
            Assert.Equal(ids[0] + "," + ids[1], Sql("SELECT Customers FROM MarketUseInfo WHERE Id = @p0", first));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketUseInfo WHERE Id IN (@p0, @p1)", first, (long)rows[1]["Id"])));
            Assert.Equal(ids[0] + "," + ids[1], Sql("SELECT CustomerIds FROM CustomerLog WHERE LinkId = @p0 AND `Desc` = '新建市场使用记录'", first));

            var formatted = Send("/Market/Format", new JArray(new JObject { { "Customer", ids[1] }, { "User", null } }, new JObject { { "Customer", -1 } }));
            Assert.Equal(new[] { tag + "-c2", "" }, formatted.Json("Data").Select(r => (string)r["CustomerName"]).ToArray());
            Assert.Equal("", (string)formatted.Json("Data")[0]["UsernameName"]);
        }

        [Fact]
        public void AnEditRecyclesTheFlaggedRecordsUpdatesTheOthersAndRefusesAnUnknownId()
        {
            var tag = Guid.NewGuid().ToString("N");
            var ids = Seed(tag);
            var rows = Send("/Market/Add", new JArray(Record(ids[0], ids[2], ids[0]), Record(ids[0], ids[2], ids[0]))).Json("Data");
            long keep = (long)rows[0]["Id"], gone = (long)rows[1]["Id"];

            var edit = new JArray(Record(ids[1], ids[2], ids[1]), Record(ids[0], ids[2], ids[0]));
            edit[0]["Id"] = keep;
            edit[1]["Id"] = gone;
            edit[1]["LogicDelete"] = 1;
            var edited = Send("/Market/Edit", edit);
            Assert.Equal("修改成功", (string)edited.Json("Message"));
            Assert.Equal(ids[1], Convert.ToInt64(Sql("SELECT Customer FROM MarketUseInfo WHERE Id = @p0", keep)));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MarketUseInfo WHERE Id = @p0", gone)));
            Assert.Equal(string.Format("修改{0}市场使用记录", tag + "-u"), Sql("SELECT `Desc` FROM CustomerLog WHERE LinkId = @p0 ORDER BY Id DESC LIMIT 1", keep));
            Assert.Equal(string.Format("删除{0}使用记录", tag + "-u"), Sql("SELECT `Desc` FROM CustomerLog WHERE LinkId = @p0 ORDER BY Id DESC LIMIT 1", gone));

            edit[0]["Id"] = -1;
            Assert.Equal("修改失败", (string)Send("/Market/Edit", edit).Json("Message"));
        }

        [Fact]
        public void ADeleteRecyclesTheFlaggedRecordsWithTheirLogsAndAnUnknownIdFails()
        {
            var tag = Guid.NewGuid().ToString("N");
            var ids = Seed(tag);
            var rows = Send("/Market/Add", new JArray(Record(ids[0], ids[2], ids[0]), Record(ids[1], ids[2], ids[1]))).Json("Data");
            var first = (long)rows[0]["Id"];
            var delete = new JArray(new JObject { { "Id", first }, { "LogicDelete", 1 } }, new JObject { { "Id", (long)rows[1]["Id"] }, { "LogicDelete", 1 } });
            Assert.Equal(true, (bool)Send("/Market/Delete", delete).Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketUseInfo WHERE Id IN (@p0, @p1) AND InRecycleBin = 1", first, (long)rows[1]["Id"])));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CustomerLog WHERE LinkId = @p0 AND InRecycleBin = 0", first)));

            var unknown = Send("/Market/Delete", new JArray(new JObject { { "Id", -1 }, { "LogicDelete", 1 } }));
            Assert.Equal(false, (bool)unknown.Json("Result"));
            Assert.Equal("删除失败", (string)unknown.Json("Message"));
        }

        private static string Shown(Answer page, string name)
        {
            var match = System.Text.RegularExpressions.Regex.Match(page.Body, "<dd id=\"" + name + "\">([^<]*)</dd>");
            Assert.True(match.Success, name);
            return match.Groups[1].Value;
        }

        [Fact]
        public void TheMarketDashboardCountsTheMembersCustomersLeadsContractsTasksAndToDos()
        {
            var tag = Guid.NewGuid().ToString("N");
            var session = SignInPlainUser();
            var me = PlainUserId;
            var leads = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, IsSystem, InRecycleBin) VALUES (0, @p0, 0, 1, 0, 0, 0)", tag + "LEADS");
            var other = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, IsSystem, InRecycleBin) VALUES (0, @p0, 0, 1, 0, 0, 0)", tag);
            Sql("INSERT INTO Customer (Name, OwnerType, MarketRepUser, LeadStatus, InRecycleBin) VALUES (@p0, 0, @p1, @p2, 0), (@p0, 0, @p1, @p3, 0), (@p0, 0, @p1, NULL, 0)", tag, me, leads.ToString(), other.ToString());
            Sql("INSERT INTO Contract (ContractName, State, CurrentStage, AddBy, Status, ApprovalStatus, InRecycleBin) VALUES (@p0, 0, 0, @p1, 1, 2, 0), (@p0, 0, 0, @p1, NULL, 1, 0)", tag, me);
            var today = DateTime.Now.ToString("MM/dd/yyyy");
            Sql("INSERT INTO CustomerTask (MarketRepUser, Status, Name, AddTime, InRecycleBin) VALUES (@p0, 0, @p1, NOW(), 0), (@p0, 0, @p2, NOW() - INTERVAL 1 DAY, 0), (@p0, 1, @p1, NOW() - INTERVAL 1 DAY, 0)", me, tag + today, tag);
            Sql("INSERT INTO AssignTask (UserId, AddTime, InRecycleBin) VALUES (@p0, NOW(), 0), (@p0, NOW() - INTERVAL 1 DAY, 0)", me);

            var page = new Answer(_site.Installed.Request("GET", "/Market/DashboardView", "", "", new[] { session }, true));
            Sql("UPDATE Customer SET MarketRepUser = NULL WHERE Name = @p0", tag);
            Assert.Equal(200, page.Status);
            Assert.Equal("3", Shown(page, "CustomerCount"));
            Assert.Equal("2", Shown(page, "CustomerCountLeads"));
            Assert.Equal(0.6m, decimal.Parse(Shown(page, "CustomerCountPerc"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(new[] { "2", "1", "1", "1" }, new[] { "MyContractCount", "MyCommittedContractCount", "MyApprovedstatusContractCount", "MyPendsigncontractCount" }.Select(n => Shown(page, n)).ToArray());
            Assert.Equal(new[] { "1", "1" }, new[] { "NewTaskCount", "OutofTaskCount" }.Select(n => Shown(page, n)).ToArray());
            Assert.Equal(new[] { "2", "1", "2" }, new[] { "TodoListCount", "NewToDoListCount", "OutofToDoListCount" }.Select(n => Shown(page, n)).ToArray());

            // A member with no customers sees no share instead of an error.
            var none = new Answer(_site.Installed.Request("GET", "/Market/DashboardView", "", "", new[] { session }, true));
            Assert.Equal("0", Shown(none, "CustomerCount"));
            Assert.Equal(0m, decimal.Parse(Shown(none, "CustomerCountPerc"), System.Globalization.CultureInfo.InvariantCulture));
        }
        private static string ActivityForm(string theme)
        {
            return "ActivityTheme=" + Uri.EscapeDataString(theme) + "&PlanStartDate=2026-12-01&PlanEndDate=2026-12-31&CustomerType=1&Customer=2&Type=3&SalesType=4&MarketingCampaignId=5&Position=6";
        }

        [Fact]
        public void ActivitiesAreCreatedUnpublishedAsTheMembersPublishedAndOnlyUnpublishedOnesAreDeleted()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = Post("/Market/MarketActivity_Create", ActivityForm(tag + "-1"));
            var second = Post("/Market/MarketActivity_Create", ActivityForm(tag + "-2"));
            Assert.True((bool)first.Json("Result"));
            long one = (long)first.Json("Data"), two = (long)second.Json("Data");
            Assert.Equal("0", Convert.ToString(Sql("SELECT State FROM MarketActivity WHERE Id = @p0", one)));
            Assert.Equal(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"), Sql("SELECT UserId FROM MarketActivity WHERE Id = @p0", two));

            var missing = Post("/Market/MarketActivity_Create", ActivityForm(tag + "-3").Replace("&Position=6", ""));
            Assert.False((bool)missing.Json("Result"));
            Assert.Equal("客户职位", (string)missing.Json("Message"));

            Assert.True((bool)Post("/Market/MarketActivity_Publish", "id=" + one).Json("Result"));
            var refused = Post("/Market/MarketActivity_Delete", "id=" + one);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("营销活动删除不为[未发布]状态", (string)refused.Json("Message"));
            Assert.True((bool)Post("/Market/MarketActivity_Delete", "id=" + two).Json("Result"));
            Assert.Equal(new[] { "False", "True" }, new[] { one, two }.Select(id => Convert.ToString(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MarketActivity WHERE Id = @p0", id)))).ToArray());
        }

        [Fact]
        public void TheActivityListShowsAMemberHisOwnAndThePublishedActivitiesOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var session = SignInPlainUser();
            var own = (long)PostAs(session, "/Market/MarketActivity_Create", ActivityForm(tag + "-own")).Json("Data");
            var others = (long)Post("/Market/MarketActivity_Create", ActivityForm(tag + "-other")).Json("Data");
            var published = (long)Post("/Market/MarketActivity_Create", ActivityForm(tag + "-published")).Json("Data");
            Post("/Market/MarketActivity_Publish", "id=" + published);

            var list = PostAs(session, "/Market/MarketActivity_Index", "ViewID=2020301");
            var themes = list.Json("Data")["aaData"].Select(a => (string)a["ActivityTheme"]).Where(t => t != null && t.StartsWith(tag)).ToArray();
            Assert.Equal(new[] { tag + "-published", tag + "-own" }, themes);
            var second = PostAs(session, "/Market/MarketActivity_Index", "ViewID=2020301&iDisplayStart=1&iDisplayLength=1");
            Assert.Equal(tag + "-own", (string)second.Json("Data")["aaData"].Single()["ActivityTheme"]);
        }
        [Fact]
        public void TheActivityPageNamesItsRecordsAndGrantsOnlyTheMembersRights()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = Insert("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0)", tag + "-c");
            var type = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, IsSystem, InRecycleBin) VALUES (0, @p0, 0, 1, 0, 0, 0)", tag + "-t");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-m");
            var chance = Insert("INSERT INTO SalesOpportunities (Title, Customer, State, InRecycleBin) VALUES (@p0, @p1, 0, 0)", tag + "-s", customer);
            var form = ActivityForm(tag).Replace("Customer=2", "Customer=" + customer).Replace("Type=3", "Type=" + type).Replace("MarketingCampaignId=5", "MarketingCampaignId=" + campaign) + "&SaleChance=" + chance;
            var id = (long)Post("/Market/MarketActivity_Create", form).Json("Data");

            var page = new Answer(_site.Installed.Request("GET", "/Market/MarketActivity_Edit", "id=" + id, "", new[] { SignInPlainUser(2020304) }, true));
            Assert.Equal(new[] { tag + "-c", tag + "-t", tag + "-m", tag + "-s" }, new[] { "Name", "ActivityTypeName", "MarketingCampaignName", "SaleChanceName" }.Select(n => Shown(page, n)).ToArray());
            Assert.Equal(new[] { "True", "False", "False", "False" }, new[] { "Delete", "Update", "Create", "Show" }.Select(n => Shown(page, n)).ToArray());
        }
        [Fact]
        public void TheAgentsNowInAChannelAreListedAPageAtATimeNewestFirst()
        {
            // An agent's channel is a dictionary entry, which the list writes as its text.
            var tag = "ch" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var channel = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (0, @p0, 0, 1, 0)", tag);
            var first = Insert("INSERT INTO EmployeeChannelRel (Channel, Employee, InRecycleBin) VALUES (@p0, 11, 0)", channel);
            var second = Insert("INSERT INTO EmployeeChannelRel (Channel, Employee, InRecycleBin) VALUES (@p0, 12, 0)", channel);
            Insert("INSERT INTO EmployeeChannelRel (Channel, Employee, InRecycleBin) VALUES (@p0, 13, 0)", channel + 1000000);

            var page = Get("/Market/QueryChannelRelAgentCur", "page=1&start=0&limit=1&orderBy=&isAsc=1&search=&id=" + channel);
            Assert.Equal(2, (int)page.Json("Count"));
            Assert.True((bool)page.Json("Result"));
            Assert.Equal(new[] { second }, page.Json("Data").Select(r => (long)r["Id"]).ToArray());
            Assert.Equal(tag, (string)page.Json("Data")[0]["Channel"]);
            var next = Get("/Market/QueryChannelRelAgentCur", "page=2&start=1&limit=1&orderBy=&isAsc=1&search=&id=" + channel);
            Assert.Equal(new[] { 11L }, next.Json("Data").Select(r => (long)r["Employee"]).ToArray());
            Assert.Equal(first, (long)next.Json("Data")[0]["Id"]);
        }

        // The members' list is written by the site's writer, a member whose department he added himself included, his group as {id, name}
        [Fact]
        public void TheChannelMembersAreListedWithTheirDepartmentAsIdAndName()
        {
            var tag = "cm" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var group = Insert("INSERT INTO `Group` (Name, ParentId, AddTime, InRecycleBin) VALUES (@p0, 1, NOW(), 0)", tag);
            var user = Insert("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, `Group`, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, @p1, 0)", tag, group);
            Sql("UPDATE `Group` SET AddBy = @p0 WHERE Id = @p1", user, group);

            var page = Get("/Market/ChannelMemberLi", "page=1&start=0&limit=5&orderBy=&isAsc=1&search=" + tag);
            Assert.True((bool)page.Json("Result"));
            Assert.Equal(1, (int)page.Json("Count"));
            var row = page.Json("Data").Single();
            Assert.Equal(tag, (string)row["UserName"]);
            Assert.True(JToken.DeepEquals(new JObject { { "id", group }, { "name", tag } }, row["Group"]), row["Group"].ToString());
        }

        [Fact]
        public void TheContactTemplateTellsWhetherTheMemberIsTheAdministrator()
        {
            Assert.True((bool)Get("/Market/ContactTemplate").Json("Data"));
            var plain = new Answer(_site.Installed.Request("GET", "/Market/ContactTemplate", "", "", new[] { SignInPlainUser() }, true));
            Assert.False((bool)plain.Json("Data"));
        }

        // MarketController.MarketManagement's activity edit and delete are reached (MarketController.DynamicRecords's void ones of the same names are no actions)
        [Fact]
        public void An18ActivityIsEditedAndDeletedThroughItsOwnActions()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = Convert.ToInt64(Sql("INSERT INTO MarketActivity (ActivityTheme, Master, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag));
            var fields = Uri.EscapeDataString("{\"Id\":" + id + ",\"ActivityTheme\":\"" + tag + "x\",\"Master\":{\"Id\":1}}");
            Assert.Equal(tag + "x", (string)Post("/Market/UpdateMarketActivity", "Fields=" + fields).Json("Data")["ActivityTheme"]);
            Assert.True((bool)Post("/Market/DeleteMarketActivity", "Request=" + Uri.EscapeDataString("[{\"Entity\":[" + id + "]}]")).Json("Result"));
            Assert.Equal(tag + "x 1", Sql("SELECT CONCAT(ActivityTheme, ' ', InRecycleBin) FROM MarketActivity WHERE Id = @p0", id));
        }
    }
}
