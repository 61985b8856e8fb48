using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The customer jobs (CustomerController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class CustomerTests : SignedInTest
    {
        public CustomerTests(SiteFixture site)
            : base(site)
        {
        }

        [Fact]
        public void CustomerNotesAreAddedListedByCustomerAndKindAndDeletedOnce()
        {
            var kind = Guid.NewGuid().ToString("N");
            var customerId = new Random().Next(100000000, 999999999);
            Assert.True((bool)Post("/Customer/CustomerRecordAdd", "CoustomId=" + customerId + "&RecordName=" + kind + "&Name=a&RecordContent=first").Json("Result"));
            Assert.True((bool)Post("/Customer/CustomerRecordAdd", "CoustomId=" + customerId + "&RecordName=" + kind + "&Name=b&RecordContent=second").Json("Result"));
            Assert.True((bool)Post("/Customer/CustomerRecordAdd", "CoustomId=" + (customerId + 1) + "&RecordName=" + kind + "&Name=c").Json("Result"));

            var notes = (JArray)Get("/Customer/RecordDetails", "id=" + customerId + "&cname=" + kind).Json("Data");
            Assert.Equal(new[] { "a", "b" }, notes.Select(n => (string)n["Name"]).OrderBy(n => n));
            Assert.Equal("second", (string)notes.Single(n => (string)n["Name"] == "b")["RecordContent"]);

            var id = (long)notes.First()["Id"];
            Assert.True((bool)Post("/Customer/CustomerRecordDelete", "id=" + id).Json("Result"));
            var again = Post("/Customer/CustomerRecordDelete", "id=" + id);
            Assert.False((bool)again.Json("Result"));
            Assert.Equal("已经删除", (string)again.Json("Message"));
            Assert.Single((JArray)Get("/Customer/RecordDetails", "id=" + customerId + "&cname=" + kind).Json("Data"));
        }

        [Fact]
        public void EditingANoteAddsItWhenItsIdIsUnknownAndUpdatesItOtherwise()
        {
            var kind = Guid.NewGuid().ToString("N");
            var added = Post("/Customer/EditCustomerRecord", "Id=0&CoustomId=7&RecordName=" + kind + "&Name=first&Content=x");
            Assert.True((bool)added.Json("Result"));
            var id = long.Parse((string)added.Json("Message"));
            Assert.Equal("admin", (string)Sql("SELECT CreateName FROM CustomerRecord WHERE Id = @p0", id));

            var edited = Post("/Customer/EditCustomerRecord", "Id=" + id + "&CoustomId=7&RecordName=" + kind + "&Name=second&Content=y");
            Assert.Equal(id.ToString(), (string)edited.Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CustomerRecord WHERE RecordName = @p0", kind)));
            Assert.Equal("second", (string)Sql("SELECT Name FROM CustomerRecord WHERE Id = @p0", id));
        }

        private static long NewCustomer(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID()", name));
        }

        [Fact]
        public void TheContactFormGetsTheContactDictionariesAndTheContactOnlyForAnExistingId()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO DictionaryData (DictionaryId, ParentId, Data, Sort, Enable, InRecycleBin) VALUES (100010, NULL, @p0, 2, 1, 0), (100008, NULL, @p1, 1, 0, 0)", tag + "a", tag + "b");
            var form = Get("/Customer/InitContacts", "id=5&Name=" + tag);
            var appellations = ((JArray)form.Json("Data")["dicts"]["Appellation"]).Select(d => (string)d["Data"]).ToList();
            Assert.Contains(tag + "a", appellations);
            Assert.Contains(tag + "b", appellations);
            Assert.Equal(tag, (string)form.Json("Data")["Contacts"]["Name"]);
            // Without an id the contact is not handed back (a null member is left out of the answer).
            Assert.Null(Get("/Customer/InitContacts", "Name=" + tag).Json("Data")["Contacts"]);
        }

        [Fact]
        public void CustomersMoveIntoTheCentreExpertPool()
        {
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SettingCustomer WHERE CustomerVisitInterval IS NULL OR CustomerVisitInterval <= 0")));
            var tag = Guid.NewGuid().ToString("N");
            var first = NewCustomer(tag);
            var second = NewCustomer(tag);
            var kept = NewCustomer(tag);
            var moved = Post("/Customer/MoveToCenterExpert", "ids=" + first + "&ids=" + second);
            Assert.True((bool)moved.Json("Result"));
            Assert.Equal("customer_moveToCenterExpert", (string)moved.Json("Message"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0 AND OwnerType = 2 AND OwnerTime IS NOT NULL", tag)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT OwnerType FROM Customer WHERE Id = @p0", kept)));
        }

        [Fact]
        public void ACustomersPriceListNamesItsMemberGrade()
        {
            var tag = Guid.NewGuid().ToString("N");
            var grade = Convert.ToInt64(Sql("INSERT INTO MemberGrade (Sort, Title, InRecycleBin) VALUES (1, @p0, 0); SELECT LAST_INSERT_ID()", tag));
            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            var graded = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId, Owner, MemberGrade) VALUES (@p0, 0, 0, 10107, @p1, @p2); SELECT LAST_INSERT_ID()", tag, admin, grade));
            var plain = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId, Owner) VALUES (@p0, 0, 0, 10107, @p1); SELECT LAST_INSERT_ID()", tag, admin));

            var prices = Get("/Customer/PriceList", "customerId=" + graded).Json("Data");
            Assert.Equal(tag, (string)prices["gname"]);
            Assert.Equal(grade, (long)prices["gid"]);
            Assert.Equal("", (string)Get("/Customer/PriceList", "customerId=" + plain).Json("Data")["gname"]);
            var missing = Get("/Customer/PriceList", "customerId=0");
            Assert.False((bool)missing.Json("Result"));
            Assert.Equal("错误：客户不存在", (string)missing.Json("Message"));
        }

        [Fact]
        public void TheAnalysisRefusesAnUnknownCustomerAndAComparisonWithoutItsSecondPeriod()
        {
            Assert.Equal("错误：没有此客户", (string)Get("/Customer/Analysis", "id=0&compare=false").Json("Message"));
            var customer = NewCustomer(Guid.NewGuid().ToString("N"));
            var compare = Get("/Customer/Analysis", "id=" + customer + "&compare=true&startDate2=2026-01-01");
            Assert.False((bool)compare.Json("Result"));
            Assert.Equal("错误：没有设置进行比较的时间区间", (string)compare.Json("Message"));
        }

        [Fact]
        public void APhoneNumberIsADuplicateOnAnotherLiveCustomerOrContactOnly()
        {
            var tel = Guid.NewGuid().ToString("N").Substring(0, 16);
            var first = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, CompanyTel2) VALUES ('a', 0, 0, @p0); SELECT LAST_INSERT_ID()", tel));
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, CompanyTel1) VALUES ('b', 0, 1, @p0)", tel);
            Func<string, string, Answer> check = (path, form) => _site.Installed.PostForm("/License/Activation", path, form, true, _session);

            var customers = check("/Customer/CheckCustomerTel", "tel=" + tel).Json("Data");
            Assert.True((bool)customers["isOk"]);
            Assert.Equal(first, (long)((JArray)customers["list"]).Single()["Id"]);
            Assert.False((bool)check("/Customer/CheckCustomerTel", "tel=" + tel + "&cid=" + first).Json("Data")["isOk"]);

            var contact = Convert.ToInt64(Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin, OfficeTel) VALUES ('c', @p0, 0, @p1); SELECT LAST_INSERT_ID()", first, tel));
            var contacts = check("/Customer/CheckContactsTel", "tel=" + tel).Json("Data");
            Assert.Equal(first, (long)((JArray)contacts["list"]).Single()["Cid"]);
            Assert.False((bool)check("/Customer/CheckContactsTel", "tel=" + tel + "&id=" + contact).Json("Data")["isOk"]);
        }

        // A customer the add made is listed; edits post a few fields of the stored customer and contact, the rest stay
        [Fact]
        public void EditsOfACustomerAndItsContactKeepWhatTheyDidNotPost()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = (long)Post("/Customer/SetCustomer", "Name=" + tag + "&SuperiorCategoryId=10107&CategoryId=5&ContactorName=" + tag.Substring(0, 8) + "&CompanyTel1=010-7654321").Json("Data");
            Assert.Equal("新增", (string)Post("/Customer/DynamicList", "cid=" + id).Json("rows")[0]["List"][0]["Type"]);
            var contact = Convert.ToInt64(Sql("SELECT Id FROM Contacts WHERE Customer = @p0", id));
            Assert.Equal(tag.Substring(0, 6), (string)Get("/Customer/InitContacts", "id=" + contact).Json("Data")["Contacts"]["Name"]);

            Post("/Customer/UpdateContact", "id=" + contact + "&Id=" + contact + "&Name=" + tag + "&Customer.Id=" + id);
            Assert.Equal(tag + "010-7654321", Sql("SELECT CONCAT(Name, OfficeTel) FROM Contacts WHERE Id = @p0", contact));
            var other = Convert.ToInt64(Sql("SELECT MAX(Id) FROM `User` WHERE Id <> @p0", Admin()));
            Assert.True((bool)Post("/Customer/UpdateCustomer", "id=" + id + "&Id=" + id + "&SuperiorCategoryId=10107&Owner=" + other + "&Email=b@x").Json("Result"));
            Assert.Equal(tag + "010-7654321b@x" + other, Sql("SELECT CONCAT(Name, CompanyTel1, Email, Owner) FROM Customer WHERE Id = @p0 AND Code <> '' AND AddBy = @p1", id, Admin()));
        }

        // A channel agent is a customer of the channel class with its ChannelAgent row of the same id; edits keep what they did not post; the channel list shows it
        // Its posted Model (a member named as the actions' parameter model) is stored
        [Fact]
        public void AChannelAgentIsACustomerWithItsPartRowEditedAndListedAsOne()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = (long)Post("/Customer/SetChannel", "Name=" + tag + "&SuperiorCategoryId=10132&CategoryId=5&ContactorName=" + tag.Substring(0, 8) + "&CompanyTel1=010-7654321&Owner=" + Admin() + "&SaleMode=s1&FastFetch=f1&Model=m1").Json("Data");
            Func<object> stored = () => Sql("SELECT CONCAT(c.Name, c.SuperiorCategoryId, IFNULL(c.Email, ''), '|', a.SaleMode, a.FastFetch, a.Model) FROM Customer c JOIN ChannelAgent a ON a.Id = c.Id WHERE c.Id = @p0 AND c.Code <> ''", id);
            Assert.Equal(tag + "10132|s1f1m1", stored());
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageFlow WHERE ModelName = 'ChannelAgent' AND ModelId = @p0", id)));

            Assert.True((bool)Post("/Customer/UpdateChannel", "id=" + id + "&Id=" + id + "&SaleMode=s2&Model=m2").Json("Result"));
            // The customer edit gets the stored record as the channel agent it is.
            Assert.True((bool)Post("/Customer/UpdateCustomer", "id=" + id + "&Id=" + id + "&SuperiorCategoryId=10132&Email=b@x").Json("Result"));
            Assert.Equal(tag + "10132b@x|s2f1m2", stored());
            var row = ((JArray)Get("/Customer/Channel", "name=" + tag).Json("Data")["rows"]).Single();
            Assert.Equal(id + "s2", (long)row["Id"] + (string)row["SaleMode"]);
        }

        private static long Admin()
        {
            return Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
        }

        private static long PoolCustomer(string name, long formerOwner)
        {
            var id = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Owner) VALUES (@p0, 0, 0, NULL); SELECT LAST_INSERT_ID()", name));
            Sql("INSERT INTO InternationalWaters (Customer, FormerOwner, State, InRecycleBin) VALUES (@p0, @p1, 0, 0)", id, formerOwner);
            return id;
        }

        [Fact]
        public void PublicPoolCustomersArePickedByTheMemberAndOwnedCustomersAreLeftAlone()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = PoolCustomer(tag, 5);
            var second = PoolCustomer(tag, 5);
            var owned = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Owner) VALUES (@p0, 0, 0, 5); SELECT LAST_INSERT_ID()", tag));
            var picked = Post("/Customer/SetPick", "ids=" + first + "&ids=" + second + "&ids=" + owned);
            Assert.True((bool)picked.Json("Result"));
            Assert.Equal("领取成功", (string)picked.Json("Message"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0 AND Owner = @p1 AND IwCountTime IS NOT NULL", tag, Admin())));
            Assert.Equal(5L, Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", owned)));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM InternationalWaters WHERE Customer IN (@p0, @p1)", first, second)));
        }

        [Fact]
        public void PickingOutsideTheAllowedTimeWindowsIsRefused()
        {
            var setting = Convert.ToInt64(Sql("INSERT INTO SettingCustomer (Version, IsAutoRelease, CustomerVisitInterval, IfTimeSpan, TimeSpan1H1, TimeSpan1M1, TimeSpan1H2, TimeSpan1M2, TimeSpan2H1, TimeSpan2M1, TimeSpan2H2, TimeSpan2M2, InRecycleBin) VALUES (0, 0, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0); SELECT LAST_INSERT_ID()"));
            try
            {
                var customer = PoolCustomer(Guid.NewGuid().ToString("N"), 5);
                var refused = Post("/Customer/SetPick", "ids=" + customer);
                Assert.False((bool)refused.Json("Result"));
                Assert.Equal("只有在 00:00 到 00:00 和 00:00 到 00:00 才允许点击“领取”操作。", (string)refused.Json("Message"));
                Assert.Equal(DBNull.Value, Sql("SELECT Owner FROM Customer WHERE Id = @p0", customer));
            }
            finally
            {
                Sql("DELETE FROM SettingCustomer WHERE Id = @p0", setting);
            }
        }

        [Fact]
        public void ResettingGivesPoolCustomersBackToTheirFormerOwnerOnlyWithTheRight()
        {
            var customer = PoolCustomer(Guid.NewGuid().ToString("N"), 7);
            var refused = PostAs(SignInPlainUser(1020100), "/Customer/ResetIwCustomer", "ids=" + customer + "&protectDays=5");
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("非常抱歉，您没有操作权限", (string)refused.Json("Message"));
            Assert.Equal(DBNull.Value, Sql("SELECT Owner FROM Customer WHERE Id = @p0", customer));

            var reset = Post("/Customer/ResetIwCustomer", "ids=" + customer + "&protectDays=5");
            Assert.True((bool)reset.Json("Result"));
            Assert.Equal(7L, Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal(5L, Convert.ToInt64(Sql("SELECT DATEDIFF(IwCountTime, NOW()) FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal("恢复原归属", (string)Sql("SELECT Remark FROM InternationalWaters WHERE Customer = @p0", customer));
        }

        [Fact]
        public void AnExtensionOfTheSigningDeadlineIsAppliedForAndApprovedOrRefused()
        {
            var admin = Admin();
            var approved = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Owner, IwCountTime) VALUES ('a', 0, 0, @p0, '2020-01-01'); SELECT LAST_INSERT_ID()", admin));
            var refused = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Owner, IwCountTime) VALUES ('b', 0, 0, @p0, '2020-01-01'); SELECT LAST_INSERT_ID()", admin));
            var applied = Post("/Customer/ApplyResetIwCustomer", "ids=" + approved + "&ids=" + refused);
            Assert.Equal("提交延长客户签单期限申请申请", (string)applied.Json("Message"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM InternationalWaters WHERE Customer IN (@p0, @p1) AND State = 1", approved, refused)));

            Assert.Equal("审批通过申请", (string)Post("/Customer/ResetApplyIwCustomer", "ids=" + approved + "&protectDays=10&state=3").Json("Message"));
            Assert.Equal(10L, Convert.ToInt64(Sql("SELECT DATEDIFF(IwCountTime, NOW()) FROM Customer WHERE Id = @p0", approved)));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT State FROM InternationalWaters WHERE Customer = @p0", approved)));

            // Any state but 3 is a refusal: the deadline stays.
            Assert.Equal("审批不通过申请", (string)Post("/Customer/ResetApplyIwCustomer", "ids=" + refused + "&protectDays=10&state=7").Json("Message"));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM InternationalWaters WHERE Customer = @p0", refused)));
            Assert.Equal(new DateTime(2020, 1, 1), Convert.ToDateTime(Sql("SELECT IwCountTime FROM Customer WHERE Id = @p0", refused)));
        }

        [Fact]
        public void CustomersMoveOutOfTheCentreExpertPoolWhichListsThemUntilThen()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = NewCustomer(tag);
            var second = NewCustomer(tag);
            Post("/Customer/MoveToCenterExpert", "ids=" + first + "&ids=" + second);
            var listed = (JArray)Get("/Customer/CenterExpert", "name=" + tag).Json("Data")["rows"];
            Assert.Equal(new[] { first, second }, listed.Select(r => (long)r["Id"]).OrderBy(i => i));

            var moved = Post("/Customer/MoveOutCenterExpert", "ids=" + first);
            Assert.Equal("已恢复原归属", (string)moved.Json("Message"));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT OwnerType FROM Customer WHERE Id = @p0", first)));
            Assert.Equal(second, (long)((JArray)Get("/Customer/CenterExpert", "name=" + tag).Json("Data")["rows"]).Single()["Id"]);
        }

        private static long EndCustomer(string name, long owner)
        {
            return Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId, Owner, AddTime) VALUES (@p0, 0, 0, 10107, @p1, NOW()); SELECT LAST_INSERT_ID()", name, owner));
        }

        [Fact]
        public void TheEndCustomerListPagesTheMatchingCustomersOfItsCategoryWithTheRightOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var admin = Admin();
            var first = EndCustomer(tag + "a", admin);
            var second = EndCustomer(tag + "b", admin);
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId, Owner) VALUES (@p0, 0, 0, 10131, @p1), (@p0, 0, 1, 10107, @p1)", tag + "c", admin);

            var page = Get("/Customer/Official", "name=" + tag + "&limit=1&orderName=Name&orderValue=1").Json("Data");
            Assert.Equal(2L, (long)page["total"]);
            Assert.Equal(second, (long)((JArray)page["rows"]).Single()["Id"]);
            Assert.Equal(first, (long)((JArray)Get("/Customer/Official", "name=" + tag + "&limit=1&page=2&orderName=Name&orderValue=1").Json("Data")["rows"]).Single()["Id"]);

            var refused = _site.Installed.Get("/Customer/Official", "name=" + tag, true, SignInPlainUser(1020200));
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("非常抱歉，您没有操作权限", (string)refused.Json("Message"));
            Assert.Equal(2L, (long)_site.Installed.Get("/Customer/Official", "name=" + tag, true, SignInPlainUser(1020100)).Json("Data")["total"]);
        }

        /// <summary>Signs in a new member whose one role holds the resource with "own data only" (0); gives the session and the member's id.</summary>
        private Tuple<string, long> SignInOwnDataMember(string tag, long resource)
        {
            var role = Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, InRecycleBin) VALUES (@p0, '', 1, 0, 0); SELECT LAST_INSERT_ID()", tag));
            var data = Convert.ToInt64(Sql("INSERT INTO RoleDataAuth (DataAuthModal, InRecycleBin) VALUES (0, 0); SELECT LAST_INSERT_ID()"));
            Sql("INSERT INTO RoleAuths (Role, Module, Auth, RoleDataAuth, InRecycleBin) VALUES (@p0, @p2, @p2, @p1, 0)", role, data, resource);
            var member = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, InRecycleBin) " +
                "VALUES (@p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p1, @p1, 0); SELECT LAST_INSERT_ID()", tag.Substring(0, 16), role));
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", member, role);
            return Tuple.Create("Cookie: _MELVABEX_TK=" + _site.Installed.SignIn(tag.Substring(0, 16), "pw")[1], member);
        }

        [Fact]
        public void AMemberLimitedToOwnDataListsOnlyItsOwnAndTheOpenCustomers()
        {
            var tag = Guid.NewGuid().ToString("N");
            // A member whose role holds the end-customer module with "own data only" (0).
            var signedIn = SignInOwnDataMember(tag, 1020100);
            var session = signedIn.Item1;
            var member = signedIn.Item2;
            var own = EndCustomer(tag, member);
            EndCustomer(tag, Admin());
            var open = EndCustomer(tag, Admin());
            Sql("UPDATE Customer SET IsOpen = 1 WHERE Id = @p0", open);
            var rows = (JArray)_site.Installed.Get("/Customer/Official", "name=" + tag, true, session).Json("Data")["rows"];
            Assert.Equal(new[] { own, open }, rows.Select(r => (long)r["Id"]).OrderBy(i => i));
        }

        [Fact]
        public void TheCustomerExportGivesEveryMatchingCustomerWithItsNames()
        {
            var tag = Guid.NewGuid().ToString("N");
            var grade = Convert.ToInt64(Sql("INSERT INTO MemberGrade (Sort, Title, InRecycleBin) VALUES (1, @p0, 0); SELECT LAST_INSERT_ID()", tag));
            var first = EndCustomer(tag, Admin());
            Sql("UPDATE Customer SET MemberGrade = @p0 WHERE Id = @p1", grade, first);
            EndCustomer(tag, Admin());
            var export = Get("/Customer/Official", "name=" + tag + "&exportExcel=true").Json("Data");
            Assert.Equal(2, (int)export["totalCount"]);
            var rows = (JArray)export["rows"];
            Assert.Equal(2, rows.Count);
            Assert.Equal("admin", (string)rows[0]["owner"]);
            Assert.Equal(tag, (string)rows.Single(r => (long)r["Id"] == first)["memberGrade"]);
        }

        [Fact]
        public void TheAllAndSocialListsGiveTheMatchingCustomersOfTheirCategoryWithTheRightOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, Admin());
            var second = EndCustomer(tag, Admin());
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, SuperiorCategoryId, Owner, AddTime) VALUES (@p0, 0, 0, 11170, @p1, NOW()), (@p0, 0, 0, 11170, @p1, NOW())", tag + "s", Admin());

            var all = Get("/Customer/All", "name=" + tag).Json("Data");
            Assert.Equal(4L, (long)all["total"]);
            Assert.Equal(new[] { first, second }, ((JArray)Get("/Customer/All", "name=" + tag + "&categoryId=10107").Json("Data")["rows"]).Select(r => (long)r["Id"]).OrderBy(i => i));
            var social = (JArray)Get("/Customer/Sociall", "name=" + tag).Json("Data")["rows"];
            Assert.Equal(new[] { tag + "s", tag + "s" }, social.Select(r => (string)r["Name"]));

            // The customer module opens the list, its data authority is that of the member's category modules, and a
            // category of its own asks for that category's module.
            Assert.Equal(0L, (long)_site.Installed.Get("/Customer/All", "name=" + tag, true, SignInPlainUser(1020000)).Json("Data")["total"]);
            var member = SignInPlainUser(1020000, 1020100);
            Assert.Equal(4L, (long)_site.Installed.Get("/Customer/All", "name=" + tag, true, member).Json("Data")["total"]);
            Assert.False((bool)_site.Installed.Get("/Customer/All", "name=" + tag + "&categoryId=10131", true, member).Json("Result"));
            Assert.False((bool)_site.Installed.Get("/Customer/All", "name=" + tag, true, SignInPlainUser(1020100)).Json("Result"));
        }

        [Fact]
        public void TheExportOfChosenCustomersGivesThemAndAnEmptyChoiceGivesNone()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, Admin());
            var second = EndCustomer(tag, Admin());
            EndCustomer(tag, Admin());
            var export = Post("/Customer/ExportToExcel", "setBelong=true&uids=" + first + "," + second).Json("Data");
            Assert.Equal(2, (int)export["totalCount"]);
            Assert.Equal(new[] { first, second }, ((JArray)export["rows"]).Select(r => (long)r["Id"]).OrderBy(i => i));
            Assert.Equal(2, (int)Post("/Customer/ExportToExcel", "setBelong=true&uids=" + first + "," + second + "&addTime1=2000-01-01&addTime2=2100-01-01").Json("Data")["totalCount"]);
            Assert.Equal(0, (int)Post("/Customer/ExportToExcel", "setBelong=true").Json("Data")["totalCount"]);
            // A category is one of the customer's two (superior and own).
            Assert.Equal(2, (int)Post("/Customer/ExportToExcel", "sCat=10107&setBelong=true&uids=" + first + "," + second).Json("Data")["totalCount"]);
            Assert.Equal(0, (int)Post("/Customer/ExportToExcel", "sCat=10107&cat=99&setBelong=true&uids=" + first).Json("Data")["totalCount"]);
        }

        [Fact]
        public void CustomersAreTransferredToAnotherOwnerOnlyWithTheRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, 5);
            var second = EndCustomer(tag, 5);
            var refused = PostAs(SignInPlainUser(1020100), "/Customer/ChangeBelongTo", "ids=" + first + "&belongTo=9");
            Assert.Equal("权限不足，请联系管理员分配权限。", (string)refused.Json("Message"));
            Assert.Equal(5L, Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", first)));

            var moved = Post("/Customer/ChangeBelongTo", "ids=" + first + "&ids=" + second + "&belongTo=9&remark=");
            Assert.True((bool)moved.Json("Result"));
            Assert.Equal("修改客户归属人成功", (string)moved.Json("Message"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0 AND Owner = 9", tag)));
        }

        // Each customer is shared with the members named for it, once each
        [Fact]
        public void CustomersAreSharedWithTheMembersNamedForEach()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, 5);
            var second = EndCustomer(tag, 5);
            var shared = Post("/Customer/ShareCustomerTo", "customerId=" + first + "&customerId=" + second + "&shareMemberIds=7,8,7&shareMemberIds=9");
            Assert.Equal("共享客户信息成功", (string)shared.Json("Message"));
            Assert.Equal("7,8", Convert.ToString(Sql("SELECT GROUP_CONCAT(id ORDER BY id) FROM CustomerShareTo WHERE customer_key = @p0", first)));
            Assert.Equal("9", Convert.ToString(Sql("SELECT GROUP_CONCAT(id) FROM CustomerShareTo WHERE customer_key = @p0", second)));
        }

        // The change of category keeps the customer and, where its category row exists, runs no statement
        [Fact]
        public void ACustomerChangesItsCategoryWhereTheNewCategoryNeedsNoNewRow()
        {
            var tag = Guid.NewGuid().ToString("N");
            var supplier = EndCustomer(tag, 5);
            var end = EndCustomer(tag, 5);
            Sql("INSERT INTO Supply (Id) VALUES (@p0)", supplier);
            var changed = Post("/Customer/ChangeCategory", "id=" + supplier + "&newSuperiorCategoryId=10133&newCategoryId=77");
            Assert.Equal("变更客户形态成功！", (string)changed.Json("Message"));
            Post("/Customer/ChangeCategory", "id=" + end + "&newSuperiorCategoryId=10103&newCategoryId=78");
            Assert.Equal("10133/77,10103/78", Convert.ToString(Sql("SELECT GROUP_CONCAT(CONCAT(SuperiorCategoryId, '/', CategoryId) ORDER BY Id) FROM Customer WHERE Name = @p0", tag)));
        }

        [Fact]
        public void TheEditFormOfACustomerGivesTheCustomerAndItsOptions()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, Admin());
            var form = Get("/Customer/EditSociall", "id=" + customer).Json("Data");
            Assert.Equal(tag, (string)form["customer"]["Name"]);
            Assert.True((bool)form["opts"]["HiddenShare"]);
            Assert.Equal("客户不存在", (string)Get("/Customer/EditSociall", "id=0").Json("Message"));
        }

        [Fact]
        public void TheAddAndEditFormsGiveTheDictionariesAndTheShareAndOpenFlagsOfTheMembersRights()
        {
            var form = Get("/Customer/AddCustomer").Json("Data");
            Assert.True(((JObject)form["dict"]).Count > 1);
            Assert.True((bool)form["opts"]["HiddenShare"]);
            var member = (JObject)_site.Installed.Get("/Customer/AddCustomer", "", true, SignInPlainUser(1020107)).Json("Data")["opts"];
            Assert.True((bool)member["HiddenShare"]);
            Assert.False((bool)member["HiddenOpenStatus"]);
            Assert.False((bool)_site.Installed.Get("/Customer/AddSupply", "", true, SignInPlainUser(1020107)).Json("Data")["opts"]["HiddenShare"]);

            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, Admin());
            var edit = _site.Installed.Get("/Customer/EditCollaborate", "id=" + customer, true, SignInPlainUser(1020305)).Json("Data");
            Assert.Equal(tag, (string)edit["customer"]["Name"]);
            Assert.False((bool)edit["opts"]["HiddenShare"]);
            Assert.True((bool)edit["opts"]["HiddenOpenStatus"]);
            Assert.Equal("客户不存在", (string)Get("/Customer/EditCustomer", "id=0").Json("Message"));
        }

        [Fact]
        public void ACustomersCredentialsAreAddedListedEditedAndBinnedWithTheirRights()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, Admin());
            Assert.True((bool)Post("/Customer/AddCredentials", "Name=" + tag + "licence&CustomerId=" + customer).Json("Result"));
            Assert.True((bool)Post("/Customer/AddCredentials", "Name=" + tag + "permit&CustomerId=" + customer).Json("Result"));
            Assert.False((bool)PostAs(SignInPlainUser(1050203), "/Customer/AddCredentials", "Name=" + tag + "x&CustomerId=" + customer).Json("Result"));
            Assert.Equal(Admin(), Convert.ToInt64(Sql("SELECT AuthID FROM Credentials WHERE Name = @p0", tag + "licence")));

            var listed = (JArray)Get("/Customer/DetailCredentials", "id=" + customer).Json("Data");
            Assert.Equal(new[] { tag + "licence", tag + "permit" }, listed.Select(c => (string)c["Name"]).OrderBy(n => n));
            Assert.True((bool)listed[0]["editable"]);
            var permit = (long)((JArray)Get("/Customer/DetailCredentials", "id=" + customer + "&keyword=permit").Json("Data")).Single()["Id"];

            Assert.True((bool)Post("/Customer/UpdateCredentials", "id=" + permit + "&Name=" + tag + "visa").Json("Result"));
            Assert.Equal(customer, Convert.ToInt64(Sql("SELECT CustomerId FROM Credentials WHERE Name = @p0", tag + "visa")));
            Assert.True((bool)Post("/Customer/DelCredentials", "id=" + permit).Json("Result"));
            Assert.Equal(tag + "licence", (string)((JArray)Get("/Customer/DetailCredentials", "id=" + customer).Json("Data")).Single()["Name"]);
        }

        [Fact]
        public void ACustomersContactsAreGivenWithTheCustomerByIdAndName()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, Admin());
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES ('a', @p0, 0), ('b', @p0, 0)", customer);
            var contacts = (JArray)Get("/Customer/GetConatactByCustomerId", "id=" + customer).Json("Data");
            Assert.Equal(new[] { "a", "b" }, contacts.Select(c => (string)c["Name"]).OrderBy(n => n));
            Assert.Equal(tag, (string)contacts[0]["Customer"]["Name"]);
            var listed = (JArray)Get("/Customer/GetContacts", "id=" + customer).Json("Data");
            Assert.Equal(new[] { "a", "b" }, listed.Select(c => (string)c["Name"]).OrderBy(n => n));
            Assert.Equal(customer, (long)listed[1]["Customer"]["Id"]);
        }

        [Fact]
        public void AnEmailIsADuplicateOnAnotherLiveCustomerOrContactAndAnUnknownKeyIsRefused()
        {
            // The keys are the hidden table's entries, which its stand-in answers with their ids.
            var mail = Guid.NewGuid().ToString("N") + "@x";
            var first = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Email) VALUES ('a', 0, 0, @p0); SELECT LAST_INSERT_ID()", mail));
            var second = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Email) VALUES ('b', 0, 0, @p0); SELECT LAST_INSERT_ID()", mail));
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, Email) VALUES ('c', 0, 1, @p0)", mail);
            var found = Get("/Customer/CheckCustomerExists", "key=33382&value=" + mail).Json("Data");
            Assert.True((bool)found["Exists"]);
            Assert.Equal(new[] { first, second }, ((JArray)found["Customers"]).Select(c => (long)c["Id"]).OrderBy(i => i));
            Assert.Equal(second, (long)((JArray)Get("/Customer/CheckCustomerExists", "key=33382&value=" + mail + "&cid=" + first).Json("Data")["Customers"]).Single()["Id"]);
            Assert.False((bool)Get("/Customer/CheckCustomerExists", "key=33382&value=%20").Json("Data")["Exists"]);
            Assert.False((bool)Get("/Customer/CheckCustomerExists", "key=nokey&value=" + mail).Json("Result"));

            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin, QQ) VALUES ('d', @p0, 0, @p1)", first, mail);
            var contact = ((JArray)Get("/Customer/CheckContactsExists", "key=33396&value=" + mail).Json("Data")["Contacts"]).Single();
            Assert.Equal(first, (long)contact["Cid"]);
        }

        [Fact]
        public void TheAssigneePickerGivesTheDepartmentsWhosePostsHoldTheNamedEmployeeToModuleHoldersOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var held = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "held"));
            var other = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "other"));
            var post = Convert.ToInt64(Sql("INSERT INTO Post (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID()", tag));
            var empty = Convert.ToInt64(Sql("INSERT INTO Post (Name, Sort, InRecycleBin) VALUES ('empty', 0, 0); SELECT LAST_INSERT_ID()"));
            var employee = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, InRecycleBin) VALUES (@p0, @p0, 1, 0, 0, 1, 0, 0, 0); SELECT LAST_INSERT_ID()", tag + "emp"));
            Sql("INSERT INTO GroupPost (GroupId, PostId) VALUES (@p0, @p1), (@p0, @p2), (@p3, @p2)", held, post, empty, other);
            Sql("INSERT INTO PostUser (PostId, UserId) VALUES (@p0, @p1)", post, employee);
            try
            {
                var groups = (JArray)Get("/Customer/GetGroupPostUser", "empName=" + tag + "emp").Json("Data")["groups"];
                var found = groups.Single(g => ((string)g["Name"]).StartsWith(tag));
                Assert.Equal(held, (long)found["Id"]);
                Assert.Equal(employee, (long)((JArray)found["Posts"]).Single()["Users"].Single()["Id"]);
            }
            finally
            {
                // Departments linked to posts and users would be followed without end by other pages' output.
                Sql("DELETE FROM PostUser WHERE PostId = @p0; DELETE FROM GroupPost WHERE GroupId IN (@p1, @p2)", post, held, other);
            }
            Assert.Empty((JArray)_site.Installed.Get("/Customer/GetGroupPostUser", "", true, SignInPlainUser(1050202)).Json("Data")["groups"]);
        }

        // A contact is added to its customer and edited; the customer's other contacts become "other"
        [Fact]
        public void AContactIsAddedToItsCustomerAndEditedWithTheRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, Admin());
            var other = Convert.ToInt64(Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES ('other', @p0, 0); SELECT LAST_INSERT_ID()", customer));
            var added = Post("/Customer/SetContact", "Name=" + tag + "&Customer.Id=" + customer + "&Customer.Name=" + tag + "&Customer.Code=c1");
            Assert.Equal("操作成功", (string)added.Json("Message"));
            var id = (long)added.Json("Data");
            Assert.Equal(customer + "/0", Convert.ToString(Sql("SELECT CONCAT(Customer, '/', Relationship) FROM Contacts WHERE Id = @p0 AND Name = @p1", id, tag)));
            Assert.Equal("其他", Convert.ToString(Sql("SELECT Relationship FROM Contacts WHERE Id = @p0", other)));
            Assert.Equal("新增联系人", Convert.ToString(Sql("SELECT MessageFlowType FROM MessageFlow WHERE ModelName = 'Contacts' AND ModelId = @p0", id)));

            var edited = Post("/Customer/UpdateContact", "id=" + id + "&Id=" + id + "&Name=" + tag + "x&Relationship=boss&Address=road&Customer.Id=" + customer + "&Customer.Name=" + tag + "&Customer.Code=c1");
            Assert.True((bool)edited.Json("Result"));
            Assert.Equal("boss/road", Convert.ToString(Sql("SELECT CONCAT(Relationship, '/', Address) FROM Contacts WHERE Id = @p0 AND Name = @p1", id, tag + "x")));

            var refused = PostAs(SignInPlainUser(1030001), "/Customer/SetContact", "Name=" + tag + "y&Customer.Id=" + customer);
            Assert.Equal("你无权修改此记录信息！", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Contacts WHERE Name = @p0", tag + "y")));

            // A member who may edit its own contacts edits the contact that belongs to it
            var owner = SignInOwnDataMember(tag, 1030003);
            Sql("UPDATE Contacts SET Belong = @p0 WHERE Id = @p1", owner.Item2, id);
            Assert.True((bool)PostAs(owner.Item1, "/Customer/UpdateContact", "id=" + id + "&Id=" + id + "&Name=" + tag + "z&Customer.Id=" + customer).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Contacts WHERE Id = @p0 AND Name = @p1", id, tag + "z")));
        }

        [Fact]
        public void ContactsGoToTheRecycleBinByIdOrListOnlyWithTheRight()
        {
            var customer = EndCustomer(Guid.NewGuid().ToString("N"), Admin());
            Func<string, long> contact = name => Convert.ToInt64(Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0); SELECT LAST_INSERT_ID()", name, customer));
            long a = contact("a"), b = contact("b"), c = contact("c");
            var refused = PostAs(SignInPlainUser(1030001), "/Customer/ContactToRecycleBin", "ids=" + a);
            Assert.Equal("你无权限将联系人移至回收站", (string)refused.Json("Message"));
            Assert.Equal("操作成功", (string)Post("/Customer/ContactToRecycleBin", "ids=" + a + "&ids=" + b).Json("Message"));
            Post("/Customer/ContactToRecycleBin", "id=" + c);
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT SUM(InRecycleBin) FROM Contacts WHERE Customer = @p0", customer)));
        }

        // The distribution by city needs its province
        [Fact]
        public void TheCityDistributionRefusesAMissingProvince()
        {
            Assert.Equal("参数错误！", (string)Get("/Customer/MapGroupCity", "pid=0").Json("Message"));
        }

        // The initials of the contacts of open customers, each name once, within the member's data authority
        [Fact]
        public void TheContactInitialsListEachNameOnceOnlyWithTheRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            var open = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, IsOpen, InRecycleBin) VALUES (@p0, 2, 1, 0); SELECT LAST_INSERT_ID()", tag));
            var closed = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, IsOpen, InRecycleBin) VALUES (@p0, 2, 0, 0); SELECT LAST_INSERT_ID()", tag));
            Sql("INSERT INTO Contacts (Name, FirstName, FirstNameLetter, Customer, InRecycleBin) VALUES ('a', @p0, 'W', @p1, 0), ('b', @p0, 'W', @p1, 0), ('c', @p2, 'L', @p1, 0), ('d', @p3, 'Z', @p4, 0), ('e', @p5, 'Z', @p1, 1)",
                tag + "w", open, tag + "l", tag + "z", closed, tag + "x");
            Func<Answer, string[]> mine = a => ((JArray)a.Json("Data")).Where(c => ((string)c["FirstName"] ?? "").StartsWith(tag))
                .Select(c => (string)c["FirstName"] + "/" + (string)c["FirstNameLetter"]).OrderBy(c => c).ToArray();
            Assert.Equal(new[] { tag + "l/L", tag + "w/W" }, mine(Get("/Customer/GetContactsFirstName")));
            // A member without the contacts' data authority (1030000) gets the data-authority filter's refusal, not the list.
            var refused = Ajax("GET", "/Customer/GetContactsFirstName", "", SignInPlainUser(1030001));
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("098", (string)refused.Json("Code"));
        }

        // The agency areas by name, recycled ones left out, each parent as its id
        [Fact]
        public void TheAgencyAreasAreListedByNameWithTheirParentsId()
        {
            var tag = Guid.NewGuid().ToString("N");
            var parent = Convert.ToInt64(Sql("INSERT INTO ChannelArea (Name, Sort, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "north"));
            Sql("INSERT INTO ChannelArea (Name, Parent, Sort, InRecycleBin) VALUES (@p0, @p1, 2, 0), (@p2, @p1, 3, 1)", tag + "east", parent, tag + "gone");
            var areas = (JArray)Get("/Customer/GetProxyArea", "name=" + tag).Json("Data");
            Assert.Equal(new[] { tag + "east", tag + "north" }, areas.Select(a => (string)a["Name"]).OrderBy(n => n));
            Assert.Equal(parent, (long)areas.Single(a => (string)a["Name"] == tag + "east")["Parent"]);
        }

        // The desk counts are PostgreSQL (ARRAY[…] &&), the desk charts read another schema's columns: both answer with the program's error
        [Fact]
        public void TheDeskCountsAndChartsAnswerWithTheProgramsErrorOnMariaDb()
        {
            Assert.Equal("098", (string)Ajax("GET", "/Customer/TopCount", "").Json("Code"));
            Assert.Equal("098", (string)Ajax("GET", "/Customer/TopCharts", "").Json("Code"));
        }

        // The lists of the page "my customers" and the filter of the same-column conditions
        [Fact]
        public void TheMyCustomersListsGiveTheirDictionariesAndTheFilterKeepsTheFirstSameColumnCondition()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (100162, @p0, 2, 1, 0), (100162, @p1, 1, 1, 0), (100162, @p2, 0, 0, 0), (100163, @p3, 0, 1, 0)", tag + "b", tag + "a", tag + "off", tag + "city");
            var dicts = Post("/Customer/Mines", "").Json("Data");
            Assert.Equal(new[] { tag + "a", tag + "b" }, ((JArray)dicts["100162"]).Select(d => (string)d["Data"]).Where(d => d.StartsWith(tag)));
            Assert.Contains(tag + "city", ((JArray)dicts["100163"]).Select(d => (string)d["Data"]));
            Assert.NotNull(dicts["100010"]);
            Assert.Equal(" 1=1 and SameColumn:Name", (string)Post("/Customer/GetFilterDter", "conditions=Owner:1;SameColumn:Name;SameColumn:Code").Json("Data"));
            Assert.Equal(" 1=1", (string)Post("/Customer/GetFilterDter", "conditions=Owner:1").Json("Data"));
            Assert.Equal("098", (string)Ajax("POST", "/Customer/GetFilterDter", "").Json("Code"));
        }

        /// <summary>An uploaded .xls (an attachment under /Uploads/) of the heading row and the rows; gives its id.</summary>
        private long UploadedSheet(params string[][] rows)
        {
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = book.CreateSheet("s");
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            var name = "ci" + Guid.NewGuid().ToString("N") + ".xls";
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_site.WebRoot, "Uploads"));
            using (var file = System.IO.File.Create(System.IO.Path.Combine(_site.WebRoot, "Uploads", name)))
                book.Write(file);
            return Convert.ToInt64(Sql("INSERT INTO Attachmet (FileName, Path, InRecycleBin) VALUES (@p0, @p0, 0); SELECT LAST_INSERT_ID()", name));
        }

        // The customers of an uploaded sheet (the template's name column, a customer property) are previewed, then saved
        [Fact]
        public void TheCustomersOfAnUploadedSheetArePreviewedThenSavedAndAnEmptySheetImportsNone()
        {
            var tag = Guid.NewGuid().ToString("N");
            var file = UploadedSheet(new[] { "客户名称", "Email" }, new[] { tag + "a", "a@x" }, new[] { tag + "b", "b@x" });
            var preview = Post("/Customer/GetCustomerImportInfo", "fileId=" + file);
            Assert.Equal(new[] { tag + "a", tag + "b" }, ((JArray)preview.Json("Data")).Select(c => (string)c["name"]));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name LIKE CONCAT(@p0, '%')", tag)));

            var imported = Post("/Customer/ImportCustomer2", "fileId=" + file);
            Assert.True((bool)imported.Json("Result"));
            Assert.Equal(2, ((JArray)imported.Json("Data")).Count);
            Assert.Equal("a@x,b@x", Convert.ToString(Sql("SELECT GROUP_CONCAT(c.Email ORDER BY c.Name) FROM Customer c JOIN `User` u ON u.Id = c.Owner AND u.UserName = 'admin' WHERE c.Name LIKE CONCAT(@p0, '%')", tag)));

            var empty = Post("/Customer/ImportCustomer2", "fileId=" + UploadedSheet(new[] { "客户名称", "Email" }));
            Assert.False((bool)empty.Json("Result"));
            Assert.Empty((JArray)empty.Json("Data"));
            // An unknown file has no customers to preview or import.
            var unknown = Post("/Customer/GetCustomerImportInfo", "fileId=-1");
            Assert.False((bool)unknown.Json("Result"));
            Assert.Empty((JArray)unknown.Json("Data"));
        }

        // The import template is written into /excel/ with the import's columns, the name first
        [Fact]
        public void TheImportTemplateIsWrittenWithTheNameColumnFirst()
        {
            Assert.True((bool)Post("/Customer/CreateCustomerImportTemplate", "").Json("Result"));
            using (var file = System.IO.File.OpenRead(System.IO.Path.Combine(_site.WebRoot, "excel", "customer_import_template.xls")))
                Assert.Equal("客户名称", new NPOI.HSSF.UserModel.HSSFWorkbook(file).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
        }

        // The assignment hands over the chosen customers; a member who isn't an administrator only his own
        [Fact]
        public void AssignedCustomersGoToTheMemberAndAPlainMemberAssignsOnlyHisOwn()
        {
            var tag = Guid.NewGuid().ToString("N");
            var plain = SignInPlainUser(1020000);
            var own = EndCustomer(tag, PlainUserId);
            var other = EndCustomer(tag, 1);
            var refused = PostAs(plain, "/Customer/AssignCustomers", "entUserIdStr=9&customerIdStr=" + own + "," + other);
            Assert.Equal(new[] { own }, ((JArray)refused.Json("Data")).Select(i => (long)i));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", other)));

            var assigned = Post("/Customer/AssignCustomers", "entUserIdStr=7&customerIdStr=" + own + "," + other);
            Assert.True((bool)assigned.Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0 AND Owner = 7", tag)));
        }

        // The public pool (customers without an owner) is searched by name and paged
        [Fact]
        public void ThePublicPoolIsSearchedByNameAndPaged()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddTime) VALUES (@p0, 0, 0, NOW()); SELECT LAST_INSERT_ID()", tag + "1"));
            Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddTime) VALUES (@p0, 0, 0, NOW())", tag + "2");
            EndCustomer(tag + "3", 5);
            var page = Post("/Customer/getPublicCustomers", "keyword=" + tag + "&page=1&limit=1").Json("Data");
            Assert.Equal(2, (int)page["total"]);
            Assert.Equal(new[] { first }, ((JArray)page["results"]).Select(c => (long)c["id"]));
        }

        // A pool customer is taken by the member; a member releases only his own customer to the pool, which keeps its former owner
        [Fact]
        public void APoolCustomerIsTakenAndOnlyItsOwnerReleasesIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            var pooled = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID()", tag));
            Assert.True((bool)Post("/Customer/BandingMyCustomer", "id=" + pooled).Json("Result"));
            Assert.Equal(Admin(), Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", pooled)));

            PostAs(SignInPlainUser(), "/Customer/UnbandingMyCustomer", "id=" + pooled);
            Assert.Equal(Admin(), Convert.ToInt64(Sql("SELECT Owner FROM Customer WHERE Id = @p0", pooled)));
            Post("/Customer/UnbandingMyCustomer", "id=" + pooled);
            Assert.Equal(DBNull.Value, Sql("SELECT Owner FROM Customer WHERE Id = @p0", pooled));
            Assert.Equal(Admin(), Convert.ToInt64(Sql("SELECT FormerOwner FROM InternationalWaters WHERE Customer = @p0", pooled)));
        }

        // Pool customers are shared with members added to and removed from their list
        [Fact]
        public void PoolCustomersAreSharedWithMembersAddedToAndRemovedFromTheirList()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, 5);
            var second = EndCustomer(tag, 5);
            Post("/Customer/AddSeaCustomerSharedUser", "ids=" + first + "&ids=" + second + "&sharedUsers=7&sharedUsers=8");
            Post("/Customer/RemoveSeaCustomerSharedUser", "ids=" + second + "&sharedUsers=7");
            Assert.Equal("7,8", Convert.ToString(Sql("SELECT GROUP_CONCAT(id ORDER BY id) FROM CustomerShareTo WHERE customer_key = @p0", first)));
            Assert.Equal("8", Convert.ToString(Sql("SELECT GROUP_CONCAT(id) FROM CustomerShareTo WHERE customer_key = @p0", second)));
        }

        // A customer's activity lists its addition and its records by day, the latest first
        [Fact]
        public void ACustomersActivityListsItsAdditionAndItsContactsByDay()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, InRecycleBin, AddBy, AddTime) VALUES (@p0, 0, 0, @p1, '2020-03-01 09:00:00'); SELECT LAST_INSERT_ID()", tag, Admin()));
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin, AddBy, AddTime) VALUES ('c1', @p0, 0, @p1, '2020-03-01 10:00:00'), ('c2', @p0, 0, @p1, '2020-03-02 08:00:00')", customer, Admin());
            var days = (JArray)Post("/Customer/DynamicList", "cid=" + customer).Json("rows");
            Assert.Equal(new[] { 1, 2 }, days.Select(d => ((JArray)d["List"]).Count).OrderBy(n => n));
            var first = (JArray)days.Single(d => ((JArray)d["List"]).Count == 2)["List"];
            Assert.Equal(new[] { "c1", tag }, first.Select(e => (string)e["Title"]));
            Assert.Equal(new[] { "联系人", "新增" }, first.Select(e => (string)e["Type"]));
        }

        // Customers are assigned to members once each; an assigned customer leaves the assignment list and can't be deleted
        [Fact]
        public void CustomersAreAssignedOnceAndAnAssignedCustomerIsKeptFromDeletion()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = EndCustomer(tag, 5);
            var second = EndCustomer(tag, 5);
            Assert.Contains("value=\"" + first + "," + second + "\"", Get("/Customer/AssignCustomerView", "ids=" + first + "&ids=" + second).Body);
            Assert.Equal(0, (int)Post("/Customer/GetAssignCustomerQty", "uid=77&idss=" + first + "," + second).Json("qty"));
            Assert.Equal("执行成功", (string)Post("/Customer/AssignCustomer", "uids=77&uids=78&ids=" + first).Json("msg"));
            Post("/Customer/AssignCustomer", "uids=77&uids=78&ids=" + first + "," + first);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AssignTask WHERE CustomerId = @p0", first)));
            Assert.Equal(1, (int)Post("/Customer/GetAssignCustomerQty", "uid=77&idss=" + first + "," + second).Json("qty"));
            Assert.False((bool)Post("/Customer/GetAssignCustomerQty", "uid=77&idss=" + first).Json("success"));

            var open = (JArray)Post("/Customer/GetAssignCustomerList", "Name=" + tag).Json("Data")["rows"];
            Assert.Equal(new[] { second }, open.Select(c => (long)c["Id"]));
            Assert.Equal("客户正在任务中，无法删除", (string)Post("/Customer/Delete", "id=" + first).Json("msg"));
            // A customer in no assignment (and in no private pool, which nothing stores) is deleted.
            Assert.Null((string)Post("/Customer/Delete", "id=" + second).Json("msg"));
            Assert.Equal("False|True", Convert.ToString(Sql("SELECT GROUP_CONCAT(IF(InRecycleBin, 'True', 'False') ORDER BY Id SEPARATOR '|') FROM Customer WHERE Id IN (@p0, @p1)", first, second)));
        }

        // A customer's phone numbers are listed, a number is required to update one, and one is deleted
        [Fact]
        public void ACustomersPhonesAreListedUpdatedWithANumberOnlyAndDeleted()
        {
            var customer = new Random().Next(100000000, 999999999);
            var phone = Convert.ToInt64(Sql("INSERT INTO CustomerPhone (Number, ParentId, InRecycleBin, AddTime) VALUES ('111', @p0, 0, NOW()); SELECT LAST_INSERT_ID()", customer));
            Sql("INSERT INTO CustomerPhone (Number, ParentId, InRecycleBin, AddTime) VALUES ('222', @p0, 0, NOW())", customer);
            Assert.Equal(2, (int)Post("/Customer/PhoneList", "cid=" + customer).Json("total"));

            Assert.NotEmpty((string)Post("/Customer/UpdatePhone", "Id=" + phone + "&Number=").Json("msg"));
            Assert.True((bool)Post("/Customer/UpdatePhone", "Id=" + phone + "&Number=333&ParentId=" + customer).Json("success"));
            Assert.Equal("333", Convert.ToString(Sql("SELECT Number FROM CustomerPhone WHERE Id = @p0", phone)));

            Post("/Customer/DeletePhone", "id=" + phone);
            Assert.Equal("222", (string)((JArray)Post("/Customer/PhoneList", "cid=" + customer).Json("rows")).Single()["Number"]);
            // A number without an id is a new phone of the customer.
            Assert.True((bool)Post("/Customer/UpdatePhone", "Id=0&Number=444&ParentId=" + customer).Json("success"));
            Assert.Equal(new[] { "222", "444" }, ((JArray)Post("/Customer/PhoneList", "cid=" + customer).Json("rows")).Select(p => (string)p["Number"]).OrderBy(n => n));
        }

        // A new customer gets its code from the sequence and a first contact of its contact name; its category and the right are checked
        [Fact]
        public void ANewCustomerGetsASequenceCodeAndItsFirstContactWithTheRightOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var form = "Name=" + tag + "&SuperiorCategoryId=10107&CategoryId=5&ContactorName=" + tag.Substring(0, 8) + "&CompanyTel1=010-1234567&Email=a@x";
            var added = Post("/Customer/SetCustomer", form);
            Assert.True((bool)added.Json("Result"));
            var id = (long)added.Json("Data");
            Assert.False(string.IsNullOrEmpty(Convert.ToString(Sql("SELECT Code FROM Customer WHERE Id = @p0", id))));
            Assert.Equal(tag.Substring(0, 6) + "|1|010-1234567", Convert.ToString(Sql("SELECT CONCAT(Name, '|', IsFirst, '|', OfficeTel) FROM Contacts WHERE Customer = @p0", id)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageFlow WHERE (ModelName = 'Customer' AND ModelId = @p0) OR (ModelName = 'Contacts' AND ModelId IN (SELECT Id FROM Contacts WHERE Customer = @p0))", id)));

            var firm = Post("/Customer/SetCustomer", "Name=" + tag + "f&Type=1&SuperiorCategoryId=10107&CategoryId=5&ContactorName=" + tag.Substring(0, 8) + "&CompanyTel1=010-1234567");
            Assert.True((bool)firm.Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Contacts WHERE Customer = @p0 AND IsFirst = 1", (long)firm.Json("Data"))));

            Assert.Equal("客户类别不能为空！", (string)Ajax("POST", "/Customer/SetCustomer", "Name=" + tag + "&SuperiorCategoryId=10107&ContactorName=x").Json("Message"));
            // A member without the right to add end customers (1020102) is refused with the program's message.
            Assert.False((bool)Ajax("POST", "/Customer/SetCustomer", form, SignInPlainUser(1020100)).Json("Result"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0", tag)));
        }

        /// <summary>An ajax request (the site answers its errors as JSON) behind the licence in the signed-in session.</summary>
        private Answer Ajax(string method, string path, string form, string session = null)
        {
            return new Answer(_site.Installed.Request(method, path, "", form, new[] { session ?? _session, "X-Requested-With: XMLHttpRequest" }, true));
        }

        [Fact]
        public void TheCustomerPagesShowTheSearchPanelOnlyWhereTheActionAsksForIt()
        {
            Assert.DoesNotContain("name=\"keyword\"", Get("/Customer/Mine").Body);
            Assert.Contains("name=\"keyword\"", Get("/Customer/RemindList").Body);
            Assert.Contains("name=\"keyword\"", Get("/Customer/RemindBirth").Body);
            Assert.Contains("客户管理", Get("/Customer/CustomerView").Body);
        }

        private static long Entry(long dictionary, string data, string code = null)
        {
            return Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, InRecycleBin) VALUES (@p0, @p1, @p2, 0, 1, 0); SELECT LAST_INSERT_ID()", dictionary, data, code));
        }

        // The search lists the live customers whose names, spellings or phones hold the text, last changed first
        [Fact]
        public void TheSearchListsTheLiveCustomersHoldingTheTextLastChangedFirst()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO Customer (Name, AliasName, OwnerType, InRecycleBin, UpdateTime, IsDealed) VALUES (@p0, 'a', 0, 0, '2024-01-01', 1), ('b', @p1, 0, 0, '2024-02-01', 0), (@p2, 'c', 0, 1, NULL, 0)", tag + "1", "x" + tag, tag + "3");
            var found = Post("/Customer/Search", "name=" + tag);
            Assert.Equal(2, (int)found.Json("total"));
            var rows = (JArray)found.Json("rows");
            Assert.Equal(new[] { "b", tag + "1" }, rows.Select(r => (string)r["Name"]));
            Assert.Equal(new[] { false, true }, rows.Select(r => (bool)r["red"]));
        }

        // A saved customer takes its type and company kind from the dictionary, gets a code and a change record
        [Fact]
        public void ASavedCustomerGetsItsEntriesACodeAndAChangeRecordAndNeedsAType()
        {
            var tag = Guid.NewGuid().ToString("N");
            var type = Entry(100172, "t" + tag);
            var kind = Entry(100171, "k" + tag, "Company");
            var saved = Post("/Customer/Save", "Name=" + tag + "&Dictionary.Id=" + type + "&IsCompany.Id=" + kind);
            Assert.True((bool)saved.Json("success"));
            var id = (long)saved.Json("id");
            Assert.Equal(tag + "|" + type + "|" + kind + "|GB", Convert.ToString(Sql("SELECT CONCAT(Name, '|', Dictionary, '|', IsCompany, '|', Country) FROM Customer WHERE Id = @p0", id)));
            Assert.StartsWith("CGB", Convert.ToString(Sql("SELECT Code FROM Customer WHERE Id = @p0", id)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM HisBy27SList WHERE Customer = @p0", id)));

            var updated = Post("/Customer/Save", "Id=" + id + "&Name=" + tag + "2&Dictionary.Id=" + type + "&IsCompany.Id=" + kind);
            Assert.Equal(tag + "2", (string)updated.Json("name"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM HisBy27SList WHERE Customer = @p0", id)));
            // The auto-save sets the editor and sales unit of the customer of that name.
            Post("/Customer/AutoSave", "Name=" + tag + "2&LastEditer=7&SaleUnitId=9");
            Assert.Equal("7|9", Convert.ToString(Sql("SELECT CONCAT(LastEditer, '|', SaleUnitId) FROM Customer WHERE Id = @p0", id)));
            // Without a type the save answers with the program's error.
            Assert.Equal("098", (string)Ajax("POST", "/Customer/Save", "Name=" + tag).Json("Code"));
        }

        // A member customer (type 71) takes the default grade, whose profits take the ratio once however often members are saved
        [Fact]
        public void AMemberCustomerTakesTheDefaultGradeWhoseProfitsTakeTheRatioOnce()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT IGNORE INTO DictionaryData (Id, DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (71, 100172, 'member', 0, 1, 0)");
            Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) SELECT 100174, '2', 0, 1, 1, 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM DictionaryData WHERE DictionaryId = 100174 AND Enable = 1 AND IsDefault = 1)");
            Sql("INSERT INTO MemberGrade (Name, Sort, MinSales, MaxSales, IsDefault, LowProfit, HighProfit, InRecycleBin) SELECT @p0, 0, 2, 3, 1, 10, 20, 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM MemberGrade WHERE MinSales = 2 AND MaxSales = 3 AND IsDefault = 1 AND InRecycleBin = 0)", tag);
            var kind = Entry(100171, "k" + tag, "Person");
            var first = (long)Post("/Customer/Save", "Name=" + tag + "&Dictionary.Id=71&IsCompany.Id=" + kind).Json("id");
            var grade = Sql("SELECT MemberGrade FROM Customer WHERE Id = @p0", first);
            var profits = Convert.ToString(Sql("SELECT CONCAT(LowProfit, '/', HighProfit) FROM MemberGrade WHERE Id = @p0", grade));
            Post("/Customer/Save", "Name=" + tag + "b&Dictionary.Id=71&IsCompany.Id=" + kind);
            Assert.Equal(profits, Convert.ToString(Sql("SELECT CONCAT(LowProfit, '/', HighProfit) FROM MemberGrade WHERE Id = @p0", grade)));
        }

        // An import whose file is missing answers its error as text, without the program's internals
        [Fact]
        public void AnImportOfAMissingFileAnswersItsErrorWithoutTheStackTrace()
        {
            var body = Get("/Customer/ImportCustomerAppoint", "filePath=missing" + Guid.NewGuid().ToString("N") + ".xls").Body;
            Assert.StartsWith("客户批量导入异常！", body);
            Assert.DoesNotContain("stackTrace", body);
            Assert.DoesNotContain("\"", body);
        }

        private Answer PostTextFile(string path, string text)
        {
            var body = "--b\r\nContent-Disposition: form-data; name=\"file\"; filename=\"c.txt\"\r\nContent-Type: text/plain\r\n\r\n" + text + "\r\n--b--\r\n";
            return new Answer(_site.Installed.Request("POST", path, "", System.Text.Encoding.UTF8.GetBytes(body), new[] { _session, "Content-Type: multipart/form-data; boundary=b" }, true));
        }

        // The text import adds new customers and updates the one of the same credentials; a bad gender stops it
        [Fact]
        public void ImportedRowsAddNewCustomersUpdateTheOneOfTheSameCredentialsAndABadGenderStops()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            var kind = Entry(100171, "k" + tag);
            Entry(100170, "g" + tag);
            var type = Entry(100172, "t" + tag);
            Entry(100173, "男");
            var old = Convert.ToInt64(Sql("INSERT INTO Customer (Name, Credentials, OwnerType, InRecycleBin) VALUES ('old', @p0, 0, 0); SELECT LAST_INSERT_ID()", "c1" + tag));
            Func<string, string, string, string> row = (name, credentials, gender) => string.Join("\t", new[] { name, "a", "r", "", "", "", "", "k" + tag, "g" + tag, "t" + tag, gender, credentials, "010-1", "", "", "", "", "", "" });
            var text = "head\n" + row("n1" + tag, "c1" + tag, "男") + "\n" + row("n2" + tag, "c2" + tag, "男") + "\n";
            var imported = PostTextFile("/Customer/Import", text);
            Assert.True((bool)imported.Json("success"));
            Assert.Equal("n1" + tag + "|010-1", Convert.ToString(Sql("SELECT CONCAT(Name, '|', CompanyTel1) FROM Customer WHERE Id = @p0", old)));
            Assert.Equal(kind + "|" + type + "|GD|SZ", Convert.ToString(Sql("SELECT CONCAT(IsCompany, '|', Dictionary, '|', Province, '|', City) FROM Customer WHERE Name = @p0", "n2" + tag)));

            var refused = PostTextFile("/Customer/Import", "head\n" + row("n3" + tag, "c3" + tag, "x") + "\n");
            Assert.False((bool)refused.Json("success"));
            Assert.Contains("第2行", (string)refused.Json("msg"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name = @p0", "n3" + tag)));
        }

        // A merge moves the customer's unsold retail stock to the other customer
        [Fact]
        public void AMergeMovesTheUnsoldRetailStockToTheOtherCustomer()
        {
            var tag = Guid.NewGuid().ToString("N");
            var from = NewCustomer(tag);
            var to = NewCustomer(tag);
            Sql("INSERT INTO RStock (Customer, IsSelled, InRecycleBin) VALUES (@p0, 0, 0), (@p0, 0, 0), (@p0, 1, 0)", from);
            Assert.True((bool)Post("/Customer/MoveRStock", "ccid=" + from + "&ncid=" + to).Json("status"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM RStock WHERE Customer = @p0", to)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM RStock WHERE Customer = @p0", from)));
            Assert.False((bool)Post("/Customer/MoveRStock", "ccid=" + from + "&ncid=" + to).Json("status"));
        }

        // A customer's business opportunities and its sales protection periods are listed, live ones only
        [Fact]
        public void ACustomersOpportunitiesAndSalesProtectionPeriodsAreListedLiveOnly()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = NewCustomer(tag);
            var other = NewCustomer(tag);
            Sql("INSERT INTO BusinessOpportunity (Customer, Title, AddTime, InRecycleBin) VALUES (@p0, 'first', '2024-01-01', 0), (@p0, 'second', '2024-02-01', 0), (@p0, 'binned', '2024-03-01', 1), (@p1, 'other', '2024-01-01', 0)", customer, other);
            var opportunities = Post("/Customer/SearchCustomerKins", "doc=" + customer);
            Assert.Equal(2, (int)opportunities.Json("total"));
            Assert.Equal(new[] { "second", "first" }, ((JArray)opportunities.Json("rows")).Select(r => (string)r["Title"]));

            Sql("INSERT INTO PrptHis (Customer, SPTime, SPUser, EPTime, InRecycleBin) VALUES (@p0, '2024-01-02 03:04:05', @p1, '2024-02-02', 0), (@p0, '2024-03-01', NULL, '2024-04-01', 0), (@p0, '2024-05-01', NULL, '2024-06-01', 1)", customer, Admin());
            var periods = (JArray)Post("/Customer/PrptDetail", "cid=" + customer).Json("rows");
            Assert.Equal(new[] { "2024-01-02 03:04:05", "2024-03-01 12:00:00" }, periods.Select(p => (string)p["STime"]).OrderBy(t => t));
            Assert.Equal(new[] { "-", "admin" }, periods.Select(p => (string)p["SU"]).OrderBy(u => u));
        }

        // Deleting customers bins them and their contacts; a contact of no customer is left alone
        [Fact]
        public void DeletedCustomersTakeTheirContactsAndAContactOfNoCustomerStays()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, 5);
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0), (@p0, NULL, 0)", tag, customer);
            Assert.True((bool)Post("/Customer/DeleteCustomers", "ids=" + customer).Json("Result"));
            Assert.True(Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Customer WHERE Id = @p0", customer)));
            Assert.Equal("0,1", Convert.ToString(Sql("SELECT GROUP_CONCAT(InRecycleBin + 0 ORDER BY Customer IS NULL DESC) FROM Contacts WHERE Name = @p0", tag)));
        }

        // A released customer and one put in the public pool have no owner and are listed in the pool
        [Fact]
        public void ReleasedCustomersAndThosePutInThePoolAreListedThere()
        {
            var tag = Guid.NewGuid().ToString("N");
            var released = EndCustomer(tag, Admin());
            var opened = EndCustomer(tag, Admin());
            Assert.Equal("success", Post("/Customer/Release", "id=" + released).Body);
            Assert.True((bool)Post("/Customer/ChangeToOpenSeaCustomers", "ids=" + opened).Json("Result"));
            var pool = Post("/Customer/getPublicCustomers", "keyword=" + tag + "&page=1&limit=5").Json("Data");
            Assert.Equal(new[] { released, opened }, ((JArray)pool["results"]).Select(c => (long)c["id"]).OrderBy(i => i));
            Assert.Equal(Admin(), Convert.ToInt64(Sql("SELECT FormerOwner FROM InternationalWaters WHERE Customer = @p0", opened)));
        }

        // The customer, contact and question lists write customers that have contacts
        [Fact]
        public void TheListsWriteCustomersThatHaveContacts()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = EndCustomer(tag, 5);
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0)", tag, customer);
            Sql("INSERT INTO CustomerQuestion (Customer, State, InRecycleBin) VALUES (@p0, 1, 0)", customer);
            Assert.Equal(customer, (long)Post("/Customer/List", "Name=" + tag).Json("Data")["rows"].Single()["Id"]);
            Assert.Equal(tag, (string)Post("/Customer/GetAssignContactsList", "Name=" + tag).Json("Data")["rows"].Single()["Name"]);
            Assert.Equal(tag, (string)Post("/Customer/QuestionList", "customerId=" + customer).Json("Data")["rows"].Single()["Customer"]["Name"]);
        }

        // A new category whose row can't be made leaves the customer's category as it was
        [Fact]
        public void ACategoryChangeThatFailsLeavesTheCustomersCategory()
        {
            var customer = EndCustomer(Guid.NewGuid().ToString("N"), 5);
            Assert.False((bool)Ajax("POST", "/Customer/ChangeCategory", "id=" + customer + "&newSuperiorCategoryId=10132&newCategoryId=79").Json("Result"));
            Assert.Equal(10107L, Convert.ToInt64(Sql("SELECT SuperiorCategoryId FROM Customer WHERE Id = @p0", customer)));
        }
    }
}
