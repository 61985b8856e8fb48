using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The customer jobs of CustomerController.ListMergeImport (pick, release, assign, blacklist, privacy, merge, questions)
    /// through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class CustomerSearchTests : SignedInTest
    {
        public CustomerSearchTests(SiteFixture site)
            : base(site)
        {
        }

        private static long NewCustomer(string name, long? owner = null)
        {
            return Convert.ToInt64(Sql("INSERT INTO Customer (Name, Owner, OwnerType, InRecycleBin) VALUES (@p0, @p1, 0, 0); SELECT LAST_INSERT_ID()", name, owner));
        }

        private static long NewGroup(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", name));
        }

        private static object Column(string column, long customer)
        {
            return Sql("SELECT " + column + " FROM Customer WHERE Id = @p0", customer);
        }

        private static object Level(long customer)
        {
            return Sql("SELECT l.Level FROM Customer c JOIN CustomerLifeCycle l ON l.Id = c.LifeCycle WHERE c.Id = @p0", customer);
        }

        private Answer Ajax(string path, string form, string session = null)
        {
            return new Answer(_site.Installed.Request("POST", path, "", form, new[] { session ?? _session, "X-Requested-With: XMLHttpRequest" }, true));
        }

        [Fact]
        public void AMemberPicksAPoolCustomerNoOneElseCanPickItAndReleasingItLowersItsLevel()
        {
            var tag = Guid.NewGuid().ToString("N");
            var group = NewGroup(tag);
            var name = "pick" + tag.Substring(0, 10);
            var role = Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin) VALUES (@p0, '', 1, 0, NOW(), 0); SELECT LAST_INSERT_ID()", name));
            var member = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, `Group`, AddTime, InRecycleBin) " +
                "VALUES (@p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p1, @p1, @p2, NOW(), 0); SELECT LAST_INSERT_ID()", name, role, group));
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", member, role);
            var session = "Cookie: _MELVABEX_TK=" + _site.Installed.SignIn(name, "pw")[1];
            var first = NewCustomer(tag);
            var second = NewCustomer(tag);

            Assert.Equal("success", PostAs(session, "/Customer/GetTo", "id=" + first).Body);
            Assert.Equal("success", PostAs(session, "/Customer/GetTo", "id=" + second).Body);
            Assert.Equal(member, Convert.ToInt64(Column("Owner", first)));
            Assert.Equal(group, Convert.ToInt64(Column("DepartmentId", second)));

            var taken = Ajax("/Customer/GetTo", "id=" + first);
            Assert.Equal("客户已被其他业务员领取", (string)taken.Json("Message"));

            Assert.Equal("success", Post("/Customer/Release", "id=" + first).Body);
            Assert.Equal(DBNull.Value, Column("Owner", first));
            Assert.Equal(20, Convert.ToInt32(Level(first)));
            Assert.Equal(member, Convert.ToInt64(Column("Owner", second)));
        }

        [Fact]
        public void ACustomerIsAllocatedOnceToAMemberAndItsLevelIsSetForAMemberNotAssignedAutomatically()
        {
            var tag = Guid.NewGuid().ToString("N");
            var group = NewGroup(tag);
            var member = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, `Group`, AutoFlag, InRecycleBin) VALUES (@p0, @p0, @p1, 0, 0); SELECT LAST_INSERT_ID()", tag, group));
            var other = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, `Group`, AutoFlag, InRecycleBin) VALUES (@p0, @p0, @p1, 1, 0); SELECT LAST_INSERT_ID()", tag + "o", group));
            var customer = NewCustomer(tag);

            Assert.Equal("success", Post("/Customer/Allocate", "id=" + customer + "&userId=" + member).Body);
            Assert.Equal(member, Convert.ToInt64(Column("Owner", customer)));
            Assert.Equal(group, Convert.ToInt64(Column("DepartmentId", customer)));
            Assert.Equal(1, Convert.ToInt32(Level(customer)));

            Assert.Equal("客户已存在跟进人", (string)Ajax("/Customer/Allocate", "id=" + customer + "&userId=" + other).Json("Message"));
            Assert.Equal(member, Convert.ToInt64(Column("Owner", customer)));
        }

        [Fact]
        public void ABlacklistedCustomerLosesItsOwnerAndTakesTheBlacklistStatus()
        {
            var status = Sql("SELECT d.Id FROM DictionaryData d JOIN DictionaryData t ON t.Id = d.DictionaryId WHERE t.Code = 'customer.status' AND d.Data = '黑名单' AND d.InRecycleBin = 0");
            if (status == null)
            {
                var type = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, InRecycleBin) VALUES (0, 'customer.status', 'customer.status', 0, 1, 0); SELECT LAST_INSERT_ID()"));
                status = Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (@p0, '黑名单', 0, 1, 0); SELECT LAST_INSERT_ID()", type);
            }
            var tag = Guid.NewGuid().ToString("N");
            var customer = NewCustomer(tag, 1);

            Assert.Equal("success", Post("/Customer/Blacklist", "id=" + customer).Body);
            Assert.Equal(DBNull.Value, Column("Owner", customer));
            Assert.True(Convert.ToBoolean(Column("IsBlackList", customer)));
            Assert.Equal("黑名单", (string)Column("StatusText", customer));
            Assert.Equal(Convert.ToInt64(status), Convert.ToInt64(Column("StatusFieldId", customer)));
            Assert.Equal(20, Convert.ToInt32(Level(customer)));
        }

        [Fact]
        public void ACustomerIsMadeSecretWithItsReasonAndTheRejectionLiftsIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = NewCustomer(tag, 1);

            Assert.Equal(200, Post("/Customer/ToSecret", "id=" + customer + "&msg=" + tag).Status);
            Assert.True(Convert.ToBoolean(Column("IsSecret", customer)));
            Assert.Equal(tag, (string)Column("SecretReason", customer));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE ActionDescription LIKE @p0", customer + " %客户隐私请求%")));

            Assert.Equal("success", Post("/Customer/ToSecretReject", "id=" + customer).Body);
            Assert.False(Convert.ToBoolean(Column("IsSecret", customer)));
            Assert.Equal("", (string)Column("SecretReason", customer));

            Assert.Equal("098", (string)Ajax("/Customer/ToSecret", "id=-1&msg=x").Json("Code"));
        }

        [Fact]
        public void MergingACustomerMovesItsContactsToTheOtherAndItselfToTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            var target = NewCustomer(tag);
            var source = NewCustomer(tag);
            Sql("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES ('a', @p0, 0), ('b', @p0, 0), ('c', @p1, 0)", source, target);

            Assert.Equal("success", Post("/Customer/Merge", "id=" + target + "&customerScr=" + source).Body);
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Contacts WHERE Customer = @p0", target)));
            Assert.True(Convert.ToBoolean(Column("InRecycleBin", source)));
            Assert.Equal("true", (string)Post("/Customer/ChkBackCustomerHasContacts", "id=" + target).Json("suc"));
            Assert.Equal("false", (string)Post("/Customer/ChkBackCustomerHasContacts", "id=" + source).Json("suc"));
        }

        [Fact]
        public void TheDataAuthorityCheckAnswersTrueForTheAdministratorAndFalseForAMemberWithoutTheCustomerRight()
        {
            var customer = NewCustomer(Guid.NewGuid().ToString("N"), 1);
            Assert.Equal("true", (string)Post("/Customer/ChkRJurisdiction", "id=" + customer).Json("suc"));
            Assert.Equal("Null", (string)Post("/Customer/ChkRJurisdiction", "id=0").Json("suc"));

            var session = SignInPlainUser();
            Assert.Equal("false", (string)PostAs(session, "/Customer/ChkRJurisdiction", "id=" + customer).Json("suc"));
            Assert.Contains("权限不足", PostAs(session, "/Customer/Detail", "id=" + customer).Body);
        }

        [Fact]
        public void QuestionsAreAddedCountedOnTheCustomerListedAndTheirSessionPaused()
        {
            var tag = Guid.NewGuid().ToString("N");
            var customer = NewCustomer(tag);
            Assert.Equal("success", Post("/Customer/AddQuestion", "customerId=" + customer + "&ClosureText=" + tag + "a").Body);
            Assert.Equal("success", Post("/Customer/AddQuestion", "customerId=" + customer + "&ClosureText=" + tag + "b").Body);
            Assert.Equal(2, Convert.ToInt32(Column("MyQuestionCount", customer)));

            var id = Convert.ToInt64(Sql("SELECT Id FROM CustomerQuestion WHERE ClosureText = @p0", tag + "a"));
            Assert.Equal("admin", (string)Sql("SELECT CreatedBy FROM CustomerQuestion WHERE Id = @p0", id));
            Assert.Equal("success", Post("/Customer/UpdateSessionState", "id=" + id).Body);
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT State FROM CustomerQuestion WHERE Id = @p0", id)));
            Assert.Equal("success", Post("/Customer/UpdateSessionState", "id=" + id).Body);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT State FROM CustomerQuestion WHERE Id = @p0", id)));
        }

        [Fact]
        public void AnAppointmentIsSavedWaitingForAProjectAndItsTimesAreChangedLater()
        {
            var waiting = Sql("SELECT d.Id FROM DictionaryData d JOIN DictionaryData t ON t.Id = d.DictionaryId WHERE t.Code = 'bespeakStatus' AND d.Data = '等待实施'");
            if (waiting == null)
            {
                var type = Convert.ToInt64(Sql("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, InRecycleBin) VALUES (0, 'bespeakStatus', 'bespeakStatus', 0, 1, 0); SELECT LAST_INSERT_ID()"));
                waiting = Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (@p0, '等待实施', 0, 1, 0); SELECT LAST_INSERT_ID()", type);
            }
            var tag = Guid.NewGuid().ToString("N");
            var customer = NewCustomer(tag);
            var project = Convert.ToInt64(Sql("INSERT INTO Project (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag));

            Assert.Equal("success", Post("/Customer/SaveBespeak", "Id=0&BeginTime=2026-03-01&EndTime=2026-03-02&Project.Id=" + project + "&Customer.Id=" + customer).Body);
            var id = Convert.ToInt64(Sql("SELECT Id FROM Bespeak WHERE Customer = @p0", customer));
            Assert.Equal(Convert.ToInt64(waiting), Convert.ToInt64(Sql("SELECT LifeCycleStateId FROM Bespeak WHERE Id = @p0", id)));
            Assert.Equal(project, Convert.ToInt64(Sql("SELECT Project FROM Bespeak WHERE Id = @p0", id)));

            Assert.Equal("success", Post("/Customer/SaveBespeak", "Id=" + id + "&BeginTime=2026-04-01&EndTime=2026-04-02&Project.Id=" + project).Body);
            Assert.Equal(new DateTime(2026, 4, 1), Convert.ToDateTime(Sql("SELECT BeginTime FROM Bespeak WHERE Id = @p0", id)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Bespeak WHERE Customer = @p0", customer)));
        }

        [Fact]
        public void ACustomerIsAddedThroughTheFormAndShownInItsDetail()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Contains("name=\"Name\"", Get("/Customer/Add").Body);
            Assert.Equal(200, Post("/Customer/Add", "Name=" + tag).Status);
            var id = Convert.ToInt64(Sql("SELECT Id FROM Customer WHERE Name = @p0", tag));
            Assert.Contains(tag, Get("/Customer/Detail", "id=" + id).Body);
            Assert.Contains("{\"suc\":\"NotExists\",\"msg\":\"0\"}", Post("/Customer/ChkCRMFilter", "count=1").Body);
        }
    }
}
