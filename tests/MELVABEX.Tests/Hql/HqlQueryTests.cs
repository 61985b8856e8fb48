using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.LinqToHqlProvider.Provider;
using Xunit;

namespace MELVABEX.Tests
{
    /// <summary>
    /// LINQ through QueryHqlContext, translated to HQL and run on MariaDB.
    /// </summary>
    public class HqlQueryTests : IClassFixture<HqlFixture>
    {
        private readonly HqlFixture _f;

        public HqlQueryTests(HqlFixture f)
        {
            _f = f;
        }

        /// <summary> The web part's form: entity and alias given, the lambda parameter is renamed to the alias. </summary>
        private static IQueryable<HqlEmp> Repo(QueryHqlContext ctx, string input = "")
        {
            return ctx.CreateQuery<HqlEmp>("HqlEmp", "HqlEmp", input);
        }

        private static string Names(IEnumerable<HqlEmp> emps)
        {
            return string.Join(",", emps.Select(e => e.Name).OrderBy(n => n));
        }

        [Fact]
        public void Where_NavigationProperty_And_Like()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal("Alice,Carol", Names(Repo(ctx).Where(x => x.Dept.Name == "Sales")));
                Assert.Equal("Carol,Dave", Names(Repo(ctx).Where(x => x.Name.Contains("ar") || x.Name.StartsWith("Da"))));
                Assert.Equal("Alice", Names(ctx.CreateQuery<HqlEmp>().Where(e => e.Dept.Name == "Sales" && e.Name.EndsWith("ce"))));
            }
        }

        [Fact]
        public void NegatedBoolMember_AloneAndInsideACondition()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal("Carol", Names(Repo(ctx).Where(x => x.Retired)));
                Assert.Equal("Alan,Alice,Bob,Dave", Names(Repo(ctx).Where(x => !x.Retired)));
                Assert.Equal("Alice", Names(Repo(ctx).Where(x => x.Dept.Name == "Sales" && !x.Retired)));
            }
        }

        [Fact]
        public void In_NotIn_ListAndSubquery()
        {
            var ids = new List<int> { _f.Alice.Id, _f.Bob.Id };
            var ages = new[] { 35, 45 };
            using (var ctx = _f.Context())
            {
                Assert.Equal("Alice,Bob", Names(Repo(ctx).Where(x => x.Id.In(ids))));
                Assert.Equal("Alice,Bob", Names(Repo(ctx).Where(x => ids.IndexOf(x.Id) != -1)));
                Assert.Equal("Alan,Alice", Names(Repo(ctx).Where(x => x.Age.NotIn(ages))));
                var sales = ctx.CreateQuery<HqlDept>().Where(d => d.Name == "Sales").Select(d => d.Id);
                Assert.Equal("Carol", Names(Repo(ctx).Where(x => x.Age > 30 && x.Dept.Id.In(sales))));
            }
        }

        [Fact]
        public void Aggregates()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(5, Repo(ctx).Count());
                Assert.Equal(3, Repo(ctx).Count(x => x.Age > 30));
                Assert.Equal(168, Repo(ctx).Sum(x => x.Age));
                Assert.Equal(33.6, QueryableExtension.Average(Repo(ctx), x => x.Age), 6);
                Assert.Equal(45, Repo(ctx).Max(x => x.Age));
                Assert.Equal(7000m, Repo(ctx).Max(x => x.Salary));
                Assert.Null(Repo(ctx).Where(x => x.Age > 100).Max(x => x.Salary));
            }
        }

        [Fact]
        public void Select_NewAnonymous_ConvertsColumns()
        {
            using (var ctx = _f.Context())
            {
                var row = Repo(ctx).Where(x => x.Age > 40)
                    .Select(x => new { x.Name, x.Age, Dept = x.Dept == null ? null : x.Dept.Name, x.Salary }).ToList().Single();
                Assert.Equal(new { Name = "Carol", Age = 45, Dept = "Sales", Salary = (decimal?)7000m }, row);
            }
        }

        [Fact]
        public void Paging_SkipTake_And_ToPagers()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(new[] { "Alice", "Bob" }, Repo(ctx).OrderBy(x => x.Name).Skip(1).Take(2).ToList().Select(e => e.Name));
                var page = Repo(ctx).Where(x => x.Age >= 28).OrderBy(x => x.Name).ToPagers(2, 2);
                Assert.Equal(new[] { "Carol", "Dave" }, page.Select(e => e.Name));
                Assert.Equal(4, page.RecordTotal);
                Assert.Equal(2, page.PageCount);
            }
        }

        [Fact]
        public void OrderBy_PropertyName()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(new[] { "Dave", "Carol", "Bob", "Alice", "Alan" }, Repo(ctx).OrderByDescending("Name").ToList().Select(e => e.Name));
                Assert.Equal("Alice", Repo(ctx).OrderBy("Age").ToList().First().Name);
            }
        }

        [Fact]
        public void DynamicQueryJson_Filters()
        {
            const string json = "[{\"Name\":\"Age\",\"Operator\":\"GreaterOrEq\",\"Value\":35},"
                + "{\"Name\":\"Dept.Name\",\"Operator\":\"Like\",\"Value\":\"ale\"},"
                + "{\"Name\":\"Age\",\"Operator\":\"In\",\"Value\":\"25,28\",\"Binary\":\"Or\"}]";
            using (var ctx = _f.Context())
            {
                Assert.Equal("Alan,Alice,Carol", Names(Repo(ctx, json)));
                Assert.Equal("Alan", Names(Repo(ctx, "[{\"Name\":\"Dept.Name\",\"Value\":\"Dev\"}]").Where(x => x.Age < 30)));
            }
        }

        [Fact]
        public void BulkDelete_FromTranslatedQuery()
        {
            using (var s = _f.Factory.OpenSession())
            using (var ctx = new QueryHqlContext(s))
            {
                s.Save(HqlFixture.Emp("Tmp1", 99, null, null, null));
                s.Save(HqlFixture.Emp("Tmp2", 99, null, null, null));
                s.Flush();
                var q = Repo(ctx).Where(x => x.Age == 99 && x.Name.StartsWith("Tmp"));
                var provider = (HqlProvider)q.Provider;
                var delete = s.CreateQuery("DELETE " + provider.GetQueryText(q.Expression));
                foreach (var p in provider.Parms)
                {
                    delete.SetParameter(p.Key, p.Value);
                }
                Assert.Equal(2, delete.ExecuteUpdate());
                Assert.Equal(5, Repo(ctx).Count());
            }
        }

        [Fact]
        public void SingleResult_WithPredicate_Filters()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(45, Repo(ctx).FirstOrDefault(x => x.Name == "Carol").Age);
                Assert.Equal("Bob", Repo(ctx).OrderBy(x => x.Name).First(x => x.Age == 35).Name);
                Assert.Equal("Dave", Repo(ctx).Single(x => x.Name == "Dave").Name);
                Assert.Null(Repo(ctx).FirstOrDefault(x => x.Name == "Nobody"));
            }
        }

        [Fact]
        public void SameQuery_RunTwice()
        {
            using (var ctx = _f.Context())
            {
                var q = Repo(ctx).Where(x => x.Age > 30);
                Assert.Equal(3, q.Count());
                Assert.Equal("Bob,Carol,Dave", Names(q));
                Assert.Equal("Bob,Carol,Dave", Names(q));
            }
        }

        [Fact]
        public void GroupBy_InMemory()
        {
            using (var ctx = _f.Context())
            {
                var groups = Repo(ctx).GroupBy(x => x.Age).ToList();
                Assert.Equal(4, groups.Count);
                Assert.Equal("Bob,Dave", Names(groups.Single(g => g.Key == 35)));
            }
        }

        [Fact]
        public void StaticMember_OnRightHandSide()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal("Alice,Carol,Dave", Names(Repo(ctx).Where(x => x.Birthday < DateTime.Now)));
                Assert.Equal(5, Repo(ctx).Where(x => x.Created < DateTime.Now).ToList().Count);
            }
        }

        [Fact]
        public void Select_Distinct()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(new[] { 25, 28, 35, 45 }, Repo(ctx).Select(x => x.Age).Distinct().ToList().OrderBy(a => a));
            }
        }

        [Fact]
        public void FirstOrDefault_OfAProjection_NoRow_GivesDefault()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal(default(DateTime), Repo(ctx).Where(x => x.Name == "Nobody").Select(x => x.Created).FirstOrDefault());
                Assert.Null(Repo(ctx).Where(x => x.Name == "Nobody").Select(x => x.Salary).FirstOrDefault());
                Assert.Equal(0, Repo(ctx).Where(x => x.Name == "Nobody" && x.Dept != null).Select(x => x.Dept.Id).FirstOrDefault());
            }
        }

        private static T Of<T>(HqlEmp e, Func<HqlEmp, T> f)
        {
            return f(e);
        }

        [Fact]
        public void CapturedValues_AndCallsOnThem_AreEvaluated()
        {
            int all = 0, age = 35;
            string text = "45";
            using (var ctx = _f.Context())
            {
                Assert.Equal("Alan,Alice,Bob,Dave", Names(Repo(ctx).Where(x => x.Retired == false && (all == 0 || x.Id == all || x.Age == all))));
                Assert.Equal("Bob,Dave", Names(Repo(ctx).Where(x => x.Retired == false && (age == 0 || x.Id == age || x.Age == age))));
                Assert.Equal(5, Repo(ctx).Where(x => all == 0 || x.Age == all).Count());
                Assert.Equal("Carol", Names(Repo(ctx).Where(x => x.Age == int.Parse(text))));
                Assert.Equal("Alice", Names(Repo(ctx).Where(x => x.Age == Of(_f.Alice, e => e.Age) && x.Id > 0)));
            }
        }

        [Fact]
        public void CapturedValues_UnderTheAliasGroup_AndACallThatFailsOnThem()
        {
            long id = _f.Bob.Id;
            string managers = _f.Alice.Id + "]x", none = "";
            using (var ctx = _f.Context())
            {
                // The web part gives the entity name as alias: "Group" is also HQL's GROUP BY.
                Assert.Equal("Bob,Dave", Names(ctx.CreateQuery<HqlEmp>("HqlEmp", "Group").Where(x => x.Retired == false && (id == 0 || x.Id == id || x.Age == 35))));
                Assert.Equal("Alice", Names(ctx.CreateQuery<HqlEmp>("HqlEmp", "Group").Where(x => x.Id == long.Parse(managers.Split(']')[0]))));
                Assert.Throws<FormatException>(() => Repo(ctx).Where(x => x.Id == long.Parse(none.Split(']')[0])).ToList());
            }
        }

        [Fact]
        public void SubqueryAny_AndNullComparedFirstOrDefault_AreExists()
        {
            using (var ctx = _f.Context())
            {
                Assert.Equal("Bob,Dave", Names(Repo(ctx).Where(x => x.Age > 30 && ctx.CreateQuery<HqlDept>().Any(d => d.Id == x.Dept.Id && d.Name == "Dev"))));
                Assert.Equal("Alice", Names(Repo(ctx).Where(x => x.Name != "Carol" && !ctx.CreateQuery<HqlDept>().Any(d => d.Id == x.Dept.Id && d.Name == "Dev"))));
                Assert.Equal("Alan,Bob,Dave", Names(Repo(ctx).Where(x => ctx.CreateQuery<HqlDept>().SingleOrDefault(d => d.Id == x.Dept.Id && d.Name == "Sales") == null)));
            }
        }

        [Fact]
        public void StringIsNullOrEmpty()
        {
            using (var s = _f.Factory.OpenSession())
            using (var tx = s.BeginTransaction())
            using (var ctx = new QueryHqlContext(s))
            {
                foreach (var name in new[] { null, "", "Tmp" })
                {
                    s.Save(HqlFixture.Emp(name, 77, null, null, null));
                }
                s.Flush();
                Assert.Equal(2, Repo(ctx).Where(x => x.Age == 77 && string.IsNullOrEmpty(x.Name)).Count());
                Assert.Equal("Tmp", Names(Repo(ctx).Where(x => x.Age == 77 && string.IsNullOrEmpty(x.Name) == false)));
                Assert.Equal("Tmp", Names(Repo(ctx).Where(x => !string.IsNullOrEmpty(x.Name) && x.Age == 77)));
            }
        }
    }
}
