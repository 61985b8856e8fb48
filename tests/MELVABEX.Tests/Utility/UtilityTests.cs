using System;
using System.Collections.Generic;
using System.IO;
using MELVABEX.Utility;
using MELVABEX.Utility.Cryptography;
using MELVABEX.Utility.QueryModel;
using MELVABEX.Utility.ResumeTextAnalyse;
using Xunit;

namespace MELVABEX.Tests
{
    public class ExcelRow
    {
        public string Code { get; set; }
        public int Qty { get; set; }
        public decimal? Price { get; set; }
        public DateTime Added { get; set; }
        public bool Active { get; set; }
    }

    public class UtilityTests
    {
        private static DataPersonResume Analyse(params string[] lines)
        {
            return new AnalyseResume { FullLines = lines }.Analyse();
        }

        [Fact]
        public void LabelledResumeFillsPersonFields()
        {
            var data = Analyse(
                "姓名：王小明",
                "性别：男    婚姻状况：未婚",
                "出生日期：1990年5月12日",
                "手机：13812345678",
                "邮箱：wangxm@example.com",
                "学历：本科",
                "毕业时间:2012年7月1日",
                "工作年限：5年");

            Assert.Null(data.ErrorMessage);
            Assert.Equal("王小明", data.Name);
            Assert.Equal('男', data.Sex);
            Assert.Equal(new DateTime(1990, 5, 12), data.Birthday);
            Assert.Equal("13812345678", data.Mobile);
            Assert.Equal("wangxm@example.com", data.Email);
            Assert.Equal("本科", data.DegreeText);
            Assert.Equal(new DateTime(2012, 7, 1), data.Graduate);
            Assert.Equal("未婚", data.Marry);
            Assert.Null(data.QQ);
        }

        [Fact]
        public void UnlabelledResumeTakesNameAndBirthdayAroundSex()
        {
            var data = Analyse("个人简历", "李四 女 1985-03-02", "联系：123456789(QQ)");

            Assert.Equal("李四", data.Name);
            Assert.Equal('女', data.SexText);
            Assert.Equal(new DateTime(1985, 3, 2), data.Birthday);
            Assert.Equal("123456789", data.QQ);
            Assert.Null(data.Mobile);
            Assert.Null(data.DegreeText);
        }

        [Fact]
        public void ExcelWrittenSheetReadsBackSameRows()
        {
            var rows = new List<ExcelRow>
            {
                new ExcelRow { Code = "P-01", Qty = 3, Price = 12.5m, Added = new DateTime(2020, 1, 2), Active = true },
                new ExcelRow { Code = "P-02", Qty = 0, Price = 7m, Added = new DateTime(2021, 12, 31), Active = false },
            };
            var fields = new Dictionary<string, string> { { "Code", "编号" }, { "Qty", "数量" }, { "Price", "价格" }, { "Added", "日期" }, { "Active", "启用" } };
            var back = new Dictionary<string, string>();
            foreach (var f in fields) back.Add(f.Value, f.Key);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            try
            {
                using (var stream = File.Create(path))
                {
                    new Excel().Write(rows, fields, "rows.xls", stream);
                }
                // As in the web part's imports, a member handler opts into the default
                // mapping; Code is filled by the handler instead.
                var excel = new Excel();
                excel.OnSetMember += (item, arg) =>
                {
                    if (arg.Member == "Code") ((ExcelRow)item).Code = arg.StrVal;
                    else arg.UseDefault = true;
                };
                var read = new List<ExcelRow>(excel.Read<ExcelRow>(path, back));

                Assert.Equal(2, read.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    Assert.Equal(rows[i].Code, read[i].Code);
                    Assert.Equal(rows[i].Qty, read[i].Qty);
                    Assert.Equal(rows[i].Price, read[i].Price);
                    Assert.Equal(rows[i].Added, read[i].Added);
                    Assert.Equal(rows[i].Active, read[i].Active);
                }
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Throws<FileNotFoundException>(() => new Excel().Read<ExcelRow>(path, back));
        }

        [Fact]
        public void FirstLettersOfChineseNames()
        {
            Assert.Equal("ZQ", GetFirstChineseSpell.GetAll("张千"));
            Assert.Equal("OYN", GetFirstChineseSpell.GetAll("欧阳娜"));
            Assert.Equal("W", GetFirstChineseSpell.Get("王小明"));
            Assert.Equal("L", GetFirstChineseSpell.getSpell2("李四"));
            Assert.Equal("TOM", GetFirstChineseSpell.GetAll("Tom"));
            Assert.Equal("", GetFirstChineseSpell.Get(null));
        }

        [Fact]
        public void HashesMatchKnownValuesAndObjectCryptoRoundTrips()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MELVABEX.Utility.Cryptography.MD5.To32("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", TextHelp.Md5("abc"));
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", MELVABEX.Utility.Cryptography.MD5.Compute("abc"));
            Assert.Equal("3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==", MELVABEX.Utility.Cryptography.MD5.SHA512("abc"));

            var source = new Dictionary<string, int> { { "a", 1 }, { "中文", 2 } };
            var copy = (Dictionary<string, int>)ObjectCrypto.Decrypt(ObjectCrypto.Encrypt(source), source.GetType());
            Assert.Equal(source, copy);
        }

        [Fact]
        public void TimeScopeParsesKeywordsAndKeepsCustomBounds()
        {
            Assert.Null(TimeScope.Parse("", null, null));

            var today = TimeScope.Parse("Today", null, null);
            Assert.Equal(DateTime.Today, today.StartTime);
            Assert.Equal(DateTime.Today.AddDays(1).AddSeconds(-1), today.EndTime);

            var week = TimeScope.Parse("thisweek", null, null);
            Assert.Equal(DayOfWeek.Monday, week.StartTime.Value.DayOfWeek);
            Assert.InRange(DateTime.Today, week.StartTime.Value, week.EndTime.Value);
            Assert.Equal(week.StartTime.Value.AddDays(-7), TimeScope.Parse("LastWeek", null, null).StartTime);

            var start = new DateTime(2020, 1, 1);
            var custom = TimeScope.Parse("Custom", start, null);
            Assert.Equal("Custom", custom.Type);
            Assert.Equal(start, custom.StartTime);
            Assert.Null(custom.EndTime);
        }
    }
}
