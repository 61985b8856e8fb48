using System;
using System.Linq;
using MELVABEX.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Areas
{
    /// <summary>The user jobs of SettingsController.UserAccounts through the hosted site, behind the licence.</summary>
    [Collection("Site")]
    public class SettingsUserTests : SignedInTest
    {
        public SettingsUserTests(SiteFixture site)
            : base(site)
        {
        }

        private static string Tag()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static long Role(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin) VALUES (@p0, '', 1, 0, NOW(), 0); SELECT LAST_INSERT_ID();", name));
        }

        private static long User(string name)
        {
            return Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, AddTime, InRecycleBin) " +
                "VALUES (@p0, @p0, '', '', 1, 0, 0, 1, 0, 0, NOW(), 0); SELECT LAST_INSERT_ID();", name));
        }

        // A user is added with his roles, the master role first; a taken login is refused
        [Fact]
        public void AUserIsAddedWithHisRolesAndATakenLoginIsRefused()
        {
            var tag = Tag();
            long r1 = Role("r" + tag + "a"), r2 = Role("r" + tag + "b");
            var added = Post("/Settings/SaveUser", "UserName=u" + tag + "&FullName=f" + tag + "&MasterRole=" + r2 + "&roleIds=" + r1 + "&roleIds=" + r2);
            Assert.Equal(0, (int)added.Json("ResultType"));
            Assert.Equal("u" + tag, (string)added.Json("Data")["UserName"]);
            var id = (long)added.Json("Data")["Id"];
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM RoleUser WHERE UserId = @p0 AND RoleId IN (@p1, @p2)", id, r1, r2)));
            Assert.Equal(r2, Convert.ToInt64(Sql("SELECT Role FROM `User` WHERE Id = @p0", id)));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Logs WHERE ActionDescription = @p0", "u" + tag)));

            var again = Post("/Settings/SaveUser", "UserName=u" + tag + "&roleIds=" + r1);
            Assert.Equal(1, (int)again.Json("ResultType"));
            Assert.Equal("当前用户已存在", (string)again.Json("Message"));
            Assert.Equal(id, Convert.ToInt64(Post("/Settings/CheckUserName", "userName=u" + tag).Body));
        }

        // A user added with a role signs in with his password, and with the one an edit gives him
        [Fact]
        public void AnAddedUserSignsInWithHisPasswordAndTheEditedOne()
        {
            var tag = Tag();
            var role = Role("r" + tag);
            var id = (long)Post("/Settings/SaveUser", "UserName=u" + tag + "&Password=pw&IsAvailable=true&MasterRole=" + role + "&roleIds=" + role).Json("Data")["Id"];
            Assert.Equal("True", _site.Installed.SignIn("u" + tag, "pw")[0]);
            Post("/Settings/UpdateUser", "Id=" + id + "&Password=pw2");
            Assert.Equal("True", _site.Installed.SignIn("u" + tag, "pw2")[0]);
            Assert.Equal("False", _site.Installed.SignIn("u" + tag, "pw")[0]);
        }

        // An edit that posts no password leaves the user's sign-in as it was
        [Fact]
        public void AnEditWithoutAPasswordKeepsTheUsersSignIn()
        {
            var tag = Tag();
            var role = Role("r" + tag);
            var id = (long)Post("/Settings/SaveUser", "UserName=u" + tag + "&Password=pw&IsAvailable=true&MasterRole=" + role + "&roleIds=" + role).Json("Data")["Id"];
            Post("/Settings/UpdateUser", "Id=" + id + "&FullName=f" + tag);
            Assert.Equal("True", _site.Installed.SignIn("u" + tag, "pw")[0]);
        }

        // Address book: a member put in a post by the user edit is listed under the post of his department
        [Fact]
        public void TheAddressBookListsAMemberUnderHisPost()
        {
            var tag = Tag();
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, InRecycleBin) VALUES (@p0, 0); SELECT LAST_INSERT_ID();", "g" + tag));
            Post("/Settings/AddPost", "Name=p" + tag + "&Group=" + group);
            var post = Convert.ToInt64(Sql("SELECT Id FROM Post WHERE Name = @p0", "p" + tag));
            var id = User("u" + tag);
            Post("/Settings/UpdateUser", "Id=" + id + "&PositionId=" + post + "&groupId=" + group);
            try
            {
                var book = (JArray)Get("/Settings/GetGroupPostUserNoAuth", "id=" + group + "&empName=u" + tag).Json("Data");
                Assert.Equal("u" + tag, (string)book.Single()["Posts"].Single()["Users"].Single()["UserName"]);
            }
            finally
            {
                Sql("DELETE FROM PostUser WHERE PostId = @p0; DELETE FROM GroupPost WHERE PostId = @p0; UPDATE `User` SET `Group` = NULL WHERE Id = @p1", post, id);
            }
        }

        // Users are disabled and enabled again together; no user of the ids is the service's error
        [Fact]
        public void UsersAreDisabledAndEnabledTogether()
        {
            var tag = Tag();
            long a = User("u" + tag + "a"), b = User("u" + tag + "b");
            var off = Post("/Settings/UpdateDisable", "ids=" + a + "," + b + "&status=false");
            Assert.Equal(0, (int)off.Json("ResultType"));
            Assert.Equal(2, ((JArray)off.Json("Data")).Count);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE Id IN (@p0, @p1) AND IsAvailable = 1", a, b)));
            Post("/Settings/UpdateDisable", "ids=" + a + "," + b + "&status=true");
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE Id IN (@p0, @p1) AND IsAvailable = 1", a, b)));
            Assert.Equal(1, (int)Post("/Settings/UpdateDisable", "ids=-1&status=true").Json("ResultType"));
        }

        // An edit keeps what isn't posted and moves the user to the department given
        [Fact]
        public void AnEditKeepsWhatIsNotPostedAndMovesTheUser()
        {
            var tag = Tag();
            var id = User("u" + tag);
            Sql("UPDATE `User` SET Mobile = '139' WHERE Id = @p0", id);
            var group = Convert.ToInt64(Sql("INSERT INTO `Group` (Name, Level, AddTime, InRecycleBin) VALUES (@p0, 0, NOW(), 0); SELECT LAST_INSERT_ID();", "g" + tag));
            var edited = Post("/Settings/UpdateUser", "Id=" + id + "&FullName=n" + tag + "&groupId=" + group);
            Assert.Equal(0, (int)edited.Json("ResultType"));
            Assert.Equal("n" + tag, (string)edited.Json("Data")["FullName"]);
            Assert.Equal("139", Convert.ToString(Sql("SELECT Mobile FROM `User` WHERE Id = @p0", id)));
            Assert.Equal(group, Convert.ToInt64(Sql("SELECT `Group` FROM `User` WHERE Id = @p0", id)));
            Assert.Equal(1, (int)Post("/Settings/UpdateUser", "Id=-1&FullName=x").Json("ResultType"));
        }

        // Address book: the chosen users leave it
        [Fact]
        public void TheChosenUsersLeaveTheAddressBook()
        {
            var tag = Tag();
            long a = User("u" + tag + "a"), b = User("u" + tag + "b");
            var left = Post("/Settings/BatchLeftGroup", "ids=" + a + "," + b);
            Assert.Equal(0, (int)left.Json("ResultType"));
            Assert.Equal(2, ((JArray)left.Json("Data")).Count);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM `User` WHERE Id IN (@p0, @p1) AND IsJoin = 1", a, b)));
        }

        // The own profile is saved and read back; without a member the site sends to the login
        [Fact]
        public void TheOwnProfileIsSavedAndReadBackAndNeedsAMember()
        {
            var tag = Tag();
            var session = SignInPlainUser();
            Assert.Equal(0, (int)PostAs(session, "/Settings/SaveMyInfo", "FullName=me" + tag + "&Mobile=138" + "&Myinfo=note" + tag).Json("ResultType"));
            Assert.Equal("me" + tag, Convert.ToString(Sql("SELECT FullName FROM `User` WHERE Id = @p0", PlainUserId)));
            var mine = PostAs(session, "/Settings/GetMyInfo", "");
            Assert.Equal("note" + tag, (string)mine.Json("Data")["Myinfo"]);
            Assert.Equal("138", (string)mine.Json("Data")["Mobile"]);

            var nobody = new Answer(_site.Installed.Request("POST", "/Settings/SaveMyInfo", "", "FullName=x", new string[0], true));
            Assert.Equal(302, nobody.Status);
            Assert.StartsWith("/advance/login", nobody.Location);
        }

        // A user is followed once, and unfollowed
        [Fact]
        public void AUserIsFollowedOnceAndUnfollowed()
        {
            var tag = Tag();
            var session = SignInPlainUser();
            var other = User("u" + tag);
            Assert.Equal(0, (int)PostAs(session, "/Settings/AddAttention", "attenUserId=" + other).Json("ResultType"));
            var again = PostAs(session, "/Settings/AddAttention", "attenUserId=" + other);
            Assert.Equal("你已关注该用户", (string)again.Json("Message"));
            Assert.Equal(0, (int)PostAs(session, "/Settings/RemoveAttention", "attenUserId=" + other).Json("ResultType"));
            Assert.Equal(1, (int)PostAs(session, "/Settings/RemoveAttention", "attenUserId=" + other).Json("ResultType"));
        }
    }
}
