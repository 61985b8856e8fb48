using System;
using System.IO;
using System.Linq;
using MELVABEX.Tests.Host;
using MySql.Data.MySqlClient;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The knowledge base and attachment centre jobs (KnowledgeController, UploadController) through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class KnowledgeTests : SignedInTest
    {
        public KnowledgeTests(SiteFixture site)
            : base(site)
        {
        }

        private Answer Post(string path, string form, string query = "", params string[] headers)
        {
            return new Answer(_site.Installed.Request("POST", path, query, form, headers.Concat(new[] { _session }).ToArray(), true));
        }

        /// <summary>
        /// Removes the files a test's uploads left under the web root (UploadFile names its folders
        /// with backslashes, which on Linux are names MSBuild's globs of the web project can't take)
        /// and the folders below Uploads they leave empty; what other runs are making stays.
        /// </summary>
        private void RemoveUploads(params string[] made)
        {
            var root = _site.WebRoot.TrimEnd('/');
            foreach (var file in made.Where(m => m != null).Select(m => Path.Combine(root, m.TrimStart('/'))))
            {
                if (File.Exists(file)) File.Delete(file);
                for (var folder = Path.GetDirectoryName(file); folder.Length > root.Length && folder != root + "/Uploads" && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any(); folder = Path.GetDirectoryName(folder))
                {
                    Directory.Delete(folder);
                }
            }
        }

        /// <summary>Sets the site's list of upload extensions.</summary>
        private void FileExt(string list)
        {
            Post("/Settings/SiteGolbal", "globals[0].Id=" + Sql("SELECT MIN(Id) FROM Golbal") + "&globals[0].FileExt=" + list);
        }

        /// <summary>Posts one file as multipart/form-data with the token fields.</summary>
        private Answer Upload(string path, string fileName, string content, string key, string token)
        {
            const string boundary = "----knowledgetest";
            var body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"key\"\r\n\r\n" + key + "\r\n"
                + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"token\"\r\n\r\n" + token + "\r\n"
                + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n"
                + "--" + boundary + "--\r\n";
            return Post(path, body, "", "Content-Type: multipart/form-data; boundary=" + boundary);
        }

        [Fact]
        public void AnUploadedFileDownloadsBackWithTheSameBytes()
        {
            var token = Post("/Upload/Token", "");
            Assert.Equal(true, (bool)token.Json("success"));
            var content = "knowledge 知识 " + Guid.NewGuid().ToString("N");
            // The site's list of extensions decides what is taken.
            FileExt("txt");
            Assert.Contains("txt", (string)Upload("/Upload/Start", "note.file", content, (string)token.Json("key"), (string)token.Json("token")).Json("msg"));
            var upload = Upload("/Upload/Start", "note.txt", content, (string)token.Json("key"), (string)token.Json("token"));
            FileExt("");
            Assert.Equal(true, (bool)upload.Json("success"));
            var id = (long)upload.Json("data")["id"];
            Assert.Equal("note.txt", (string)Sql("SELECT FileName FROM Attachmet WHERE Id = @p0", id));

            try
            {
                var answer = _site.Installed.Request("GET", "/Upload/DownAttachmet", "id=" + id, "", new[] { _session }, true);
                var down = new Answer(answer);
                Assert.Equal(200, down.Status);
                Assert.Contains("filename=note.txt", down.Header("Content-Disposition"));
                Assert.Equal(System.Text.Encoding.UTF8.GetBytes(content), Convert.FromBase64String(answer[3]));
                // A download by the path the upload answered finds the stored file.
                var byPath = _site.Installed.Request("GET", "/Upload/Down", "path=" + Uri.EscapeDataString((string)upload.Json("path")), "", new[] { _session }, true);
                Assert.Equal(System.Text.Encoding.UTF8.GetBytes(content), Convert.FromBase64String(byPath[3]));

                // A download by path refuses one that climbs out of the uploads.
                Assert.Contains("参数错误.", Get("/Upload/Down", "path=../Web.config").Body);
            }
            finally
            {
                RemoveUploads("Uploads/" + (string)Sql("SELECT Path FROM Attachmet WHERE Id = @p0", id));
            }
        }

        [Fact]
        public void AnUploadNeedsItsTokenAndAFile()
        {
            var token = Post("/Upload/Token", "");
            var key = (string)token.Json("key");
            Assert.Equal("参数错误.", (string)Upload("/Upload/Start", "a.file", "x", key, "").Json("msg"));
            Assert.Equal("验证失败", (string)Upload("/Upload/Start", "a.file", "x", key, "wrong").Json("msg"));
            var noFile = Post("/Upload/Start", "key=" + key + "&token=" + (string)token.Json("token"));
            Assert.Equal(false, (bool)noFile.Json("success"));
            Assert.Equal("未选择附件", (string)noFile.Json("msg"));
        }

        [Fact]
        public void TheCameraSnapshotIsSavedAsTheUsersAttachmentAndHandedOnce()
        {
            var tag = Guid.NewGuid().ToString("N");
            string path = null;
            try
            {
                var page = Post("/Upload/Camera", "a=save&input=" + tag + "&avatar1=4B4E4F57");
                Assert.Equal(200, page.Status);
                Assert.Contains("True", page.Body);

                var url = Get("/Upload/GetCameraUrl", "akey=" + tag);
                path = (string)url.Json("Data")["data"];
                Assert.StartsWith("/Uploads/", path);
                Assert.Equal("KNOW", File.ReadAllText(Path.Combine(_site.WebRoot, path.TrimStart('/'))));
                Assert.Equal(false, (bool)Get("/Upload/GetCameraUrl", "akey=" + tag).Json("Result"));

                var mine = Get("/Upload/Center", "onlyMe=true").Body;
                Assert.Contains(path.Substring("/Uploads/".Length), mine);
            }
            finally
            {
                RemoveUploads(path);
            }
        }

        [Fact]
        public void TheDocumentLibrarySavesCategoriesAndListsThemUnderOneRoot()
        {
            var tag = Guid.NewGuid().ToString("N");
            var first = Post("/Knowledge/DocCategoryAdd", "Name=" + tag + "a&Sort=5");
            Assert.Equal(true, (bool)first.Json("Result"));
            Assert.Equal(true, (bool)Post("/Knowledge/DocCategoryAdd", "Name=" + tag + "b&Sort=6").Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DocCategory WHERE Name LIKE @p0", tag + "%")));

            var list = Get("/Knowledge/DocCategory").Body;
            Assert.Contains(tag + "a", list);
            Assert.Contains(tag + "b", list);
            Assert.True(list.IndexOf(tag + "a") < list.IndexOf(tag + "b"));
        }

        // A file of the library's folder is removed only with the right to delete documents
        [Fact]
        public void ALibraryFileIsRemovedOnlyWithTheRightToDeleteDocuments()
        {
            var file = "93834/" + Guid.NewGuid().ToString("N") + ".txt";
            Directory.CreateDirectory(Path.Combine(_site.WebRoot, "93834"));
            File.WriteAllText(Path.Combine(_site.WebRoot, file), "x");
            try
            {
                Assert.Equal(false, (bool)_site.Installed.Get("/Knowledge/DocumentsRemove", "path=" + file, true, SignInPlainUser()).Json("Result"));
                Assert.True(File.Exists(Path.Combine(_site.WebRoot, file)));
                Assert.Equal(true, (bool)Get("/Knowledge/DocumentsRemove", "path=" + file).Json("Result"));
                Assert.False(File.Exists(Path.Combine(_site.WebRoot, file)));
            }
            finally
            {
                RemoveUploads(file);
            }
        }

        [Fact]
        public void ADocumentFileUploadsToTheLibrarysFolder()
        {
            const string boundary = "----knowledgetest";
            var content = "document " + Guid.NewGuid().ToString("N");
            var body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"plan.93860\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n";
            string url = null;
            try
            {
                var upload = Post("/Knowledge/Upload", body, "", "Content-Type: multipart/form-data; boundary=" + boundary);
                Assert.Equal(true, (bool)upload.Json("Result"));
                url = (string)upload.Json("Data")["FileUrl"];

                // Download's content types are keyed by hidden strings, so no extension finds its
                // type here and the download answers with the program's error (README).
                Assert.Contains("系统错误", Get("/Knowledge/Download", "id=1&Name=plan.93860&Path=" + Uri.EscapeDataString(url)).Body);
                Assert.Equal(content, File.ReadAllText(Path.Combine(_site.WebRoot, url)));
            }
            finally
            {
                // The library's folder (a hidden name, kept as its id) goes too once empty.
                RemoveUploads(url, "93834/");
            }
        }

        [Fact]
        public void TheKnowledgeTreeListsOneLevelAtATime()
        {
            var tag = Guid.NewGuid().ToString("N");
            // Id 1 is the tree's root (a request for it lists the top level), so the parent comes second.
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, InRecycleBin) VALUES (@p0, 0, 1), (@p1, 1, 0)", tag + "x", tag + "p");
            var parent = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0", tag + "p"));
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, ParentId, InRecycleBin) VALUES (@p0, 2, @p2, 0), (@p1, 3, @p2, 0), (@p3, 4, @p2, 1)", tag + "c1", tag + "c2", parent, tag + "gone");

            var level = Get("/Knowledge/KnowledgeSubList", "pid=" + parent).Json("Data").Select(c => (string)c["Name"]).ToList();
            Assert.Equal(new[] { tag + "c1", tag + "c2" }, level);

            var top = Get("/Knowledge/KnowledgeSubList").Json("Data").Select(c => (string)c["Name"]).ToList();
            Assert.Contains(tag + "p", top);
            Assert.DoesNotContain(tag + "c1", top);
        }

        [Fact]
        public void DeletingAKnowledgeCategoryDeletesTheCategoriesUnderIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            var parent = Convert.ToInt64(Sql("INSERT INTO KnowledgeCategory (Name, Sort, InRecycleBin) VALUES (@p0, 1, 0); SELECT LAST_INSERT_ID()", tag + "p"));
            var child = Convert.ToInt64(Sql("INSERT INTO KnowledgeCategory (Name, Sort, ParentId, InRecycleBin) VALUES (@p0, 2, @p1, 0); SELECT LAST_INSERT_ID()", tag + "c", parent));
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, ParentId, InRecycleBin) VALUES (@p0, 3, @p1, 0)", tag + "g", child);
            Assert.Equal(true, (bool)Post("/Knowledge/CategoryDel", "Id=" + parent + "&id=" + parent).Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Name LIKE @p0", tag + "%")));
        }

        [Fact]
        public void AKnowledgeEntryIsSavedAndItsDeleteMovesItToTheRecycleBin()
        {
            var tag = Guid.NewGuid().ToString("N");
            var add = Post("/Knowledge/KnowledgeAdd", "Title=" + tag + "&CategoryId=1");
            Assert.Equal(true, (bool)add.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM Knowledges WHERE Title = @p0", tag));

            Assert.Equal(true, (bool)Post("/Knowledge/KnowledgeDel", "Id=" + id + "&id=" + id + "&Title=" + tag + "&CategoryId=1").Json("Result"));
            Assert.Equal(true, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Knowledges WHERE Id = @p0", id)));
        }

        [Fact]
        public void AMemberWithoutTheKnowledgeRightsNeitherAddsNorDeletes()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal(true, (bool)Post("/Knowledge/KnowledgeAdd", "Title=" + tag + "&CategoryId=1").Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM Knowledges WHERE Title = @p0", tag));
            var session = SignInPlainUser(8010001);

            var add = PostAs(session, "/Knowledge/KnowledgeAdd", "Title=" + tag + "x&CategoryId=1");
            Assert.Equal("非常抱歉，您没有此功能的权限", (string)add.Json("Message"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Knowledges WHERE Title = @p0", tag + "x")));

            Assert.Equal(false, (bool)PostAs(session, "/Knowledge/KnowledgeDel", "Id=" + id + "&id=" + id + "&Title=" + tag + "&CategoryId=1").Json("Result"));
            Assert.Equal(false, Convert.ToBoolean(Sql("SELECT InRecycleBin FROM Knowledges WHERE Id = @p0", id)));
        }

        [Fact]
        public void DeletingADocumentCategoryDeletesTheCategoriesUnderIt()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO DocCategory (Name, Sort, InRecycleBin, IsSystem, Depth, TreeDropDown, TreeDragDrop) VALUES (@p0, 1, 0, 0, 0, 0, 0)", tag + "p");
            var parent = Convert.ToInt64(Sql("SELECT Id FROM DocCategory WHERE Name = @p0", tag + "p"));
            Sql("INSERT INTO DocCategory (Name, Sort, ParentId, InRecycleBin, IsSystem, Depth, TreeDropDown, TreeDragDrop) VALUES (@p0, 2, @p1, 0, 0, 0, 0, 0)", tag + "c", parent);
            var child = Convert.ToInt64(Sql("SELECT Id FROM DocCategory WHERE Name = @p0", tag + "c"));
            Sql("INSERT INTO DocCategory (Name, Sort, ParentId, InRecycleBin, IsSystem, Depth, TreeDropDown, TreeDragDrop) VALUES (@p0, 3, @p1, 0, 0, 0, 0, 0)", tag + "g", child);
            Sql("UPDATE DocCategory SET Isdelete = 0, TypeCode = @p0 WHERE Name LIKE @p1", parent, tag + "%");
            var tree = Get("/Knowledge/GetDocCateInit", "typeCode=" + parent).Body;
            Assert.Matches("^\\[\\{\"title\":" + tag + "p,.*\"children\":\\[\\{\"title\":" + tag + "c,.*\"children\":\\[\\{\"id\":\\d+,\"title\":" + tag + "g,", tree);

            var del = Post("/Knowledge/DocCategoryDel", "Id=" + parent + "&id=" + parent);
            Assert.Equal(true, (bool)del.Json("Result"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DocCategory WHERE Name LIKE @p0", tag + "%")));
        }

        // An edit writes the category it names; a delete without the right leaves the categories as they were
        [Fact]
        public void AnEditOfADocumentCategoryWritesThatCategoryAndARefusedDeleteNone()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO DocCategory (Name, Sort, InRecycleBin, IsSystem, Depth, TreeDropDown, TreeDragDrop) VALUES (@p0, 1, 0, 0, 0, 0, 0)", tag);
            var id = Convert.ToInt64(Sql("SELECT Id FROM DocCategory WHERE Name = @p0", tag));

            Assert.Equal(true, (bool)Post("/Knowledge/DocCategoryUpdate", "Id=" + id + "&id=" + id + "&Name=" + tag + "e").Json("Result"));
            Assert.Equal(id, Convert.ToInt64(Sql("SELECT GROUP_CONCAT(Id) FROM DocCategory WHERE Name = @p0", tag + "e")));

            var refused = PostAs(SignInPlainUser(), "/Knowledge/DocCategoryDel", "Id=" + id + "&id=" + id);
            Assert.Equal(false, (bool)refused.Json("Result"));
            Assert.Equal(id, Convert.ToInt64(Sql("SELECT GROUP_CONCAT(Id) FROM DocCategory WHERE Name = @p0", tag + "e")));
        }

        [Fact]
        public void TheAvatarUploadSetsThePictureOfTheEmployeeItFinds()
        {
            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Sql("INSERT INTO EmployeeArchive (Name, DepartmentId, InRecycleBin) VALUES (@p0, @p1, 0)", Guid.NewGuid().ToString("N"), admin);
            var token = Post("/Upload/Token", "");
            string path = null;
            try
            {
                FileExt("jpg");
                var upload = Upload("/Upload/UserPic", "face.jpg", "face", (string)token.Json("key"), (string)token.Json("token"));
                Assert.Equal(true, (bool)upload.Json("success"));
                path = (string)upload.Json("path");
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM EmployeeArchive WHERE DepartmentId = @p0 AND Picture = @p1", admin, path)));
            }
            finally
            {
                FileExt("");
                RemoveUploads(path);
            }
        }

        private static long Version()
        {
            return Convert.ToInt64(Sql("SELECT COALESCE(MAX(VERSION), 0) FROM CBCRMSYNCVERSION"));
        }

        [Fact]
        public void TheKnowledgeCatalogSavesUnderItsParentsPathAndListsAsRows()
        {
            var tag = Guid.NewGuid().ToString("N");
            var top = Post("/Knowledge/SaveKnowledgeCatalog", "id=&name=" + tag + "a&parentId=");
            Assert.Equal(true, (bool)top.Json("Result"));
            var a = (long)top.Json("Data")["id"];
            var b = (long)Post("/Knowledge/SaveKnowledgeCatalog", "id=&name=" + tag + "b&parentId=" + a).Json("Data")["id"];
            var c = (long)Post("/Knowledge/SaveKnowledgeCatalog", "id=&name=" + tag + "c&parentId=" + b).Json("Data")["id"];
            Assert.Equal(a + ";" + b, (string)Sql("SELECT Parents FROM KnowledgeCategory WHERE Id = @p0", c));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CBCRMSYNCVERSION WHERE TABLENAME = 'KnowledgeCategory' AND ONDATA = @p0", c.ToString())));

            var rows = Post("/Knowledge/LoadKnowledgeCatalogTree", "").Json("Data")["Rows"].Where(r => ((string)r["name"]).StartsWith(tag)).ToList();
            Assert.Equal(new[] { "", a.ToString(), b.ToString() }, rows.OrderBy(r => (string)r["name"]).Select(r => (string)r["parentId"]).ToArray());
        }

        [Fact]
        public void AKnowledgeCatalogDeleteIsRefusedToAClientBehindItsVersion()
        {
            var tag = Guid.NewGuid().ToString("N");
            var id = (long)Post("/Knowledge/SaveKnowledgeCatalog", "id=&name=" + tag + "&parentId=").Json("Data")["id"];

            var stale = Post("/Knowledge/DeleteKnowledgeCatalog", "id=" + id + "&version=0");
            Assert.Equal(false, (bool)stale.Json("Result"));
            Assert.Equal("当前文档分类已发生变更。", (string)stale.Json("Message"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Id = @p0", id)));

            var del = Post("/Knowledge/DeleteKnowledgeCatalog", "id=" + id + "&version=" + Version());
            Assert.Equal(true, (bool)del.Json("Result"));
            Assert.Equal(id, (long)del.Json("Data")["id"]);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Id = @p0", id)));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CBCRMSYNCVERSION WHERE TABLENAME = 'KnowledgeCategory' AND ONDATA = @p0", id.ToString())));
        }

        [Fact]
        public void TheMembersOwnDocumentCategoriesAreSavedListedAndDeleted()
        {
            var tag = Guid.NewGuid().ToString("N");
            var parent = (long)Post("/Knowledge/SaveKnowledgeCatalogNode", "id=&name=" + tag + "p&parentId=").Json("Data")["id"];
            var child = (long)Post("/Knowledge/SaveKnowledgeCatalogNode", "id=&name=" + tag + "c&parentId=" + parent).Json("Data")["id"];
            var admin = Convert.ToInt64(Sql("SELECT Id FROM `User` WHERE UserName = 'admin'"));
            Assert.Equal(admin, Convert.ToInt64(Sql("SELECT LoginUser FROM DocCategory WHERE Id = @p0", child)));

            var rows = Post("/Knowledge/LoadDocSelectTree", "").Json("Data")["Rows"].Where(r => ((string)r["name"]).StartsWith(tag)).ToList();
            Assert.Equal(new[] { "", parent.ToString() }, rows.OrderBy(r => (string)r["name"]).Select(r => (string)r["parentId"]).Reverse().ToArray());
            // Another member's tree holds none of them.
            var session = SignInPlainUser();
            Assert.DoesNotContain(tag, PostAs(session, "/Knowledge/LoadKnowledgeCatalogNodeTree", "").Body);

            var del = Post("/Knowledge/onDocCategoryDel2", "id=" + child);
            Assert.Equal(true, (bool)del.Json("Result"));
            Assert.Equal(parent, (long)del.Json("Data")["parentId"]);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM DocCategory WHERE Id = @p0", child)));
            // The category is gone: a second delete answers with the error it meets.
            Assert.Equal(false, (bool)Post("/Knowledge/onDocCategoryDel2", "id=" + child).Json("Result"));
            Sql("DELETE FROM DocCategory WHERE Id = @p0", parent);
        }

        // Edits and deletes post a few fields of the stored knowledge or document, the rest stay; details and my uploads give the stored records
        [Fact]
        public void EditsKeepTheFieldsNotPostedAndDetailsAndUploadsGiveTheStoredRecords()
        {
            var tag = Guid.NewGuid().ToString("N");
            var category = KnowledgeCategory(tag);
            Assert.Equal(tag, (string)Get("/Knowledge/KnowledgeCategoryDetail", "id=" + category).Json("Data")["Name"]);
            var id = (long)Post("/Knowledge/KnowledgeAdd", "Title=" + tag + "&CategoryId=" + category).Json("Data");
            Post("/Knowledge/KnowledgeUpdate", "Id=" + id + "&id=" + id + "&Title=" + tag + "x");
            Post("/Knowledge/KnowledgeDel", "Id=" + id + "&id=" + id);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Knowledges WHERE Id = @p0 AND Title = @p1 AND CategoryId = @p2 AND InRecycleBin = 1 AND AddBy IS NOT NULL AND AddTime IS NOT NULL", id, tag + "x", category)));

            var doc = Convert.ToInt64(Sql("INSERT INTO Documents (Name, Path, InRecycleBin, Isdelete) VALUES (@p0, '/d.txt', 0, 0); SELECT LAST_INSERT_ID();", tag));
            Post("/Knowledge/DocumentsUpdate", "Id=" + doc + "&id=" + doc + "&Name=" + tag + "x");
            Assert.Equal("/d.txt", (string)Get("/Knowledge/DocumentDetail", "id=" + doc).Json("Data")["Path"]);

            var token = Post("/Upload/Token", "");
            FileExt("txt");
            var file = (long)Upload("/Upload/Start", tag + ".txt", "x", (string)token.Json("key"), (string)token.Json("token")).Json("data")["id"];
            FileExt("");
            var path = (string)Sql("SELECT Path FROM Attachmet WHERE Id = @p0", file);
            Assert.Contains(file, Get("/Upload/Center").Json("Data").Select(a => (long)a["Id"]));
            Post("/Upload/Delete", "Id=" + file);
            Assert.False(File.Exists(Path.Combine(_site.WebRoot, "Uploads", path)));
        }

        private static long Document(string name, object category = null)
        {
            return Convert.ToInt64(Sql("INSERT INTO Documents (Name, Path, Category, InRecycleBin, Isdelete) VALUES (@p0, '', @p1, 0, 0); SELECT LAST_INSERT_ID();", name, category ?? DBNull.Value));
        }

        private static long LastLog()
        {
            return Convert.ToInt64(Sql("SELECT COALESCE(MAX(Id), 0) FROM Logs"));
        }

        [Fact]
        public void TheDocumentRecycleBinTakesDocumentsInGivesThemBackAndDeletesThemForGood()
        {
            var tag = Guid.NewGuid().ToString("N");
            var a = Document(tag + "a");
            var b = Document(tag + "b");
            var log = LastLog();

            Assert.Equal(true, (bool)Get("/Knowledge/DeleteDocumentsByIds", "idsString=" + a + "," + b).Json("Result"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Documents WHERE Name LIKE @p0 AND Isdelete = 1 AND Uptime IS NOT NULL", tag + "%")));
            // Each document's end is logged with the count the operation has taken up so far.
            Assert.Equal(new[] { "1个文档已移除回收站。", "2个文档已移除回收站。" }, new[] { log + 1, log + 2 }.Select(id => (string)Sql("SELECT ClientInfo FROM Logs WHERE Id = @p0 AND ActionDescription = '知识库管理'", id)).ToArray());

            Assert.Equal(true, (bool)Get("/Knowledge/RestoreDocumentByIds", "idString=" + a).Json("Result"));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT Isdelete FROM Documents WHERE Id = @p0", a)));

            Assert.Equal(true, (bool)Get("/Knowledge/CompletelyDeleteDocumentsByIds", "idString=" + b).Json("Result"));
            Assert.Equal(new[] { a }, new[] { a, b }.Where(id => Convert.ToInt64(Sql("SELECT COUNT(*) FROM Documents WHERE Id = @p0", id)) == 1).ToArray());
            Sql("DELETE FROM Documents WHERE Id = @p0", a);
        }

        [Fact]
        public void DeletingACategorysDocumentsLeavesOthersAndNoIdsCompleteNothing()
        {
            var tag = Guid.NewGuid().ToString("N");
            var category = Convert.ToInt64(Sql("INSERT INTO DocCategory (Name, Sort, InRecycleBin, IsSystem, Depth, TreeDropDown, TreeDragDrop) VALUES (@p0, 1, 0, 0, 0, 0, 0); SELECT LAST_INSERT_ID();", tag));
            Document(tag + "1", category);
            Document(tag + "2", category);
            var other = Document(tag + "3");
            var log = LastLog();

            Assert.Equal(true, (bool)Get("/Knowledge/DelDocuments", "id=" + category).Json("Result"));
            Assert.Equal(new[] { tag + "3" }, new[] { "1", "2", "3" }.Where(n => Convert.ToInt64(Sql("SELECT COUNT(*) FROM Documents WHERE Name = @p0", tag + n)) == 1).Select(n => tag + n).ToArray());
            Assert.Equal("已删除2个文档。", (string)Sql("SELECT ClientInfo FROM Logs WHERE Id > @p0 AND ActionDescription = '知识库管理' ORDER BY Id LIMIT 1", log));

            // No ids: the operation never runs, so nothing is completed.
            Assert.Equal(false, (bool)Get("/Knowledge/DeleteDocumentsByIds", "idsString=").Json("Result"));
            Sql("DELETE FROM Documents WHERE Id = @p0", other);
            Sql("DELETE FROM DocCategory WHERE Id = @p0", category);
        }

        private static long KnowledgeCategory(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO KnowledgeCategory (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0); SELECT LAST_INSERT_ID();", name));
        }

        [Fact]
        public void AKnowledgeCategorySavedThroughItsFormReadsBackWithTheMembersRights()
        {
            var tag = Guid.NewGuid().ToString("N");
            var editor = SignInPlainUser(8020003);
            var saved = PostAs(editor, "/Knowledge/SaveFormJson", "id=new&name=" + tag);
            Assert.Equal(true, (bool)saved.Json("Result"));
            var id = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0 AND Creator = @p1 AND Updator = @p1 AND CrtTime IS NOT NULL AND ParentId IS NULL", tag, PlainUserId));

            var form = Get("/Knowledge/FormJson", "id=" + id);
            Assert.Equal(tag, (string)form.Json("Data")["Name"]);
            Assert.Equal(true, (bool)form.Json("Data")["isAuthEdit"]);
            Assert.Equal(false, (bool)Get("/Knowledge/FormJson", "id=x").Json("Result"));

            // Without the edit right the form saves nothing.
            PostAs(SignInPlainUser(), "/Knowledge/SaveFormJson", "id=new&name=" + tag + "x");
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Name = @p0", tag + "x")));
            Sql("DELETE FROM KnowledgeCategory WHERE Id = @p0", id);
        }

        [Fact]
        public void ACategorysKnowledgeDocumentsAreListedByAcceptanceAndDeleted()
        {
            var tag = Guid.NewGuid().ToString("N");
            var category = KnowledgeCategory(tag);
            Sql("INSERT INTO KnowledgeDocument (Name, Parent, IsAccept, InRecycleBin) VALUES (@p0, @p3, 1, 0), (@p1, @p3, 1, 0), (@p2, @p3, 0, 0)", tag + "a", tag + "b", tag + "c", category);

            var accepted = Get("/Knowledge/MainInfoJsonByCategory", "id=" + category + "&$flag=1&sidx=Name");
            Assert.Equal(2, (int)accepted.Json("Data")["RecordCount"]);
            Assert.Equal(new[] { tag + "a", tag + "b" }, accepted.Json("Data")["Entity"].Select(d => (string)d["Name"]).ToArray());
            Assert.Equal(1, (int)Get("/Knowledge/MainInfoJsonByCategory", "id=" + category + "&$flag=4").Json("Data")["RecordCount"]);
            Assert.Equal(false, (bool)Get("/Knowledge/MainInfoJsonByCategory", "id=x").Json("Result"));

            var ids = string.Join(",", new[] { "a", "b" }.Select(n => Convert.ToInt64(Sql("SELECT Id FROM KnowledgeDocument WHERE Name = @p0", tag + n))));
            var deleted = Get("/Knowledge/DeleteByIdsDocGird", "ids=" + ids);
            Assert.Equal(true, (bool)deleted.Json("Result"));
            Assert.Equal(2, (int)deleted.Json("Data")["DeleteCount"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeDocument WHERE Parent = @p0", category)));
            Assert.Equal("删除", (string)Sql("SELECT ActionDescription FROM Logs WHERE ClientInfo = @p0", ids + ";\r\n"));
            Sql("DELETE FROM KnowledgeDocument WHERE Parent = @p0", category);
            Sql("DELETE FROM KnowledgeCategory WHERE Id = @p0", category);
        }

        [Fact]
        public void DeletingKnowledgeCategoriesMarksThemAndNeedsTheDeleteRight()
        {
            var tag = Guid.NewGuid().ToString("N");
            var a = KnowledgeCategory(tag + "a");
            var b = KnowledgeCategory(tag + "b");

            PostAs(SignInPlainUser(8020003), "/Knowledge/DeleteByIds", "ids=" + a);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Id = @p0 AND Deleted = 1", a)));

            var deleted = Post("/Knowledge/DeleteByIds", "ids=" + a + "," + b);
            Assert.Equal(true, (bool)deleted.Json("Result"));
            Assert.Equal(2, (int)deleted.Json("Data")["DeleteCount"]);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Name LIKE @p0 AND Deleted = 1 AND dispose = 1", tag + "%")));

            var none = Post("/Knowledge/DeleteByIds", "ids=");
            Assert.Equal(false, (bool)none.Json("Result"));
            Assert.Equal("没有指定更新/删除任何实体", (string)none.Json("Message"));
            Sql("DELETE FROM KnowledgeCategory WHERE Name LIKE @p0", tag + "%");
        }

        /// <summary>Uploads one knowledge-base file under the field the upload answers for ("Id").</summary>
        private Answer UploadKnowledgeFile(string fileName, string content)
        {
            const string boundary = "----knowledgefile";
            var body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"Id\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n";
            return Post("/Knowledge/UploadFiles", body, "", "Content-Type: multipart/form-data; boundary=" + boundary);
        }

        private void RemoveKnowledgeFiles(params long[] ids)
        {
            foreach (var id in ids)
            {
                RemoveUploads("KnowledgeFile/" + (string)Sql("SELECT Name FROM KnowledgeFileInfo WHERE Id = @p0", id));
                Sql("DELETE FROM KnowledgeFileInfo WHERE Id = @p0", id);
            }
        }

        [Fact]
        public void TwoUploadedKnowledgeFilesComeBackTogetherInOneZip()
        {
            var tag = Guid.NewGuid().ToString("N");
            var contents = new[] { "first 知识 " + tag, "second " + tag };
            var first = UploadKnowledgeFile(tag + "a.txt", contents[0]);
            var second = UploadKnowledgeFile(tag + "b.txt", contents[1]);
            var ids = new[] { (long)first.Json("Id"), (long)second.Json("Id") };
            try
            {
                Assert.Equal(tag + "a.txt", (string)first.Json("Name"));
                Assert.Equal(false, (bool)first.Json("ReadOnly"));

                var answer = _site.Installed.Request("POST", "/Knowledge/ZipDownload", "", "Id=" + ids[0] + "," + ids[1] + "&ClassType=0,0&FileName=" + tag + ".zip", new[] { _session }, true);
                Assert.Equal("200", answer[0]);
                using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(Convert.FromBase64String(answer[3]))))
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var entry = zip[(string)Sql("SELECT Name FROM KnowledgeFileInfo WHERE Id = @p0", ids[i])];
                        var bytes = new MemoryStream();
                        entry.Extract(bytes);
                        Assert.Equal(System.Text.Encoding.UTF8.GetBytes(contents[i]), bytes.ToArray());
                    }
                }
                Assert.Equal(2L, Convert.ToInt64(Sql("SELECT SUM(AccessCount) FROM KnowledgeFileInfo WHERE Id IN (@p0, @p1)", ids[0], ids[1])));

                // The file search finds both by a part of their names.
                var found = Newtonsoft.Json.Linq.JObject.Parse((string)Get("/Knowledge/SelectedFileInfo", "ids=" + tag).Json("Data")["Xml"])["Xml"]["Node"];
                Assert.Equal(ids.Select(i => i.ToString()), found.Select(n => (string)n["@Id"]).OrderBy(i => long.Parse(i)));
            }
            finally
            {
                RemoveKnowledgeFiles(ids);
            }
        }

        [Fact]
        public void AFileOfASubordinatesCategoryIsOnlyDownloadedByAnAdministrator()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, Type, InRecycleBin) VALUES (@p0, 0, 'subordinate', 0)", tag);
            var category = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0", tag));
            Sql("INSERT INTO KnowledgeFileInfo (Name, OriginalName, CategoryId, UploadTime, Status, AccessCount, InRecycleBin) VALUES (@p0, @p0, @p1, NOW(), 0, 0, 0)", tag, category);
            var file = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeFileInfo WHERE Name = @p0", tag));
            Directory.CreateDirectory(Path.Combine(_site.WebRoot, "KnowledgeFile"));
            File.WriteAllText(Path.Combine(_site.WebRoot, "KnowledgeFile", tag), "stored " + tag);
            try
            {
                Assert.Equal(true, (bool)Post("/Knowledge/Check", "id=" + file).Json("Result"));
                var download = _site.Installed.Request("POST", "/Knowledge/Download", "", "id=" + file + "&read=false", new[] { _session }, true);
                Assert.Contains("filename=" + tag, new Answer(download).Header("Content-Disposition"));
                Assert.Equal(System.Text.Encoding.UTF8.GetBytes("stored " + tag), Convert.FromBase64String(download[3]));
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT AccessCount FROM KnowledgeFileInfo WHERE Id = @p0", file)));
                var session = SignInPlainUser();
                Assert.Contains("下属部门的文件只可以查看和预览，没有下载权限！", PostAs(session, "/Knowledge/Check", "id=" + file).Body);
                Assert.Contains("下属部门的文件只可以查看和预览，没有下载权限！", PostAs(session, "/Knowledge/ZipDownload", "Id=" + file + "&ClassType=0&FileName=" + tag + ".zip").Body);
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT AccessCount FROM KnowledgeFileInfo WHERE Id = @p0", file)));
                Assert.Contains("下属部门的文件只能查看！", PostAs(session, "/Knowledge/DeleteFile", "id=" + file).Body);
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeFileInfo WHERE Id = @p0", file)));
                Assert.Equal("subordinate", (string)Post("/Knowledge/IsSubordinate", "id=" + category).Json("Message"));
            }
            finally
            {
                RemoveUploads("KnowledgeFile/" + tag);
                Sql("DELETE FROM KnowledgeFileInfo WHERE Id = @p0", file);
                Sql("DELETE FROM KnowledgeCategory WHERE Id = @p0", category);
            }
        }

        [Fact]
        public void OnlyAKnowledgeCategoryWithoutChildrenIsValidToDelete()
        {
            var tag = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, InRecycleBin) VALUES (@p0, 0, 0)", tag);
            var parent = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0", tag));
            Sql("INSERT INTO KnowledgeCategory (Name, Sort, ParentId, InRecycleBin) VALUES (@p0, 0, @p1, 0)", tag + "c", parent);
            try
            {
                Assert.Equal("-1", (string)Post("/Knowledge/ValidCategory", "Id=" + parent).Json("Code"));
                Assert.Equal("0", (string)Post("/Knowledge/ValidCategory", "Id=" + Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0", tag + "c")).Json("Code"));
            }
            finally
            {
                Sql("DELETE FROM KnowledgeCategory WHERE Name LIKE @p0", tag + "%");
            }
        }

        [Fact]
        public void AKnowledgeNodeIsSavedWithItsAccessListAndDeletedWithItsFiles()
        {
            var tag = Guid.NewGuid().ToString("N");
            Assert.Equal(true, (bool)Post("/Knowledge/KnowledgeCategoryEdit", "Name=" + tag + "&Type=subordinate&UserType=self&ParentId=0&Ids=").Json("Result"));
            var category = Convert.ToInt64(Sql("SELECT Id FROM KnowledgeCategory WHERE Name = @p0 AND Type = 'subordinate' AND UserType = 'self' AND ParentId = 0", tag));
            try
            {
                Assert.Equal(true, (bool)Post("/Knowledge/KnowledgeCategoryEdit", "Id=" + category + "&Name=" + tag + "&Type=subordinate&UserType=self&ParentId=0&Ids=").Json("Result"));
                Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM UserGroups WHERE KnowledgeCategoryId = @p0", category)));
                Assert.Contains("\\\"@Id\\\":\\\"" + category + "\\\",\\\"@Value\\\":\\\"" + tag, Get("/Knowledge/KnowledgeCategoryEdit").Body);
                Sql("INSERT INTO KnowledgeFileInfo (Name, OriginalName, CategoryId, UploadTime, Status, AccessCount, InRecycleBin) VALUES (@p0, @p0, @p1, NOW(), 0, 0, 0)", tag, category);

                Assert.Equal(true, (bool)Post("/Knowledge/KnowledgeCategoryDelete", "id=" + category).Json("Result"));
                Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeCategory WHERE Id = @p0", category)));
                Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM KnowledgeFileInfo WHERE CategoryId = @p0", category)));
                Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM UserGroups WHERE KnowledgeCategoryId = @p0", category)));
            }
            finally
            {
                Sql("DELETE FROM UserGroups WHERE KnowledgeCategoryId = @p0", category);
                Sql("DELETE FROM KnowledgeFileInfo WHERE CategoryId = @p0", category);
                Sql("DELETE FROM KnowledgeCategory WHERE Id = @p0", category);
            }
        }
    }
}
