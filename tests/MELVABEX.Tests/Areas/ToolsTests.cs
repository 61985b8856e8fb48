using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The tools jobs (ToolsController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class ToolsTests : SignedInTest
    {
        public ToolsTests(SiteFixture site)
            : base(site)
        {
        }

        private static long Id(string name)
        {
            return Convert.ToInt64(Sql("SELECT Id FROM MessageTmplCategory WHERE Name=@p0", name));
        }

        [Fact]
        public void ResumeTextIsParsedIntoTheResumeFields()
        {
            var text = "姓名：王小明\n性别：男    婚姻状况：未婚\n出生日期：1990年5月12日\n学历：本科";
            // Degree and marriage are the entries of their dictionaries (100004, 100203) named by the parsed text.
            var degree = Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, InRecycleBin) VALUES (100004, '本科', 0, 1, 0), (100203, '未婚', 0, 1, 0); SELECT LAST_INSERT_ID()");
            try
            {
                var data = Post("/Tools/GetResumeByTextAnalyse", "personResumeText=" + Uri.EscapeDataString(text)).Json("Data");
                Assert.Equal("王小明", (string)data["name"]);
                Assert.Equal(0, (int)data["sex"]);
                Assert.Equal("本科|未婚", Sql("SELECT GROUP_CONCAT(Data ORDER BY DictionaryId SEPARATOR '|') FROM DictionaryData WHERE Id IN (@p0, @p1)", (long)data["degree"], (long)data["isMarry"]));
            }
            finally
            {
                Sql("DELETE FROM DictionaryData WHERE Id IN (@p0, @p0 + 1)", degree);
            }
        }

        [Fact]
        public void TemplateCategoriesAreAddedListedWithTheirChildrenAndUpdated()
        {
            var name = "tc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A parent id of 0 or below means the first level.
            Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "z&Sort=0");
            var root = Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "&Sort=1");
            Assert.True((bool)root.Json("Result"));
            var rootId = Id(name);
            var child = Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "c&Sort=2&ParentId=" + rootId);
            var childId = Id(name + "c");
            Assert.Equal(rootId, Convert.ToInt64(Sql("SELECT ParentId FROM MessageTmplCategory WHERE Id=@p0", childId)));
            // .14's add (GET) and edit reply with the parent, whose user is none
            var added = Get("/Tools/MessageTmplCategoryAdd", "Name=" + name + "g&ParentId=" + rootId + "&Parent.Id=" + rootId + "&User=" + Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Assert.Equal(name + "|", (string)added.Json("Data")["Parent"]["Name"] + "|" + (string)added.Json("Data")["Parent"]["User"]);

            var list = _site.Installed.Get("/Tools/MessageTmplCategorySublist", "id=" + rootId, true, _session);
            var rows = (JArray)list.Json("Data")["Item2"];
            Assert.Equal(new[] { name, name + "c", name + "g" }, rows.Select(r => (string)r["Name"]).OrderBy(n => n));
            Assert.True((bool)list.Json("Data")["Item1"]["add"]);

            Post("/Tools/MessageTmplCategoryUpdate", "Id=" + childId + "&id=" + childId + "&Name=" + name + "d&Sort=3");
            Assert.Equal(name, (string)Post("/Tools/MessageTmplCategoryEdit", "Id=" + childId + "&Name=" + name + "d&Sort=3&ParentId=" + rootId + "&Parent.Id=" + rootId).Json("Data")["Parent"]["Name"]);
            Assert.Equal(name + "d", Sql("SELECT Name FROM MessageTmplCategory WHERE Id=@p0", childId));
        }

        [Fact]
        public void AParentIdOfZeroOrBelowStoresAFirstLevelCategoryListedAmongTheRoots()
        {
            var name = "tc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "&ParentId=0&Parent.Id=0");
            var id = Id(name);
            Assert.Equal(DBNull.Value, Sql("SELECT ParentId FROM MessageTmplCategory WHERE Id=@p0", id));
            var roots = (JArray)_site.Installed.Get("/Tools/MessageTmplCategorySublist", "id=0", true, _session).Json("Data")["Item2"];
            Assert.Contains(roots, r => (string)r["Name"] == name);
            Assert.DoesNotContain(roots, r => r["ParentId"].Type == JTokenType.Integer);
        }
    
        [Fact]
        public void RecipientUsersAreFoundByKeyAndTheAdministratorHoldsTheToolRights()
        {
            var found = _site.Installed.Get("/Tools/GetUsersData", "type=C&key=admin", true, _session);
            Assert.Contains("\"admin\"", found.Body);
            var none = _site.Installed.Get("/Tools/GetUsersData", "type=E&key=" + Guid.NewGuid().ToString("N"), true, _session);
            Assert.DoesNotContain("\"admin\"", none.Body);

            var rights = _site.Installed.Get("/Tools/GetAuthData", "", true, _session).Json("Data");
            Assert.True((bool)rights["HasAuth9903001"]);
            Assert.True((bool)rights["HasAuth925"]);
        }

        // The SMS gateway of a channel (MessageInterface) made the default with an account of its own.
        private static string DefaultGateway(int channel)
        {
            var account = "sms" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("UPDATE MessageInterface SET IsDefault = 0");
            Sql("INSERT INTO MessageInterface (Name, Channel, Account, Password, CompanyNumber, IsDefault, IsEnable, InRecycleBin) VALUES (@p0, @p1, @p0, 'pw', @p0, 1, 1, 0)", account, channel);
            return account;
        }

        // What the gateway stand-in (stubs/Sms) accepted for an account: "mobile=content" each.
        private static string[] Received(string account)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JArray.Parse(web.DownloadString("http://127.0.0.1:8100/_received"))
                    .Where(r => (string)r["account"] == account)
                    .Select(r => (string)r["mobile"] + "=" + (string)r["content"]).ToArray();
            }
        }

        // One text to several numbers through the default gateway, kept in the history
        [Fact]
        public void AnSmsIsSentToEachNumberThroughTheDefaultGatewayAndKeptInTheHistory()
        {
            var account = DefaultGateway(2);
            var text = "会议通知 " + account;
            var answer = Post("/Tools/SmsSend", "numbers=0912345678,0933456789&context=x&ids=7&preview=" + Uri.EscapeDataString(text));
            Assert.True((bool)answer.Json("Result"), answer.Body);
            Assert.StartsWith("2 sent", (string)answer.Json("Message"));
            Assert.Equal(new[] { "0912345678=" + text, "0933456789=" + text }, Received(account));
            Assert.Equal("0912345678,0933456789", Sql("SELECT SMMobile FROM SMShistory WHERE SMContent=@p0 AND Channel=2 AND Status='发送成功'", text));
        }

        // each channel's sender reaches its gateway in that gateway's own form
        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        public void EachChannelSendsThroughItsGateway(int channel)
        {
            var account = DefaultGateway(channel);
            var answer = Post("/Tools/SmsSend", "numbers=13700000001,13700000002&preview=" + Uri.EscapeDataString("通知 " + account));
            Assert.True((bool)answer.Json("Result"), answer.Body);
            Assert.Equal(new[] { "13700000001=通知 " + account, "13700000002=通知 " + account }, Received(account));
        }

        // a group with one text for all is sent as one send to the joined numbers
        [Fact]
        public void AGroupWithOneTextIsOneSend()
        {
            var account = DefaultGateway(2);
            var answer = Post("/Tools/SmsSendMulti", "sameData=true&listData[0].Key=0955000001&listData[0].Value=" + account + "&listData[1].Key=0955000002&listData[1].Value=" + account);
            Assert.StartsWith("2 sent", (string)answer.Json("Message"));
            Assert.Equal("0955000001,0955000002", Sql("SELECT SMMobile FROM SMShistory WHERE SMContent=@p0", account));
        }

        // an empty number list, and a gateway's refusal, get the code's own answers and leave no history
        [Fact]
        public void AnEmptyNumberListOrARefusedSendIsAnsweredAndNotKept()
        {
            var account = DefaultGateway(2);
            var empty = Post("/Tools/SmsSend", "numbers=&preview=x");
            Assert.Equal("请至少指定一个有效的手机号码", (string)empty.Json("Message"));
            var refused = Post("/Tools/SmsSend", "numbers=12ab&preview=" + account);
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("短信发送失败：invalid phone number", (string)refused.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SMShistory WHERE SMContent=@p0", account)));
            Assert.Empty(Received(account));
        }

        // Each number its own text; one failing number does not stop the others
        [Fact]
        public void AGroupSendSendsEachEntryAndSumsUpTheFailures()
        {
            var account = DefaultGateway(3);
            var answer = Post("/Tools/SmsSendMulti", "listData[0].Key=13800000001&listData[0].Value=" + Uri.EscapeDataString("您好 A " + account)
                + "&listData[1].Key=13800000002&listData[1].Value=" + Uri.EscapeDataString("您好 B " + account)
                + "&listData[2].Key=138x&listData[2].Value=c");
            Assert.True((bool)answer.Json("Result"));
            Assert.Equal("共发送短信3条，成功2条，以下发送失败：138x：号码中含有非数字字符。", (string)answer.Json("Message"));
            Assert.Equal(new[] { "13800000001=您好 A " + account, "13800000002=您好 B " + account }, Received(account));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SMShistory WHERE SMContent LIKE @p0 AND Channel=3", "%" + account)));
        }

        // channel 5 sends the whole group in one personalised batch (SmsEnt's web service)
        [Fact]
        public void TheBatchChannelSendsEveryTextInOneCall()
        {
            var account = DefaultGateway(5);
            var answer = Post("/Tools/SmsSendMulti", "listData[0].Key=13900000001&listData[0].Value=" + Uri.EscapeDataString("甲, " + account)
                + "&listData[1].Key=13900000002&listData[1].Value=" + Uri.EscapeDataString("乙 " + account));
            Assert.True((bool)answer.Json("Result"), answer.Body);
            Assert.Equal(new[] { "13900000001=甲, " + account, "13900000002=乙 " + account }, Received(account));
            Assert.Equal("甲, " + account, Sql("SELECT SMContent FROM SMShistory WHERE SMMobile='13900000001' AND Channel=5 ORDER BY Id DESC LIMIT 1"));
        }

        // The gateway's balance after the account's sends
        [Fact]
        public void TheBalanceIsReadFromTheGateway()
        {
            var account = DefaultGateway(2);
            Post("/Tools/SmsSend", "numbers=0911111111,0922222222,0933333333&preview=b");
            var data = Get("/Tools/SMSBalance").Json("Data");
            Assert.True((bool)data["success"]);
            Assert.Equal("標準簡訊：997 , 短網址簡訊：0", (string)data["message"]);

            DefaultGateway(3);
            Assert.Equal("1000/0", (string)Get("/Tools/SMSBalance").Json("Data")["message"]);

            DefaultGateway(4);
            data = Get("/Tools/SMSBalance").Json("Data");
            Assert.True((bool)data["success"]);
            Assert.Equal("-1", (string)data["message"]);
        }

        // The send-message page posts what SmsSend reads; a scan file is the text it is given
        [Fact]
        public void TheSendPageAndTheScanFileAreServed()
        {
            var page = Get("/Tools/SendMessage");
            Assert.Contains("name=\"numbers\"", page.Body);
            Assert.Contains("name=\"preview\"", page.Body);
            var scan = Get("/Tools/CreateScan", "str=" + Uri.EscapeDataString("补贴 123"));
            Assert.Equal("补贴 123", scan.Body);
            Assert.StartsWith("text/plain", scan.Header("Content-Type"));
        }

        // Puts messages into a mailbox of the mail server (dovecot, stubs/Mail) by IMAP APPEND.
        private static void Deliver(string user, params string[] messages)
        {
            using (var client = new TcpClient("127.0.0.1", 8110))
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                Func<string, string> until = tag => { string line; while (!(line = reader.ReadLine()).StartsWith(tag)) { } return line; };
                Action<string> write = text => { var bytes = Encoding.UTF8.GetBytes(text); stream.Write(bytes, 0, bytes.Length); };
                reader.ReadLine();
                write("a LOGIN " + user + " melvabex\r\n");
                Assert.StartsWith("a OK", until("a "));
                foreach (var message in messages)
                {
                    write("b APPEND INBOX {" + Encoding.UTF8.GetByteCount(message) + "}\r\n");
                    until("+");
                    write(message + "\r\n");
                    Assert.StartsWith("b OK", until("b "));
                }
            }
        }

        private static string Mail(string id, string to, string subject, string body)
        {
            return "From: a@example.test\r\nTo: " + to + "\r\nSubject: " + subject + "\r\nMessage-ID: <" + id + ">\r\nDate: Mon, 14 Dec 2026 08:30:00 +0000\r\n"
                + "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body;
        }

        // Mail is fetched from every account, by IMAP and by POP3, once per message
        [Fact]
        public void MailIsFetchedFromEachAccountByImapAndPop3Once()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // An account with neither server set ends the fetch for all (the code's own answer);
            // such rows (e.g. a settings test's) are taken out before the accounts under test are added.
            Sql("DELETE FROM EmailInterface WHERE COALESCE(IMAPIP, '') = '' AND COALESCE(POP3IP, '') = ''");
            Deliver("i" + tag, Mail("1." + tag + "@x", "i" + tag + "@example.test, c@example.test", "甲 " + tag, "first"), Mail("2." + tag + "@x", "i" + tag + "@example.test", "乙 " + tag, "second" + new string('x', 400)));
            Deliver("p" + tag, Mail("3." + tag + "@x", "p" + tag + "@example.test", "丙 " + tag, "third"));
            Sql("INSERT INTO EmailInterface (EmployeeId, AccountCollect, AccountSend, AccountPassword, IMAPIP, IMAPPort, IsEncrypt, InRecycleBin) VALUES (1, @p0, @p0, 'melvabex', '127.0.0.1', 8110, 0, 0)", "i" + tag);
            Sql("INSERT INTO EmailInterface (EmployeeId, AccountCollect, AccountSend, AccountPassword, POP3IP, POP3Port, IsEncrypt, InRecycleBin) VALUES (1, @p0, @p0, 'melvabex', '127.0.0.1', 8111, 0, 0)", "p" + tag);

            var answer = Get("/Tools/GetEmailFromNet");
            Assert.Equal("邮箱收取成功。", (string)answer.Json("Message"));
            Assert.Equal("i" + tag + "@example.test;c@example.test;", Sql("SELECT MailTo FROM Mails WHERE MailSubject=@p0", "甲 " + tag));
            Assert.Equal("second" + new string('x', 400), Sql("SELECT BodyPlainText FROM Mails WHERE MailSubject=@p0", "乙 " + tag));
            Assert.Equal("third", ((string)Sql("SELECT BodyPlainText FROM Mails WHERE MailSubject=@p0", "丙 " + tag)).TrimEnd());
            Get("/Tools/GetEmailFromNet");
            Sql("DELETE FROM EmailInterface WHERE AccountCollect IN (@p0, @p1)", "i" + tag, "p" + tag);
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Mails WHERE MailSubject LIKE @p0", "%" + tag)));
        }

        // a mailbox that refuses the login is reported by name with the password masked; without
        // the receiving right the fetch is refused
        [Fact]
        public void AFailedMailboxIsReportedAndTheFetchNeedsItsRight()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("DELETE FROM EmailInterface WHERE COALESCE(IMAPIP, '') = '' AND COALESCE(POP3IP, '') = ''");
            Sql("INSERT INTO EmailInterface (EmployeeId, AccountCollect, AccountSend, AccountPassword, IMAPIP, IMAPPort, IsEncrypt, InRecycleBin) VALUES (1, @p0, @p0, 'wrong', '127.0.0.1', 8110, 0, 0)", "w" + tag);
            var answer = Get("/Tools/GetEmailFromNet");
            Sql("DELETE FROM EmailInterface WHERE AccountCollect=@p0", "w" + tag);
            Assert.False((bool)answer.Json("Result"));
            Assert.Contains("设备：w" + tag + "邮件收取失败!原因：", (string)answer.Json("Message"));

            var refused = new Answer(_site.Installed.Request("GET", "/Tools/GetEmailFromNet", "", "", new[] { SignInPlainUser(9903001) }, true));
            Assert.Equal("没有权限可执行邮箱设置。", (string)refused.Json("Message"));
        }

        // the mail counts: sent and downloaded mail the member made, unread mail addressed to them
        // (none while the member has no e-mail address)
        [Fact]
        public void TheMailCountsAreTheMembersOwn()
        {
            var withoutEmail = SignInPlainUser();
            Sql("INSERT INTO Mails (MailState, MailCreate, MailToUid, IsRead, InRecycleBin) VALUES (1, @p0, 0, 0, 0), (1, @p0, 0, 0, 0), (0, @p0, 0, 0, 0), (2, 0, @p0, 0, 0), (2, 0, @p0, 1, 0), (1, 0, 0, 0, 0)", PlainUserId);
            var counts = new Answer(_site.Installed.Request("GET", "/Tools/GetEmailCount", "", "", new[] { withoutEmail }, true)).Json("Data");
            Assert.Equal(0, (int)counts["unRead"]);
            Assert.Equal(2, (int)counts["total"]);
            Assert.Equal(1, (int)counts["download"]);

            // a second member like the first, with an address (members are cached once signed in)
            var name = Sql("SELECT UserName FROM `User` WHERE Id=@p0", PlainUserId) + "e";
            var other = Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, AddTime, InRecycleBin) "
                + "SELECT @p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), 'm@example.test', 1, 0, 0, 1, 0, 0, Role, MasterRole, NOW(), 0 FROM `User` WHERE Id=@p1; SELECT LAST_INSERT_ID();", name, PlainUserId));
            Sql("INSERT INTO RoleUser (UserId, RoleId) SELECT @p0, RoleId FROM RoleUser WHERE UserId=@p1", other, PlainUserId);
            Sql("INSERT INTO Mails (MailState, MailCreate, MailToUid, IsRead, InRecycleBin) VALUES (2, 0, @p0, 0, 0), (2, 0, @p0, 0, 0), (2, 0, @p0, 1, 0)", other);
            var signIn = _site.Installed.SignIn(name, "pw");
            var withEmail = new Answer(_site.Installed.Request("GET", "/Tools/GetEmailCount", "", "", new[] { "Cookie: _MELVABEX_TK=" + signIn[1] }, true)).Json("Data");
            Assert.Equal(2, (int)withEmail["unRead"]);
        }

        // An import posted without a file, and with a file that isn't an Excel sheet, gets the code's own message
        [Fact]
        public void AnImportWithoutAnExcelFileIsAnsweredWithItsMessage()
        {
            var none = Post("/Tools/BrandImp", "x=1");
            Assert.False((bool)none.Json("Result"));
            Assert.Equal("未选择文件", (string)none.Json("Message"));

            var name = "br" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var body = "--b\r\nContent-Disposition: form-data; name=\"file\"; filename=\"b.xls\"\r\nContent-Type: application/vnd.ms-excel\r\n\r\nName\r\n" + name + "\r\n--b--\r\n";
            var bad = new Answer(_site.Installed.Request("POST", "/Tools/BrandImp", "", body, new[] { _session, "Content-Type: multipart/form-data; boundary=b" }, true));
            Assert.Equal("文件解析出错", (string)bad.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Brand WHERE Name=@p0", name)));
        }
            // Export files are zipped, the zip is downloaded and then removed
        [Fact]
        public void ExportFilesAreZippedAndTheZipIsDownloadedOnce()
        {
            // The site ships its export folder.
            var folder = Path.Combine(_site.WebRoot, "ExportFile");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            File.WriteAllText(Path.Combine(folder, "a" + tag + "-1.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b" + tag + "-1.txt"), "b");
            try
            {
                var zipped = Post("/Tools/ZipExportFile", "exportType=file&fileList[0]=a" + tag + "-1.txt&fileList[1]=b" + tag + "-1.txt&fileList[2]=../Web.config");
                Assert.True((bool)zipped.Json("Result"), zipped.Body);
                var zipPath = (string)zipped.Json("Data")["ZipFile"]["FilePath"];
                using (var zip = Ionic.Zip.ZipFile.Read(zipPath))
                {
                    Assert.Equal(new[] { "a" + tag + "-1.txt", "b" + tag + "-1.txt" }, zip.EntryFileNames.OrderBy(n => n));
                }
                var download = Get("/Tools/DownloadExportFile", "exportType=file&rFileName=" + Path.GetFileName(zipPath));
                Assert.StartsWith("PK", download.Body);
                Assert.False(File.Exists(zipPath));
                Assert.Equal("待下载文件不存在", (string)Get("/Tools/DownloadExportFile", "exportType=file&rFileName=" + Path.GetFileName(zipPath)).Json("Message"));
            }
            finally
            {
                foreach (var file in Directory.GetFiles(folder, "*" + tag + "*")) File.Delete(file);
            }
        }

        // the export checks: no type, an unknown type, nothing to zip
        [Fact]
        public void AnExportWithoutTypeOrFilesIsAnsweredWithItsMessage()
        {
            Assert.Equal("导出文件类型不能为空", (string)Post("/Tools/ZipExportFile", "fileList[0]=a.txt").Json("Message"));
            Assert.Equal("不支持的验证有效类型:db", (string)Post("/Tools/ZipExportFile", "exportType=db&fileList[0]=a.txt").Json("Message"));
            Assert.Equal("没有需要压缩的文件", (string)Post("/Tools/ZipExportFile", "exportType=file&fileList[0]=../a.txt").Json("Message"));
        }

        // The large Excel export turns the table (its heading rows and the posted part) into an .xlsx sheet
        [Fact]
        public void TheExcelExportIsAnXlsxOfThePostedTable()
        {
            // The posted part is markup, taken as the action's [ValidateInput(false)] says.
            var form = "fileName=m&ext=.xlsx&html=" + Uri.EscapeDataString("<tr><td>1</td><td>王</td></tr>");
            var answer = new Answer(_site.Installed.Request("POST", "/Tools/ExportExcel", "", form, new[] { _session, "User-Agent: Mozilla/5.0 Firefox/90.0" }, true));
            Assert.Equal(200, answer.Status);
            Assert.StartsWith("PK", answer.Body.Substring(0, Math.Min(300, answer.Body.Length)));
        }

        // the SMS history lists the member's sent messages, newest first
        [Fact]
        public void TheSmsHistoryListsTheSentMessagesNewestFirst()
        {
            var tag = "h" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Sql("INSERT INTO SMShistory (Channel, SMName, SMMobile, SMContent, EmployeeId, SMTime, Status, InRecycleBin) VALUES (2, 'a', '0911', @p0, @p1, '2030-01-01', '发送成功', 0), (2, 'b', '0922', @p2, @p1, '2030-01-02', '发送成功', 0), (2, 'c', '0933', @p3, @p1, '2030-01-03', '发送失败', 0)", tag + "1", admin, tag + "2", tag + "3");
            var body = Get("/Tools/SmsHistory", "pageIndex=1&pageSize=500").Body;
            Assert.True(body.IndexOf(tag + "2") >= 0 && body.IndexOf(tag + "2") < body.IndexOf(tag + "1"), body.Substring(0, Math.Min(400, body.Length)));
            Assert.DoesNotContain(tag + "3", body);
        }
            // the history's data authority: a member's role must hold the SMS right (9903002) to list it
        [Fact]
        public void TheSmsHistoryIsRefusedToAMemberWithoutTheSmsRight()
        {
            var tag = "h" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Sql("INSERT INTO SMShistory (Channel, SMName, SMMobile, SMContent, EmployeeId, SMTime, Status, InRecycleBin) VALUES (2, 'a', '0911', @p0, @p1, '2030-01-01', '发送成功', 0)", tag, admin);
            var without = new Answer(_site.Installed.Request("GET", "/Tools/SmsHistory", "pageIndex=1&pageSize=500", "", new[] { SignInPlainUser() }, true));
            Assert.DoesNotContain(tag, without.Body);
            var with = new Answer(_site.Installed.Request("GET", "/Tools/SmsHistory", "pageIndex=1&pageSize=500", "", new[] { SignInPlainUser(DataAuthSms) }, true));
            Assert.Contains(tag, with.Body);
        }

        private const long DataAuthSms = 9903002;

        // The customer-and-contact import; without a workbook nothing is imported, and a file that isn't one is refused
        [Fact]
        public void TheCustomerImportWithoutAWorkbookImportsNothingAndRefusesAnUnreadableFile()
        {
            var none = Post("/Tools/ImportClientAndContacts", "x=1");
            Assert.True((bool)none.Json("Result"), none.Body);
            Assert.Empty((JArray)none.Json("Data")["ids"]);
            Assert.Equal("tip 0", (string)none.Json("Message"));

            var name = "cu" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var body = "--b\r\nContent-Disposition: form-data; name=\"File\"; filename=\"c.xls\"\r\nContent-Type: application/vnd.ms-excel\r\n\r\nName\tContacts.Name\r\n" + name + "\tx\r\n--b--\r\n";
            var bad = new Answer(_site.Installed.Request("POST", "/Tools/ImportClientAndContacts", "", body, new[] { _session, "Content-Type: multipart/form-data; boundary=b", "X-Requested-With: XMLHttpRequest" }, true));
            Assert.False((bool)bad.Json("Result"), bad.Body);
            Assert.Equal("098", (string)bad.Json("Code"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Customer WHERE Name=@p0", name)));
        }

        private long Category(string name, long parent = 0)
        {
            // a parent id of 0 or below means the first level
            if (Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageTmplCategory")) == 0)
                Post("/Tools/MessageTmplCategoryAdd", "Name=first&Sort=0");
            Post("/Tools/MessageTmplCategoryAdd", "Name=" + name + "&Sort=0" + (parent > 0 ? "&ParentId=" + parent + "&Parent.Id=" + parent : ""));
            return Id(name);
        }

        // Message templates, kept in their category, listed by it, moved to another and deleted (ToolsController.MessageTemplates)
        [Fact]
        public void TemplatesAreAddedToACategoryListedByItMovedAndDeleted()
        {
            var name = "tm" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long first = Category(name + "a"), second = Category(name + "b");
            var added = Post("/Tools/MessageTmplAdd", "Category=" + first);
            Assert.True((bool)added.Json("Result"), added.Body);
            Assert.Equal(name + "a", (string)added.Json("Data")["Category"]);
            var one = (long)added.Json("Data")["Id"];
            Post("/Tools/MessageTmplAdd", "Category=" + first);
            var listed = (JArray)Get("/Tools/MessageTmpl", "Category=" + first).Json("Data");
            Assert.Equal(2, listed.Count);

            var edited = Post("/Tools/MessageTmplEdit", "Id=" + one + "&Category=" + second);
            Assert.Equal(second, (long)edited.Json("Data")["Category"]["CategoryId"]);
            Assert.Equal(second, Convert.ToInt64(Sql("SELECT Category FROM MessageTmpl WHERE Id=@p0", one)));

            Assert.True((bool)Post("/Tools/MessageTmplDelete", "Id=" + one).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageTmpl WHERE Id=@p0", one)));
        }

        // a template needs a category that exists; an edit or delete needs a template that exists
        [Fact]
        public void ATemplateWithoutAnExistingCategoryOrRecordIsRefused()
        {
            var before = Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageTmpl"));
            var none = Post("/Tools/MessageTmplAdd", "x=1");
            Assert.False((bool)none.Json("Result"));
            Assert.Equal("NoEntity", (string)none.Json("Message"));
            Assert.Equal("NoEntity", (string)Post("/Tools/MessageTmplAdd", "Category=999999999").Json("Message"));
            Assert.Equal(before, Convert.ToInt64(Sql("SELECT COUNT(*) FROM MessageTmpl")));
            Assert.False((bool)Post("/Tools/MessageTmplEdit", "Id=999999999&Category=1").Json("Result"));
            Assert.Equal("NoEntity", (string)Post("/Tools/MessageTmplDelete", "Id=999999999").Json("Message"));
        }

        // Announcements and organisation notices are added, listed and deleted
        [Fact]
        public void AnnouncementsAndOrganisationNoticesAreAddedListedAndDeleted()
        {
            var a = (long)Post("/Tools/AnnouncementAdd", "x=1").Json("Data")["Id"];
            var b = (long)Post("/Tools/AnnouncementAdd", "x=1").Json("Data")["Id"];
            var ids = ((JArray)Get("/Tools/Announcement").Json("Data")).Select(r => (long)r["Id"]).ToList();
            Assert.Contains(a, ids);
            Assert.Contains(b, ids);
            Assert.True((bool)Post("/Tools/AnnouncementDelete", "Id=" + a).Json("Result"));
            Assert.DoesNotContain(a, ((JArray)Get("/Tools/Announcement").Json("Data")).Select(r => (long)r["Id"]));

            SignInPlainUser();
            var user = PlainUserId;
            var notice = Post("/Tools/OrgNotifyAdd", "User=" + Uri.EscapeDataString("{\"Id\":" + user + "}"));
            Assert.True((bool)notice.Json("Result"), notice.Body);
            var id = Convert.ToInt64(Sql("SELECT MAX(Id) FROM OrgNotify WHERE User=@p0", user));
            var row = ((JArray)Get("/Tools/OrgNotify", "Id=" + id).Json("Data")).Single();
            Assert.Equal(Sql("SELECT FullName FROM `User` WHERE Id=@p0", user), (string)row["User"]);
            Assert.False((bool)Post("/Tools/OrgNotifyAdd", "User=999999999").Json("Result"));
            Assert.True((bool)Post("/Tools/OrgNotifyDelete", "Id=" + id).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM OrgNotify WHERE Id=@p0", id)));
        }

        // A category moved under another parent; a parent that doesn't exist is the no-parent message
        [Fact]
        public void ACategoryMovesUnderAnotherParentThatMustExist()
        {
            var name = "tu" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long from = Category(name + "p"), to = Category(name + "q");
            var child = Category(name + "c", from);
            var moved = Post("/Tools/MessageTmplCategoryUp", "Id=" + child + "&Parent=" + to);
            Assert.True((bool)moved.Json("Result"), moved.Body);
            Assert.Equal(name + "q", (string)moved.Json("Data")["Parent"]["Name"]);
            Assert.Equal(to, Convert.ToInt64(Sql("SELECT ParentId FROM MessageTmplCategory WHERE Id=@p0", child)));

            var refused = Post("/Tools/MessageTmplCategoryUp", "Id=" + child + "&Parent=999999999");
            Assert.False((bool)refused.Json("Result"));
            Assert.Equal("MessageTmplCategoryNoParent", (string)refused.Json("Message"));
            Assert.Equal(to, Convert.ToInt64(Sql("SELECT ParentId FROM MessageTmplCategory WHERE Id=@p0", child)));
        }

        // The category moved to the top is sorted first among its siblings, the others after it in order
        [Fact]
        public void ACategoryMovedToTheTopIsSortedFirstAmongItsSiblings()
        {
            var name = "tt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var parent = Category(name + "p");
            long a = Category(name + "a", parent), b = Category(name + "b", parent), c = Category(name + "c", parent);
            var top = Post("/Tools/MessageTmplCategoryToTop", "Id=" + c);
            Assert.True((bool)top.Json("Result"), top.Body);
            Func<long, int> sort = id => Convert.ToInt32(Sql("SELECT Sort FROM MessageTmplCategory WHERE Id=@p0", id));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { sort(c), sort(a), sort(b) });
        }

        // the category list flags each row with the member's add/delete/edit rights
        [Fact]
        public void TheCategoryListFlagsEachRowWithTheMembersRights()
        {
            var name = "tr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Category(name);
            Func<string, JToken> row = session => ((JArray)new Answer(_site.Installed.Request("GET", "/Tools/MessageTmplCategory", "", "", new[] { session }, true)).Json("Data"))
                .First(r => (string)r["Name"] == name);
            var admin = row(_session);
            Assert.True((bool)admin["canAdd"] && (bool)admin["canDelete"] && (bool)admin["canEdit"]);
            var plain = row(SignInPlainUser(9904202));
            Assert.True((bool)plain["canAdd"]);
            Assert.False((bool)plain["canDelete"] || (bool)plain["canEdit"]);
        }

        // The contact import reads a workbook of the site's; its header must hold the import's columns
        [Fact]
        public void TheContactImportReadsAWorkbookWhoseHeaderHoldsItsColumns()
        {
            Sql("INSERT INTO DictionaryData (DictionaryId, Data, Sort, Enable, IsDefault, InRecycleBin) VALUES (207, 'tc', 0, 1, 1, 0)");
            Func<string[], string> workbook = headings =>
            {
                var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
                var sheet = book.CreateSheet("s");
                var rows = new[] { headings, new[] { "王一", "", "", "" }, new[] { "李二", "男", "", "" } };
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < headings.Length; c++)
                        (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
                var name = "Uploads/ci" + Guid.NewGuid().ToString("N") + ".xls";
                Directory.CreateDirectory(Path.Combine(_site.WebRoot, "Uploads"));
                using (var file = File.Create(Path.Combine(_site.WebRoot, name)))
                    book.Write(file);
                return name;
            };
            var good = workbook(new[] { "Name", "Sex", "IdCardType", "ContactRoleId" });
            var lacking = workbook(new[] { "Name", "Sex", "Mobile", "Email" });
            try
            {
                var read = Post("/Tools/Member2Excel", "file=~/" + good);
                Assert.Equal(200, read.Status);
                Assert.Equal("", read.Body);
                var refused = Post("/Tools/Member2Excel", "file=~/" + lacking);
                // the program's error page, with the missing column's name
                Assert.Contains("<h1>", refused.Body);
                Assert.Contains("IdCardType", refused.Body);
            }
            finally
            {
                File.Delete(Path.Combine(_site.WebRoot, good));
                File.Delete(Path.Combine(_site.WebRoot, lacking));
            }
        }

        // the API actions: the template-category list, and an assessment effect saved with its users' names
        [Fact]
        public void TheApiListsTemplateCategoriesAndAddsAnAssessmentEffectWithItsUsersNames()
        {
            var name = "ta" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Category(name);
            var listed = (JArray)Get("/Tools/APIListMessageTmplCategory", "Name=" + name).Json("Data");
            Assert.Equal(name, (string)listed.Single()["Name"]);

            SignInPlainUser();
            var one = PlainUserId;
            SignInPlainUser();
            var two = PlainUserId;
            var added = Post("/Tools/AddAssEffect", "uids=" + one + ";" + two + "&uid=" + two);
            Assert.True((bool)added.Json("Result"), added.Body);
            string first = (string)Sql("SELECT FullName FROM `User` WHERE Id=@p0", one), second = (string)Sql("SELECT FullName FROM `User` WHERE Id=@p0", two);
            Assert.Equal(first + "," + second, (string)added.Json("Data")["uList"]);
            Assert.Equal(second, (string)added.Json("Data")["uName"]);
            Assert.Equal(one + ";" + two, Sql("SELECT uids FROM AssEffect WHERE Id=@p0", (long)added.Json("Data")["Id"]));
        }

        // ToolsController.CorrespondenceImport: company name suggestions within a department, in the order asked
        [Fact]
        public void SubjectCompaniesAreSuggestedByNameWithinTheirDepartmentInTheOrderAsked()
        {
            var tag = "sc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var dep = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag));
            var other = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "o"));
            var insert = "INSERT INTO SubjectCompany (Name, Department, Debt, ContractNo, Paid, EnterpriseCode, InRecycleBin) VALUES (@p0, @p1, @p2, @p3, 0, @p4, 0)";
            Sql(insert, tag + "a", dep, 5, "C2", "E1");
            Sql(insert, tag + "b", dep, 9, "C3", "E2");
            Sql(insert, tag + "c", dep, 1, "C1", "E3");
            Sql(insert, tag + "d", other, 7, "C0", "E4");

            var byDebt = Get("/Tools/QuerySubjectCompanys", "id=" + dep + "&key=" + tag + "&order=1").Json("data");
            Assert.Equal(3, (int)byDebt["Total"]);
            Assert.Equal(new[] { "b", "a", "c" }, byDebt["Items"].Select(i => ((string)i["Name"]).Substring(tag.Length)));
            var byContract = Get("/Tools/QuerySubjectCompanys", "id=" + dep + "&key=" + tag + "&order=2&limit=2").Json("data");
            Assert.Equal(new[] { "C1", "C2" }, byContract["Items"].Select(i => (string)i["ContractNo"]));
        }

        // ToolsController.CorrespondenceImport: the company-user file of the web root relinks each listed company to its user
        [Fact]
        public void CompanyUserLinksAreRebuiltFromTheCompanyUserFile()
        {
            SignInPlainUser();
            var user = PlainUserId;
            var tag = "cu" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var one = Convert.ToInt64(Sql("INSERT INTO Company (Name, Type, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "1"));
            var two = Convert.ToInt64(Sql("INSERT INTO Company (Name, Type, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "2"));
            Sql("INSERT INTO SalesAreaItem (Company, SUser, InRecycleBin) VALUES (@p0, @p1, 0)", one, user);
            var folder = Path.Combine(_site.WebRoot, "Download", "image");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "company-user561.json");
            File.WriteAllText(file, "[{\"X\":" + user + ",\"Y\":" + one + "},{\"X\":" + user + ",\"Y\":" + two + "}]");
            try
            {
                Assert.Equal("OK", Get("/Tools/RESERVEDDep2").Body);
            }
            finally
            {
                Directory.Delete(Path.Combine(_site.WebRoot, "Download"), true);
            }
            foreach (var table in new[] { "SalesAreaItem", "SUserCompanyItem" })
            {
                Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM " + table + " WHERE SUser=@p0", user)));
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM " + table + " WHERE SUser=@p0 AND Company=@p1", user, two)));
            }
        }

        // ToolsController.CorrespondenceImport: the company-number file names a name part and a user: the number left is the code, the user is linked
        [Fact]
        public void CompanyNumbersAreTakenFromTheirNamesAndTheNamedUserIsLinked()
        {
            SignInPlainUser();
            var user = PlainUserId;
            var fullName = (string)Sql("SELECT FullName FROM `User` WHERE Id=@p0", user);
            var tag = "cn" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var numbered = Convert.ToInt64(Sql("INSERT INTO Company (Name, Type, InRecycleBin) VALUES (@p0, 3, 0); SELECT LAST_INSERT_ID()", tag + "12-3"));
            var named = Convert.ToInt64(Sql("INSERT INTO Company (Name, Type, InRecycleBin) VALUES (@p0, 3, 0); SELECT LAST_INSERT_ID()", tag + "x"));
            var folder = Path.Combine(_site.WebRoot, "Download", "image");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "公司注册号.json"), new JObject { { tag, new JArray(new JObject { { "Value", fullName }, { "Time", "2021-03-04" } }) } }.ToString());
            try
            {
                Assert.Equal("OK", Get("/Tools/RESERVEDDep").Body);
            }
            finally
            {
                Directory.Delete(Path.Combine(_site.WebRoot, "Download"), true);
            }
            Assert.Equal("12-3", Sql("SELECT Code FROM Company WHERE Id=@p0", numbered));
            Assert.Equal(DBNull.Value, Sql("SELECT Code FROM Company WHERE Id=@p0", named));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM SUserCompanyItem WHERE SUser=@p0 AND Company IN (@p1, @p2)", user, numbered, named)));
        }

        /// <summary>Posts an .xls workbook made with NPOI (a heading row, then the rows) as the form's file.</summary>
        private Answer PostWorkbook(string path, params string[][] rows)
        {
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = book.CreateSheet("s");
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            var body = new MemoryStream();
            var head = Encoding.ASCII.GetBytes("--b\r\nContent-Disposition: form-data; name=\"file\"; filename=\"w.xls\"\r\nContent-Type: application/vnd.ms-excel\r\n\r\n");
            body.Write(head, 0, head.Length);
            book.Write(body);
            var tail = Encoding.ASCII.GetBytes("\r\n--b--\r\n");
            body.Write(tail, 0, tail.Length);
            return new Answer(_site.Installed.Request("POST", path, "", body.ToArray(), new[] { _session, "Content-Type: multipart/form-data; boundary=b" }, true));
        }

        // Brands and suppliers are imported from a workbook, one record per row
        [Fact]
        public void BrandsAndSuppliersAreImportedFromAWorkbook()
        {
            var tag = "im" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var brands = PostWorkbook("/Tools/BrandImp", new[] { "Name" }, new[] { tag + "b1" }, new[] { tag + "b2" });
            Assert.True((bool)brands.Json("Result"), brands.Body);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Brand WHERE Name LIKE @p0", tag + "b%")));
            var suppliers = PostWorkbook("/Tools/SupplierImp", new[] { "Name" }, new[] { tag + "s1" }, new[] { tag + "s2" });
            Assert.True((bool)suppliers.Json("Result"), suppliers.Body);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Supplier WHERE Name LIKE @p0", tag + "s%")));
        }

        // A customer's suppliers are imported by the customer's name, each new supplier linked to the stored customer
        [Fact]
        public void CustomerSuppliersAreImportedForTheCustomerNamed()
        {
            var tag = "cs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var customer = Convert.ToInt64(Sql("INSERT INTO Customer (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag));
            var answer = PostWorkbook("/Tools/SupplierCustomerImp", new[] { "Customer", "Suppliers" }, new[] { tag, tag + "s1," + tag + "s2" });
            Assert.True((bool)answer.Json("Result"), answer.Body);
            Assert.Equal(tag + "s1," + tag + "s2", Sql("SELECT GROUP_CONCAT(s.Name ORDER BY s.Name) FROM CustomerSupplier c JOIN Supplier s ON s.Id = c.Supplier WHERE c.Customer=@p0", customer));
        }

        // Products are imported from a workbook; a brand or supplier is taken by its name, the state from its text
        [Fact]
        public void ProductsAreImportedWithTheirBrandSupplierAndState()
        {
            var tag = "pi" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("INSERT INTO Brand (Name, InRecycleBin) VALUES (@p0, 0)", tag + "b");
            var supplier = Convert.ToInt64(Sql("INSERT INTO Supplier (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "s"));
            var category = Convert.ToInt64(Sql("INSERT INTO Category (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID()", tag + "c"));
            var answer = PostWorkbook("/Tools/ProductImp",
                new[] { "Name", "Brand", "Supplier", "State", "有效期", "Category" },
                new[] { " " + tag + "1 ", tag + "b", tag + "s", "在售", "2027-01-01", tag + "c" },
                new[] { tag + "2", "nobrand", "nosupplier", "停售", "", "" });
            Assert.True((bool)answer.Json("Result"));
            Assert.Equal(2, ((JArray)answer.Json("Data")).Count);
            var one = Sql("SELECT CONCAT_WS('|', Brand, Supplier, State, EnableDate, CurrentStockNum, CategoryId) FROM Product WHERE Name=@p0", tag + "1");
            Assert.Equal(tag + "b|" + supplier + "|0|2027-01-01|0.00000|" + category, one);
            var two = Sql("SELECT CONCAT_WS('|', IFNULL(Brand,'-'), IFNULL(Supplier,'-'), State) FROM Product WHERE Name=@p0", tag + "2");
            Assert.Equal("-|-|1", two);
        }
    }
}
