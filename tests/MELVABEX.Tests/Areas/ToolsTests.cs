using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The tools jobs (issue A10: ToolsController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ToolsTests : SignedInTest
    {
        public ToolsTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Id(string name)
        {
            return Convert.ToInt64(Sql("SELECT Id FROM MessageTmplCategory WHERE Name=@p0", name));
        }

        [Fact]
        public void ResumeTextIsParsedIntoTheResumeFields()
        {
            var text = "姓名：王小明\n性别：男    婚姻状况：未婚\n出生日期：1990年5月12日";
            var answer = Post("/Tools/GetResumeByTextAnalyse", "personResumeText=" + Uri.EscapeDataString(text));
            var data = answer.Json("Data");
            Assert.Equal("王小明", (string)data["name"]);
            Assert.Equal(0, (int)data["sex"]);
        }

        [Fact]
        public void TemplateCategoriesAreAddedListedWithTheirChildrenAndUpdated()
        {
            var name = "tc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A parent id of 1 or below means the first level: on a new database the first
            // category takes id 1, so one is added before the categories under test.
            Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "z&Sort=0");
            var root = Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "&Sort=1");
            Assert.True((bool)root.Json("Result"));
            var rootId = Id(name);
            var child = Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "c&Sort=2&ParentId=" + rootId + "&Parent.Id=" + rootId);
            var childId = Id(name + "c");
            Assert.Equal(rootId, Convert.ToInt64(Sql("SELECT Parent FROM MessageTmplCategory WHERE Id=@p0", childId)));

            var list = _site.Installed.Get("/Tools/MessageTmplCategorySublist", "id=" + rootId, true, _session);
            var rows = (JArray)list.Json("Data")["Item2"];
            Assert.Equal(new[] { name, name + "c" }, rows.Select(r => (string)r["Name"]).OrderBy(n => n));
            Assert.True((bool)list.Json("Data")["Item1"]["add"]);

            Post("/Tools/MessageTmplCategoryUpdate", "Id=" + childId + "&id=" + childId + "&Name=" + name + "d&Sort=3");
            Assert.Equal(name + "d", Sql("SELECT Name FROM MessageTmplCategory WHERE Id=@p0", childId));
        }

        [Fact]
        public void AParentIdOfOneOrBelowStoresAFirstLevelCategoryListedAmongTheRoots()
        {
            var name = "tc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "&ParentId=1&Parent.Id=1");
            var id = Id(name);
            Assert.Equal(DBNull.Value, Sql("SELECT ParentId FROM MessageTmplCategory WHERE Id=@p0", id));
            Assert.Equal(DBNull.Value, Sql("SELECT Parent FROM MessageTmplCategory WHERE Id=@p0", id));
            var roots = (JArray)_site.Installed.Get("/Tools/MessageTmplCategorySublist", "id=0", true, _session).Json("Data")["Item2"];
            Assert.Contains(roots, r => (string)r["Name"] == name);
            Assert.DoesNotContain(roots, r => r["ParentId"].Type == JTokenType.Integer);
        }
    
        [Fact]
        public void RecipientUsersAreFoundByKeyAndTheAdministratorHoldsTheToolRights()
        {
            var found = _site.Installed.Get("/Tools/GetUsersData", "type=C&key=admin", true, _session);
            Assert.Contains("\"admin\"", found.Body);
            var none = _site.Installed.Get("/Tools/GetUsersData", "type=E&key=" + Guid.NewGuid().ToString("N"), true, _session);
            Assert.DoesNotContain("\"admin\"", none.Body);

            var rights = _site.Installed.Get("/Tools/GetAuthData", "", true, _session).Json("Data");
            Assert.True((bool)rights["HasAuth9903001"]);
            Assert.True((bool)rights["HasAuth925"]);
        }
    }
}
