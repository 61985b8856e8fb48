using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using Brivenex.QDF.IDAL;
using MELVABEX.Tests.DataEntities;
using NHibernate;
using Spring.Context;
using Spring.Context.Support;
using Spring.Data.Common;
using Spring.Data.NHibernate;
using Spring.Data.NHibernate.Support;
using Spring.Objects.Factory.Config;
using Xunit;

namespace MELVABEX.Tests.DataEntities
{
    public abstract class DataEntity
    {
        public virtual long Id { get; set; }
        public virtual DateTime? AddTime { get; set; }
    }

    public class DataCustomer : DataEntity
    {
        public virtual string Name { get; set; }
        public virtual int Age { get; set; }
    }

    public class DataOrder : DataEntity
    {
        public virtual DataCustomer Customer { get; set; }
        public virtual decimal Amount { get; set; }
    }
}

namespace MELVABEX.Tests
{
    public class DataQueryFactory
    {
        public DataQueryFactory(IRepository nRepository)
        {
            NRepository = nRepository;
        }

        public IRepository NRepository { get; private set; }
        public ITranRepository Repository { get; set; }
    }

    /// <summary>Stored connection strings carry an "ENC:" prefix that this removes, as the web's
    /// post-processor decrypts them.</summary>
    public class DataConnectionPostProcessor : IObjectPostProcessor
    {
        public object PostProcessBeforeInitialization(object instance, string name)
        {
            var factory = instance as DbProviderFactoryObject;
            if (factory != null)
            {
                factory.ConnectionString = factory.ConnectionString.Substring(4);
            }
            return instance;
        }

        public object PostProcessAfterInitialization(object instance, string objectName)
        {
            return instance;
        }
    }

    public class DataContextFixture
    {
        public DataContextFixture()
        {
            var connection = Environment.GetEnvironmentVariable("MELVABEX_TEST_DB")
                ?? "Server=127.0.0.1;Database=melvabex_test;Uid=melvabex;Pwd=melvabex;CharSet=utf8mb4;SslMode=None";
            var path = Path.GetTempFileName();
            File.WriteAllText(path, @"<objects xmlns='http://www.springframework.net'>
  <object id='DbProviderFactory' type='Spring.Data.Common.DbProviderFactoryObject, Spring'>
    <property name='Provider' value='MySql.Data.MySqlClient.MySqlClientFactory, MySql.Data'/>
    <property name='ConnectionString' value='ENC:" + SecurityElement.Escape(connection) + @"'/>
  </object>
  <object id='PostProcessor' type='MELVABEX.Tests.DataConnectionPostProcessor, MELVABEX.Tests'/>
  <object id='SessionFactory' type='Spring.Data.NHibernate.LocalSessionFactoryObject, Spring'>
    <property name='DbProvider' ref='DbProviderFactory'/>
    <property name='HibernateProperties'>
      <dictionary>
        <entry key='dialect' value='Spring.Data.NHibernate.MariaDbDialect, Spring'/>
        <entry key='connection.driver_class' value='NHibernate.Driver.MySqlDataDriver'/>
      </dictionary>
    </property>
    <property name='MappingAssemblies'><list><value>MELVABEX.Tests</value></list></property>
    <property name='EntityNamespace' value='MELVABEX.Tests.DataEntities'/>
  </object>
  <alias name='SessionFactory' alias='NHSessionFactory'/>
  <object id='DbImport' type='Brivenex.QDF.IDAL.DbImport, Brivenex.QDF.IDAL'/>
  <object id='Repository' type='Brivenex.QDF.IDAL.Repository, Brivenex.QDF.IDAL'>
    <property name='SessionFactory' ref='SessionFactory'/>
    <property name='Import' ref='DbImport'/>
  </object>
  <object id='TranRepository' type='Brivenex.QDF.IDAL.TranRepository, Brivenex.QDF.IDAL' singleton='false'>
    <property name='Repository' ref='Repository'/>
    <property name='SessionFactory' ref='SessionFactory'/>
  </object>
  <object id='MELVABEXQueryFactory' type='MELVABEX.Tests.DataQueryFactory, MELVABEX.Tests' singleton='false'>
    <constructor-arg name='nRepository' ref='Repository'/>
    <property name='Repository' ref='TranRepository'/>
  </object>
</objects>");
            // The temp directory is not a file and is passed over.
            App = new XmlApplicationContext(path, Path.GetTempPath());
            File.Delete(path);
            Factory = (LocalSessionFactoryObject)App.GetObject("&SessionFactory");
            Factory.UpdateDatabaseSchema();
        }

        public IApplicationContext App { get; private set; }
        public LocalSessionFactoryObject Factory { get; private set; }
    }

    public class RepositoryTests : IClassFixture<DataContextFixture>
    {
        private readonly IApplicationContext _app;
        private readonly LocalSessionFactoryObject _factory;
        private readonly IRepository _repository;

        public RepositoryTests(DataContextFixture fixture)
        {
            _app = fixture.App;
            _factory = fixture.Factory;
            _repository = (IRepository)_app.GetObject("Repository");
        }

        private SessionScope OpenScope()
        {
            var scope = new SessionScope((ISessionFactory)_app.GetObject("SessionFactory"), true);
            _repository.Execute("DELETE FROM DataOrder", "DELETE FROM DataCustomer");
            return scope;
        }

        private List<string> Rows(string sql, string name = "")
        {
            var table = _repository.Find(new Dictionary<string, object> { { "Name", name } }, sql).Tables[0];
            return table.Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)).ToList();
        }

        [Fact]
        public void ContextGivesSessionFactoryRepositoriesAndANewQueryFactoryPerCall()
        {
            var sessionFactory = _app.GetObject("SessionFactory");
            Assert.IsAssignableFrom<ISessionFactory>(sessionFactory);
            Assert.Same(sessionFactory, _app.GetObject("NHSessionFactory"));
            Assert.Same(_factory, _app.GetObject("&NHSessionFactory"));

            var first = (DataQueryFactory)_app.GetObject("MELVABEXQueryFactory");
            var second = (DataQueryFactory)_app.GetObject("MELVABEXQueryFactory");
            Assert.NotSame(first, second);
            Assert.NotSame(first.Repository, second.Repository);
            Assert.Same(_repository, first.NRepository);
            Assert.Same(_repository, ((TranRepository)first.Repository).Repository);
            Assert.True(_app.ContainsObject("TranRepository"));
            Assert.False(_app.ContainsObject("Missing"));
            Assert.Throws<KeyNotFoundException>(() => _app.GetObject("Missing"));
        }

        [Fact]
        public void UpdateDatabaseSchemaCreatesTheMappedTables()
        {
            using (var connection = _factory.DbProvider.CreateConnection())
            {
                connection.Open();
                foreach (var sql in new[] { "DROP TABLE IF EXISTS DataOrder", "DROP TABLE IF EXISTS DataCustomer" })
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }

            _factory.UpdateDatabaseSchema();

            using (OpenScope())
            {
                var columns = Rows("SELECT TABLE_NAME, COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME IN ('DataCustomer', 'DataOrder') ORDER BY 1, 2");
                Assert.Equal(new[] { "DataCustomer:AddTime", "DataCustomer:Age", "DataCustomer:Id", "DataCustomer:Name", "DataOrder:AddTime", "DataOrder:Amount", "DataOrder:Customer", "DataOrder:Id" }, columns);
            }
        }

        [Fact]
        public void SaveUpdateQueryAndDeleteThroughTheRepository()
        {
            using (OpenScope())
            {
                var ann = new DataCustomer { Name = "Ann", Age = 30 };
                var id = _repository.Save(ann);
                Assert.True(ann.Id > 0);
                Assert.Equal(ann.Id, id);
                _repository.Save(new DataCustomer { Name = "Bob", Age = 20 });
                _repository.Save(new DataCustomer { Name = "Cid", Age = 40 });
                ann.Age = 31;
                _repository.Update(ann);
                var order = new DataOrder { Customer = ann, Amount = 5m };
                _repository.Save(order);

                Assert.Equal(new[] { "31" }, Rows("SELECT Age FROM DataCustomer WHERE Name = @Name", "Ann"));
                Assert.Equal(new[] { "Ann:5.00000" }, Rows("SELECT c.Name, o.Amount FROM DataOrder o JOIN DataCustomer c ON c.Id = o.Customer"));
                Assert.Same(ann, _repository.FindById(typeof(DataCustomer), ann.Id));
                var page = _repository.Find<DataCustomer>("FROM DataCustomer c WHERE c.Age > :age ORDER BY c.Name", new Dictionary<string, object> { { "age", 10 } }, 2, 2);
                Assert.Equal(new[] { "Cid" }, page.Select(c => c.Name));
                Assert.Equal(new[] { "Bob" }, _repository.Queryable<DataCustomer>().Where(c => c.Age < 30).ToList().Select(c => c.Name));

                _repository.Delete(order);
                _repository.Delete(_repository.Queryable<DataCustomer>().Where(c => c.Age > 30));
                Assert.Equal(new[] { "Bob" }, Rows("SELECT Name FROM DataCustomer UNION ALL SELECT Id FROM DataOrder"));
            }
        }

        [Theory]
        [InlineData(Executor.AdoNet)]
        [InlineData(Executor.Orm)]
        public void BulkUpdateChangesOnlyTheSelectedRows(Executor executor)
        {
            using (OpenScope())
            {
                _repository.Insert<DataCustomer>(x => new DataCustomer { Name = "Ann", Age = 30 });
                _repository.Insert<DataCustomer>(new Dictionary<string, object> { { "Name", "Bob" }, { "Age", 20 } });

                _repository.Update<DataCustomer>(x => new DataCustomer { Age = 41, AddTime = new DateTime(2020, 1, 2) }, c => c.Name == "Ann", "", executor);

                Assert.Equal(new[] { "Ann:41:2020-01-02", "Bob:20:" }, Rows("SELECT Name, Age, DATE_FORMAT(AddTime, '%Y-%m-%d') FROM DataCustomer ORDER BY Name"));
            }
        }

        [Fact]
        public void RawSqlAndImportRunWithNamedParameters()
        {
            using (OpenScope())
            {
                _repository.Execute(new Dictionary<string, object> { { "Name", "Eve" }, { "Age", 50 } }, "INSERT INTO DataCustomer (Name, Age) VALUES (@Name, @Age)");
                var table = new DataTable("DataCustomer");
                table.Columns.Add("Name");
                table.Columns.Add("Age", typeof(int));
                table.Rows.Add("Fay", 60);
                _repository.ImportTo(table);

                var data = _repository.Find(new Dictionary<string, object> { { "@Age", 55 } }, false, "SELECT Name FROM DataCustomer WHERE Age < @Age; SELECT COUNT(*) FROM DataCustomer");
                Assert.Equal("Eve", data.Tables[0].Rows.Cast<DataRow>().Single()[0]);
                Assert.Equal(2L, Convert.ToInt64(data.Tables[1].Rows[0][0]));
            }
        }

        [Fact]
        public void SubmitChangeCommitsTheQueuedWritesOrRollsThemAllBack()
        {
            using (OpenScope())
            {
                var tran = (ITranRepository)_app.GetObject("TranRepository");
                tran.Save(new DataCustomer { Name = "Kept", Age = 1 });
                tran.Execute("UPDATE DataCustomer SET Age = 2");
                Assert.Empty(Rows("SELECT Age FROM DataCustomer"));
                tran.SubmitChange();
                Assert.Equal(new[] { "2" }, Rows("SELECT Age FROM DataCustomer"));

                tran.Save(new DataCustomer { Name = "Lost", Age = 1 });
                tran.Execute("UPDATE DataCustomer SET Age = 3");
                tran.Execute("UPDATE DataMissingTable SET Age = 4");
                Assert.ThrowsAny<Exception>(() => tran.SubmitChange());

                Assert.Equal(new[] { "Kept:2" }, Rows("SELECT Name, Age FROM DataCustomer"));
                Assert.Null(tran.SubmitChange());
            }
        }
    }
}
