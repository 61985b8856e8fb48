using System;
using System.Linq;
using System.Net;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The mobile API (MobileController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class MobileTests : SignedInTest
    {
        public MobileTests(SiteFixture site)
            : base(site)
        {
        }

        // The site settings a member saved are answered after another request (the kept copy's adder belonged to a closed session)
        [Fact]
        public void TheSiteSettingsAMemberSavedAreAnsweredAfterAnotherRequest()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = Sql("SELECT MIN(Id) FROM Golbal");
            try
            {
                Post("/Settings/SiteGolbal", (id is DBNull ? "" : "globals[0].Id=" + id + "&") + "globals[0].SiteOffMsg=" + tag);
                Get("/Home/Index");
                Assert.Equal(tag, (string)Get("/Mobile/SiteGolbal").Json("Data")["info"]["SiteOffMsg"]);
            }
            finally
            {
                Post("/Settings/SiteGolbal", "globals[0].Id=" + Sql("SELECT MIN(Id) FROM Golbal") + "&globals[0].SiteOffMsg=");
            }
        }

        /// <summary>A new member with a role (password "pw"), his mobile number and state; gives his id and name.</summary>
        private Tuple<long, string> NewMember(string mobile = null, bool available = true)
        {
            SignInPlainUser();
            Sql("UPDATE `User` SET Mobile = @p0, IsAvailable = @p1 WHERE Id = @p2", mobile, available, PlainUserId);
            return Tuple.Create(PlainUserId, (string)Sql("SELECT UserName FROM `User` WHERE Id = @p0", PlainUserId));
        }

        // The mobile details give the stored calendar entry and notice
        [Fact]
        public void TheMobileDetailsGiveTheStoredRecords()
        {
            var tag = Guid.NewGuid().ToString("N");
            var calendar = Convert.ToInt64(Sql("INSERT INTO Calendars (Subject, Color, InRecycleBin) VALUES (@p0, 'red', 0); SELECT LAST_INSERT_ID();", tag));
            Assert.Equal("red", (string)Get("/Mobile/CalendarDetail", "id=" + calendar).Json("Data")["Color"]);
            var notice = Convert.ToInt64(Sql("INSERT INTO Articles (Title, Content, Hits, InRecycleBin) VALUES (@p0, 'c', 0, 0); SELECT LAST_INSERT_ID();", tag));
            var data = Get("/Mobile/NoticeDetail", "id=" + notice).Json("Data");
            Assert.Equal(tag + "c", (string)data["Title"] + (string)data["Content"]);
        }

        private static JArray Served(string url)
        {
            using (var client = new WebClient())
            {
                return JArray.Parse(client.DownloadString(url));
            }
        }

        // The app signs in, which gives the member an IM account on the IM server,
        // records its push channel, and signs out again, which clears the channel
        [Fact]
        public void TheAppSignsInWithAnImAccountKeepsItsPushChannelAndSignsOut()
        {
            var member = NewMember();
            Assert.Equal("用户名或密码为空！", (string)Post("/Mobile/Login", "userName=" + member.Item2 + "&passWord=").Json("Message"));
            Assert.Equal("用户名或密码错误，请重新输入", (string)Post("/Mobile/Login", "userName=" + member.Item2 + "&passWord=wrong").Json("Message"));

            var login = Post("/Mobile/Login", "userName=" + member.Item2 + "&passWord=pw");
            Assert.True((bool)login.Json("Result"));
            Assert.Equal(member.Item1, (long)login.Json("Data")["uid"]);
            var imUser = "crm_" + member.Item1;
            Assert.Equal(imUser, (string)Sql("SELECT EasemobUser FROM `User` WHERE Id = @p0", member.Item1));
            Assert.Contains(Served("http://127.0.0.1:8094/_users"), u => (string)u["username"] == imUser);

            var session = "Cookie: _MELVABEX_TK=" + (string)login.Json("Data")["tag"];
            Assert.True((bool)PostAs(session, "/Mobile/LoginAfter", "PushChannelId=ch" + member.Item1).Json("Result"));
            Assert.Equal("ch" + member.Item1, (string)Sql("SELECT PushChannelId FROM `User` WHERE Id = @p0", member.Item1));
            var logout = new Answer(_site.Installed.Request("GET", "/Mobile/Logout", "", "", new[] { session }, true));
            Assert.Equal("退出成功！", (string)logout.Json("Message"));
            Assert.Equal(DBNull.Value, Sql("SELECT PushChannelId FROM `User` WHERE Id = @p0", member.Item1));
        }

        // An IM account is made once for a member, by that member; unknown and frozen members and others are refused
        [Fact]
        public void AnImAccountIsCreatedOnceAndRefusedForUnknownOrFrozenMembers()
        {
            var member = NewMember();
            Assert.Equal("你没有权限", (string)Post("/Mobile/CreateEasemobUser", "id=" + member.Item1).Json("Message"));
            var session = "Cookie: _MELVABEX_TK=" + _site.Installed.SignIn(member.Item2, "pw")[1];
            var created = PostAs(session, "/Mobile/CreateEasemobUser", "id=" + member.Item1);
            Assert.Equal("在移动端创建用户登录成功！", (string)created.Json("Message"));
            var password = (string)created.Json("Data")["easemobPassword"];
            Assert.Contains(Served("http://127.0.0.1:8094/_users"), u => (string)u["username"] == "crm_" + member.Item1 && (string)u["password"] == password);
            var again = PostAs(session, "/Mobile/CreateEasemobUser", "id=" + member.Item1);
            Assert.Equal("该用户已在移动端创建！", (string)again.Json("Message"));
            Assert.Equal(password, (string)again.Json("Data")["easemobPassword"]);

            Assert.Equal("该用户不存在！", (string)Post("/Mobile/CreateEasemobUser", "id=-1").Json("Message"));
            var frozen = NewMember(null, false);
            Assert.Equal("在设置密码处理实体的过程中出错！", (string)Post("/Mobile/CreateEasemobUser", "id=" + frozen.Item1).Json("Message"));
        }

        // The forgotten-password reset checks the two entries, the account, its mobile number
        // and then the SMS code, before anything is stored
        [Fact]
        public void TheForgottenPasswordResetChecksItsInputInOrder()
        {
            var member = NewMember("13900000001");
            var frozen = NewMember("13900000002", false);
            Func<string, string> reset = form => (string)Post("/Mobile/ForgetPwdSmsVerify", form).Json("Message");
            Assert.Equal("两次输入的密码不一致。", reset("userName=" + member.Item2 + "&phone=13900000001&code=1&newPassword=a&newPassword2=b"));
            Assert.Equal("用户不存在，请检查用户名是否正确。", reset("userName=nobody" + member.Item2 + "&phone=13900000001&code=1&newPassword=a&newPassword2=a"));
            Assert.Equal("该账户已被冻结，请联系管理员解除冻结后再重试。", reset("userName=" + frozen.Item2 + "&phone=13900000002&code=1&newPassword=a&newPassword2=a"));
            Assert.Equal("手机号码与指定用户的手机号码不符。", reset("userName=" + member.Item2 + "&phone=13900000009&code=1&newPassword=a&newPassword2=a"));
            Assert.Equal("验证码已经失效，请重新发送验证码", reset("userName=" + member.Item2 + "&phone=13900000001&code=1&newPassword=a&newPassword2=a"));
            Assert.Equal("手机号码与指定用户的手机号码不符。", (string)Post("/Mobile/ForgetPwdSmsSend", "userName=" + member.Item2 + "&phone=13900000009").Json("Message"));
        }

        // The app settings of a member are made on first use and saved for that member only
        [Fact]
        public void AppSettingsAreMadeOnFirstUseAndSavedForTheMember()
        {
            var session = SignInPlainUser();
            var first = new Answer(_site.Installed.Request("GET", "/Mobile/GetAppConfig", "", "", new[] { session }, true));
            Assert.True((bool)first.Json("Data")["info"]["LoanState"]);
            Assert.False((bool)first.Json("Data")["info"]["SignAlarm"]);
            Assert.True((bool)PostAs(session, "/Mobile/SaveAppConfig", "SignAlarm=true&BirthdayAlarm=true").Json("Result"));
            var saved = new Answer(_site.Installed.Request("GET", "/Mobile/GetAppConfig", "", "", new[] { session }, true));
            Assert.True((bool)saved.Json("Data")["info"]["SignAlarm"] && (bool)saved.Json("Data")["info"]["BirthdayAlarm"]);
            Assert.Equal((long)first.Json("Data")["info"]["Id"], (long)saved.Json("Data")["info"]["Id"]);
            Assert.NotEqual((long)saved.Json("Data")["info"]["Id"], (long)Get("/Mobile/GetAppConfig").Json("Data")["info"]["Id"]);
        }

        // Customers for the app: a keyword search newest first without the recycle bin,
        // and a customer added from the app with its defaults and the member as owner
        [Fact]
        public void TheAppListsAndAddsCustomers()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddTime) VALUES (@p0, 0, 0, '2020-01-01'), (@p1, 0, 0, '2021-01-01'), (@p2, 0, 1, '2022-01-01')", "a" + tag, "b" + tag, "c" + tag);
            var list = Get("/Mobile/Customer", "keyword=" + tag);
            var names = ((JArray)list.Json("Data")["Source"] ?? (JArray)list.Json("Data")["Items"]).Select(c => (string)c["Name"]).ToList();
            Assert.Equal(new[] { "b" + tag, "a" + tag }, names);

            Assert.True((bool)Post("/Mobile/CustomerAdd", "Name=d" + tag + "&Contacts[0].Name=k" + tag + "&Contacts[0].JobName=Boss").Json("Result"));
            Assert.Equal("100027|10107|100122", (string)Sql("SELECT CONCAT(CategoryId, '|', SuperiorCategoryId, '|', StateGrade) FROM Customer WHERE Name = @p0", "d" + tag));
            Assert.Equal(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"), Sql("SELECT Owner FROM Customer WHERE Name = @p0", "d" + tag));
            // the contact posted with it is stored as its first contact
            Assert.Equal("B|10046|1", Sql("SELECT CONCAT(k.FirstName, '|', k.ContactRoleId, '|', k.IsFirst) FROM Contacts k JOIN Customer c ON c.Id = k.Customer WHERE c.Name = @p0 AND k.Name = @p1", "d" + tag, "k" + tag));
        }

        // The app's customer list pages the customers with their listed members; a customer's details answer
        [Fact]
        public void TheAppPagesCustomersAndAnswersACustomer()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var id = Convert.ToInt64(Sql("INSERT INTO Customer (Name, QQ, OwnerType, InRecycleBin, AddTime) VALUES (@p0, '42', 0, 0, NOW()); SELECT LAST_INSERT_ID()", tag));
            var list = Get("/Mobile/CustomerList", "page_count=500&page_index=1");
            Assert.True((bool)list.Json("Result"));
            Assert.Contains(list.Json("Data")["Source"], c => (long)c["Id"] == id && (string)c["Name"] == tag && (string)c["QQ"] == "42" && c["AddTime"] == null);
            Assert.True((bool)Get("/Mobile/CustomerInfo", "customer_id=" + id).Json("Result"));
        }

        // A position is stored, refreshed while the member stays within 20 m and added again
        // when he moves; a zero coordinate is the offline state; the trajectory needs its right
        [Fact]
        public void PositionsAreStoredRefreshedAndAddedAsTheMemberMoves()
        {
            var session = SignInPlainUser();
            var uid = PlainUserId;
            Assert.Equal("进入离线状态", (string)PostAs(session, "/Mobile/UserTrackAdd", "Lat=0&Lng=121.47").Json("Message"));
            Assert.True((bool)PostAs(session, "/Mobile/UserTrackAdd", "Lat=31.23&Lng=121.47").Json("Result"));
            PostAs(session, "/Mobile/UserTrackAdd", "Lat=31.23001&Lng=121.47001");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM UserTrack WHERE AddBy = @p0", uid)));
            PostAs(session, "/Mobile/UserTrackAdd", "Lat=31.25&Lng=121.50");
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM UserTrack WHERE AddBy = @p0", uid)));

            Assert.Equal("你没有权限", (string)PostAs(session, "/Mobile/UserTrackLine", "uid=" + uid).Json("Message"));
            var line = (JArray)Post("/Mobile/UserTrackLine", "uid=" + uid).Json("Data");
            Assert.Equal(2, line.Count);
        }

        // The position command is pushed to the member's device channel; members without one
        // or unknown members get the code's answers
        [Fact]
        public void ThePositionCommandIsPushedToTheMembersDevice()
        {
            var member = NewMember();
            Assert.Equal("101644", (string)Get("/Mobile/UserTrackNow", "uid=999999999").Json("Message"));
            Assert.Equal("101680", (string)Get("/Mobile/UserTrackNow", "uid=" + member.Item1).Json("Message"));
            Sql("UPDATE `User` SET PushChannelId = @p0 WHERE Id = @p1", "dev" + member.Item1, member.Item1);
            Assert.True((bool)Get("/Mobile/UserTrackNow", "uid=" + member.Item1).Json("Result"));
            Assert.Contains(Served("http://127.0.0.1:8092/_pushed"), p => (string)p["to"] == "dev" + member.Item1);
            // Without a member the command goes to the whole company, named by the licence: it
            // stops at the missing licence.
            Assert.Equal("/Home/NoLicense", Get("/Mobile/UserTrackNow").Location);
        }

        private Answer GetAs(string session, string path, string query = "")
        {
            return new Answer(_site.Installed.Request("GET", path, query, "", new[] { session }, true));
        }

        // The items of a page the code answers (its pager's Source).
        private static string[] Items(Answer page, string field)
        {
            return ((JArray)page.Json("Data")["Source"]).Select(i => (string)i[field]).ToArray();
        }

        // Calendar entries added from the app are the member's, listed by keyword newest
        // first with their performer
        [Fact]
        public void TheAppAddsAndListsCalendarEntries()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var session = SignInPlainUser(4030000, 4030002);
            Assert.True((bool)PostAs(session, "/Mobile/CalenderAdd", "Subject=a" + tag).Json("Result"));
            Assert.True((bool)PostAs(session, "/Mobile/CalenderAdd", "Subject=b" + tag).Json("Result"));
            Assert.Equal(PlainUserId, Convert.ToInt64(Sql("SELECT Performer FROM Calendars WHERE Subject = @p0", "a" + tag)));

            var list = (JArray)GetAs(session, "/Mobile/Calender", "keyword=" + tag).Json("Data")["Source"];
            Assert.Equal(new[] { "b" + tag, "a" + tag }, list.Select(c => (string)c["Subject"]));
            Assert.Equal(PlainUserId, (long)list[0]["Performer"]["Id"]);
            Assert.Null(list[0]["Performer"]["Roles"]);
        }

        // the right to add calendar entries (4030002) is checked before anything is stored
        [Fact]
        public void ACalendarEntryIsRefusedToAMemberWithoutTheRightToAdd()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var session = SignInPlainUser(4030000);
            Assert.False((bool)PostAs(session, "/Mobile/CalenderAdd", "Subject=" + tag).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Calendars WHERE Subject = @p0", tag)));
        }

        // The members' list of the app finds available members by name, newest first, and
        // shows one with his role
        [Fact]
        public void TheAppListsMembersByNameAndShowsOneWithHisRole()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var first = NewMember();
            var second = NewMember();
            var frozen = NewMember(null, false);
            Sql("UPDATE `User` SET FullName = CONCAT(UserName, @p0), AddTime = DATE_ADD('2020-01-01', INTERVAL Id DAY) WHERE Id IN (@p1, @p2, @p3)", tag, first.Item1, second.Item1, frozen.Item1);

            Assert.Equal(new[] { second.Item2 + tag, first.Item2 + tag }, Items(Get("/Mobile/Contract", "name=" + tag), "FullName"));
            var detail = Get("/Mobile/ContractDetail", "id=" + first.Item1).Json("Data");
            Assert.Equal(first.Item2 + tag, (string)detail["FullName"]);
            Assert.Equal(first.Item2, (string)detail["Role"]["Name"]);
            Assert.Null(detail["Roles"]);
        }

        // Notices of the notice column for the app, newest first without the recycle bin
        [Fact]
        public void TheAppListsNoticesNewestFirst()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            if (Sql("SELECT Id FROM ArticlesType WHERE Name = 'dw.eey' LIMIT 1") == null)
            {
                Sql("INSERT INTO ArticlesType (Name, IsInner, ParentId, IsSystem, Sort, InRecycleBin) VALUES ('dw.eey', 0, 0, 1, 0, 0)");
            }
            var type = Sql("SELECT MIN(Id) FROM ArticlesType WHERE Name = 'dw.eey'");
            Sql("INSERT INTO Articles (Title, TypeId, CanPublish, InRecycleBin, AddTime) VALUES (@p0, @p3, 1, 0, '2020-01-01'), (@p1, @p3, 1, 0, '2021-01-01'), (@p2, @p3, 1, 1, '2022-01-01')", "a" + tag, "b" + tag, "c" + tag, type);

            var titles = Items(Get("/Mobile/Notice", "pageSize=1000"), "Title").Where(t => t != null && t.EndsWith(tag)).ToArray();
            Assert.Equal(new[] { "b" + tag, "a" + tag }, titles);
        }

        // A customer for the app in detail with its contacts, the list the app's "All" gives,
        // and the removal to the recycle bin after which the detail is empty
        [Fact]
        public void TheAppShowsListsAndRemovesCustomers()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddTime) VALUES (@p0, 0, 0, '2020-01-01'), (@p1, 0, 0, '2021-01-01')", "a" + tag, "b" + tag);
            var id = Sql("SELECT Id FROM Customer WHERE Name = @p0", "a" + tag);

            var detail = Get("/Mobile/CustomerDetail", "id=" + id).Json("Data");
            Assert.Equal("a" + tag, (string)detail["Name"]);
            Assert.Empty((JArray)detail["Contacts"]);
            Assert.Equal(new[] { "b" + tag, "a" + tag }, Items(Get("/Mobile/All", "name=" + tag), "Name"));

            Assert.True((bool)Get("/Mobile/CustomerDelete", "id=" + id).Json("Result"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Customer WHERE Id = @p0", id)));
            Assert.Equal(new[] { "b" + tag }, Items(Get("/Mobile/All", "name=" + tag), "Name"));
        }

        // The contacts of the app, newest first, without their customers' graph
        [Fact]
        public void TheAppListsTheNewestContacts()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddTime) VALUES (@p0, 0, 0, NOW()); SELECT LAST_INSERT_ID();", tag));
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin, IsFirst, AddTime) VALUES (@p0, @p2, 0, 1, NOW()), (@p1, @p2, 0, 0, NOW())", "a" + tag, "b" + tag, customer);
            var answer = Get("/Mobile/ContactList", "page_count=2&page_index=1");
            Assert.True((bool)answer.Json("Result"));
            var list = (JArray)answer.Json("Data")["Source"];
            Assert.Equal(new[] { "b" + tag, "a" + tag }, list.Select(c => (string)c["Name"]));
            Assert.Null(list[0]["Customer"]);
            Assert.True((bool)Get("/Mobile/ContactInfo", "contact_id=" + Sql("SELECT Id FROM Contacts WHERE Name = @p0", "b" + tag)).Json("Result"));
        }

        // The customer map and the personal statistics, sales ranking and sales items run
        // given SQL Server SQL (columns of another schema, isnull, top, PIVOT): MariaDB refuses it
        [Fact]
        public void TheCustomerMapAndThePersonalStatisticsAnswerWithTheProgramsErrorForTheirSqlServerSql()
        {
            var session = SignInPlainUser();
            var given = new[] { "CustomerMap|customer_code", "PersionReport|contract", "SalesRank|top(10)", "SalesItem|exec Sales_Salesitem_member" };
            foreach (var pair in given.Select(g => g.Split('|')))
            {
                var body = GetAs(session, "/Mobile/" + pair[0], "lat=31.2&lng=121.4&year=2020&month=1").Body;
                Assert.Contains("系统错误", body);
                Assert.Contains(pair[1], body);
            }
        }

        // The SMS gateway of channel 2 made the default with an account of its own; what it accepted.
        private static string DefaultGateway()
        {
            var account = "sms" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("UPDATE MessageInterface SET IsDefault = 0");
            Sql("INSERT INTO MessageInterface (Name, Channel, Account, Password, CompanyNumber, IsDefault, IsEnable, InRecycleBin) VALUES (@p0, 2, @p0, 'pw', @p0, 1, 1, 0)", account);
            return account;
        }

        private static string[] Texts(string account, string mobile)
        {
            return Served("http://127.0.0.1:8100/_received").Where(r => (string)r["account"] == account && (string)r["mobile"] == mobile).Select(r => (string)r["content"]).ToArray();
        }

        private static string NewPhone()
        {
            return "139" + (new Random().Next(10000000, 99999999)).ToString();
        }

        // A device asks for a code for its member's phone, which the gateway sends once
        // within the minute; the binding itself stops at the missing licence record
        [Fact]
        public void ADeviceGetsAnSmsCodeAndItsBindingNeedsTheLicence()
        {
            var account = DefaultGateway();
            var member = NewMember();
            var phone = NewPhone();
            Sql("UPDATE `User` SET Phone = @p0 WHERE Id = @p1", phone, member.Item1);
            Assert.Equal("请输入手机号。", (string)Post("/Mobile/SendSmsVerify", "phone=").Json("Message"));
            Assert.Equal("手机号未找到", (string)Post("/Mobile/SendSmsVerify", "phone=1" + phone).Json("Message"));

            Assert.Equal("验证码已经发送到您的手机。", (string)Post("/Mobile/SendSmsVerify", "phone=" + phone).Json("Message"));
            var text = Texts(account, phone).Single();
            Assert.Matches("^验证码：\\d{5}", text);
            Assert.Equal("验证码已经发送，如果未收到的话，请稍后再尝试！", (string)Post("/Mobile/SendSmsVerify", "phone=" + phone).Json("Message"));
            Assert.Single(Texts(account, phone));

            var bind = Post("/Mobile/DeviceBind", "phone=" + phone + "&deviceName=d&verifyCode=" + text.Substring(4, 5));
            Assert.Equal("/Home/NoLicense", bind.Location);
        }

        // The forgotten password is reset with the code the gateway sent to the member's
        // mobile; a wrong code changes nothing, the right one sets the new password
        [Fact]
        public void AForgottenPasswordIsResetWithTheCodeSentToTheMembersMobile()
        {
            var account = DefaultGateway();
            var phone = NewPhone();
            var member = NewMember(phone);
            Assert.Equal("短信验证码发送成功，请注意查收。", (string)Post("/Mobile/ForgetPwdSmsSend", "userName=" + member.Item2 + "&phone=" + phone).Json("Message"));
            var code = Texts(account, phone).Single().Substring(4, 5);
            Func<string, string> reset = c => (string)Post("/Mobile/ForgetPwdSmsVerify", "userName=" + member.Item2 + "&phone=" + phone + "&code=" + c + "&newPassword=n2&newPassword2=n2").Json("Message");
            Assert.Equal("验证码不正确", reset(code == "11210" ? "11211" : "11210"));
            Assert.Equal("用户名或密码错误，请重新输入", (string)Post("/Mobile/Login", "userName=" + member.Item2 + "&passWord=n2").Json("Message"));
            Assert.Equal("新密码设置成功。", reset(code));
            Assert.True((bool)Post("/Mobile/Login", "userName=" + member.Item2 + "&passWord=n2").Json("Result"));
        }

        // the positions of all members need the right to see them (6060331)
        [Fact]
        public void TheMembersLastPositionsAreRefusedWithoutTheirRight()
        {
            var session = SignInPlainUser();
            Assert.Equal("你没有权限", (string)GetAs(session, "/Mobile/UserTrackLast").Json("Message"));
            Assert.Equal("你没有权限", (string)GetAs(session, "/Mobile/UserTrackCurrent").Json("Message"));
        }

    }
}
