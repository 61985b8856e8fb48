using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>Job 21's product queries, state changes, edits and deletes (ProductController.ProductMaintenance) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ProductQueryTests : SignedInTest
    {
        public ProductQueryTests(SiteFixture site)
            : base(site)
        {
        }

        private static long NewProduct(string name, int status, decimal useStock = 0, decimal alertLess = 0, long category = 0, decimal basePrice = 0)
        {
            return Convert.ToInt64(Sql("INSERT INTO Product (Name, ProductSn, ProductStatus, UseStock, AlertLessStockSetup, AlertMoreStockSetup, CategoryId, BasePrice, CurrentStockNum, CostPrice, CostMoney, Weight, GeneralCustomerPrice, HighestStockNum, LowestStockNum, InitStockNum, State, IsDate, AddTime, ModifyTime, InRecycleBin) " +
                "VALUES (@p0, @p0, @p1, @p2, @p3, 100, @p4, @p5, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, NOW(), NOW(), 0); SELECT LAST_INSERT_ID();", name, status, useStock, alertLess, category, basePrice));
        }

        private static string[] Names(Answer answer)
        {
            return answer.Json("Data").Select(p => (string)p["Name"]).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void TheProductQueryListsTheCategorysProductsOutsideTrialWithTheCustomersPrices()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var category = DateTime.Now.Ticks;
            var a = NewProduct(tag + "a", 1, category: category);
            NewProduct(tag + "b", 5, category: category);
            NewProduct(tag + "c", 3, category: category);
            var grade = Convert.ToInt64(Sql("INSERT INTO MemberGrade (Name, Sort, StatusId, InRecycleBin) VALUES (@p0, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, OwnerType, MemberGrade, InRecycleBin) VALUES (@p0, 0, @p1, 0); SELECT LAST_INSERT_ID();", tag, grade));
            Sql("INSERT INTO SpecialPrice (Type, MemberGrade, Prints, Value, `to`, InRecycleBin) VALUES (1, @p0, 9.5, 0, 0, 0)", grade);
            Sql("INSERT INTO SpecialPrice (Type, CustomerId, ProductId, Prints, Value, `to`, InRecycleBin) VALUES (0, @p0, @p1, 8, 0, 0, 0)", customer, a);

            var answer = Get("/Product/Query", "Query[Category]=" + category + "&customerId=" + customer);
            Assert.True((bool)answer.Json("Result"));
            Assert.Equal(new[] { tag + "a", tag + "b" }, Names(answer));
            var first = answer.Json("Data").Single(p => (string)p["Name"] == tag + "a");
            Assert.Equal(9.5m, (decimal)first["现价"]);
            Assert.Equal(8m, (decimal)first["成本价"]);
            Assert.Equal(JTokenType.Null, answer.Json("Data").Single(p => (string)p["Name"] == tag + "b")["成本价"].Type);

            Assert.Equal(new[] { tag + "a" }, Names(Get("/Product/Query", "Query[Name]=" + tag + "a&Query[Category]=" + category)));
            Assert.Equal(new[] { tag + "b" }, Names(Get("/Product/Query", "Query[ProName]=" + (tag + "B").ToUpper() + "&Query[Category]=" + category)));
            Sql("UPDATE Product SET AddTime = '2001-02-03 18:00:00' WHERE Id = @p0", a);
            Assert.Equal(new[] { tag + "a" }, Names(Get("/Product/Query", "Query[productdate]=2001-02-03,2001-02-03&Query[Category]=" + category)));
        }

        [Fact]
        public void TheStockAlarmListsForSaleProductsAtOrBelowTheirLowerLimit()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            NewProduct(tag + "low", 1, useStock: 2, alertLess: 5);
            NewProduct(tag + "zero", 1, useStock: 0, alertLess: 5);
            NewProduct(tag + "enough", 1, useStock: 9, alertLess: 5);
            NewProduct(tag + "stopped", 5, useStock: 1, alertLess: 5);

            var names = Names(Get("/Product/QueryAlert", "alertType=in&Limit=100000")).Where(n => n.StartsWith(tag)).ToArray();
            Assert.Equal(new[] { tag + "low", tag + "zero" }, names);
            Assert.Equal(new[] { tag + "zero" }, Names(Get("/Product/QueryLowTKAlert", "Limit=100000")).Where(n => n.StartsWith(tag)).ToArray());
        }

        [Fact]
        public void TheStateOfSeveralProductsIsChangedAtOnce()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var a = NewProduct(tag + "a", 1);
            var b = NewProduct(tag + "b", 1);

            Assert.True((bool)Post("/Product/UpdateState", "ids=" + a + "," + b + "&state=5").Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Product WHERE Id IN (@p0, @p1) AND ProductStatus = 5", a, b)));
            Assert.Contains(tag + "a", Names(Get("/Product/QueryStop", "Limit=100000")));
        }

        [Fact]
        public void AnEditMovesTheBasePriceToTheProductsPriceApplicationsAndANegativeStockIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var id = NewProduct(tag, 1, basePrice: 10);
            var apply = Convert.ToInt64(Sql("INSERT INTO SpecialPriceApply (ProductId, BasePrice, InRecycleBin) VALUES (@p0, 10, 0); SELECT LAST_INSERT_ID();", id));
            var form = "Id=" + id + "&Name=" + tag + "x&ProductSn=" + tag + "&ProductStatus=1&UseCapacity=1&Volume=1&MarketPrice=20&CringePrice=5&BasePrice=12&UseStock=";

            var refused = Post("/Product/Modify", form + "-1");
            Assert.Equal("BooTip();", (string)refused.Json("Code"));
            Assert.Equal(tag, (string)Sql("SELECT Name FROM Product WHERE Id = @p0", id));

            Assert.True((bool)Post("/Product/Modify", form + "3").Json("Result"));
            Assert.Equal(tag + "x", (string)Sql("SELECT Name FROM Product WHERE Id = @p0", id));
            Assert.Equal(12m, Convert.ToDecimal(Sql("SELECT BasePrice FROM SpecialPriceApply WHERE Id = @p0", apply)));
        }

        [Fact]
        public void AProductInAPackageIsKeptAndAFreeOneIsDeleted()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var packed = NewProduct(tag + "p", 1);
            var free = NewProduct(tag + "f", 1);
            Sql("INSERT INTO ProductPackageLink (Product, InRecycleBin) VALUES (@p0, 0)", packed);

            Assert.Equal("DelTips();", (string)Post("/Product/Del", "id=" + packed).Json("Code"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Product WHERE Id = @p0", packed)));
            Assert.True((bool)Post("/Product/Del", "id=" + free).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Product WHERE Id = @p0", free)));
        }

        [Fact]
        public void ANewProductWhoseNumberTheMembersDepartmentHoldsIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var department = Convert.ToInt64(Sql("INSERT INTO Department (Type, IDPath, InRecycleBin) VALUES (0, @p0, 0); SELECT LAST_INSERT_ID();", tag));
            var id = NewProduct(tag, 1);
            Sql("UPDATE Product SET Department = @p0 WHERE Id = @p1", department, id);
            var role = Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, InRecycleBin) VALUES (@p0, '', 1, 0, 0); SELECT LAST_INSERT_ID()", tag));
            var user = Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, Depart, InRecycleBin) " +
                "VALUES (@p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p1, @p1, @p2, 0); SELECT LAST_INSERT_ID()", tag, role, department);
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", user, role);
            var signIn = _site.Installed.SignIn(tag, "pw");

            var answer = PostAs("Cookie: _MELVABEX_TK=" + signIn[1], "/Product/Create", "ProductSn=" + tag + "&Name=other&UseStock=1");
            Assert.Equal("编号已被使用", (string)answer.Json("Message"));
            Assert.Equal("Akey();", (string)answer.Json("Code"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Product WHERE ProductSn = @p0", tag)));
        }
    }
}
