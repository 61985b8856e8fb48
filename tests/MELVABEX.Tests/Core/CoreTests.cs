using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using Brivenex.QDF.Core.Binders;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.Core.Conversion;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;
using Brivenex.QDF.Core.Serializes;
using Xunit;

namespace MELVABEX.Tests
{
    public enum CoreState { Off = 0, On = 1 }

    public class CoreItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CoreState State { get; set; }
        public DateTime? Born { get; set; }
        public List<CoreItem> Children { get; set; }
    }

    public class CoreTests
    {
        [Fact]
        public void ChangeTypeConvertsEnumsNullablesAndNumbers()
        {
            Assert.Equal(CoreState.On, ConversionHelper.ChangeType("On", typeof(CoreState)));
            Assert.Equal(CoreState.On, ConversionHelper.ChangeType(1, typeof(CoreState)));
            Assert.Equal(42, ConversionHelper.ChangeType("42", typeof(int)));
            Assert.Equal(new DateTime(2001, 2, 3), ConversionHelper.ChangeType("2001-02-03", typeof(DateTime?)));
            Assert.Null(ConversionHelper.ChangeType(null, typeof(int?)));
        }

        [Fact]
        public void DynamicPropertyGetAndSetConvertTheValue()
        {
            var item = new CoreItem();
            var idProp = typeof(CoreItem).GetProperty("Id");
            item.SetPropertyVal(idProp, "7");
            Assert.Equal(7, item.Id);
            Assert.Equal(7, DyPropertyExecutorHelper.GetPropertyVal(item, idProp));
            var toUpper = new DynamicMethodExecutor("abc", typeof(string).GetMethod("ToUpper", Type.EmptyTypes));
            Assert.Equal("ABC", toUpper.Execute());
        }

        [Fact]
        public void JsonRoundTripHonoursIgnoreAndRename()
        {
            var protocol = new Protocol<CoreItem>().Name(p => p.Name, "title").Ignore(p => p.Born);
            var sb = new StringBuilder();
            new JsonSerializtions().Serialize(new CoreItem { Id = 3, Name = "a", Born = DateTime.Today }, sb, protocol);
            string json = sb.ToString();
            Assert.Contains("\"title\":\"a\"", json);
            Assert.DoesNotContain("Born", json);
            var back = (CoreItem)new JsonSerializtions().Deserialize<CoreItem>("{\"Id\":5,\"Name\":\"b\",\"State\":1}");
            Assert.Equal(5, back.Id);
            Assert.Equal("b", back.Name);
            Assert.Equal(CoreState.On, back.State);
        }

        [Fact]
        public void XmlRoundTripKeepsValuesAndChildren()
        {
            var protocol = new Protocol<CoreItem>().Selected(p => p.Children);
            var sb = new StringBuilder();
            var source = new CoreItem { Id = 9, Name = "x", State = CoreState.On, Children = new List<CoreItem> { new CoreItem { Id = 10, Name = "y" } } };
            new XmlSerializtions().Serialize(source, sb, protocol);
            var back = (CoreItem)new XmlSerializtions().Deserialize("<CoreItem><Id>9</Id><Name>x</Name><State>On</State></CoreItem>", protocol);
            Assert.Contains("<Name>y</Name>", sb.ToString());
            Assert.Equal(9, back.Id);
            Assert.Equal("x", back.Name);
            Assert.Equal(CoreState.On, back.State);
        }

        [Fact]
        public void BinderBindsFormValuesAndTransformRaisesEvents()
        {
            var form = new NameValueCollection { { "Id", "1" }, { "Name", "n1" }, { "Id", "2" }, { "Name", "n2" } };
            var items = new Binder<CoreItem>().ModelBind(form).ToList();
            Assert.Equal(new[] { 1, 2 }, items.Select(i => i.Id));
            Assert.Equal("n2", items[1].Name);

            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(4, "d");
            var read = new Binder<CoreItem>().ModelTransform(table.CreateDataReader()).ToList();
            Assert.Equal(4, read.Single().Id);
            Assert.Equal("d", read.Single().Name);

            var seen = new List<string>();
            new Binder<CoreItem>().OTDTransform(read, new Protocol<CoreItem>().Ignore(p => p.Born),
                (s, e) => seen.Add("item"), (s, e) => seen.Add(e.PropertyWapper.Name + "=" + e.Value));
            Assert.Equal(new[] { "item", "Id=4", "Name=d", "State=Off" }, seen);
        }

        [Fact]
        public void PagersCountPagesAndBounds()
        {
            var pager = new Pagers<int>(new List<int> { 21, 22, 23 }, 3, 10, 23);
            Assert.Equal(3, pager.PageCount);
            Assert.Equal(21, pager.First);
            Assert.Equal(23, pager.Last);
            Assert.Equal(3, pager.Count);
        }
    }
}
