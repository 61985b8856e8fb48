using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The real-estate pieces of the market (MarketController.RealEstate) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class MarketEstateTests : SignedInTest
    {
        public MarketEstateTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        private static string Tag()
        {
            return Guid.NewGuid().ToString("N");
        }

        private Answer PostJson(string path, object body, string session = null)
        {
            return new Answer(_site.Installed.Request("POST", path, "", JObject.FromObject(body).ToString(), new[] { session ?? _session, "Content-Type: application/json", "X-Requested-With: XMLHttpRequest" }, true));
        }

        private static JToken Item(Answer answer, long id)
        {
            return answer.Json("Data").FirstOrDefault(i => (long)i["Id"] == id);
        }

        [Fact]
        public void TheListsGiveTheRecordsOutsideTheRecycleBinWithTheirValues()
        {
            var tag = Tag();
            var rented = Insert("INSERT INTO Stb (Remarks, RentalPricing, SellPricing, InRecycleBin) VALUES (@p0, 1200.50, 880000, 0)", tag);
            var sold = Insert("INSERT INTO Stb (Remarks, RentalPricing, InRecycleBin) VALUES (@p0, 900, 0)", tag + "-b");
            var first = Insert("INSERT INTO HouseHold (ContractNum, InRecycleBin) VALUES (@p0, 0)", tag + "-1");
            var second = Insert("INSERT INTO HouseHold (ContractNum, InRecycleBin) VALUES (@p0, 0)", tag + "-2");
            var gone = Insert("INSERT INTO HouseHold (ContractNum, InRecycleBin) VALUES (@p0, 1)", tag + "-3");

            var stbs = Get("/Market/Stbs");
            Assert.Equal(true, (bool)stbs.Json("Result"));
            Assert.Equal(1200.50m, (decimal)Item(stbs, rented)["Val"]["RentalPricing"]);
            Assert.Equal(880000m, (decimal)Item(stbs, rented)["Val"]["SellPricing"]);
            Assert.Equal(tag + "-b", (string)Item(stbs, sold)["Val"]["Remarks"]);
            Assert.Equal(JTokenType.Null, Item(stbs, sold)["Val"]["SellPricing"].Type);

            var households = Get("/Market/HouseHolds");
            Assert.Equal(tag + "-1", (string)Item(households, first)["Val"]["ContractNum"]);
            Assert.Equal(tag + "-2", (string)Item(households, second)["Val"]["ContractNum"]);
            Assert.Null(Item(households, gone));
        }

        [Fact]
        public void ACertificateNamesItsProjectAndItsOwnersEntriesTheirPeriodAndRole()
        {
            var tag = Tag();
            var project = Insert("INSERT INTO Project (Name, InRecycleBin) VALUES (@p0, 0)", tag);
            var withProject = Insert("INSERT INTO Certificate (ParentId, InRecycleBin) VALUES (@p0, 0)", project);
            var without = Insert("INSERT INTO Certificate (ParentId, InRecycleBin) VALUES (0, 0)");
            var certificates = Get("/Market/Certificates");
            Assert.Equal(tag, (string)Item(certificates, withProject)["Val"]["ParentName"]);
            Assert.Equal("", (string)Item(certificates, without)["Val"]["ParentName"]);

            var mortgagee = Insert("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, InRecycleBin) VALUES (@p0, '', 1, 0, 0)", tag + "-m");
            var registrar = Insert("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, InRecycleBin) VALUES (@p0, '', 1, 0, 0)", tag + "-r");
            Sql("INSERT INTO CertOwner (Id, CertId, PeriodId, InRecycleBin) VALUES (@p0, @p2, 2687, 0), (@p1, @p2, 2688, 0)", mortgagee, registrar, withProject);
            var owners = Get("/Market/GetCertOwnerbyCertId", "certId=" + withProject);
            Assert.Equal(2, owners.Json("Data").Count());
            Assert.Equal(tag + "-m", (string)Item(owners, mortgagee)["RoleName"]);
            Assert.Equal("抵押权人基本情况", (string)Item(owners, mortgagee)["PeriodName"]);
            Assert.Equal("登记证明", (string)Item(owners, registrar)["PeriodName"]);

            Assert.Equal(400, Get("/Market/GetCertOwnerbyCertId", "certId=0").Status);
        }

        [Fact]
        public void ASubscriptionIsAddedReplacedAndDeleted()
        {
            var tag = Tag();
            var added = PostJson("/Market/UpdateSubscriptions", new { HouseholdName = tag, CustomerName = "c", Area = 89.5, Price = 12000, TotalAmount = 1074000, SubscriptionDate = "2026-03-01" });
            Assert.Equal(true, (bool)added.Json("Result"));
            var id = (long)added.Json("Data")["Id"];
            Assert.Equal(1074000m, Convert.ToDecimal(Sql("SELECT TotalAmount FROM Subscription WHERE Id = @p0", id)));
            Assert.Equal(new DateTime(2026, 3, 1), Convert.ToDateTime(Sql("SELECT SubscriptionDate FROM Subscription WHERE Id = @p0", id)));

            var replaced = PostJson("/Market/iUpdateSubscriptions", new { Id = id, HouseholdName = tag + "-b", Price = 11000 });
            Assert.Equal(id, (long)replaced.Json("Data")["Id"]);
            Assert.Equal(tag + "-b", Sql("SELECT HouseholdName FROM Subscription WHERE Id = @p0", id));
            Assert.Equal(0m, Convert.ToDecimal(Sql("SELECT TotalAmount FROM Subscription WHERE Id = @p0", id)));

            Assert.Equal(true, (bool)PostJson("/Market/DeleteSubscriptions", new { Id = id }).Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Subscription WHERE Id = @p0", id)));
            Assert.Equal(false, (bool)PostJson("/Market/iDeleteSubscriptions", new { Id = -1 }).Json("Result"));
        }

        [Fact]
        public void AContractTakesThePostedHouseholdCustomerAndPrices()
        {
            var tag = Tag();
            var customer = Insert("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0)", tag);
            var contract = Insert("INSERT INTO Contract (ContractName, State, CurrentStage, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag);
            var saved = PostJson("/Market/UpdateContract", new { ParentId = contract, SignDate = "2026-04-02", CustomerId = customer, CustomerName = tag, HouseholdName = tag + "-h", TotalAmount = 500000, Area = 100.25 });
            Assert.Equal(true, (bool)saved.Json("Result"));
            Assert.Equal(contract, (long)saved.Json("Data")["Id"]);
            Assert.Equal(customer, Convert.ToInt64(Sql("SELECT Customer FROM Contract WHERE Id = @p0", contract)));
            Assert.Equal(500000m, Convert.ToDecimal(Sql("SELECT Amount FROM Contract WHERE Id = @p0", contract)));
            Assert.Equal(100.25m, Convert.ToDecimal(Sql("SELECT Area FROM Contract WHERE Id = @p0", contract)));
            Assert.Equal(new DateTime(2026, 4, 2), Convert.ToDateTime(Sql("SELECT SignAContractDate FROM Contract WHERE Id = @p0", contract)));
            Assert.Equal(tag, Sql("SELECT ContractName FROM Contract WHERE Id = @p0", contract));

            Assert.Equal(true, (bool)PostJson("/Market/iDeleteContract", new { Id = contract }).Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Contract WHERE Id = @p0", contract)));
        }

        [Fact]
        public void DictionaryEntriesAreSearchedAndSavedOnlyWithTheRight()
        {
            var tag = Tag();
            var first = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 1, 1, 0, 0)", tag + "-a");
            var second = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 2, 1, 0, 0)", tag + "-b");
            Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 3, 1, 0, 1)", tag + "-gone");
            var found = Get("/Market/DictionaryDatas", "FilterType=1&Search=" + tag);
            Assert.Equal(new[] { first, second }, found.Json("Data").Select(d => (long)d["Val"]["Id"]).OrderBy(i => i).ToArray());

            var refused = PostJson("/Market/UpdateDictionaryData", new { Id = first, Data = tag + "-x", ParentId = 0 }, SignInPlainUser());
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal(tag + "-a", Sql("SELECT Data FROM DictionaryData WHERE Id = @p0", first));

            var saved = PostJson("/Market/UpdateDictionaryData", new { Id = first, Code = "C1", Data = tag + "-c", ParentId = 0, Sort = 5, Remarks = "r" });
            Assert.Equal(true, (bool)saved.Json("Result"));
            Assert.Equal(tag + "-c", Sql("SELECT Data FROM DictionaryData WHERE Id = @p0", first));
            Assert.Equal("r", Sql("SELECT Remarks FROM DictionaryData WHERE Id = @p0", first));

            Assert.Equal(false, (bool)PostJson("/Market/UpdateDictionaryData", new { Data = tag }).Json("Result"));
            Assert.Equal(true, (bool)PostJson("/Market/DeleteDictionaryData", new { Id = second }).Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM DictionaryData WHERE Id = @p0", second)));
        }

        // Lists whose rows have an adder (who has a department) answer their rows: the handlers read only the rows
        [Fact]
        public void ListsWhoseRowsHaveAnAdderAnswerTheirRows()
        {
            var tag = Tag();
            const string admin = "(SELECT Id FROM `User` WHERE UserName = 'admin')";
            var problem = Insert("INSERT INTO PhaseProblemRecords (HouseholdId, ProblemDesc, AddBy, InRecycleBin) VALUES (6, @p0, " + admin + ", 0)", tag);
            var data = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, AddBy, InRecycleBin) VALUES (0, @p0, 1, 1, 0, " + admin + ", 0)", tag);
            var use = Insert("INSERT INTO MaterialsUse (MaterialsId, Num, CustomerId, PostBy, AddBy, InRecycleBin) VALUES (0, 2, 1, 1, " + admin + ", 0)");
            Assert.Equal(problem, (long)Item(Get("/Market/PhaseProblemRecords"), problem)["Val"]["Id"]);
            Assert.Equal(data, (long)Get("/Market/DictionaryDatas", "FilterType=1&Search=" + tag).Json("Data").Single()["Val"]["Id"]);
            Assert.Contains(Post("/Market/MaterialsUseJson", "").Json("Data"), r => (long)r["Id"] == use);
        }

        [Fact]
        public void AHandOverProblemIsRecordedItsChangesLoggedAndItsTypeNamed()
        {
            var tag = Tag();
            var type = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 'P1', 1, 1, 0, 0)", tag + "-type");
            var added = PostJson("/Market/UpdatePhaseProblemRecords", new { HouseholdId = 5, PhaseTypeId = type, ProblemDesc = tag, SolveState = 0, PhaseDate = "2026-05-01" });
            var id = (long)added.Json("Data")["Id"];
            var other = Insert("INSERT INTO PhaseProblemRecords (HouseholdId, ProblemDesc, InRecycleBin) VALUES (6, @p0, 0)", tag + "-other");

            PostJson("/Market/UpdatePhaseProblemRecords", new { Id = id, HouseholdId = 5, PhaseTypeId = type, ProblemDesc = tag + "-fixed", SolveState = 1, PhaseDate = "2026-05-01" });
            Assert.Equal(tag + "-fixed", Sql("SELECT ProblemDesc FROM PhaseProblemRecords WHERE Id = @p0", id));
            var log = JObject.Parse((string)Sql("SELECT ClientInfo FROM Logs WHERE ActionDescription = 'PhaseProblemRecords' AND ClientInfo LIKE @p0", "%" + tag + "-fixed%"));
            Assert.Equal(new[] { "ProblemDesc", "SolveState" }, log.Properties().Select(p => p.Name).ToArray());
            Assert.Equal(tag, (string)log["ProblemDesc"][0]);

            var list = Get("/Market/PhaseProblemRecords");
            Assert.Equal(tag + "-type", (string)Item(list, id)["Val"]["PhaseTypeIdText"]);
            Assert.Equal("P1", (string)Item(list, id)["Val"]["PhaseTypeIdCode"]);
            Assert.Null(Item(list, other)["Val"]["PhaseTypeIdText"]);
        }

        // An edit builds the record from the posted JSON; the stored adder and add time, which no form posts, stay
        [Fact]
        public void EditingAHandOverProblemKeepsItsAdderAndAddTime()
        {
            var tag = Tag();
            var type = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 'P2', 1, 1, 0, 0)", tag + "-type");
            var problem = Insert("INSERT INTO PhaseProblemRecords (HouseholdId, PhaseTypeId, ProblemDesc, AddBy, AddTime, InRecycleBin) VALUES (6, @p0, @p1, (SELECT Id FROM `User` WHERE UserName = 'admin'), '2026-03-04 16:57:42', 0)", type, tag);
            Assert.Equal(true, (bool)PostJson("/Market/UpdatePhaseProblemRecords", new { Id = problem, HouseholdId = 6, PhaseTypeId = type, ProblemDesc = tag + "-edited" }).Json("Result"));
            Assert.Equal(tag + "-edited|admin|2026-03-04 16:57:42", Sql("SELECT CONCAT(p.ProblemDesc, '|', u.UserName, '|', p.AddTime) FROM PhaseProblemRecords p JOIN `User` u ON u.Id = p.AddBy WHERE p.Id = @p0", problem));
        }

        private long Coupon(string tag, long publisher)
        {
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-campaign");
            var activity = Insert("INSERT INTO MarketActivity (ActivityTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-activity");
            var print = Insert("INSERT INTO MaterialsOrPrint (Name, Company, InRecycleBin) VALUES (@p0, '箱', 0)", tag + "-print");
            var coupon = Insert("INSERT INTO MaterialsCoupon (CouponName, CouponNumber, MaterialsType, Status, Publisher, Campaign, MarketActivity, MaterialsOrPrint, ValidityPathType, Validity, TotalAmount, NumberRule, InRecycleBin) " +
                "VALUES (@p0, 'N1', 2, 1, @p1, @p2, @p3, @p4, 1, '2026-06-30', 50, 1, 0)", tag, publisher, campaign, activity, print);
            foreach (var line in new[] { "2, 3, NULL", "1, NULL, 2", "3, NULL, NULL" })
            {
                var id = Insert("INSERT INTO MaterialCombination (CombinationType, MaterialsLnumber, GiftTimes, MaterialsOrPrint, InRecycleBin) VALUES (" + line + ", @p0, 0)", print);
                Sql("INSERT INTO MaterialCombinationMaterialsCoupon (MaterialsCouponId, MaterialCombinationId) VALUES (@p0, @p1)", coupon, id);
            }
            Sql("INSERT INTO CouponDefinitionDetail (CBDID, DetailNumber, InRecycleBin) VALUES (@p0, 'A-1', 0), (@p0, 'A-2', 0)", coupon);
            return coupon;
        }

        [Fact]
        public void ACouponsPagesShowItsKindLinksCombinationLinesAndImportedNumbers()
        {
            var tag = Tag();
            var coupon = Coupon(tag, 1);
            var look = Get("/Market/MaterialsCouponLook", "id=" + coupon).Body;
            Assert.Contains("class=\"type\">特业代金券_消费量达额_发代金券<", look);
            Assert.Contains("class=\"status\">开启<", look);
            Assert.Contains("class=\"campaign\">" + tag + "-campaign<", look);
            Assert.Contains("class=\"matnumber\">3箱 <", look);
            Assert.Contains("class=\"times\">只赠送2次<", look);
            Assert.Contains("class=\"items\">" + tag + "-print <", look);
            Assert.Contains("class=\"validity\">2026-06-30<", look);
            Assert.Contains("class=\"numbers\">A-1,A-2<", look);

            var edit = Get("/Market/EditMaterialsCoupon", "id=" + coupon).Body;
            var print = Convert.ToInt64(Sql("SELECT MaterialsOrPrint FROM MaterialsCoupon WHERE Id = @p0", coupon));
            Assert.Contains("class=\"key\">" + print + "<", edit);
            Assert.Contains("class=\"activity\">" + tag + "-activity<", edit);
            Assert.Equal("/Market/MaterialsCoupons", Get("/Market/EditMaterialsCoupon").Location);
        }

        // The coupon list pages the coupons outside the recycle bin whose name holds the query
        [Fact]
        public void TheCouponListPagesTheLiveCouponsByName()
        {
            var tag = Tag();
            Sql("INSERT INTO MaterialsCoupon (CouponName, Publisher, Status, InRecycleBin) VALUES (@p0, 1, 1, 0), (@p1, 1, 0, 0), (@p2, 1, 1, 1), ('other', 1, 1, 0)", tag + "-a", tag + "-b", tag + "-c");
            var list = Post("/Market/QueryCoupons", "query=" + tag + "&page=1&rows=20");
            Assert.Equal(true, (bool)list.Json("Result"));
            Assert.Contains(tag + "-a", list.Body);
            Assert.Contains(tag + "-b", list.Body);
            Assert.DoesNotContain(tag + "-c", list.Body);
            Assert.DoesNotContain("\"other\"", list.Body);
        }

        [Fact]
        public void ACouponIsDeletedOnlyWithTheRightAndNamedIds()
        {
            var tag = Tag();
            var coupon = Coupon(tag, 1);
            var plain = SignInPlainUser();
            var refused = PostAs(plain, "/Market/DeleteMaterialsCoupon", "ids=" + coupon);
            Assert.Equal(false, (bool)refused.Json("IsSuccess"));
            Assert.Equal("非常抱歉，您没有操作权限", (string)refused.Json("Msg"));
            Assert.Equal(false, (bool)PostAs(plain, "/Market/EditMaterialsCoupon", "id=" + coupon).Json("IsSuccess"));
            Assert.Equal(false, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MaterialsCoupon WHERE Id = @p0", coupon)));

            Assert.Equal("参数错误", (string)Post("/Market/DeleteMaterialsCoupon", "ids=").Json("Msg"));
            Assert.Equal("参数错误", (string)Post("/Market/OnOrOff", "val=0&id=" + coupon).Json("Msg"));
            Assert.Equal(true, (bool)Post("/Market/DeleteMaterialsCoupon", "ids=" + coupon).Json("IsSuccess"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM MaterialsCoupon WHERE Id = @p0", coupon)));
        }

        [Fact]
        public void TheCustomerAndOpportunityPagesNameTheirCodesOwnersAndCounts()
        {
            var tag = Tag();
            SignInPlainUser();
            var member = PlainUserId;
            var name = (string)Sql("SELECT FullName FROM `User` WHERE Id = @p0", member);
            Insert("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, @p1, 1, 1, 0, 0)", tag + "-source", tag + "-src");
            Insert("INSERT INTO DictionaryData (DictionaryId, Data, Code, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, '成功', @p0, 1, 1, 0, 0)", tag + "-ok");
            var grade = Insert("INSERT INTO MemberGrade (Name, StatusId, Sort, InRecycleBin) VALUES (@p0, 0, 0, 0)", tag + "-grade");
            var customer = Insert("INSERT INTO Customer (Name, ContactTel, Acceptor, AcceptTime, CustomerSource, Owner, CustomerOwner, MemberGrade, Birthday, InRecycleBin) " +
                "VALUES (@p0, '0571-1', @p1, '2026-02-03 04:05', @p2, @p1, @p1, @p3, '1990-07-08', 0)", tag, member, tag + "-src", grade);
            var page = Get("/Market/CustomerMarket", "id=" + customer).Body;
            Assert.Contains("class=\"customerSource\">" + tag + "-source<", page);
            Assert.Contains("class=\"customerOwner\">" + name + "<", page);
            Assert.Contains("class=\"customerDate\">2026-02-03 04:05<", page);
            Assert.Contains("class=\"customerGrade\">" + tag + "-grade<", page);
            Assert.Contains("class=\"customerBirthday\">1990-07-08<", page);
            var unowned = Insert("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0)", tag + "-unowned");
            Assert.Contains("class=\"customerName\">" + tag + "-unowned<", Get("/Market/CustomerMarket", "id=" + unowned).Body);

            Insert("INSERT INTO Contract (ContractName, Customer, State, CurrentStage, InRecycleBin) VALUES (@p0, @p1, 0, 0, 0), (@p0, @p1, 0, 0, 0)", tag, customer);
            var opportunity = Insert("INSERT INTO SalesOpportunities (Title, Customer, State, Status, SaleOwner, AddBy, InRecycleBin) VALUES (@p0, @p1, 0, @p2, @p3, @p3, 0)", tag + "-opp", customer, tag + "-ok", member);
            var manage = Get("/Market/SalesOpportunityManage", "id=" + opportunity).Body;
            Assert.Contains("class=\"SaleOppName\">" + tag + "-opp<", manage);
            Assert.Contains("class=\"SaleOppStatus\">Success<", manage);
            Assert.Contains("class=\"SaleOppOwner\">" + name + "<", manage);
            Assert.Contains("class=\"AsOwner\">2<", manage);
            Assert.Contains("class=\"AsAcceptor\">1<", manage);

            Assert.Contains("系统错误", Get("/Market/CustomerMarket", "id=-1").Body);
        }

        [Fact]
        public void TheActivityAndReceiptPagesNameTheActivityAndItsCampaign()
        {
            var tag = Tag();
            var campaign = Insert("INSERT INTO MarketingCampaign (CampaignTheme, InRecycleBin) VALUES (@p0, 0)", tag + "-campaign");
            var activity = Insert("INSERT INTO MarketActivity (ActivityTheme, Title, Name, MarketingCampaignId, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, 0)", tag + "-theme", tag + "-title", tag + "-name", campaign);
            var page = Get("/Market/ActivityCustomers", "id=" + activity).Body;
            Assert.Contains("class=\"ActivityName\">" + tag + "-name<", page);
            Assert.Contains("class=\"Theme\">" + tag + "-theme<", page);
            Assert.Contains("class=\"CampaignName\">" + tag + "-campaign<", page);

            var customer = Insert("INSERT INTO Customer (Name, Owner, Acceptor, InRecycleBin) VALUES (@p0, 1, 7, 0)", tag);
            var appointment = Insert("INSERT INTO AppointmentCustomer (Customer, MarketActivity, InRecycleBin) VALUES (@p0, @p1, 0)", customer, activity);
            var receipt = Get("/Market/RegisterReceipt", "id=" + appointment).Body;
            Assert.Contains("class=\"CustomerName\">" + tag + "<", receipt);
            Assert.Contains("class=\"CampaignName\">" + tag + "-campaign<", receipt);
            Assert.Contains("class=\"ActivityName\">" + tag + "-theme<", receipt);
            Assert.Contains("class=\"Acceptor\">7<", receipt);
        }

        [Fact]
        public void TheQueryFormShowsItsSavedDefaultsAndTheExportListWithNames()
        {
            var tag = Tag();
            SignInPlainUser();
            var member = PlainUserId;
            var name = (string)Sql("SELECT FullName FROM `User` WHERE Id = @p0", member);
            var customer = Insert("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0)", tag + "-company");
            var contact = Insert("INSERT INTO Contacts (Name, Customer, InRecycleBin) VALUES (@p0, @p1, 0)", tag, customer);
            var rank = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 1, 1, 0, 0)", tag + "-rank");
            var area = Insert("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (0, @p0, 1, 1, 0, 0)", tag + "-area");
            Sql("INSERT INTO OutExportInfo (ExportType, Associate, TargetCompany, CustomerRankId, TargetAreaId, InRecycleBin) VALUES (1, @p0, @p1, @p2, @p3, 0), (1, 0, 0, @p2, 0, 0)", member, contact, rank, area);
            Sql("INSERT INTO QueryFormSubmitDefault (FormId, WhereSql, SelectIndex, PageNumber, InRecycleBin) VALUES ('TransacEnty', @p0, 2, 3, 0)", tag + "-where");

            var page = Get("/Market/QueryForm").Body;
            Assert.Contains("class=\"defwheresql\">" + tag + "-where<", page);
            Assert.Contains("<td>" + name + "</td><td>" + tag + "-company</td><td>" + tag + "-rank</td><td>" + tag + "-area</td>", page);
            Assert.Contains("<td></td><td></td><td>" + tag + "-rank</td><td></td>", page);

            Assert.Contains("系统错误", Get("/Market/QueryForm", "id=1").Body);
            Assert.Contains("InRecycleBin", Get("/Market/MarketGiftCTUD").Body);
        }
    }
}
