using System;
using System.Linq;
using System.Web;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>Market surveys, their members and feedback, and their Excel exports (MarketController.MarketManagement) through the hosted site.</summary>
    [Collection("Site")]
    public class MarketSurveyTests : SignedInTest
    {
        public MarketSurveyTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        private static long NewUser(string name)
        {
            return Insert("INSERT INTO `User` (UserName, FullName, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, AddTime, InRecycleBin) VALUES (@p0, @p0, '', 1, 0, 0, 1, 0, 0, NOW(), 0)", name);
        }

        private static string Form(string name, object json)
        {
            return name + "=" + HttpUtility.UrlEncode(JToken.FromObject(json).ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>The list form: no member chosen (every survey), the filters and page.</summary>
        private static string ListForm(object filters)
        {
            return Form("Request", new[] { new { key = "QueryParam[UserId]", extCfg = new { userId = "" } } })
                + "&" + Form("Query", new { QueryParam = filters, PageParam = new { PageIndex = 1, PageSize = 10 } });
        }

        private NPOI.SS.UserModel.ISheet Sheet(string path, string args)
        {
            var answer = _site.Installed.Request("GET", path, "args=" + HttpUtility.UrlEncode(args), "", new[] { _session }, true);
            Assert.Equal("200", answer[0]);
            return new NPOI.XSSF.UserModel.XSSFWorkbook(new System.IO.MemoryStream(Convert.FromBase64String(answer[3]))).GetSheetAt(0);
        }

        [Fact]
        public void ASurveyWithMembersIsListedUnderItsCampaignAndExported()
        {
            var tag = Guid.NewGuid().ToString("N");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var a = NewUser(tag + "a");
            var b = NewUser(tag + "b");
            var c = NewUser(tag + "c");
            var made = Post("/Market/CreateMarketProbe", Form("Fields", new { Campaign = new { Id = campaign }, Status = 2, PerformTime = "2026-03-01", Users = new[] { new { Id = a }, new { Id = b } } }));
            Assert.True((bool)made.Json("Result"));
            var probe = (long)made.Json("Data")["Id"];
            Assert.Equal(campaign, (long)made.Json("Data")["Campaign"]["Id"]);
            Assert.Equal(new[] { a, b }, made.Json("Data")["Users"].Select(u => (long)u["Id"]).OrderBy(i => i).ToArray());
            var other = (long)Post("/Market/CreateMarketProbe", Form("Fields", new { Campaign = new { Id = campaign }, Status = 3 })).Json("Data")["Id"];

            var members = Post("/Market/CreateMarketProbeMembers", "Id=" + probe + "&uIds=" + HttpUtility.UrlEncode("[" + b + "," + c + "]"));
            Assert.Equal(new[] { a, b, c }, members.Json("Data")["Users"].Select(u => (long)u["Id"]).OrderBy(i => i).ToArray());
            Post("/Market/DeleteMarketProbeMembers", "id=" + probe + "&Ids=" + HttpUtility.UrlEncode("[" + a + "]"));

            var list = Post("/Market/ListMarketProbe", ListForm(new { CampaignId = campaign.ToString() })).Json("Data");
            Assert.Equal(2, (int)list["RecordTotal"]);
            Assert.Equal(new[] { other, probe }, list["Source"].Select(p => (long)p["Id"]).ToArray());
            Assert.Equal(new[] { probe }, Post("/Market/ListMarketProbe", ListForm(new { CampaignId = campaign.ToString(), Status = "2" })).Json("Data")["Source"].Select(p => (long)p["Id"]).ToArray());

            var sheet = Sheet("/Market/MarketProbeOutForExcel", "[" + probe + "," + other + "]");
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(probe, (long)sheet.GetRow(1).GetCell(0).NumericCellValue);
            Assert.Equal(tag, sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal(2d, sheet.GetRow(1).GetCell(5).NumericCellValue);
            Assert.Equal(0d, sheet.GetRow(2).GetCell(5).NumericCellValue);
            Assert.Contains("<td>" + tag + "</td>", Get("/Market/MarketProbe").Body);
        }

        [Fact]
        public void TheQuestionnaireListShowsEachSurveysPlaceAnswersAndPublisherAndFiltersTheSurveyState()
        {
            var tag = Guid.NewGuid().ToString("N");
            var province = Insert("INSERT INTO DictionaryData (DictionaryId, Data, InRecycleBin) VALUES (0, @p0, 0)", tag + "p");
            var city = Insert("INSERT INTO DictionaryData (DictionaryId, Data, InRecycleBin) VALUES (0, @p0, 0)", tag + "c");
            var publisher = NewUser(tag + "u");
            var probe = Insert("INSERT INTO MarketSurveyProbe (ProName, Develop, AdverseEventInformation, InRecycleBin) VALUES (@p0, @p1, '3', 0)", tag + "n", city);
            Func<string, int, long> survey = (name, state) => Insert("INSERT INTO MarketSurvey (Survey_name, Province_Data, City_Data, Survey_IsOverview, Survey_createdate, Surveystate, probe, publishUser, InRecycleBin) " +
                "VALUES (@p0, @p1, @p2, 1, '2026-03-01', @p3, @p4, @p5, 0)", tag + name, province, city, state, probe, publisher);
            var first = survey("a", 1);
            var second = survey("b", -3);
            Func<string, JToken> list = qarys => JToken.Parse(Post("/Market/GetMarketSuveryListByConditions", "param=" + HttpUtility.UrlEncode(JToken.FromObject(new { page = 1, rp = 10, sortname = "Id", sortorder = "desc", qarys }).ToString())).Body);

            var rows = list("0")["List"]["rows"];
            Assert.Equal(new[] { second, first }, rows.Take(2).Select(r => (long)r["id"]).ToArray());
            var cell = rows[1]["cell"];
            Assert.Equal(tag + "a", (string)cell["Survey_name"]);
            Assert.Equal(tag + "p", (string)cell["Province_Data"]);
            Assert.Equal("是", (string)cell["Survey_IsOverview"]);
            Assert.Equal(tag + "n", (string)cell["ProName"]);
            Assert.Equal(tag + "c", (string)cell["Develop"]);
            Assert.Equal("3人", (string)cell["AdverseEventInformation"]);
            Assert.Equal(tag + "u", (string)cell["PublishUserValue"]);

            var stated = list("-3");
            Assert.Contains(second, stated["List"]["rows"].Select(r => (long)r["id"]));
            Assert.DoesNotContain(first, stated["List"]["rows"].Select(r => (long)r["id"]));
            Assert.Equal(Math.Min(10, (int)stated["Total"]), stated["List"]["rows"].Count());
            Assert.Contains(first, list(null)["List"]["rows"].Select(r => (long)r["id"]));
        }

        [Fact]
        public void FeedbackOnASurveyCountsOnItsCampaignAndIsListedAndExported()
        {
            var tag = Guid.NewGuid().ToString("N");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var probe = Insert("INSERT INTO MarketProbe (Campaign, InRecycleBin) VALUES (@p0, 0)", campaign);
            foreach (var title in new[] { "a", "b" })
                Assert.True((bool)Post("/Market/CreateProbeReply", Form("Fields", new { Title = tag + title, State = 1, Probe = new { Id = probe } })).Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketProbeFeedback WHERE Probe = @p0 AND MarketingCampaignId = @p1", probe, campaign)));

            var rows = Post("/Market/ListProbeReply", ListForm(new { ProbeId = probe.ToString() })).Json("Data")["Source"];
            Assert.Equal(new[] { tag + "b", tag + "a" }, rows.Select(r => (string)r["Title"]).ToArray());
            Assert.Equal(probe, (long)rows[0]["Probe"]["Id"]);

            var sheet = Sheet("/Market/ProbeReplyOutForExcel", "[" + (long)rows[0]["Id"] + "," + (long)rows[1]["Id"] + "]");
            Assert.Equal(new[] { tag + "a", tag + "b" }, new[] { sheet.GetRow(1).GetCell(1).StringCellValue, sheet.GetRow(2).GetCell(1).StringCellValue });
            Assert.Equal((double)campaign, sheet.GetRow(1).GetCell(3).NumericCellValue);

            Assert.Equal(false, (bool)Post("/Market/CreateProbeReply", Form("Fields", new { Title = tag, Probe = new { Id = -1 } })).Json("Result"));
        }

        [Fact]
        public void ADeletedSurveyLeavesTheListAndWorkbook()
        {
            var tag = Guid.NewGuid().ToString("N");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var probe = Insert("INSERT INTO MarketProbe (Campaign, InRecycleBin) VALUES (@p0, 0)", campaign);
            var deleted = Post("/Market/DeleteMarketProbe", Form("Request", new[] { new { Entity = new[] { probe } } }));
            Assert.True((bool)deleted.Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MarketProbe WHERE Id = @p0", probe)));
            Assert.Empty(Post("/Market/ListMarketProbe", ListForm(new { CampaignId = campaign.ToString() })).Json("Data")["Source"]);
            Assert.Equal(0, Sheet("/Market/MarketProbeOutForExcel", "[" + probe + "]").LastRowNum);
        }

        [Fact]
        public void AnActivityOfACampaignKeepsItsMembersAndIsExported()
        {
            var tag = Guid.NewGuid().ToString("N");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var a = NewUser(tag + "a");
            var made = Post("/Market/CreateMarketActivity", Form("Fields", new { ActivityTheme = tag, Campaign = new { Id = campaign } }));
            Assert.True((bool)made.Json("Result"));
            var activity = (long)made.Json("Data")["Id"];
            Assert.Equal(campaign, Convert.ToInt64(Sql("SELECT MarketingCampaignId FROM MarketActivity WHERE Id = @p0", activity)));
            Post("/Market/CreateMarketActivityMembers", "Id=" + activity + "&uIds=" + HttpUtility.UrlEncode("[" + a + "]"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketActivityUser WHERE MarketActivityId = @p0 AND UserId = @p1", activity, a)));

            var rows = Post("/Market/ListMarketActivity", ListForm(new { Name = tag })).Json("Data")["Source"];
            Assert.Equal(new[] { activity }, rows.Select(r => (long)r["Id"]).ToArray());
            Assert.Equal(new[] { a }, rows[0]["Users"].Select(u => (long)u["Id"]).ToArray());
            Assert.Equal(tag, Sheet("/Market/OutForExcel", "[" + activity + "]").GetRow(1).GetCell(1).StringCellValue);
        }

        [Fact]
        public void ASurveyWhoseAnswerFailsIsNotKept()
        {
            var tag = Guid.NewGuid().ToString("N");
            var param = "param=" + HttpUtility.UrlEncode(JToken.FromObject(new { Survey_name = tag }).ToString());
            Assert.Contains("AuditState", Post("/Market/CreateMarketSurvey", param).Body);
            Assert.StartsWith("创建市场调查年报出错", (string)Post("/Market/MarketYearReportSave", param).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketSurvey WHERE Survey_name = @p0", tag)));
        }

        [Fact]
        public void ASurveyIsRefusedToAMemberWithoutItsRightAndAnotherMembersSurveysAreNotListed()
        {
            var tag = Guid.NewGuid().ToString("N");
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag);
            var fields = Form("Fields", new { Campaign = new { Id = campaign } });
            var refused = PostAs(SignInPlainUser(), "/Market/CreateMarketProbe", fields);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("您没有权限执行此操作", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MarketProbe WHERE Campaign = @p0", campaign)));
            Assert.True((bool)PostAs(SignInPlainUser(2020501), "/Market/CreateMarketProbe", fields).Json("Result"));

            var others = PostAs(SignInPlainUser(), "/Market/ListMarketProbe", "QueryParam[UserId]=1&" + ListForm(new { CampaignId = campaign.ToString() }));
            Assert.False((bool)others.Json("Result"));
            Assert.Equal("", (string)others.Json("Data"));
        }
    }
}
