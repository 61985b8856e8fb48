using System;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The customer jobs (issue A2: CustomerController) through the hosted site, behind the licence.</summary>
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

        [Fact]
        public void TheCustomerPagesShowTheSearchPanelOnlyWhereTheActionAsksForIt()
        {
            Assert.DoesNotContain("name=\"keyword\"", Get("/Customer/Mine").Body);
            Assert.Contains("name=\"keyword\"", Get("/Customer/RemindList").Body);
            Assert.Contains("name=\"keyword\"", Get("/Customer/RemindBirth").Body);
        }
    }
}
