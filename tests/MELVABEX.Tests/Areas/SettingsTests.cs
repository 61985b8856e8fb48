using System;
using System.IO;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The settings jobs (issue A1: SettingsController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class SettingsTests : SignedInTest
    {
        public SettingsTests(SiteFixture site)
            : base(site)
        {
        }

        private static string Tag()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static JArray Source(Answer answer)
        {
            return (JArray)answer.Json("Data")["Source"];
        }

        // job 46: departments and roles
        [Fact]
        public void DepartmentsAreAddedAndListedAndARoleNameIsKeptOnce()
        {
            var tag = Tag();
            Assert.Equal("新增部门成功", (string)Post("/Settings/AddGroup", "Name=g" + tag + "a").Json("Message"));
            Assert.Equal("新增部门成功", (string)Post("/Settings/AddGroup", "Name=g" + tag + "b").Json("Message"));
            var groups = (JArray)Get("/Settings/Organization").Json("Data")["groups"];
            Assert.Equal(2, groups.Count(g => ((string)g["Name"]).StartsWith("g" + tag)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `Group` g JOIN `User` u ON u.Id = g.AddBy WHERE g.Name = @p0 AND u.UserName = 'admin'", "g" + tag + "a")));

            Assert.Equal(true, (bool)Post("/Settings/AddRole", "Name=r" + tag).Json("Result"));
            var again = Post("/Settings/AddRole", "Name=r" + tag);
            Assert.Equal(false, (bool)again.Json("Result"));
            Assert.Equal("角色已经存在", (string)again.Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Role WHERE Name = @p0", "r" + tag)));
        }

        // job 46: a department in the recycle bin is left out of the organisation
        [Fact]
        public void ADepartmentMovedToTheRecycleBinLeavesTheOrganisation()
        {
            var tag = Tag();
            Post("/Settings/AddGroup", "Name=g" + tag);
            var id = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", "g" + tag));
            Assert.Equal("删除部门成功", (string)Post("/Settings/GroupToRecycleBin", "id=" + id + "&Id=" + id + "&Name=g" + tag).Json("Message"));
            var groups = (JArray)Get("/Settings/Organization").Json("Data")["groups"];
            Assert.DoesNotContain(groups, g => (string)g["Name"] == "g" + tag);
        }

        // job 1: own password, the checks before anything is read
        [Theory]
        [InlineData("x", "y", "z", "两次输入的密码不一致")]
        [InlineData("x", "x", "x", "新密码不能与原密码相同")]
        [InlineData("wrong", "new1", "new1", "原密码输入错误")]
        public void ChangingTheOwnPasswordChecksItsInput(string original, string newPwd, string confirm, string message)
        {
            var answer = Post("/Settings/ChangePwd", "originalPwd=" + original + "&newPwd=" + newPwd + "&comfirmPwd=" + confirm);
            Assert.Equal(false, (bool)answer.Json("Result"));
            Assert.Equal(message, (string)answer.Json("Message"));
        }

        // job 1 / 46: the signed-in user's own record
        [Fact]
        public void TheSignedInUserGetsHisOwnRecord()
        {
            var user = Get("/Settings/GetLoginUserInfo").Json("Data")["User"];
            Assert.Equal("admin", (string)user["UserName"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE Id = @p0 AND UserName = 'admin'", (long)user["Id"])));
        }

        // job 47: settings filed under a category
        [Fact]
        public void SettingsAreWrittenAndReadByCategory()
        {
            var tag = Tag();
            Assert.Equal(true, (bool)Post("/Settings/UpdateSettingConfigsOne", "Cname=c" + tag + "&Name=n1&Value=v1").Json("Result"));
            Post("/Settings/UpdateSettingConfigsOne", "Cname=c" + tag + "&Name=n2&Value=v2");
            Post("/Settings/UpdateSettingConfigsOne", "Cname=c" + tag + "&Name=n1&Value=v3");
            var list = (JArray)Get("/Settings/GetSettingConfigs", "cname=c" + tag).Json("Data");
            Assert.Equal(new[] { "n1=v3", "n2=v2" }, list.Select(c => (string)c["Name"] + "=" + (string)c["Value"]).OrderBy(x => x).ToArray());
        }

        // job 48: dictionary entries are trimmed and listed in their order
        [Fact]
        public void DictionaryEntriesAreTrimmedAndListedInTheirOrder()
        {
            var tag = Tag();
            var dictId = 990000000L + new Random().Next(1, 9000000);
            Post("/Settings/DictionaryAdd", "DictionaryId=" + dictId + "&Data=%20p" + tag + "%20&Sort=2");
            var parentId = Convert.ToInt64(Sql("SELECT Id FROM DictionaryData WHERE Data = @p0", "p" + tag));
            Post("/Settings/DictionaryAdd", "DictionaryId=" + (dictId + 1) + "&ParentId=" + parentId + "&Data=c" + tag + "&Sort=1");
            Post("/Settings/DictionaryAdd", "DictionaryId=" + dictId + "&Data=q" + tag + "&Sort=1");
            var list = (JArray)Get("/Settings/DictionaryAndChild", "id=" + dictId).Json("Data");
            Assert.Equal(new[] { "q" + tag, "p" + tag }, list.Select(d => (string)d["Data"]).ToArray());
            Assert.Equal(new[] { "c" + tag }, ((JArray)Get("/Settings/DictionaryParent", "id=" + parentId).Json("Data")).Select(d => (string)d["Data"]).ToArray());

        }

        // job 50: the sign-in log, filtered by keyword and state
        [Fact]
        public void TheSignInLogIsFilteredByKeywordAndState()
        {
            var tag = Tag();
            Sql("INSERT INTO Logs (LogDate, IP, Type, ActionDescription, ClientInfo, UserId, UserName, InRecycleBin) VALUES (NOW(), '10.0.0.1', 1, 'in', 'c', 0, @p0, 0)", "u" + tag);
            Sql("INSERT INTO Logs (LogDate, IP, Type, ActionDescription, ClientInfo, UserId, UserName, InRecycleBin) VALUES (NOW(), '10.0.0.2', 1, 'in', 'c', 1, @p0, 0)", "u" + tag);
            Sql("INSERT INTO Logs (LogDate, IP, Type, ActionDescription, ClientInfo, UserId, UserName, InRecycleBin) VALUES (NOW(), '10.0.0.3', 0, 'act', 'c', 1, @p0, 0)", "u" + tag);
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, Source(Get("/Settings/LoginLogs", "keyword=u" + tag)).Select(l => (string)l["IP"]).OrderBy(x => x).ToArray());
            Assert.Equal(new[] { "10.0.0.1" }, Source(Get("/Settings/LoginLogs", "keyword=u" + tag + "&state=-1")).Select(l => (string)l["IP"]).ToArray());
            Assert.Equal(new[] { "10.0.0.3" }, Source(Get("/Settings/ActionLogs", "keyword=u" + tag)).Select(l => (string)l["IP"]).ToArray());
        }

        // job 51: the backup pages refuse the administrator, as the code says
        [Fact]
        public void TheBackupListRefusesTheSuperAdministrator()
        {
            var answer = Get("/Settings/DatabaseBackup");
            Assert.Equal(false, (bool)answer.Json("Result"));
            Assert.Equal("你没有权限进行此操作", (string)answer.Json("Message"));
        }

        // job 31: the check-in areas kept outside the recycle bin
        [Fact]
        public void CheckInAreasAreListedWithoutThoseInTheRecycleBin()
        {
            Sql("INSERT INTO CheckInArea (InRecycleBin) VALUES (0)");
            var kept = Convert.ToInt64(Sql("SELECT MAX(Id) FROM CheckInArea"));
            Sql("INSERT INTO CheckInArea (InRecycleBin) VALUES (1)");
            var binned = Convert.ToInt64(Sql("SELECT MAX(Id) FROM CheckInArea"));
            var ids = ((JArray)Get("/Settings/CheckInArea").Json("Data")).Select(a => (long)a["Id"]).ToList();
            Assert.Contains(kept, ids);
            Assert.DoesNotContain(binned, ids);
        }

        // job 12: call pop-up settings and the signed-in member's extension
        [Fact]
        public void TheCallPopUpAnswersWithTheMembersOwnExtension()
        {
            var ext = "8" + new Random().Next(100, 999);
            Sql("DELETE FROM TelNumSet WHERE EmployeeId = 1");
            Sql("INSERT INTO TelNumSet (EmployeeId, Ext, InRecycleBin) VALUES (1, @p0, 0)", ext);
            Assert.Equal("保存成功", (string)Post("/Settings/CallPost", "Id=0").Json("Message"));
            Assert.Equal(ext, (string)Get("/Settings/Call").Json("Data")["localNum"]);
        }

        // job 42: the SMS gateway settings and the test message
        [Fact]
        public void TheSmsTestRefusesAnEmptyMessageAndTheGatewaysAreListed()
        {
            var tag = Tag();
            Sql("INSERT INTO MessageInterface (Name, Channel, IsDefault, IsEnable, InRecycleBin) VALUES (@p0, 97, 0, 0, 0)", "m" + tag);
            Sql("INSERT INTO MessageInterface (Name, Channel, IsDefault, IsEnable, InRecycleBin) VALUES (@p0, 98, 0, 0, 0)", "n" + tag);
            var names = ((JArray)Get("/Settings/InterfaceSettings").Json("Data")).Select(m => (string)m["Name"]).ToList();
            Assert.True(names.IndexOf("m" + tag) >= 0 && names.IndexOf("m" + tag) < names.IndexOf("n" + tag));
            var send = Post("/Settings/InterfaceSend", "mobile=13800000000&message=");
            Assert.Equal(false, (bool)send.Json("Result"));
        }

        // the permission a job rests on: a member whose role lacks the SMS test right is refused
        // before anything else, one whose role holds it gets as far as the message check
        [Fact]
        public void TheSmsTestIsRefusedToAMemberWithoutItsRight()
        {
            var without = PostAs(SignInPlainUser(), "/Settings/InterfaceSend", "mobile=13800000000&message=");
            Assert.Equal("您没有权限", (string)without.Json("Message"));
            var with = PostAs(SignInPlainUser(9070103), "/Settings/InterfaceSend", "mobile=13800000000&message=");
            Assert.Equal(false, (bool)with.Json("Result"));
            Assert.NotEqual("您没有权限", (string)with.Json("Message"));
        }

        // job 44: mail accounts are kept for the member who saves them
        [Fact]
        public void AMailAccountIsSavedForTheSigningMember()
        {
            var before = Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmailInterface WHERE EmployeeId = 1"));
            Assert.Equal("保存成功", (string)Post("/Settings/EmailPost", "id=0").Json("Message"));
            Assert.Equal(before + 1, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmailInterface WHERE EmployeeId = 1")));
            Assert.True(((JArray)Get("/Settings/Email").Json("Data")).Count >= before + 1);
        }

        // job 53: unbinding an app user that is not bound
        [Fact]
        public void UnbindingAnUnknownAppUserIsRefused()
        {
            var answer = Post("/Settings/UnBindAppUser", "uid=-5&sn=x");
            Assert.Equal(false, (bool)answer.Json("Result"));
            Assert.Equal("用户标识错误，无法完成解绑操作", (string)answer.Json("Message"));
        }

        // job 49: custom fields get a free name in their module, are listed in order and rendered into the form
        [Fact]
        public void ACustomFieldGetsAFreeNameIsListedAndRenderedIntoTheForm()
        {
            var tag = Tag();
            var form = Path.Combine(_site.WebRoot, "Views", "Customers", "_ExpandoForm.cshtml");
            try
            {
                Assert.Equal("操作成功", (string)Post("/Settings/AddExpandoField", "Name=f" + tag + "&Module=M" + tag + "&IsAvailable=true&Tab=1&Order=2").Json("Message"));
                Post("/Settings/AddExpandoField", "Name=f" + tag + "&Module=M" + tag + "&IsAvailable=true&Tab=1&Order=1");
                var list = Source(Get("/Settings/ExpandoField", "module=M" + tag));
                Assert.Equal(new[] { "f" + tag + "1", "f" + tag }, list.Select(f => (string)f["Name"]).ToArray());
                Assert.True((bool)list[0]["EditExpandoField"]);

                Assert.Equal(true, (bool)Post("/Settings/RenderTmpl", "module=M" + tag).Json("Result"));
                var html = File.ReadAllText(form);
                Assert.Contains("name=\"f" + tag + "\"", html);
                Assert.Contains("name=\"f" + tag + "1\"", html);
            }
            finally
            {
                // RenderView writes the customer form and detail into the web root; they are not kept.
                File.Delete(form);
                File.Delete(Path.Combine(Path.GetDirectoryName(form), "_ExpandoDetail.cshtml"));

            }
        }

        // job 54: without a licence the update check and the upgrade stop at the licence record
        [Fact]
        public void TheUpdateCheckAndTheUpgradeStopAtTheMissingLicence()
        {
            foreach (var path in new[] { "/Settings/CheckSysUpdate", "/Settings/ExecUpdateSys" })
            {
                var answer = Post(path, "");
                Assert.Equal(false, (bool)answer.Json("Result"));
                Assert.Contains("非法的软件授权许可证书", (string)answer.Json("Message"));
            }
        }

        // job 54: a member who is no super administrator is refused before the licence is read
        [Fact]
        public void TheUpdateCheckRefusesAMemberWhoIsNoSuperAdministrator()
        {
            var session = SignInPlainUser();
            foreach (var path in new[] { "/Settings/CheckSysUpdate", "/Settings/ExecUpdateSys" })
            {
                var answer = PostAs(session, path, "");
                Assert.Equal(false, (bool)answer.Json("Result"));
                Assert.DoesNotContain("非法的软件授权许可证书", (string)answer.Json("Message"));
            }
        }

        // job 31: check-in areas, one per place, listed, edited and moved to the recycle bin
        [Fact]
        public void CheckInAreasAreAddedOncePerPlaceListedEditedAndDeleted()
        {
            var tag = Tag();
            Assert.Equal("保存区域信息成功", (string)Post("/Settings/AddCheckInArea", "Province=p" + tag + "&City=c1&POI=x").Json("message"));
            Assert.Equal(true, (bool)Post("/Settings/AddCheckInArea", "Province=p" + tag + "&City=c2&POI=x").Json("success"));
            var again = Post("/Settings/AddCheckInArea", "Province=p" + tag + "&City=c1&POI=x");
            Assert.Equal(false, (bool)again.Json("success"));
            Assert.Equal("该城市的签到区域已建立,", (string)again.Json("message"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CheckInArea WHERE Province = @p0 AND IsEnable = 1 AND InRecycleBin = 0", "p" + tag)));

            var listed = (JArray)Get("/Settings/GetCheckInAreas").Json("checkInAreas");
            Assert.Equal(new[] { "c1", "c2" }, listed.Where(a => (string)a["Province"] == "p" + tag).Select(a => (string)a["City"]).OrderBy(c => c).ToArray());

            var id = Convert.ToInt64(Sql("SELECT Id FROM CheckInArea WHERE Province = @p0 AND City = 'c1'", "p" + tag));
            Assert.Equal(true, (bool)Post("/Settings/AddCheckInArea", "Id=" + id + "&Province=p" + tag + "&City=c1&POI=y").Json("success"));
            Assert.Equal("y", (string)Sql("SELECT POI FROM CheckInArea WHERE Id = @p0", id));
            Assert.Equal("删除区域信息成功", (string)Post("/Settings/DeleteCheckInArea", "Id=" + id).Json("message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CheckInArea WHERE Id = @p0 AND InRecycleBin = 1 AND City = 'c1'", id)));
            Assert.Equal(true, (bool)Post("/Settings/AddCheckInArea", "Province=p" + tag + "&City=c1&POI=x").Json("success"));
        }

        // job 15: the contract timer disables the product lines of contracts whose end date has passed
        [Fact]
        public void TheContractTimerDisablesTheLinesOfEndedContractsOnly()
        {
            var tag = Tag();
            var ended = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, EndDate, State, CurrentStage, InRecycleBin) VALUES (@p0, NOW() - INTERVAL 2 DAY, 112003, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var running = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, EndDate, State, CurrentStage, InRecycleBin) VALUES (@p0, NOW() + INTERVAL 9 DAY, 112003, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO ContractDetails (Contract, Status, InRecycleBin) VALUES (@p0, 1, 0), (@p0, 1, 0), (@p1, 1, 0)", ended, running);
            Assert.Equal("OK", Get("/Settings/disablecontract").Body);
            Assert.Equal("0,0", Convert.ToString(Sql("SELECT GROUP_CONCAT(Status) FROM ContractDetails WHERE Contract = @p0", ended)));
            Assert.Equal("1", Convert.ToString(Sql("SELECT GROUP_CONCAT(Status) FROM ContractDetails WHERE Contract = @p0", running)));
            Sql("DELETE FROM ContractDetails WHERE Contract IN (@p0, @p1); DELETE FROM Contract WHERE Id IN (@p0, @p1)", ended, running);
        }

        // job 15: lines of an expired contract take its expiry; only a never-started, used-up line gets its total back
        [Fact]
        public void TheContractCheckMovesExpiryAndRefillsOnlyNeverStartedLines()
        {
            var tag = Tag();
            var expired = Convert.ToInt64(Sql("INSERT INTO Contract (ContractName, Expire, ExpireAt, State, CurrentStage, InRecycleBin) VALUES (@p0, 1, '2031-01-01', 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO ContractDetails (Contract, ExpireAt, Remainder, Total, FirstAt, InRecycleBin) VALUES (@p0, '2030-01-01', 0, 5, NULL, 0), (@p0, '2032-01-01', 0, 7, NOW(), 0)", expired);
            Assert.Equal("OK", Get("/Settings/checkcontract").Body);
            Assert.Equal("2031-01-01 5,2032-01-01 0", Convert.ToString(Sql("SELECT GROUP_CONCAT(CONCAT(DATE(ExpireAt), ' ', Remainder) ORDER BY Total) FROM ContractDetails WHERE Contract = @p0", expired)));
            Sql("DELETE FROM ContractDetails WHERE Contract = @p0; DELETE FROM Contract WHERE Id = @p0", expired);
        }


    }
}
