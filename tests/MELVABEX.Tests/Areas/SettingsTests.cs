using System;
using System.IO;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The settings jobs (SettingsController) through the hosted site, behind the licence.</summary>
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

        // Departments and roles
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

        // The seeded department is a top department as AddGroup makes one, so one added under it has the whole path and both parents
        [Fact]
        public void ADepartmentAddedUnderTheSeededOneHasItsPathAndParents()
        {
            var tag = Tag();
            var seeded = Convert.ToInt64(Sql("SELECT `Group` FROM `User` WHERE UserName = 'admin'"));
            Post("/Settings/AddGroup", "Name=g" + tag + "&ParentId=" + seeded);
            var id = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", "g" + tag));
            Assert.Equal("系统管理员 > g" + tag, Sql("SELECT Path FROM `Group` WHERE Id = @p0", id));
            Assert.Equal(seeded + "," + id, Sql("SELECT GROUP_CONCAT(id ORDER BY id) FROM GroupParents WHERE group_key = @p0", id));
        }

        // A department in the recycle bin is left out of the organisation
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

        // A settings edit changes the one stored row; a user, department or check-in time posted with its id keeps the rest
        [Fact]
        public void SettingsEditsChangeTheStoredRowAndKeepTheFieldsNotPosted()
        {
            var tag = Tag();
            var gateway = Convert.ToInt64(Sql("INSERT INTO MessageInterface (Name, Channel, Account, Password, IsDefault, IsEnable, InRecycleBin) VALUES (@p0, 2, 'a', 'pw', 0, 0, 0); SELECT LAST_INSERT_ID()", tag));
            Assert.Equal("自定义成功", (string)Post("/Settings/EditMsgSetting", "Id=" + gateway + "&Account=b").Json("Message"));
            Assert.Equal("b/pw/1", Sql("SELECT GROUP_CONCAT(CONCAT(Account, '/', Password, '/', IsDefault)) FROM MessageInterface WHERE Name = @p0", tag));

            var user = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, InRecycleBin) VALUES (@p0, @p0, 'pw', 1, 0, 0, 1, 0, 0, 1, 0); SELECT LAST_INSERT_ID()", tag));
            Post("/Settings/changeinformationUpdate", "Id=" + user + "&FullName=f" + tag);
            Post("/Settings/UsersDelete", "Id=" + user + "&id=" + user);
            Assert.Equal(tag + "_deleted/f" + tag + "/pw/1/1", Sql("SELECT GROUP_CONCAT(CONCAT(UserName, '/', FullName, '/', Password, '/', Role, '/', InRecycleBin)) FROM `User` WHERE UserName LIKE @p0", tag + "%"));

            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Descrip, InRecycleBin) VALUES (@p0, 'd', 0); SELECT LAST_INSERT_ID()", tag));
            Post("/Settings/GroupToRecycleBin", "Id=" + group + "&id=" + group);
            Assert.Equal(tag + "d1", Sql("SELECT CONCAT(Name, Descrip, InRecycleBin) FROM `Group` WHERE Id = @p0", group));

            var time = Convert.ToInt64(Sql("INSERT INTO CheckInConfig (WeekDays, WorkStartHour, InRecycleBin) VALUES (@p0, 9, 0); SELECT LAST_INSERT_ID()", tag));
            // Every stored time is posted back by its id (the submit removes those left out), this one with a new hour.
            var rows = ((JArray)Get("/Settings/CheckInTime").Json("Data")).Select(c => (long)c["Id"]).ToList();
            Post("/Settings/CheckInTimeSubmit", string.Join("&", rows.Select((r, i) => "list[" + i + "].Id=" + r + (r == time ? "&list[" + i + "].WorkStartHour=8" : ""))));
            Assert.Equal(tag + "8", Sql("SELECT CONCAT(WeekDays, WorkStartHour) FROM CheckInConfig WHERE Id = @p0 AND InRecycleBin = 0", time));
        }

        // Own password, the checks before anything is read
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

        // The signed-in user's own record
        [Fact]
        public void TheSignedInUserGetsHisOwnRecord()
        {
            var user = Get("/Settings/GetLoginUserInfo").Json("Data")["User"];
            Assert.Equal("admin", (string)user["UserName"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE Id = @p0 AND UserName = 'admin'", (long)user["Id"])));
        }

        // Settings filed under a category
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

        // The global site settings are stored and read back; the right 9120003 is checked
        [Fact]
        public void TheGlobalSiteSettingsAreSavedAndReadBack()
        {
            Assert.Equal(true, (bool)Get("/Settings/SiteGolbal").Json("Result"));
            var id = Sql("SELECT MIN(Id) FROM Golbal");
            var key = id is DBNull ? "" : "globals[0].Id=" + id + "&";
            try
            {
                Assert.Equal("保存成功", (string)Post("/Settings/SiteGolbal", key + "globals[0].AppLogRetainTime=500&globals[0].SiteOffMsg=m1").Json("Message"));
                var stored = (JObject)((JArray)Get("/Settings/SiteGolbal").Json("Data")["Globals"]).First();
                Assert.Equal("500,m1", (string)stored["AppLogRetainTime"] + "," + (string)stored["SiteOffMsg"]);
                Assert.Equal("没有操作权限", (string)PostAs(SignInPlainUser(), "/Settings/SiteGolbal", "globals[0].AppLogRetainTime=9").Json("Message"));
            }
            finally
            {
                Post("/Settings/SiteGolbal", "globals[0].Id=" + Sql("SELECT MIN(Id) FROM Golbal") + "&globals[0].AppLogRetainTime=0");
            }
        }

        // No settings posted is refused by the code's own message; the related settings list the stored ones
        [Fact]
        public void NoGlobalSettingsAreRefusedAndTheRelatedSettingsAreListed()
        {
            var tag = Tag();
            Assert.Equal("保存失败，修改系统全局设置前请先配置邮箱!", (string)Post("/Settings/SiteGolbal", "").Json("Message"));
            Post("/Settings/UpdateSettingConfigsOne", "Cname=c" + tag + "&Name=n&Value=v");
            Assert.Contains("c" + tag, Get("/Settings/GetSet").Body);
        }

        // Dictionary entries are trimmed and listed in their order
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

        // The sign-in log, filtered by keyword and state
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

        // The backup pages refuse the administrator, as the code says
        [Fact]
        public void TheBackupListRefusesTheSuperAdministrator()
        {
            var answer = Get("/Settings/DatabaseBackup");
            Assert.Equal(false, (bool)answer.Json("Result"));
            Assert.Equal("你没有权限进行此操作", (string)answer.Json("Message"));
        }

        // The backup settings are read back as saved, and the start-up's AutoBackup reads them (the shipped file is put back after)
        [Fact]
        public void TheBackupSettingsAreReadBackAsSaved()
        {
            var session = SignInPlainUser(9090010);
            try
            {
                PostAs(session, "/Settings/DatabaseBackupSaveConfig", "type=week&hour=3&minute=30&week=2&auto=true");
                var config = Get("/Settings/DatabaseBackupGetConfig").Json("Data")["config"];
                // The writer gives a dictionary as its Key/Value pairs; as an object, its properties.
                var pairs = config is JArray ? config.Select(p => p["Key"] + "=" + p["Value"]) : ((JObject)config).Properties().Select(p => p.Name + "=" + p.Value);
                Assert.Equal("auto=True,hour=03,minute=30,type=week,week=2", string.Join(",", pairs.OrderBy(p => p)));
                Assert.Equal("", _site.Installed.RunSubscribed("OnInitTaskStart", "AutoBackup"));
            }
            finally
            {
                PostAs(session, "/Settings/DatabaseBackupSaveConfig", "type=day&hour=0&minute=1&week=0&auto=true");
            }
        }

        // An error of the site lands in the day's application log, which the log page lists and reads
        [Fact]
        public void AnErrorOfTheSiteLandsInTheApplicationLog()
        {
            var day = DateTime.Now.ToString("yyyy-MM-dd");
            Func<int> logged = () => ((string)Get("/Settings/APPLogs", "logsName=" + day).Json("Data")["content"] ?? "").Split(new[] { "SaveMemberNote" }, StringSplitOptions.None).Length;
            Post("/Settings/SaveMemberNote", "userId=1&note=x");
            var before = logged();
            Post("/Settings/SaveMemberNote", "userId=1&note=x");
            Assert.True(logged() > before);
            Assert.Contains(day + ".log", ((JArray)Get("/Settings/APPLogs", "logsName=" + day).Json("Data")["fileLogs"]).Select(f => (string)f));
        }

        // The check-in areas kept outside the recycle bin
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

        // Call pop-up settings and the signed-in member's extension
        [Fact]
        public void TheCallPopUpAnswersWithTheMembersOwnExtension()
        {
            var ext = "8" + new Random().Next(100, 999);
            Sql("DELETE FROM TelNumSet WHERE EmployeeId = 1");
            Sql("INSERT INTO TelNumSet (EmployeeId, Ext, InRecycleBin) VALUES (1, @p0, 0)", ext);
            Assert.Equal("保存成功", (string)Post("/Settings/CallPost", "Id=0").Json("Message"));
            Assert.Equal(ext, (string)Get("/Settings/Call").Json("Data")["localNum"]);
        }

        // The SMS gateway settings and the test message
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

        // Mail accounts are kept for the member who saves them
        [Fact]
        public void AMailAccountIsSavedForTheSigningMember()
        {
            var before = Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmailInterface WHERE EmployeeId = 1"));
            Assert.Equal("保存成功", (string)Post("/Settings/EmailPost", "id=0").Json("Message"));
            Assert.Equal(before + 1, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmailInterface WHERE EmployeeId = 1")));
            Assert.True(((JArray)Get("/Settings/Email").Json("Data")).Count >= before + 1);
        }

        // Unbinding an app user that is not bound
        [Fact]
        public void UnbindingAnUnknownAppUserIsRefused()
        {
            var answer = Post("/Settings/UnBindAppUser", "uid=-5&sn=x");
            Assert.Equal(false, (bool)answer.Json("Result"));
            Assert.Equal("用户标识错误，无法完成解绑操作", (string)answer.Json("Message"));
        }

        // Custom fields get a free name in their module, are listed in order and rendered into the form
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
                // A field the program added has its adder, whose right the edit checks.
                var field = Convert.ToInt64(Sql("SELECT Id FROM ExpandoFields WHERE Name = @p0 AND AddBy = 1", "f" + tag));
                Assert.Equal("编辑成功", (string)Post("/Settings/EditExpandoField", "Id=" + field + "&id=" + field + "&Tab=2").Json("Message"));
                Assert.Equal(2L, Convert.ToInt64(Sql("SELECT Tab FROM ExpandoFields WHERE Id = @p0", field)));

                Assert.Equal(true, (bool)Post("/Settings/RenderTmpl", "module=M" + tag).Json("Result"));
                var html = File.ReadAllText(form);
                Assert.Contains("name=\"f" + tag + "\"", html);
                Assert.Contains("name=\"f" + tag + "1\"", html);

                // the system default form puts the shipped templates back in their place
                Post("/Settings/RenderSysDefault", "");
                Assert.Equal(File.ReadAllText(Path.Combine(_site.WebRoot, "App_Data", "Templates", "_ExpandoDetail.default.txt")), File.ReadAllText(Path.Combine(Path.GetDirectoryName(form), "_ExpandoDetail.cshtml")));
            }
            finally
            {
                // RenderView writes the customer form and detail into the web root; they are not kept.
                File.Delete(form);
                File.Delete(Path.Combine(Path.GetDirectoryName(form), "_ExpandoDetail.cshtml"));

            }
        }

        // Without a licence the update check and the upgrade stop at the licence record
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

        // A member who is no super administrator is refused before the licence is read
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

        // Check-in areas, one per place, listed, edited and moved to the recycle bin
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

        // The contract timer disables the product lines of contracts whose end date has passed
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

        // Lines of an expired contract take its expiry; only a never-started, used-up line gets its total back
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

        // Posts are added under a department and its leader's post, listed with the department's name, edited, binned and deleted
        [Fact]
        public void PostsAreListedByDepartmentEditedBinnedAndDeleted()
        {
            var tag = Tag();
            Post("/Settings/AddGroup", "Name=g" + tag);
            var gid = Convert.ToInt64(Sql("SELECT Id FROM `Group` WHERE Name = @p0", "g" + tag));
            Assert.Equal("保存成功", (string)Post("/Settings/AddPost", "Name=p" + tag + "a&Descrip=d1&Group=" + gid).Json("Message"));
            var boss = Convert.ToInt64(Sql("SELECT Id FROM Post WHERE Name = @p0", "p" + tag + "a"));
            Assert.Equal("保存成功", (string)Post("/Settings/AddPost", "Name=p" + tag + "b&Descrip=d2&Group=" + gid + "&bossId=" + boss).Json("Message"));
            Assert.Equal(boss, Convert.ToInt64(Sql("SELECT Parent FROM Post WHERE Name = @p0", "p" + tag + "b")));
            var posts = (JArray)Get("/Settings/GetPost", "gid=" + gid).Json("Data");
            Assert.Equal(new[] { "p" + tag + "a d1 g" + tag, "p" + tag + "b d2 g" + tag }, posts.Select(p => p["Name"] + " " + p["Descrip"] + " " + p["GroupName"]).OrderBy(x => x).ToArray());
            var picked = (JArray)Get("/Settings/GetGroupPost", "id=" + gid).Json("Data")[0]["Posts"];
            Assert.Equal(new[] { "p" + tag + "a", "p" + tag + "b" }, picked.Select(p => (string)p["Name"]).OrderBy(x => x).ToArray());

            Assert.Equal("保存成功", (string)Post("/Settings/EditPost", "Id=" + boss + "&Name=p" + tag + "a&Descrip=d3&Group=" + gid).Json("Message"));
            Assert.Equal("d3", (string)Sql("SELECT Descrip FROM Post WHERE Id = @p0", boss));
            Assert.Equal("删除成功", (string)Post("/Settings/PostToRecycleBin", "Id=" + boss + "&id=" + boss).Json("Message"));
            Assert.Equal(new[] { "p" + tag + "b" }, ((JArray)Get("/Settings/GetPostToGroup", "id=" + gid).Json("Data")).Select(p => (string)p["Name"]).ToArray());
            var other = Convert.ToInt64(Sql("SELECT Id FROM Post WHERE Name = @p0", "p" + tag + "b"));
            Assert.Equal("删除成功", (string)Post("/Settings/DelPost", "Id=" + other + "&Name=p" + tag + "b").Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Post WHERE Id = @p0", other)));
            Sql("DELETE FROM GroupPost WHERE PostId = @p0; DELETE FROM Post WHERE Id = @p0; DELETE FROM GroupParents WHERE group_key = @p1; DELETE FROM `Group` WHERE Id = @p1", boss, gid);
        }

        // The department tree nests departments under their parents; the superior department's users are those of the member's department's parent
        [Fact]
        public void TheDepartmentTreeNestsChildrenAndTheSuperiorDepartmentsUsersAreListed()
        {
            var tag = Tag();
            var top = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", "g" + tag + "a"));
            var child = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, ParentId, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID();", "g" + tag + "b", top));
            var node = ((JArray)Get("/Settings/GetGroupTree").Json("Data")["rootGroup"]["children"]).Single(g => (long)g["id"] == top);
            Assert.Equal(new[] { "g" + tag + "b" }, node["children"].Select(g => (string)g["name"]).ToArray());
            Assert.Empty(node["children"][0]["children"]);

            SignInPlainUser();
            var boss = PlainUserId;
            var member = SignInPlainUser();
            Sql("UPDATE `User` SET `Group` = @p0 WHERE Id = @p1; UPDATE `User` SET `Group` = @p2 WHERE Id = @p3", top, boss, child, PlainUserId);
            var users = (JArray)_site.Installed.Get("/Settings/GetSuperiorGroupUser", "", true, member).Json("Data");
            Assert.Equal(new[] { boss + " g" + tag + "a" }, users.Select(u => u["UserId"] + " " + u["GroupName"]).ToArray());
            Sql("UPDATE `User` SET `Group` = NULL WHERE `Group` IN (@p0, @p1); DELETE FROM `Group` WHERE Id IN (@p1, @p0)", top, child);
        }

        // The staff's positions: available members outside the recycle bin with their department and post
        [Fact]
        public void ThePositionsListAvailableMembersWithTheirDepartmentAndPost()
        {
            var tag = Tag();
            var post = Convert.ToInt64(Sql("INSERT INTO Post (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", "p" + tag));
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", "g" + tag));
            SignInPlainUser();
            var placed = PlainUserId;
            SignInPlainUser();
            var binned = PlainUserId;
            Sql("UPDATE `User` SET PositionId = @p0, `Group` = @p1 WHERE Id IN (@p2, @p3); UPDATE `User` SET InRecycleBin = 1 WHERE Id = @p3", post, group, placed, binned);
            var positions = JArray.Parse(Get("/Settings/GetPositions").Body);
            Assert.Equal(new[] { placed + " g" + tag + " p" + tag }, positions.Where(u => (long)u["Id"] == placed || (long)u["Id"] == binned).Select(u => u["Id"] + " " + u["GroupName"] + " " + u["Post"]).ToArray());
            Sql("UPDATE `User` SET PositionId = NULL, `Group` = NULL WHERE Id IN (@p0, @p1); DELETE FROM Post WHERE Id = @p2; DELETE FROM `Group` WHERE Id = @p3", placed, binned, post, group);
        }

        // A role's rights are replaced by the posted ones with their data authority, copied to another role, shown, and the role is disabled
        [Fact]
        public void ARolesRightsAreSetCopiedShownAndTheRoleIsDisabled()
        {
            var tag = Tag();
            Post("/Settings/AddRole", "Name=r" + tag + "a");
            Post("/Settings/AddRole", "Name=r" + tag + "b");
            var a = Convert.ToInt64(Sql("SELECT Id FROM Role WHERE Name = @p0", "r" + tag + "a"));
            var b = Convert.ToInt64(Sql("SELECT Id FROM Role WHERE Name = @p0", "r" + tag + "b"));
            Assert.Equal("OperSuccess", (string)Post("/Settings/SetAuthorize", "Id=" + a + "&roleAuths[0].Module=9040000&roleAuths[0].Auth=9040202&roleAuths[0].RoleDataAuth.DataAuthModal=3&roleAuths[1].Module=9040000&roleAuths[1].Auth=9040203").Json("Message"));
            Post("/Settings/SetAuthorize", "Id=" + a + "&roleAuths[0].Module=9050000&roleAuths[0].Auth=9050002&roleAuths[0].RoleDataAuth.DataAuthModal=3&roleAuths[1].Module=9040000&roleAuths[1].Auth=9040203");
            const string rights = "SELECT GROUP_CONCAT(CONCAT(ra.Auth, ':', IFNULL(d.DataAuthModal, '-')) ORDER BY ra.Auth) FROM RoleAuths ra LEFT JOIN RoleDataAuth d ON d.Id = ra.RoleDataAuth WHERE ra.Role = @p0";
            Assert.Equal("9040203:-,9050002:3", Convert.ToString(Sql(rights, a)));

            Assert.Equal("OperSuccess", (string)Post("/Settings/CopyRole", "Id=" + b + "&oldid=" + a).Json("Message"));
            Assert.Equal("9040203:-,9050002:3", Convert.ToString(Sql(rights, b)));
            Assert.Equal("r" + tag + "a", (string)Get("/Settings/Authorize", "id=" + a).Json("Data")["role"]["Name"]);

            Post("/Settings/EditRole", "Id=" + b + "&id=" + b + "&Name=r" + tag + "c&Description=d");
            Assert.Equal("r" + tag + "c d", Convert.ToString(Sql("SELECT CONCAT(Name, ' ', Description) FROM Role WHERE Id = @p0", b)));
            Assert.Equal(true, (bool)Post("/Settings/SetStatus", "Id=" + b + "&id=" + b + "&isLock=true").Json("Result"));
            Assert.Equal(false, Convert.ToBoolean(Sql("SELECT IsAvailable FROM Role WHERE Id = @p0", b)));
            Sql("DELETE FROM RoleAuths WHERE Role IN (@p0, @p1); DELETE FROM Role WHERE Id IN (@p0, @p1)", a, b);
        }

        // The role checks: an unknown or an inner role isn't copied, a status change needs a role, the rights need their right
        [Fact]
        public void TheRoleActionsAnswerTheirOwnRefusals()
        {
            Assert.Equal("settingsRoleNotExist", (string)Post("/Settings/CopyRole", "Id=1&oldid=-5").Json("Message"));
            var inner = Convert.ToInt64(Sql("SELECT Id FROM Role WHERE IsInnerRole = 1 LIMIT 1") ?? 0L);
            if (inner > 0)
            {
                Assert.Equal("settingsInnerRoleNoCopy", (string)Post("/Settings/CopyRole", "Id=1&oldid=" + inner).Json("Message"));
            }
            Assert.Equal("AccessMeg", (string)PostAs(SignInPlainUser(), "/Settings/SetAuthorize", "Id=1&roleAuths[0].Auth=9050007").Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM RoleAuths WHERE Role = 1 AND Auth = 9050007")));
        }

        // The address book's departments (with and without data authority): a department and its children, with isJoin only those holding a joined member
        [Fact]
        public void TheAddressBookListsADepartmentsChildrenAndWithIsJoinOnlyThoseWithJoinedMembers()
        {
            var tag = Tag();
            var top = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", "g" + tag + "a"));
            Sql("INSERT INTO `Group` (Name, ParentId, InRecycleBin) VALUES (@p0, @p1, 0)", "g" + tag + "b", top);
            SignInPlainUser();
            Sql("UPDATE `User` SET `Group` = @p0 WHERE Id = @p1", top, PlainUserId);
            Func<string, string[]> names = q => ((JArray)Get("/Settings/GetGroupPostUserNoAuth", q).Json("Data")).Select(g => (string)g["Name"]).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "g" + tag + "a", "g" + tag + "b" }, names("id=" + top));
            Assert.Equal(new[] { "g" + tag + "a" }, names("id=" + top + "&isJoin=true"));
            Assert.Equal(new[] { "g" + tag + "a", "g" + tag + "b" }, ((JArray)Get("/Settings/Organization", "groupId=" + top).Json("Data")["groups"]).Select(g => (string)g["Name"]).OrderBy(n => n).ToArray());
            Sql("UPDATE `User` SET `Group` = NULL WHERE `Group` = @p0; DELETE FROM `Group` WHERE ParentId = @p0; DELETE FROM `Group` WHERE Id = @p0", top);
        }

        // The company's place is named from its areas, country to area; the city list names each area's parent
        [Fact]
        public void TheCompanysPlaceIsNamedFromItsAreasAndTheCityListNamesTheParents()
        {
            var tag = Tag();
            Func<string, long, long> area = (name, parent) => Convert.ToInt64(Sql("INSERT INTO Area (Data, ParentId, Sort, Number, ChildCount, Rank, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0, 0, 0); SELECT LAST_INSERT_ID();", name, parent));
            var country = area("c" + tag, 0);
            var province = area("p" + tag, country);
            var made = Sql("SELECT COUNT(*) FROM CompanyInfo").ToString() == "0";
            if (made) Sql("INSERT INTO CompanyInfo (Name, InRecycleBin) VALUES (@p0, 0)", "n" + tag);
            var company = Convert.ToInt64(Sql("SELECT MIN(Id) FROM CompanyInfo"));
            var old = new[] { "CountryId", "ProvinceId", "CityId", "AreaId" }.Select(c => Sql("SELECT " + c + " FROM CompanyInfo WHERE Id = @p0", company)).ToArray();
            Sql("UPDATE CompanyInfo SET CountryId = @p0, ProvinceId = @p1, CityId = -1, AreaId = NULL WHERE Id = @p2", country, province, company);
            try
            {
                var data = Get("/Settings/DetailCompanyInfo").Json("Data");
                Assert.Equal("c" + tag + "p" + tag, (string)data["DictionaryDisplay"]);
                Assert.Equal("c" + tag + ",p" + tag + ",,", data["Extend"]["CountryDisplay"] + "," + data["Extend"]["ProvinceDisplay"] + "," + data["Extend"]["CityDisplay"] + "," + data["Extend"]["AreaDisplay"]);
                var locations = (JArray)Get("/Settings/GetLocations").Json("Data");
                Assert.Equal("p" + tag + " " + country + " c" + tag, locations.Where(l => (long)l["Id"] == province).Select(l => l["Name"] + " " + l["PId"] + " " + l["PName"]).Single());
            }
            finally
            {
                if (made) Sql("DELETE FROM CompanyInfo WHERE Id = @p0", company);
                else Sql("UPDATE CompanyInfo SET CountryId = @p0, ProvinceId = @p1, CityId = @p2, AreaId = @p3 WHERE Id = @p4", old[0], old[1], old[2], old[3], company);
                Sql("DELETE FROM Area WHERE Id IN (@p0, @p1)", province, country);
            }
        }

        // A reordered area list is grouped by first letter under its parent, with the sub-areas below, and rendered
        [Fact]
        public void AReorderedAreaListIsGroupedByFirstLetterAndRendered()
        {
            var form = "id=5&type=t&AreaList[0].Id=11&AreaList[0].Data=a1&AreaList[0].ParentId=5&AreaList[0].FirstLetter=A&AreaList[0].Total=2"
                + "&AreaList[1].Id=12&AreaList[1].Data=b1&AreaList[1].ParentId=5&AreaList[1].FirstLetter=B"
                + "&AreaList[2].Id=13&AreaList[2].Data=a1x&AreaList[2].ParentId=11&AreaList[2].FirstLetter=Z&AreaList[2].Total=7";
            var body = Post("/Settings/DoAreaOrderChange", form).Body;
            Assert.Matches(@"<h4>A</h4>\s*<table>\s*<tr><td>11</td><td>a1</td><td>0</td><td>2</td></tr>\s*<tr><td>13</td><td>a1x</td><td>0</td><td>7</td></tr>\s*</table>\s*<h4>B</h4>", body);
            Assert.Contains("<h4>Z</h4>", body);
        }

        // Check-in configs are added, edited and deleted; a check-in area is added and edited
        [Fact]
        public void CheckInConfigsAndAreasAreSavedEditedAndDeleted()
        {
            var tag = Tag();
            var added = Post("/Settings/SaveCheckInConfig", "isAdd=true&WeekDays=a" + tag + "&WorkStartHour=9");
            Assert.Equal(true, (bool)added.Json("success"));
            Assert.Equal(true, (bool)added.Json("isNameValid"));
            Post("/Settings/SaveCheckInConfig", "isAdd=true&WeekDays=b" + tag + "&WorkStartHour=8");
            var id = Convert.ToInt64(Sql("SELECT Id FROM CheckInConfig WHERE WeekDays = @p0 AND AddBy IS NOT NULL", "a" + tag));
            var edited = Post("/Settings/SaveCheckInConfig", "isAdd=false&Id=" + id + "&WeekDays=c" + tag + "&WorkStartHour=10");
            Assert.Equal(false, (bool)edited.Json("isNameValid"));
            Assert.Equal(10L, Convert.ToInt64(Sql("SELECT WorkStartHour FROM CheckInConfig WHERE Id = @p0 AND WeekDays = @p1 AND AddBy IS NOT NULL", id, "c" + tag)));
            Assert.Equal(true, (bool)Post("/Settings/DeleteCheckInConfig", "Id=" + id).Json("success"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CheckInConfig WHERE WeekDays IN (@p0, @p1) AND InRecycleBin = 0", "b" + tag, "c" + tag)));

            Post("/Settings/SaACheckInArea", "isAdd=true&Province=p" + tag + "&City=c1");
            Post("/Settings/SaACheckInArea", "isAdd=true&Province=p" + tag + "&City=c2");
            var area = Convert.ToInt64(Sql("SELECT Id FROM CheckInArea WHERE Province = @p0 AND City = 'c1'", "p" + tag));
            Post("/Settings/SaACheckInArea", "isAdd=false&Id=" + area + "&Province=p" + tag + "&City=c3");
            Assert.Equal("c2,c3", (string)Sql("SELECT GROUP_CONCAT(City ORDER BY City) FROM CheckInArea WHERE Province = @p0", "p" + tag));
        }

        // The members' expanded fields are saved, listed with the member's rights, opened to edit and deleted
        [Fact]
        public void MembersExpandedFieldsAreSavedListedWithRightsAndDeleted()
        {
            var tag = Tag();
            foreach (var name in new[] { "a", "b" })
            {
                var saved = Post("/Settings/MemberExpand", "module=settings&tag=save&data=" + Uri.EscapeDataString("{\"DefaultView\":{\"Name\":\"" + name + tag + "\",\"Type\":\"text\"}}"));
                Assert.Equal(true, (bool)saved.Json("Result"));
                Assert.Equal(true, (bool)saved.Json("Data")["DefaultView"]["isRenderPower"]);
            }
            var listed = ((JArray)Get("/Settings/MemberExpand", "module=settings&tag=load").Json("Data")).Where(f => ((string)f["Name"]).EndsWith(tag)).ToList();
            Assert.Equal(new[] { "a" + tag, "b" + tag }, listed.Select(f => (string)f["Name"]).OrderBy(n => n));
            Assert.All(listed, f => Assert.Equal(true, (bool)f["isEditPower"]));
            var plain = JObject.Parse(PostAs(SignInPlainUser(), "/Settings/MemberExpand", "module=settings&tag=load").Body)["Data"];
            Assert.Equal(new[] { false, false }, plain.Where(f => ((string)f["Name"]).EndsWith(tag)).Select(f => (bool)f["isEditPower"]));

            var id = (long)listed[0]["Id"];
            Assert.Equal("a" + tag, (string)Post("/Settings/MemberExpand", "module=settings&tag=edit&data=" + Uri.EscapeDataString("[" + id + "]")).Json("Data")["Name"]);
            Post("/Settings/MemberExpand", "module=settings&tag=delete&data=" + Uri.EscapeDataString("[" + id + "]"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ExpandoFields WHERE Module = 'Member' AND InRecycleBin = 0 AND Name LIKE @p0", "%" + tag)));
        }

        // The system actions operators can be given are listed
        [Fact]
        public void TheSystemActionsAreListed()
        {
            var tag = Tag();
            Sql("INSERT INTO Base_Action (ActionName, AddTime, InRecycleBin) VALUES (@p0, NOW(), 0), (@p1, NOW(), 0), (@p0, NOW(), 1)", "a" + tag, "b" + tag);
            var names = ((JArray)Get("/Settings/QueryAction").Json("Data")).Select(a => (string)a["ActionName"]).Where(n => n.EndsWith(tag)).ToList();
            Assert.Equal(new[] { "a" + tag, "b" + tag }, names.OrderBy(n => n));
            // An operator's rights are read from tables of another schema (T-SQL names): the program's error here.
            var rights = _site.Installed.Get("/Settings/QueryAuth", "args=" + Uri.EscapeDataString("Id=1"), true, _session, "X-Requested-With: XMLHttpRequest");
            Assert.Equal("098", (string)rights.Json("Code"));
            Assert.Contains("SQL syntax", (string)rights.Json("Message"));
        }

        // Adding a post needs its right (9040202)
        [Fact]
        public void AddingAPostIsRefusedToAMemberWithoutItsRight()
        {
            var tag = Tag();
            Assert.Equal("对不起没有编辑权限，请与管理员联系！", (string)PostAs(SignInPlainUser(), "/Settings/AddPost", "Name=p" + tag).Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Post WHERE Name = @p0", "p" + tag)));
        }

        // The user list finds the users whose name holds the key, a page in id order
        [Fact]
        public void TheUserListFindsTheUsersWhoseNameHoldsTheKey()
        {
            var tag = Tag();
            Func<string, long> user = name => Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0); SELECT LAST_INSERT_ID()", name));
            long first = user(tag + "a"), second = user(tag + "b");
            Sql("UPDATE `User` SET InRecycleBin = 1 WHERE Id = @p0", user(tag + "c"));
            var found = Get("/Settings/FindUsers", "key=" + tag).Json("Data");
            Assert.Equal(2, (int)found["total"]);
            Assert.Equal(new[] { first, second }, found["rows"].Select(u => (long)u["Id"]));
        }

        // Users are disabled, restored and deleted in a batch; a batch holding the signed-in account is refused,
        // and a member without the disable right is refused
        [Fact]
        public void UsersAreDisabledRestoredAndDeletedInABatchButNeverTheSignedInOne()
        {
            SignInPlainUser(); var a = PlainUserId;
            SignInPlainUser(); var b = PlainUserId;
            Func<long, object> available = id => Convert.ToInt32(Sql("SELECT IsAvailable FROM `User` WHERE Id = @p0", id));
            var ids = "deleteIds=" + a + "&deleteIds=" + b;

            var disabled = Post("/Settings/DelUsers", ids);
            Assert.True((bool)disabled.Json("Result"));
            Assert.Equal("Success", (string)disabled.Json("Code"));
            Assert.Equal(new object[] { 0, 0 }, new[] { available(a), available(b) });
            Assert.True((bool)Post("/Settings/RestoreUsers", "restoreIds=" + a).Json("Result"));
            Assert.Equal(new object[] { 1, 0 }, new[] { available(a), available(b) });

            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Assert.False((bool)Post("/Settings/DelUsers", "deleteIds=" + a + "&deleteIds=" + admin).Json("Result"));
            Assert.Equal(1, available(a));
            Assert.Equal("AuthRefused", (string)PostAs(SignInPlainUser(9100004), "/Settings/DelUsers", ids).Json("Code"));

            Assert.True((bool)Post("/Settings/DeleteUsers", "deleteIds=" + b).Json("Result"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT InRecycleBin FROM `User` WHERE Id = @p0", b)));
        }

        // A setting is saved new, then updated by its name; a cycle setting also keeps a view row with its name and
        // value; the company's info is saved and shown with the names of its places
        [Fact]
        public void SettingsAreSavedByNameAndTheCompanyInfoWithItsPlaceNames()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var saved = Post("/Settings/DaySave", "Cname=" + tag + "&Name=day&Value=1");
            Assert.True((bool)saved.Json("Result"));
            Assert.Equal("保存成功", (string)saved.Json("Message"));
            Post("/Settings/DaySave", "Cname=" + tag + "&Name=day&Value=2");
            Assert.Equal("2", (string)Sql("SELECT GROUP_CONCAT(Value) FROM SettingConfigs WHERE Cname = @p0", tag));

            Post("/Settings/DaySave", "Cname=BonusCycle&Name=bonus&Value=0&isView=" + tag + "v");
            Assert.True((bool)Post("/Settings/DaySave", "Cname=BonusCycle&Name=bonus&Value=" + tag + "&isView=" + tag + "v").Json("Result"));
            Assert.Equal("BonusCycle " + tag, (string)Sql("SELECT GROUP_CONCAT(CONCAT(Attr1, ' ', Attr2)) FROM SettingConfigs WHERE Attr1 = 'BonusCycle' AND IsView = 1"));

            var province = Convert.ToInt64(Sql("INSERT INTO Area (Data, ParentId, Sort, Number, ChildCount, `Rank`, InRecycleBin) VALUES (@p0, 0, 0, 0, 0, 0, 0); SELECT LAST_INSERT_ID()", tag + "p"));
            try
            {
                var info = Post("/Settings/SaveInfo", "CompanyName=" + tag + "&ProvinceId=" + province + "&CityId=-1");
                Assert.True((bool)info.Json("Result"));
                Assert.Equal(tag + "p", (string)info.Json("Data")["ProvinceDisplay"]);
                Assert.Equal("", (string)info.Json("Data")["CityDisplay"]);
                Assert.Equal(tag, (string)Post("/Settings/GetInfo", "id=" + info.Json("Data")["Id"]).Json("Data")["CompanyName"]);
            }
            finally
            {
                // The company's info is one row other tests read: this one goes again, with its place.
                Sql("DELETE FROM CompanyInfo WHERE CompanyName = @p0", tag);
                Sql("DELETE FROM Area WHERE Id = @p0", province);
            }
        }
    
        // Roles saved through the role service, removed unless missing or in use
        [Fact]
        public void RolesAreSavedAndRemovedUnlessMissingOrInUse()
        {
            var tag = Tag();
            var a = Convert.ToInt64(Post("/Settings/SaveRole", "Name=s" + tag + "a").Json("Data")["Id"]);
            var b = Convert.ToInt64(Post("/Settings/SaveRole", "Name=s" + tag + "b").Json("Data")["Id"]);
            Assert.NotEqual(a, b);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Role WHERE Name LIKE @p0", "s" + tag + "%")));
            Assert.Equal(true, (bool)Post("/Settings/RemoveRole", "id=" + a).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Role WHERE Name LIKE @p0", "s" + tag + "%")));
            Assert.Equal("MELVABEX_Settings_Role_NotFind", (string)Post("/Settings/RemoveRole", "id=-5").Json("Message"));
            SignInPlainUser();
            var used = Convert.ToInt64(Sql("SELECT Role FROM `User` WHERE Id = @p0", PlainUserId));
            Assert.Equal("MELVABEX_Settings_Role_InUse", (string)Post("/Settings/RemoveRole", "id=" + used).Json("Message"));
        }

        // A role's rights listed; saving a role needs its right
        [Fact]
        public void ARolesRightsAreListedAndSavingARoleNeedsItsRight()
        {
            var session = SignInPlainUser(9050005, 9050006);
            var role = Convert.ToInt64(Sql("SELECT Role FROM `User` WHERE Id = @p0", PlainUserId));
            var powers = (JArray)Get("/Settings/SelectRoleAuth", "RoleId=" + role).Json("Data")["powers"];
            Assert.Equal(new[] { 9050005L, 9050006L }, powers.Select(p => (long)p["id"]).OrderBy(p => p));
            var name = "n" + Tag();
            Assert.Contains("您没有权限执行此操作", PostAs(session, "/Settings/SaveRole", "Name=" + name).Body);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Role WHERE Name = @p0", name)));
            // The right to edit roles (9050003) is enough to save one.
            PostAs(SignInPlainUser(9050003), "/Settings/SaveRole", "Name=" + name);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Role WHERE Name = @p0", name)));
        }

        // A member removed through the member service goes to the recycle bin; a missing one is named
        [Fact]
        public void AMemberIsRemovedToTheRecycleBinAndAMissingMemberIsNamed()
        {
            SignInPlainUser();
            var first = PlainUserId;
            SignInPlainUser();
            var second = PlainUserId;
            Assert.Equal(true, (bool)Post("/Settings/RemoveMember", "id=" + first).Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM `User` WHERE Id = @p0", first)));
            Assert.Equal(false, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM `User` WHERE Id = @p0", second)));
            Assert.Equal("MELVABEX_Settings_Member_NotFind", (string)Post("/Settings/RemoveMember", "id=-5").Json("Message"));
        }

        // A member saved through the member service signs in with the password it was given
        [Fact]
        public void AMemberSavedWithAPasswordSignsInWithIt()
        {
            var name = "sm" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var id = (long)Post("/Settings/SaveMember", "UserName=" + name + "&Password=pw1&LastName=a&FirstName=b&IsAvailable=true").Json("Data")["Id"];
            Sql("UPDATE `User` u JOIN `User` a ON a.UserName = 'admin' SET u.Role = a.Role, u.MasterRole = a.Role WHERE u.Id = @p0; INSERT INTO RoleUser (UserId, RoleId) SELECT Id, Role FROM `User` WHERE Id = @p0", id);
            Assert.Equal("True", _site.Installed.SignIn(name, "pw1")[0]);
        }

        // Posts saved through the post service and removed; a missing one is named
        [Fact]
        public void PostsAreSavedAndRemovedAndAMissingPostIsNamed()
        {
            var tag = Tag();
            var a = Convert.ToInt64(Post("/Settings/SavePost", "Name=q" + tag + "a").Json("Data")["id"]);
            var b = Convert.ToInt64(Post("/Settings/SavePost", "Name=q" + tag + "b").Json("Data")["id"]);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Post WHERE Name LIKE @p0", "q" + tag + "%")));
            Assert.Equal(true, (bool)Post("/Settings/RemovePost", "id=" + a).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Post WHERE Id = @p0", a)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Post WHERE Id = @p0", b)));
            Assert.Equal("MELVABEX_Settings_Post_NotFind", (string)Post("/Settings/RemovePost", "id=-5").Json("Message"));
        }

        // Job positions are saved, found by the fields given, edited and deleted
        [Fact]
        public void PositionsAreSavedFoundByTheirGivenFieldsUpdatedAndDeleted()
        {
            var tag = Tag();
            var a = Convert.ToInt64(Post("/Settings/SavePosition", "Name=x" + tag + "&Description=p" + tag + "&AreaId=-7").Json("Data")["Id"]);
            var b = Convert.ToInt64(Post("/Settings/SavePosition", "Name=y" + tag + "&Description=p" + tag + "&AreaId=-7").Json("Data")["Id"]);
            Assert.Equal(new[] { a, b }, ((JArray)Post("/Settings/SearchPosition", "Description=p" + tag).Json("Data")).Select(p => (long)p["Id"]).OrderBy(i => i));
            Assert.Equal(new[] { b }, ((JArray)Post("/Settings/SearchPosition", "Description=p" + tag + "&Name=y" + tag).Json("Data")).Select(p => (long)p["Id"]));
            Post("/Settings/UpdatePosition", "Id=" + b + "&Name=z" + tag + "&Description=p" + tag + "&AreaId=-7");
            Assert.Equal("z" + tag, (string)Sql("SELECT Name FROM Position WHERE Id = @p0", b));
            Post("/Settings/DeleteBasic", "areaId=" + a + "&table=Position");
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Position WHERE Id = @p0", a)));
        }

        // Sub-departments are counted on their parent and nested in the department tree
        [Fact]
        public void SubDepartmentsAreCountedOnTheirParentAndTreed()
        {
            var tag = Tag();
            var root = Convert.ToInt64(Sql("INSERT INTO Area (Data, ParentId, ChildCount, InRecycleBin) VALUES (@p0, 0, 0, 0); SELECT LAST_INSERT_ID();", "r" + tag));
            Post("/Settings/SaveArea", "ParentId=" + root + "&Data=a" + tag);
            Post("/Settings/SaveArea", "ParentId=" + root + "&Data=b" + tag);
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT ChildCount FROM Area WHERE Id = @p0", root)));
            var node = ((JArray)Get("/Settings/GetDepartmentTree").Json("Data")).Single(n => (string)n["Name"] == "r" + tag)["children"][0];
            Assert.Equal(0, (int)node["numder"]);
            Assert.Equal(new[] { "a" + tag, "b" + tag }, ((JArray)node["children"]).Select(c => (string)c["Name"]).OrderBy(n => n));
        }

        // Editing a sub-department gives its parent department the two default positions once
        [Fact]
        public void EditingASubDepartmentGivesItsParentTheDefaultPositionsOnce()
        {
            var tag = Tag();
            var root = Convert.ToInt64(Sql("INSERT INTO Area (Data, ParentId, ChildCount, InRecycleBin) VALUES (@p0, 0, 1, 0); SELECT LAST_INSERT_ID();", "r" + tag));
            var child = Convert.ToInt64(Sql("INSERT INTO Area (Data, ParentId, ChildCount, InRecycleBin) VALUES (@p0, @p1, 0, 0); SELECT LAST_INSERT_ID();", "c" + tag, root));
            for (var i = 0; i < 2; i++)
            {
                Post("/Settings/UpdateArea", "Id=" + child + "&ParentId=" + root + "&Data=d" + tag + "&FirstLetter=d");
            }
            Assert.Equal("d" + tag + "|D", (string)Sql("SELECT CONCAT(Data, '|', Letter) FROM Area WHERE Id = @p0", child));
            Assert.Equal("总经理,董事长", (string)Sql("SELECT GROUP_CONCAT(Name ORDER BY Id) FROM Position WHERE AreaId = @p0", root));
            Assert.Equal(8L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Positionpost pp JOIN Position p ON p.Id = pp.position_key WHERE p.AreaId = @p0", root)));
        }

        // An entry becomes its dictionary's default, the former default no longer is
        [Fact]
        public void AnEntryBecomesItsDictionarysOnlyDefault()
        {
            var dict = 700000000L + new Random().Next(1000000);
            var a = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, IsDefault, Enable, InRecycleBin) VALUES (@p0, 'a', 1, 1, 0); SELECT LAST_INSERT_ID();", dict));
            var b = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, IsDefault, Enable, InRecycleBin) VALUES (@p0, 'b', 0, 1, 0); SELECT LAST_INSERT_ID();", dict));
            Post("/Settings/AddDefault", "areaId=" + b + "&table=DictionaryData&set=true");
            Assert.Equal(b, Convert.ToInt64(Sql("SELECT GROUP_CONCAT(Id) FROM DictionaryData WHERE DictionaryId = @p0 AND IsDefault = 1", dict)));
            Assert.NotEqual(a, b);
        }

        // A gateway is set up as the default with its account decrypted, and the test message
        // goes through it; no number is the code's own refusal
        [Fact]
        public void AGatewaySetAsDefaultSendsTheTestMessageAndNoNumberIsRefused()
        {
            var account = "sms" + Tag();
            var encrypted = (string)MELVABEX.Utility.Cryptography.DESCrypto.DESEncrypt(account, "promise", "promise");
            var set = Post("/Settings/AddMsgSetting", "Name=" + account + "&Channel=2&Password=pw&CompanyNumber=+" + account + "+&Account=" + Uri.EscapeDataString(encrypted));
            Assert.Equal("设置成功", (string)set.Json("Message"));
            Assert.Equal(account + "|" + account + "|1", (string)Sql("SELECT CONCAT(Account, '|', CompanyNumber, '|', IsDefault) FROM MessageInterface WHERE Name = @p0", account));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageInterface WHERE IsDefault = 1 AND Name <> @p0", account)));
            var mobile = "139" + new Random().Next(10000000, 99999999);
            Assert.Equal("发送成功", (string)Post("/Settings/SendMessage", "TelNum=" + mobile.Substring(0, 3) + "-" + mobile.Substring(3) + "&Message=t" + account).Json("Message"));
            var received = JArray.Parse(new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:8100/_received"));
            Assert.Contains(received, r => (string)r["account"] == account && (string)r["mobile"] == mobile && (string)r["content"] == "t" + account);
            var none = Post("/Settings/SendMessage", "TelNum=&Message=x");
            Assert.Equal(false, (bool)none.Json("Result"));
            Assert.Equal("接收号码不能为空！", (string)none.Json("Message"));
        }

        // The backup settings are saved; a backup now has only SQL Server's statement, so it
        // answers the failure and records no backup
        [Fact]
        public void BackupSettingsAreSavedAndABackupNowAnswersItsFailure()
        {
            var tag = Tag();
            Assert.Equal("设置成功", (string)Post("/Settings/SaveDataBacic", "IsDefaultPath=true&IsAuto=true&FileName=b" + tag).Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DatabaseBackup WHERE FileName = @p0 AND IsAuto = 1 AND createTime IS NOT NULL", "b" + tag)));
            var before = Convert.ToInt64(Sql("SELECT MAX(Id) FROM DatabaseBackup"));
            var backup = JToken.Parse(Post("/Settings/BackupDatabase", "").Body);
            Assert.DoesNotContain("备份文件已备份至", (string)backup);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DatabaseBackup WHERE Id > @p0 AND FileName IS NULL", before)));
        }

        // Members are put into a department; choosing none is refused
        [Fact]
        public void MembersArePutIntoADepartmentAndChoosingNoneIsRefused()
        {
            var tag = Tag();
            var group = Convert.ToInt64(Post("/Settings/SaveGroup", "Name=g" + tag).Json("Data")["Id"]);
            SignInPlainUser();
            var u1 = PlainUserId;
            SignInPlainUser();
            var u2 = PlainUserId;
            Assert.Equal(2L, (long)Post("/Settings/AddGroupUser", "userIds=" + u1 + "&userIds=" + u2 + "&groupId=" + group).Json("Data")["data"]);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE `Group` = @p0", group)));
            Sql("UPDATE `User` SET `Group` = NULL WHERE `Group` = @p0", group);
            var none = Post("/Settings/AddGroupUser", "groupId=" + group);
            Assert.Equal(false, (bool)none.Json("Result"));
            Assert.Equal("请选择用户！", (string)none.Json("Message"));
        }

        // A member's password is reset to his phone number, salted
        [Fact]
        public void AMembersPasswordIsResetToHisPhoneSalted()
        {
            SignInPlainUser();
            var user = PlainUserId;
            var phone = "138" + new Random().Next(10000000, 99999999);
            Sql("UPDATE `User` SET Phone = @p0 WHERE Id = @p1", phone, user);
            Assert.Equal(phone, (string)Post("/Settings/ResetPasswword", "id=" + user).Json("Data"));
            var salt = (string)Sql("SELECT Salt FROM `User` WHERE Id = @p0", user);
            Assert.False(string.IsNullOrEmpty(salt));
            Assert.Equal(MELVABEX.Utility.Extensions.ToMD5(MELVABEX.Utility.CommonMethod.CombinePassword(phone, salt)), (string)Sql("SELECT Password FROM `User` WHERE Id = @p0", user));
        }

        // The software page asks the update server and names the newer package it has
        [Fact]
        public void TheSoftwarePageNamesTheNewerPackageOfTheUpdateServer()
        {
            var folder = Path.Combine(_site.RepoRoot, "stubs", "UpdateServer", "packages");
            var package = Path.Combine(folder, "9." + new Random().Next(1000, 9999) + ".0.0");
            var tag = Tag();
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(package + ".zip", new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            File.WriteAllText(package + ".txt", "d" + tag);
            try
            {
                var body = Get("/Settings/Software").Body;
                Assert.Contains(Path.GetFileName(package) + "发现新版本", body);
                Assert.Contains("d" + tag, body);
            }
            finally
            {
                File.Delete(package + ".zip");
                File.Delete(package + ".txt");
            }
        }

        // The server's own IPv4 address
        [Fact]
        public void TheServersAddressIsItsOwnIPv4()
        {
            var expected = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList.LastOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            Assert.Equal(expected == null ? "" : expected.ToString(), (string)Get("/Settings/GetAddressIP").Json("Data"));
        }
}
}
